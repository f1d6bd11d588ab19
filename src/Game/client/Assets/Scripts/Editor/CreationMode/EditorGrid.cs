/*
 * Draws a grid of width by height cells as a line mesh centred on the object at z = -1. Start adds
 * the mesh filter and renderer and builds the mesh once. Update rebuilds it only when cellSize
 * changes, and each rebuild reads width, height, color and cellSize afresh.
 */
using UnityEngine;

public class EditorGrid : MonoBehaviour {

    public int width = 1;
    public int height = 1;
    public float cellSize = 1f;
    public Material material;
    public Color color;
    private float lastCellSize;
    private Mesh gridMesh;
    // Use this for initialization
    void Start () {
        this.gridMesh = new Mesh ();
        this.lastCellSize = this.cellSize;
        MeshFilter gridMeshFilter = (MeshFilter)this.gameObject.AddComponent(typeof(MeshFilter));
        gridMeshFilter.mesh = this.gridMesh;
        MeshRenderer meshRenderer = (MeshRenderer)this.gameObject.AddComponent (typeof(MeshRenderer));
        meshRenderer.material = this.material;
        meshRenderer.castShadows = false;
        meshRenderer.receiveShadows = false;
        this.RedrawGridMesh();
    }

    // Update is called once per frame
    void Update () {
        if (this.cellSize != this.lastCellSize) {
            this.lastCellSize = this.cellSize;
            this.RedrawGridMesh ();
        }
    }

    private void RedrawGridMesh () {
        this.gridMesh.Clear ();
        // Two end points for each of the width+1 vertical and height+1 horizontal lines, so width
        // 2 and height 1 give 10 vertices.
        Vector3[] verts = new Vector3 [(this.width + this.height + 2)*2];
        // Four more entries than vertices, filled exactly by the two extra index pairs that join
        // the ends of the first and last vertical lines.
        int[] ind = new int [(this.width + this.height + 4)*2];
        Color[] colors = new Color [verts.Length];
        Vector2[] uv = new Vector2 [verts.Length];

        float left = - this.width / 2f * this.cellSize;
        float right =  this.width / 2f * this.cellSize;
        float bottom = - this.height / 2f * this.cellSize;
        float top = this.height / 2f * this.cellSize;

        int index = 0;
        for (int i = 0; i < (2 * this.width +2); i += 2) {
            // Vertical lines run from right to left, so width 2 and cellSize 1 give x = 1, 0, -1.
            verts [index++] = new Vector3 ((this.width - i) / 2f * this.cellSize, bottom, -1);
            verts [index++] = new Vector3 ((this.width - i) / 2f * this.cellSize, top, -1);
        }

        for (int i = 2 * this.width ; i < verts.Length - 2; i += 2) {
            verts [index++] = new Vector3 (left, (this.height - (i - 2 * this.width + 2)) / 2f * this.cellSize, -1);
            verts [index++] = new Vector3 (right, (this.height - (i - 2 * this.width + 2)) / 2f * this.cellSize, -1);
        }

        index = 0;
        for (int i = 0; i < (2 * this.width + 2); i++) {
            ind [index ++] = i;
        }
        // Joins the bottom ends of the first and last vertical lines, forming the bottom edge.
        ind [index++] = 0;
        ind [index ++] = (2 * this.width);
        for (int i = 2 * this.width; i < verts.Length - 2; i ++) {
            ind [index ++] = i;
        }
        // Joins their top ends, forming the top edge.
        ind [index++] = 1;
        ind [index ++] = (2 * this.width + 1);

        for (int i = 0; i < verts.Length; i++) {
            colors [i] = this.color;
        }

        for (int i = 0; i < uv.Length; i++) {
            uv [i] = new Vector2 (verts [i].x, verts [i].z);
        }

        this.gridMesh.vertices = verts;
        // Line topology reads the indices in pairs, one segment per pair.
        this.gridMesh.SetIndices (ind, MeshTopology.Lines, 0);

        this.gridMesh.colors = colors;
        this.gridMesh.uv = uv;
        this.gridMesh.RecalculateBounds ();
    }
}
