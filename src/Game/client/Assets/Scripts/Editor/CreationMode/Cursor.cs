/*
 * Draws a wireframe cursor of width by height cells as a line mesh, snaps it to the editor grid
 * under the mouse each frame, and turns left-button drags into street placement or area deletion.
 * Update first syncs the cell size with the grid, then recomputes the snapped, clamped position,
 * which also decides whether the pointer is over the grid. Only when it is does it handle press,
 * release, the live street preview and the guide lines. While dragging with a street selected, a
 * StreetPart preview grows along the dominant axis and is inserted through StreetManager on
 * release, or destroyed if IsOnAllowedPosition rejects it. The offsets, gridBounds and cellSize
 * fields are shared by RedrawCursor, setCurrentCursorPosition and getCursorBounds, so they must
 * change together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Cursor : MonoBehaviour {

    /// <summary>
    /// Cursor size in grid cells; RedrawCursor, gridBounds and getCursorBounds all read these, so
    /// after changing them buildCursor or RedrawCursor must run.
    /// </summary>
    public int width = 1;
    public int height = 1;
    /// <summary>
    /// World size of one cell. UpdateCursorSize overwrites it with the grid's cell size each frame;
    /// during a delete drag it instead holds the signed extent of the selected rectangle.
    /// </summary>
    public Vector2 cellSize = new Vector2 (1, 1);
    public Material material;
    public Color color;

    /// <summary>
    /// When set, a drag selects a rectangle whose streets are deleted on release instead of drawing
    /// a street.
    /// </summary>
    private bool delete;
    private GridStateRepository repository;
    /// <summary>
    /// Added to the mouse world position before rounding to the cell size; offsetGridPosition is
    /// then added after rounding, so together they pick whether the cursor snaps to cell centres or
    /// to grid lines.
    /// </summary>
    private Vector2 offsetMousePosition;
    private Vector2 offsetGridPosition;
    public EditorGrid grid;
    private StreetManager streetManager;
    public Camera GUICam;
    public Camera gridCam;
    /// <summary>
    /// Cell position seen by the last preview update; streetDrawing rebuilds the preview only when
    /// the cursor's cell differs from it.
    /// </summary>
    private int[] oldPos = new int[2];
    /// <summary>
    /// World position of the cursor at the moment of the press; the anchor that locks one axis
    /// during a street drag and is the fixed corner of a delete rectangle.
    /// </summary>
    private float[] magneticPos = new float [2];
    private Street currentStreet;
    private TrafficSign currentTrafficSign;
    /// <summary>
    /// Cursor cell bounds at the press of a street drag; non-null only while such a drag is in
    /// progress, which is what enables streetDrawing.
    /// </summary>
    private int[] cursorDragStartBounds;
    private StreetPart previewStreet;
    /// <summary>
    /// Axis chosen by the last preview update; setCurrentCursorPosition uses it to pin the cursor
    /// to the anchor on the other axis.
    /// </summary>
    private bool horizontalMove;
    private bool mouseCanDrag;
    private Vector3 currentCursorPosition;
    /// <summary>
    /// Clamp limits for the cursor centre in world units, in the order max y, min y, min x, max x.
    /// </summary>
    private float[] gridBounds = new float [4];
    /// <summary>
    /// Cell size captured in Start; delete mode measures its rectangle in these units and restores
    /// cellSize to it after a delete.
    /// </summary>
    private Vector2 startingCellSize;
    private bool onGrid;
    public ToolTipBox distanceShower;
    private Vector3 distancePoint;
    private Mesh gridMesh;
    /// <summary>
    /// Grid cell size at the last redraw, compared each frame to detect a grid zoom.
    /// </summary>
    private float lastGridSize;
    private LineRenderer verticalLine;
    private LineRenderer horizontalLine;
    // Use this for initialization
    void Start () {
        // streetManager must be assigned before getCurrentGridState runs below, because building a
        // state from scratch reads its RouteElements.
        this.onGrid = true;
        this.repository = GameObject.Find (GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository> ();
        this.buildCursor ();
        this.streetManager = this.grid.GetComponent<StreetManager> ();
        this.startingCellSize = this.cellSize;
        this.lastGridSize = this.startingCellSize.x;
        this.repository.init (this.getCurrentGridState ());

        // The guide lines are optional children; a missing child leaves its LineRenderer null and
        // UpdatePositionLines skips it.
        Transform vertical = this.transform.FindChild ("Vertical");
        Transform horizontal = this.transform.FindChild ("Horizontal");
        if (vertical != null) {
            this.verticalLine = vertical.GetComponent<LineRenderer> ();
        }
        if (horizontal != null) {
            this.horizontalLine = horizontal.GetComponent<LineRenderer> ();
        }
    }

    public bool IsOnGrid () {
        return this.onGrid;
    }

    /// <summary>
    /// Creates a fresh mesh and reuses existing MeshFilter and MeshRenderer components, adding them
    /// only when absent. The material and shadow settings are applied only to a newly added
    /// renderer, and the mesh is then filled by RedrawCursor.
    /// </summary>
    private void buildCursor() {
        this.gridMesh = new Mesh ();
        MeshFilter gridMeshFilter = this.gameObject.GetComponent<MeshFilter> ();
        if (gridMeshFilter == null) {
            gridMeshFilter = (MeshFilter)this.gameObject.AddComponent(typeof(MeshFilter));
        }
        gridMeshFilter.mesh = this.gridMesh;
        MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer> ();
        if (meshRenderer == null) {
            meshRenderer = (MeshRenderer)this.gameObject.AddComponent (typeof(MeshRenderer));
            meshRenderer.material = this.material;
            meshRenderer.castShadows = false;
            meshRenderer.receiveShadows = false;
        }
        this.RedrawCursor();
    }

    // Update is called once per frame
    void Update () {
        // The cell size is synced and the position recomputed before the onGrid test, because
        // setCurrentCursorPosition is what updates onGrid for this frame.
        this.UpdateCursorSize ();
        this.setCurrentCursorPosition ();

        if (this.onGrid) {
            this.checkMouseButtonDownEvent ();
            this.checkMouseButtonUpEvent ();

            this.streetDrawing ();

            this.UpdatePositionLines ();
        }
    }

    /// <summary>
    /// Returns false when the street being drawn, or the bare cursor, would conflict with an
    /// existing street. Bounds arrays are x, y, width, height in cells. With a preview, only
    /// parallel streets are tested, so perpendicular ones never block.
    /// </summary>
    private bool IsOnAllowedPosition () {
        int[] bounds;
        bool hasPreview = previewStreet != null;
        if (hasPreview) {
            bounds = previewStreet.Bounds;
        } else {
            bounds = this.getCursorBounds ();
        }
        foreach (RouteElement routeElement in this.streetManager.RouteElements) {
            if (routeElement is StreetPart) {
                StreetPart routedStreet = (StreetPart)routeElement;
                int[] streetBounds = routedStreet.Bounds;
                if (hasPreview && routedStreet != previewStreet) {
                    bool isParallel = routedStreet.horizontal () == this.previewStreet.horizontal ();
                    if (isParallel) {
                        bool isOnSameColumn;
                        if (routedStreet.horizontal ()) {
                            // For two horizontal streets this asks whether their row ranges
                            // overlap; the vertical case does the same with columns.
                            isOnSameColumn = (bounds [1] > streetBounds [1] && bounds [1] < streetBounds [1] + streetBounds [3]) || (streetBounds [1] > bounds [1] && streetBounds [1] < bounds [1] + bounds [3]);
                        } else {
                            isOnSameColumn = (bounds [0] > streetBounds [0] && bounds[0] < streetBounds [0] + streetBounds [2]) || (streetBounds[0] > bounds[0] && streetBounds[0] < bounds[0] + bounds[2]);
                        }
                        if (isOnSameColumn) {
                            bool isUnreachable;
                            int horizontalUnreachableDistance = 1;
                            int verticalUnreachableDistance = 1;
                            if (routedStreet.horizontal ()) {
                                // Parallel streets in the same band must leave more than one free
                                // cell between them. Example: an existing horizontal street at x 0
                                // with width 4 ends at 4; a preview starting at x 5 gives 5 - 1 <=
                                // 4 and is rejected, while x 6 is accepted.
                                isUnreachable = (bounds [0] > streetBounds [0] && bounds[0] - horizontalUnreachableDistance <= streetBounds[0] + streetBounds[2]) || (bounds [0] < streetBounds [0] && !(streetBounds [0] - horizontalUnreachableDistance > bounds [0] + bounds [2]));
                            } else {
                                isUnreachable = (bounds [1] > streetBounds [1] && bounds [1] - verticalUnreachableDistance <= streetBounds [1] + streetBounds [3]) || (bounds [1] < streetBounds [1] && !(streetBounds [1] - verticalUnreachableDistance > bounds [1] + bounds [3]));
                            }
                            if (isUnreachable) {
                                return false;
                            }
                        }
                    }
                } else {
                    // Without a preview, a plain rectangle overlap test in which touching edges
                    // also count as overlapping.
                    bool isOnSameRow = (bounds[1] >= streetBounds [1] && bounds [1] <= streetBounds [1] + streetBounds [3]) || (streetBounds [1] >= bounds [1] && !( streetBounds [1] > bounds [1] + bounds [3]));
                    bool isOnSameColumn = (bounds[0] >= streetBounds[0] && bounds[0] <= streetBounds[0] + streetBounds[2]) || (streetBounds[0] >= bounds[0] && !(streetBounds[0] > bounds[0] + bounds[2]));
                    if (isOnSameRow) {
                        if (isOnSameColumn) {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Redraws only when the grid's cell size has changed since the last redraw, so a steady grid
    /// costs nothing per frame.
    /// </summary>
    private void UpdateCursorSize() {
        this.cellSize.x = this.cellSize.y = grid.cellSize;
        if (this.lastGridSize != this.cellSize.x) {
            this.lastGridSize = this.cellSize.x;
            this.RedrawCursor ();
        }
    }

    /// <summary>
    /// Lines are frozen while the left button is held. Otherwise each spans 1000 world units either
    /// side of the cursor centre, and its thickness is the cursor's width or height in cells.
    /// </summary>
    private void UpdatePositionLines() {
        if (Input.GetMouseButton (0)) {
            return;
        }
        int[] cursorBounds = this.getCursorBounds ();
        float width = (float)cursorBounds [2];
        float height = (float)cursorBounds [3];
        if (this.verticalLine != null) {
            this.verticalLine.SetPosition (0, new Vector3 (this.currentCursorPosition.x, -1000, 0));
            this.verticalLine.SetPosition (1, new Vector3 (this.currentCursorPosition.x, 1000, 0));
            this.verticalLine.SetWidth (width, width);
        }
        if (this.horizontalLine != null) {
            this.horizontalLine.SetPosition (0, new Vector3 (-1000, this.currentCursorPosition.y, 0));
            this.horizontalLine.SetPosition (1, new Vector3 (1000, this.currentCursorPosition.y, 0));
            this.horizontalLine.SetWidth (height, height);
        }
    }

    /// <summary>
    /// Rebuilds the line mesh centred on the transform, then recomputes the snap offsets and clamp
    /// bounds from the current size. It therefore must run after width, height or cellSize change,
    /// before the next position update.
    /// </summary>
    public void RedrawCursor () {
        this.gridMesh.Clear ();
        // The mesh uses width + 1 vertical and height + 1 horizontal line pairs, two vertices
        // each; for a 1 by 1 cursor that is 8 vertices.
        Vector3[] verts = new Vector3 [(this.width + this.height + 2)*2];
        int[] ind = new int [(this.width + this.height + 4)*2];
        Color[] colors = new Color [verts.Length];
        Vector2[] uv = new Vector2 [verts.Length];

        Vector2 center = new Vector2 (0, 0);
        float left = center.x - this.width / 2f * this.cellSize.x;
        float right = center.x + this.width / 2f * this.cellSize.x;
        float bottom = center.y - this.height / 2f * this.cellSize.y;
        float top = center.y + this.height / 2f * this.cellSize.y;

        int index = 0;
        // Vertical lines, from the right edge at x = width/2 cells stepping one cell left per pair
        // to -width/2; each pair spans bottom to top.
        for (int i = 0; i < (2 * this.width +2); i += 2) {
            verts [index++] = new Vector3 (center.x + (this.width - i) / 2f * this.cellSize.x, bottom, 0);
            verts [index++] = new Vector3 (center.x + (this.width - i) / 2f * this.cellSize.x, top, 0);
        }

        // Horizontal pairs start at vertex 2 * width, overwriting nothing because the first loop
        // stopped there; the k-th pair lies at y = (height - 2 - 2k) / 2 cells and runs left to
        // right.
        for (int i = 2 * this.width ; i < verts.Length - 2; i += 2) {
            verts [index++] = new Vector3 (left, center.y + (this.height - (i - 2 * this.width + 2)) / 2f * this.cellSize.y, 0f);
            verts [index++] = new Vector3 (right, center.y + (this.height - (i - 2 * this.width + 2)) / 2f * this.cellSize.y, 0f);
        }

        index = 0;
        for (int i = 0; i < (2 * this.width + 2); i++) {
            ind [index ++] = i;
        }
        // Joining vertex 0 with vertex 2 * width links the bottom ends of the rightmost and
        // leftmost vertical lines, giving the bottom edge; the pair of indices after the next loop
        // does the same for the top edge.
        ind [index++] = 0;
        ind [index ++] = (2 * this.width);
        for (int i = 2 * this.width; i < verts.Length - 2; i ++) {
            ind [index ++] = i;
        }
        ind [index++] = 1;
        ind [index ++] = (2 * this.width + 1);

        for (int i = 0; i < verts.Length; i++) {
            colors [i] = this.color;
        }

        for (int i = 0; i < uv.Length; i++) {
            uv [i] = new Vector2 (verts [i].x, verts [i].z);
        }

        this.gridMesh.vertices = verts;
        this.gridMesh.SetIndices (ind, MeshTopology.Lines, 0);
        this.gridMesh.colors = colors;
        this.gridMesh.uv = uv;
        this.gridMesh.RecalculateBounds ();

        // Parity picks the snapping: an odd width gives an x offset of half a cell and an even
        // width a full cell. Example with cell size 1 and width 1: mouse x 2.3 becomes 2.8, rounds
        // to 3, and offsetGridPosition brings it to 2.5, a cell centre. With width 2 it gives 3.3,
        // rounds to 3 and lands on 2, a grid line.
        this.offsetMousePosition = new Vector2 (((this.width + 1) % 2) * (this.cellSize.x / 2f) + this.cellSize.x / 2f, -((this.height + 1) % 2) * (this.cellSize.y / 2f) - this.cellSize.y / 2f);
        this.offsetGridPosition = new Vector2 (-((this.width + 1) % 2) * (this.cellSize.x / 2f) - this.cellSize.x / 2f, ((this.height + 1) % 2) * (this.cellSize.y / 2f) + this.cellSize.y / 2f);

        // Each limit is half the grid extent minus half the cursor extent, keeping the whole
        // cursor inside. Example: a grid 10 cells high, cell size 1 and height 1 give a maximum y
        // of 5 - 0.5 = 4.5.
        this.gridBounds [0] = this.grid.height / 2f * this.grid.cellSize - this.height / 2f * this.cellSize.y;
        this.gridBounds [1] = -this.grid.height / 2f * this.grid.cellSize + this.height / 2f * this.cellSize.y;
        this.gridBounds [2] = -this.grid.width / 2f * this.grid.cellSize + this.width / 2f * this.cellSize.x;
        this.gridBounds [3] = this.grid.width / 2f * this.grid.cellSize - this.width / 2f * this.cellSize.x;
    }

    /// <summary>
    /// A press starts a drag only while the main camera's Fixed2DCamera reports Moveable. It stores
    /// the anchor, pins the distance tooltip open with a hideAfter of -1, and, with a street
    /// selected, records the start bounds that enable streetDrawing.
    /// </summary>
    private void checkMouseButtonDownEvent () {
        if (Input.GetMouseButtonDown (0)) {
            if (Camera.main.GetComponent<Fixed2DCamera> ().Moveable) {
                this.magneticPos [0] = this.transform.position.x;
                this.magneticPos [1] = this.transform.position.y;
                if (this.distanceShower != null) {
                    this.distanceShower.hideAfter = -1f;
                    this.distanceShower.ShowToolTip ();
                    this.distancePoint = this.transform.position;
                }
                this.mouseCanDrag = true;
                if (this.currentStreet != null) {
                    this.cursorDragStartBounds = this.getCursorBounds ();
                    // Setting the last position to -1 makes the first drag frame see a changed
                    // cell, so the preview is created at once.
                    this.oldPos [0] = -1;
                    this.oldPos [1] = -1;
                }
            }
        }
    }

    /// <summary>
    /// Ends a drag. Clearing cursorDragStartBounds first stops streetDrawing. The preview is
    /// inserted when allowed, otherwise destroyed, and dropped either way so the next drag builds a
    /// new one.
    /// </summary>
    private void checkMouseButtonUpEvent () {
        if (Input.GetMouseButtonUp (0)) {
            if (this.mouseCanDrag) {
                this.cursorDragStartBounds = null;
                this.mouseCanDrag = false;
                if (this.distanceShower != null) {
                    this.distanceShower.HideToolTip ();
                }
                if (this.previewStreet != null) {
                    if (this.IsOnAllowedPosition ()) {
                        // The undo snapshot is taken before the insert so that undo returns to the
                        // network without this street; the repository then receives the updated
                        // element list and crossing fillers are refreshed.
                        FindObjectOfType<EditorModeManager> ().SaveUndoState ();
                        this.streetManager.insertStreetPart (this.previewStreet);
                        this.repository.getCurrentGridState ().RouteElements = this.streetManager.RouteElements;
                        this.grid.GetComponent<CrossingFiller> ().UpdateFillers ();
                    } else {
                        this.previewStreet.destroy ();
                    }
                    this.previewStreet = null;
                }
                if (this.delete) {
                    int[] bounds = new int[4];
                    // Converts the stretched delete cursor back to cell bounds. The rectangle size
                    // in cells is the absolute ratio of cellSize to startingCellSize, and its left
                    // cell is the grid's half width plus the rounded-up centre minus half that
                    // size rounded up. Example: grid width 10, centre x 2.5 and 3 cells give 5 + 3
                    // - 2 = 6.
                    bounds [0] = (int)(this.grid.width / 2f + Mathf.Ceil (this.currentCursorPosition.x) - Mathf.Ceil (Mathf.Abs (this.cellSize.x/this.startingCellSize.x) / 2f));
                    bounds [1] = (int)(this.grid.height / 2f + Mathf.Ceil (this.currentCursorPosition.y) - Mathf.Ceil (Mathf.Abs (this.cellSize.y/this.startingCellSize.y) / 2f));
                    bounds [2] = (int)Mathf.Abs (this.cellSize.x/this.startingCellSize.x);
                    bounds [3] = (int)Mathf.Abs (this.cellSize.y/this.startingCellSize.y);
                    this.deleteStreets (bounds);
                    // After the delete the cursor shrinks back to a single starting cell and is
                    // re-snapped at once, without waiting for the next frame.
                    this.cellSize = this.startingCellSize;
                    this.buildCursor ();
                    this.setCurrentCursorPosition ();
                }
            }
        }

        // Runs on every release, dragging or not, so a red warning colour never outlives the
        // button press.
        if (Input.GetMouseButtonUp (0)) {
            this.color = Color.white;
            this.RedrawCursor ();
        }
    }

    /// <summary>
    /// CurrentStreet is cleared first because its setter resets Delete to false and the size to 1
    /// by 1; setting Delete afterwards keeps delete mode on.
    /// </summary>
    public void SetDeleteMode () {
        this.CurrentStreet = null;
        this.Delete = true;
    }

    /// <summary>
    /// Snapshots for undo before deleting, then pushes the new element list to the repository and
    /// refreshes the crossing fillers, in the same order as an insert.
    /// </summary>
    private void deleteStreets (int[] cursorBounds) {
        FindObjectOfType<EditorModeManager> ().SaveUndoState ();
        this.streetManager.deleteInBounds (cursorBounds);
        this.repository.getCurrentGridState ().RouteElements = this.streetManager.RouteElements;
        this.grid.GetComponent<CrossingFiller> ().UpdateFillers ();
    }

    /// <summary>
    /// Runs every frame of a street drag. It shows the rounded world distance from the press point,
    /// recolours the cursor only when the allowed state flips to avoid rebuilding the mesh each
    /// frame, and resizes the preview when the cursor enters a new cell.
    /// </summary>
    private void streetDrawing() {
        if (this.cursorDragStartBounds != null) {
            if (this.distanceShower != null) {
                this.distanceShower.SetText (Mathf.RoundToInt (Vector3.Distance (this.distancePoint, this.transform.position)) + " M");
            }
            int[] bounds = this.getCursorBounds ();
            if (this.IsOnAllowedPosition ()) {
                if (this.color != Color.white) {
                    this.color = Color.white;
                    this.RedrawCursor ();
                }
            } else {
                if (this.color != Color.red) {
                    this.color = Color.red;
                    this.RedrawCursor ();
                }
            }

            if (bounds [0] != this.oldPos[0] || bounds [1] != this.oldPos [1]) {
                int[] previewBounds = new int[4];
                Direction previewDirection;
                // The axis with the larger cell change wins; equal changes fall to vertical.
                // Example: start x 4, current x 7, width 2 gives a horizontal preview at x 4 that
                // is 3 + 2 = 5 cells long, while y stays at the start row.
                if (Mathf.Abs (bounds [0] - this.cursorDragStartBounds [0]) > Mathf.Abs (bounds [1] - this.cursorDragStartBounds [1])) {
                    previewBounds[0] = Mathf.Min (this.cursorDragStartBounds[0], bounds[0]);
                    previewBounds[1] = this.cursorDragStartBounds [1];
                    previewBounds[2] = Mathf.Abs (this.cursorDragStartBounds [0] - bounds[0]) + this.width;
                    previewBounds[3] = this.height;
                    if (bounds [0] > this.cursorDragStartBounds [0]) {
                        previewDirection = Direction.Left;
                    } else {
                        previewDirection = Direction.Right;
                    }
                    this.horizontalMove = true;
                } else {
                    previewBounds[0] = this.cursorDragStartBounds[0];
                    previewBounds[1] = Mathf.Min (this.cursorDragStartBounds [1], bounds [1]);
                    previewBounds[2] = this.width;
                    previewBounds[3] = Mathf.Abs (this.cursorDragStartBounds [1] - bounds [1]) + this.height;
                    if (bounds [1] > this.cursorDragStartBounds [1]) {
                        previewDirection = Direction.Up;
                    } else {
                        previewDirection = Direction.Down;
                    }
                    this.horizontalMove = false;
                }
                // The preview is built once per drag from the selected street's settings and
                // afterwards only moved and resized through update.
                if (this.previewStreet == null) {
                    this.previewStreet = new StreetPart(previewBounds, previewDirection, this.currentStreet.streetObjectID, this.currentStreet.length, this.currentStreet.width, this.grid.height, this.grid.width);
                }
                this.previewStreet.update (previewBounds, previewDirection);
                this.oldPos[0] = bounds [0];
                this.oldPos [1] = bounds [1];  
            }
        }
    }
    /// <summary>
    /// Returns the repository's state when it has one. Otherwise it builds a road network from the
    /// street manager, adding each street part together with its lower and upper crossings. A
    /// crossing already in the list gets the part attached to that stored entry, with false for the
    /// lower end and true for the upper end. Standalone crossings are copied in if not already
    /// present. The remaining collections are taken from the repository state when one exists.
    /// </summary>
    public GridState getCurrentGridState () {
        GridState repositoryGridState = GameObject.Find (GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository> ().getCurrentGridState ();
        if (repositoryGridState != null) {
            return repositoryGridState;
        }
        List<RouteElement> roadNetwork = new List<RouteElement> ();
        foreach (RouteElement routeElement in this.streetManager.RouteElements) {
            if (routeElement is StreetPart) {
                StreetPart streetPart = routeElement as StreetPart;
                StreetPart newStreetPart = streetPart;
                newStreetPart.Lower = streetPart.Lower;
                newStreetPart.Upper = streetPart.Upper;
                if (newStreetPart.Lower != null) {
                    if (roadNetwork.Contains (newStreetPart.Lower)) {
                        Crossing existingCrossing = roadNetwork [roadNetwork.IndexOf (newStreetPart.Lower)] as Crossing;
                        existingCrossing.addStreetPart (newStreetPart, false);
                    } else {
                        Crossing crossing = newStreetPart.Lower;
                        crossing.addStreetPart (newStreetPart, false);
                        roadNetwork.Add (crossing);
                    }
                }
                if (newStreetPart.Upper != null) {
                    if (roadNetwork.Contains (newStreetPart.Upper)) {
                        Crossing existingCrossing = roadNetwork [roadNetwork.IndexOf (newStreetPart.Upper)] as Crossing;
                        existingCrossing.addStreetPart(newStreetPart, true);
                    } else {
                        Crossing crossing = newStreetPart.Upper;
                        crossing.addStreetPart (newStreetPart, true);
                        roadNetwork.Add (crossing);
                    }
                }
                roadNetwork.Add (newStreetPart);
            } else {
                Crossing crossing = routeElement as Crossing;
                if (!roadNetwork.Contains (crossing)) {
                    Crossing newCrossing = crossing.copy () as Crossing;
                    roadNetwork.Add (newCrossing);
                }
            }
        }
        GridState gridState = new GridState (roadNetwork);
        GridState repositoryState = GameObject.Find (GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository> ().getCurrentGridState ();
        if (repositoryState != null) {
            gridState.TrafficSigns = repositoryState.TrafficSigns;
            gridState.Edges = repositoryState.Edges;
            gridState.CrossingEdges = repositoryState.CrossingEdges;
            gridState.CrossingFillers = repositoryState.CrossingFillers;
            gridState.ZebraCrossings = repositoryState.ZebraCrossings;
            gridState.Buildings = repositoryState.Buildings;
        }

        return gridState;
    }
    /// <summary>
    /// Snaps the mouse to the grid with the current offsets and clamps it to gridBounds. Outside a
    /// drag the transform simply follows. In a street drag one axis stays on the anchor, and in
    /// delete mode the one-cell mesh is stretched between anchor and mouse. Finally it decides
    /// whether the pointer is over the grid.
    /// </summary>
    private void setCurrentCursorPosition() {
        this.currentCursorPosition = new Vector3 (Mathf.Round ((Camera.main.ScreenToWorldPoint (Input.mousePosition).x + this.offsetMousePosition.x) / this.cellSize.x) * this.cellSize.x + this.offsetGridPosition.x , Mathf.Round ((Camera.main.ScreenToWorldPoint (Input.mousePosition).y + this.offsetMousePosition.y) / this.cellSize.y) * this.cellSize.y + this.offsetGridPosition.y, 0.1f);
        if (this.currentCursorPosition.y > this.gridBounds [0]) { this.currentCursorPosition.y = this.gridBounds[0]; }
        if (this.currentCursorPosition.y < this.gridBounds [1]) { this.currentCursorPosition.y = this.gridBounds[1]; }
        if (this.currentCursorPosition.x < this.gridBounds [2]) { this.currentCursorPosition.x = this.gridBounds[2]; }
        if (this.currentCursorPosition.x > this.gridBounds [3]) { this.currentCursorPosition.x = this.gridBounds[3]; }
        if (this.mouseCanDrag) {
            if (this.currentStreet != null) {
                // horizontalMove is set by streetDrawing later in the same frame, so the axis lock
                // here uses the direction chosen on the previous frame.
                if (horizontalMove) {
                    this.transform.position = new Vector3 (this.currentCursorPosition.x, this.magneticPos [1], 0.1f);
                } else {
                    this.transform.position = new Vector3 (this.magneticPos [0], this.currentCursorPosition.y, 0.1f);
                }
            } else if (this.delete) {
                // Delete mode snaps in starting-cell units regardless of the current stretched
                // cellSize, so the mouse position is re-snapped and re-clamped with those units
                // first.
                this.offsetMousePosition = new Vector2 (this.startingCellSize.x / 2f, -this.startingCellSize.y / 2f);
                this.offsetGridPosition = new Vector2 (-this.startingCellSize.x / 2f, this.startingCellSize.y / 2f);
                this.currentCursorPosition = new Vector3 (Mathf.Round ((Camera.main.ScreenToWorldPoint (Input.mousePosition).x + this.offsetMousePosition.x) / this.startingCellSize.x) * this.startingCellSize.x + this.offsetGridPosition.x , Mathf.Round ((Camera.main.ScreenToWorldPoint (Input.mousePosition).y + this.offsetMousePosition.y) / this.startingCellSize.y) * this.startingCellSize.y + this.offsetGridPosition.y, 0.1f);
                this.gridBounds [0] = this.grid.height / 2f * this.grid.cellSize - this.height / 2f * this.startingCellSize.y;
                this.gridBounds [1] = -this.grid.height / 2f * this.grid.cellSize + this.height / 2f * this.startingCellSize.y;
                this.gridBounds [2] = -this.grid.width / 2f * this.grid.cellSize + this.width / 2f * this.startingCellSize.x;
                this.gridBounds [3] = this.grid.width / 2f * this.grid.cellSize - this.width / 2f * this.startingCellSize.x;
                if (this.currentCursorPosition.y > this.gridBounds [0]) { this.currentCursorPosition.y = this.gridBounds[0]; }
                if (this.currentCursorPosition.y < this.gridBounds [1]) { this.currentCursorPosition.y = this.gridBounds[1]; }
                if (this.currentCursorPosition.x < this.gridBounds [2]) { this.currentCursorPosition.x = this.gridBounds[2]; }
                if (this.currentCursorPosition.x > this.gridBounds [3]) { this.currentCursorPosition.x = this.gridBounds[3]; }

                Vector2 prevSize = this.cellSize;
                // The stretched size is the signed distance from the anchor plus one cell.
                // Example: with cells of 1, anchor x 2.5 and cursor x 4.5 give 3; a cursor at x
                // 0.5 gives -3, and the negative value mirrors the rectangle toward the anchor
                // side.
                if (this.currentCursorPosition.x - this.magneticPos[0] != 0) {
                    float signX = (this.currentCursorPosition.x - this.magneticPos [0]) / Mathf.Abs (this.currentCursorPosition.x - this.magneticPos [0]);
                    prevSize = new Vector2 ((Mathf.Abs (this.currentCursorPosition.x - this.magneticPos [0]) + this.startingCellSize.x) * signX, prevSize.y);
                } else {
                    prevSize = new Vector2 (this.startingCellSize.x, prevSize.y);
                }
                if (this.currentCursorPosition.y - this.magneticPos[1] != 0) {
                    float signY = (this.currentCursorPosition.y - this.magneticPos [1]) / Mathf.Abs (this.currentCursorPosition.y - this.magneticPos [1]);
                    prevSize = new Vector2(prevSize.x,(Mathf.Abs (this.currentCursorPosition.y - this.magneticPos [1]) + this.startingCellSize.y) * signY);
                } else {
                    prevSize = new Vector2(prevSize.x,this.startingCellSize.y);
                }


                // The mesh is rebuilt only when the stretched size actually changed.
                if (prevSize.x != this.cellSize.x || prevSize.y != this.cellSize.y) {
                    this.cellSize = prevSize;
                    this.buildCursor ();
                }

                this.offsetMousePosition = new Vector2 (this.startingCellSize.x / 2f + ((this.cellSize.x / Mathf.Abs (this.cellSize.x)) - 1) / 2f * this.startingCellSize.x, this.startingCellSize.y / 2f + ((this.cellSize.y / Mathf.Abs (this.cellSize.y)) - 1) / 2f * this.startingCellSize.y);
                // Shifting the snapped point back by half the signed size puts the transform at
                // the middle of the rectangle, since the mesh is drawn centred on it.
                this.offsetGridPosition = new Vector2 (-this.cellSize.x / 2f, -this.cellSize.y / 2f);
                this.currentCursorPosition = new Vector3 (Mathf.Round ((Camera.main.ScreenToWorldPoint (Input.mousePosition).x + this.offsetMousePosition.x) / this.startingCellSize.x) * this.startingCellSize.x + this.offsetGridPosition.x , Mathf.Round ((Camera.main.ScreenToWorldPoint (Input.mousePosition).y + this.offsetMousePosition.y) / this.startingCellSize.y) * this.startingCellSize.y + this.offsetGridPosition.y, 0.1f);
                this.gridBounds [0] = this.grid.height / 2f * this.grid.cellSize - this.height / 2f * this.cellSize.y;
                this.gridBounds [1] = -this.grid.height / 2f * this.grid.cellSize - this.height / 2f * this.cellSize.y;
                // When the height is back to one starting cell, the lower limit is raised by a
                // cell, which gives the same limit RedrawCursor uses for a single cell.
                if (this.cellSize.y > this.startingCellSize.y - 0.001f && this.cellSize.y < this.startingCellSize.y + 0.001f) {
                    this.gridBounds [1] += this.startingCellSize.y;
                }
                this.gridBounds [2] = -this.grid.width / 2f * this.grid.cellSize - this.width / 2f * this.cellSize.x;
                if (this.cellSize.x > this.startingCellSize.x - 0.001f && this.cellSize.x < this.startingCellSize.x + 0.001f) {
                    this.gridBounds [2] += this.startingCellSize.x;
                }
                this.gridBounds [3] = this.grid.width / 2f * this.grid.cellSize - this.width / 2f * this.cellSize.x;
                if (this.currentCursorPosition.y > this.gridBounds [0]) { this.currentCursorPosition.y = this.gridBounds[0]; }
                if (this.currentCursorPosition.y < this.gridBounds [1]) { this.currentCursorPosition.y = this.gridBounds[1]; }
                if (this.currentCursorPosition.x < this.gridBounds [2]) { this.currentCursorPosition.x = this.gridBounds[2]; }
                if (this.currentCursorPosition.x > this.gridBounds [3]) { this.currentCursorPosition.x = this.gridBounds[3]; }
                this.transform.position = this.currentCursorPosition;
            }
        } else {
            this.transform.position = this.currentCursorPosition;
        }

		RaycastHit hit;
		// The pointer counts as off the grid when a ray from GUICam hits an object on layer 10, or
		// a ray from gridCam hits anything; a null camera skips its test. The cursor is hidden
		// while off the grid, and Update then ignores clicks.
		this.onGrid = (GUICam == null || (!(Physics.Raycast(this.GUICam.ScreenPointToRay(Input.mousePosition), out hit) && hit.transform.gameObject.layer == 10))) && (gridCam == null || !Physics.Raycast(this.gridCam.ScreenPointToRay(Input.mousePosition), out hit));
		GetComponent<Renderer> ().enabled = this.onGrid;
    }

    /// <summary>
    /// Converts the cursor centre back to grid cell coordinates: it removes the snap offset,
    /// divides by the cell size, and shifts by half the grid using integer division. Example: grid
    /// width 10, width 1, cell size 1 and x 0.5 give 1 + 5 - 0 - 1 = 5. Casting truncates toward
    /// zero.
    /// </summary>
    private int[] getCursorBounds() {
        Vector2 pos = new Vector2 (this.currentCursorPosition.x, this.currentCursorPosition.y);
        pos -= this.offsetGridPosition;
        pos.x = pos.x / this.cellSize.x;
        pos.y = pos.y / this.cellSize.y;
        pos += new Vector2 (this.grid.width / 2 - this.width / 2 - 1, this.grid.height / 2 - (this.height-1) / 2);
        return new int[] {(int)pos.x, (int)pos.y , this.width, this.height};
    }

    public Street CurrentStreet {
        get {
            return this.currentStreet;
        }
        // Selecting a street always leaves delete mode and makes the cursor a square of the
        // street's Width in cells; null returns it to 1 by 1. The mesh is rebuilt so the offsets
        // and bounds match the new size.
        set {
            this.currentStreet = value;
            this.Delete = false;
            if (this.currentStreet != null) {
                this.width = this.currentStreet.Width;
                this.height = this.currentStreet.Width;
            } else {
                this.width = 1;
                this.height = 1;
            }
            this.buildCursor ();
        }
    }

    public TrafficSign CurrentTrafficSign {
        get {
            return this.currentTrafficSign;
        }
        // A traffic sign always uses a 1 by 1 cursor. Unlike CurrentStreet, this setter leaves the
        // delete flag and the selected street unchanged.
        set {
            this.currentTrafficSign = value;
            this.width = 1;
            this.height = 1;
            this.buildCursor ();
        }
    }

    public bool Delete {
        get {
            return this.delete;
        }
        set {
            this.delete = value;
        }
    }

    /// <summary>
    /// Writable from outside so other code can end or block a drag. checkMouseButtonUpEvent only
    /// completes a drag while this is true.
    /// </summary>
    public bool MouseCanDrag {
        get {
            return this.mouseCanDrag;
        }
        set {
            this.mouseCanDrag = value;
        }
    }

    public Vector3 GetCurrentCursorPosition () {
        return this.currentCursorPosition;
    }
}
