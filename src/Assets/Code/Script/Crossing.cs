using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// This RouteElement represents a crossing of one or more streets.
/// </summary>
public class Crossing : RouteElement
{
    
    // positions of different sides of the edges
    static int LEFT = 1, TOP = 2, BOTTOM = 3, RIGHT;

    private GameObject crossingDrawObject;
    private int gridHeight;
    private int gridWidth;
    private GameObject sidewalkPrefab;
    private GameObject crossingPathPrefab;
    private GameObject grid;
    private List<StreetPart> streetParts = new List<StreetPart>();
    private List<GameObject> sidewalkObjects = new List<GameObject>();

    // needed for reflection in file i/o
    public Crossing()
    {
    }

    /// <summary>
    /// Initializes the crossing with the specified bounds. The parameters are needed to set the unity material properly.
    /// </summary>
    /// <param name="bounds">the bounds</param>
    /// <param name="gridHeight">the height of the grid</param>
    /// <param name="gridWidth">the width of the grid</param>
    public Crossing(int[] bounds, int gridHeight, int gridWidth)
    {
        this.Bounds = bounds;
        this.gridHeight = gridHeight;
        this.gridWidth = gridWidth;
        // The street repository and an object named "Grid" must already exist in the scene,
        // otherwise this constructor fails. The parameterless constructor leaves the prefabs and
        // grid unset.
        sidewalkPrefab = GameObject.Find(StreetRepository.STREET_REPOSITORY_NAME).GetComponent<StreetRepository>().sidewalkEdgePrefab;
        crossingPathPrefab = GameObject.Find(StreetRepository.STREET_REPOSITORY_NAME).GetComponent<StreetRepository>().crossingPathPrefab;
        grid = GameObject.Find("Grid");
    }

    /// <summary>
    /// Adds the specified street part to this crossing and updates the starting or ending position of the street part.
    /// </summary>
    /// <param name="streetPart">the street part</param>
    /// <param name="upper">true, if this crossing is the end node of the street part</param>
    public void addStreetPart(StreetPart streetPart, bool upper)
    {
        // Parts with zero width or height are ignored, and so are parts already attached, so the
        // same part is never added twice.
        if (streetPart.Bounds[2] == 0 || streetPart.Bounds[3] == 0 || streetParts.Contains(streetPart))
        {
            return;
        }
        // update the end/starting node of this street part
        if (upper)
        {
            streetPart.Upper = this;
        }
        else
        {
            streetPart.Lower = this;
        }
        // add to list of all attached street parts
        streetParts.Add(streetPart);
    }

    /// <summary>
    /// Removes the specified part from this crossing without updating the street part.
    /// </summary>
    /// <param name="streetPart">the street part</param>
    public void removeStreetPart(StreetPart streetPart)
    {
        // Upper and Lower on the part are left pointing at this crossing, and the caller must
        // reset them.
        streetParts.Remove(streetPart);
    }

    /// <summary>
    /// Adds all street parts from the specified crossing to this crossing and updates the street parts.
    /// </summary>
    /// <param name="c">the crossing</param>
    public void addStreetPartsFrom(Crossing c)
    {
        foreach (StreetPart part in c.StreetParts )
        {
            // Only parts still linked to c are moved. A part whose Upper and Lower are both c is
            // attached as upper only.
            if (part.Upper == c)
            {
                this.addStreetPart(part, true);
            }
            else if (part.Lower == c)
            {
                this.addStreetPart(part, false);
            }
        }
    }

    /// <summary>
    /// Excluded from XML serialization.
    /// </summary>
    [XmlIgnore]
    public List<StreetPart> StreetParts
    {
        get { return streetParts; }
    }

    /// <summary>
    /// Updates the crossing. it has to be called after modifying the crossing somehow.
    /// </summary>
    public override void update()
    {
        // The size must be updated first, because the mesh vertices, texture coordinates and
        // position are all derived from Bounds.
        updateSize();
        updateMesh();
    }

    /// <summary>
    /// Updates the size of this crossing.
    /// </summary>
    private void updateSize()
    {
        if (streetParts.Count == 0)
        {
            return;
        }
        int[] intersection = getInCrossingBounds(streetParts[0]);
        foreach (StreetPart part in streetParts)
        {
            intersection = StreetManagerUtil.getTotalIntersection(intersection, getInCrossingBounds(part));
        }
        // Each axis is overwritten only when the combined extent along it is positive. Otherwise
        // the previous bounds along that axis are kept.
        if (intersection[2] > 0)
        {
            Bounds[0] = intersection[0];
            Bounds[2] = intersection[2];
        }
        if (intersection[3] > 0)
        {
            Bounds[1] = intersection[1];
            Bounds[3] = intersection[3];
        }
    }

    /// <summary>
    /// Updates the mesh of this crossing.
    /// </summary>
    private void updateMesh()
    {
        Mesh mesh = getMesh();
        mesh.Clear();
        mesh.vertices = this.getVertices();
        mesh.uv = getTexCoords(0.25f);
        mesh.normals = getNormals();
        mesh.triangles = getTriangles();
        // The vertices are local to Bounds[0..1], so the object itself is moved there. The grid
        // offset uses integer division, so gridWidth 9 gives -4.
        crossingDrawObject.transform.position = new Vector3(-gridWidth / 2 + Bounds[0], -gridHeight / 2 + Bounds[1], -1f);
        crossingDrawObject.tag = "Street";
        crossingDrawObject.name = this.UniqueName;
    }

    public string UniqueName
    {
        get
        {
            return "CR" + Bounds[0] + "." + Bounds[1] + "." + Bounds[2] + "." + Bounds[3];
        }
    }

    public GameObject CrossingObject
    {
        get
        {
            return crossingDrawObject;
        }
    }

    /// <summary>
    /// Updates the edges (sidewalks) of this crossing. The sidewalks can be used to navigate on the outer border of this crossing.
    /// </summary>
    private void updateEdges()
    {
        int counter = 0;
        for (int i = 0; i < streetParts.Count; i++)
        {
            StreetPart part1 = streetParts[i];
            for (int j = i + 1; j < streetParts.Count; j++)
            {
                StreetPart part2 = streetParts[j];
                int[] crossingBounds1 = null;
                int[] crossingBounds2 = null;
                // ignore the pedestrian ways
                if (part1.StreetObject.lanes[0] == 0 && part2.StreetObject.lanes[0] == 0)
                {
                    crossingBounds1 = getInCrossingBounds(part1);
                    crossingBounds2 = getInCrossingBounds(part2);
                }
                // If either part has a non-zero lanes[0], its bounds stay null and getIntersection
                // returns all -1, so the zero check below fails and no edge is added for that
                // pair.
                int[] intersection = getIntersection(crossingBounds1, crossingBounds2);
                // if no intersection, then mount edges at the areas where they connect
                if (intersection[2] == 0 && intersection[3] == 0)
                {
                    int addedEdges = this.positionEdge(counter, crossingBounds1, crossingBounds2, intersection);
                    counter += addedEdges;
                }
            }
        }
        // now the connections are set
        // delete the remaining old TEMP sidewalks
        while (counter < sidewalkObjects.Count)
        {
            GameObject o = sidewalkObjects[sidewalkObjects.Count - 1];
            sidewalkObjects.Remove(o);
            GameObject.Destroy(o);
        }
    }

    /// <summary>
    /// Places the needed sidewalks on the correct sides.
    /// </summary>
    /// <param name="counter">the index of the first applicable sidewalk object</param>
    /// <param name="crossingBounds1">the first street part's bounds [xmin, ymin, width, height, side]</param>
    /// <param name="crossingBounds2">the second street part's bounds [xmin, ymin, width, height, side]</param>
    /// <param name="intersection">the intersection of the crossing of this two street parts [xu, yu, wu, hu]</param>
    private int positionEdge(int counter, int[] crossingBounds1, int[] crossingBounds2, int[] intersection)
    {
        // decide which sides to use
        float[] angles; // {angle, posx, posy, posx2, posy2}
        // Both parts enter from the same side, so two sidewalks are placed and the second is
        // turned a further 90 degrees. Different sides form one corner and get a single sidewalk.
        // The return value is how many pool slots were used, and the caller advances its counter
        // by it.
        if (crossingBounds1[4] == crossingBounds2[4])
        {
            angles = null;
            if (crossingBounds1[4] == TOP) // street part vertical and upper
            {
                angles = new float[] { 0, 1, 1, -1, 1 };
            }
            else if (crossingBounds1[4] == LEFT) // street part horizontal and upper
            {
                angles = new float[] { 270, 1, -1, 1, 1 };
            }
            else if (crossingBounds1[4] == BOTTOM) // street part vertical and lower
            {
                angles = new float[] { 180, -1, -1, 1, -1 };
            }
            else // street part horizontal and lower
            {
                angles = new float[] { 90, -1, 1, -1, -1 };
            }
            // mount prefabs
            this.mountEdge(counter, angles[0], angles[1], angles[2], intersection);
            this.mountEdge(counter + 1, angles[0] + 90, angles[3], angles[4], intersection);
            return 2;
        }
        else
        {
            angles = null;
            if ((crossingBounds1[4] == RIGHT && crossingBounds2[4] == TOP) || (crossingBounds1[4] == TOP && crossingBounds2[4] == RIGHT))
            { // upper left corner
                angles = new float[] { 90, -1, 1 };
            }
            else if ((crossingBounds1[4] == TOP && crossingBounds2[4] == LEFT) || (crossingBounds1[4] == LEFT && crossingBounds2[4] == TOP))
            { // upper right corner
                angles = new float[] { 0, 1, 1 };
            }
            else if ((crossingBounds1[4] == LEFT && crossingBounds2[4] == BOTTOM) || (crossingBounds1[4] == BOTTOM && crossingBounds2[4] == LEFT))
            { // lower right corner
                angles = new float[] { 270, 1, -1 };
            }
            else if ((crossingBounds1[4] == BOTTOM && crossingBounds2[4] == RIGHT) || (crossingBounds1[4] == RIGHT && crossingBounds2[4] == BOTTOM))
            { // lower left corner
                angles = new float[] { 180, -1, -1 };
            }
            else // no connection or invalid case
            {
                Debug.Log("This is not supposed to happen");
                return 0;
            }
            // mount prefabs
            this.mountEdge(counter, angles[0], angles[1], angles[2], intersection);
            return 1;
        }
    }

    /// <summary>
    /// Places the sidewalk object with the given index, creating it if needed.
    /// </summary>
    /// <param name="counter">the index of the sidewalk object</param>
    /// <param name="angle">the rotation around the z axis</param>
    /// <param name="posX">the x offset from the intersection</param>
    /// <param name="posY">the y offset from the intersection</param>
    /// <param name="intersection">the intersection [xmin, ymin, width, height]</param>
    private void mountEdge(int counter, float angle, float posX, float posY, int[] intersection)
    {
        // Sidewalk objects are pooled and reused by index. A new one is appended only when the
        // index reaches the end of the list, so callers must use indices 0, 1, 2 and so on without
        // gaps.
        if (counter >= sidewalkObjects.Count)
        {
            GameObject o = Object.Instantiate(sidewalkPrefab);
            o.transform.parent = grid.transform;
            sidewalkObjects.Add(o);
        }
        GameObject part = sidewalkObjects[counter];
        // The grid is centred on the origin, so grid cells are shifted by half the grid size,
        // using integer division. With gridWidth 9 and intersection[0] 3, the x position is 3 - 4
        // + posX.
        part.transform.position = new Vector3(intersection[0] - gridWidth / 2 + posX, intersection[1] - gridHeight / 2 + posY, -1f);
        // Sidewalks are rotated about the z axis only, because the street grid lies in the x/y
        // plane and is viewed along z.
        part.transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
    }

    /// <summary>
    /// Returns the intersection of the given bounds.
    /// </summary>
    /// <param name="e1">the first bounds [xmin, ymin, width , height]</param>
    /// <param name="e2">the second bounds [xmin, ymin, width , height]</param>
    /// <returns>the intersection [xmin, ymin, width , height]</returns>
    private int[] getIntersection(int[] e1, int[] e2)
    {
        if (e1 == null || e2 == null)
        {
            return new int[] { -1, -1, -1, -1 };
        }
        int x = Mathf.Max(e1[0], e2[0]);
        int y = Mathf.Max(e1[1], e2[1]);
        int width = Mathf.Min(e1[0] + e1[2], e2[0] + e2[2]) - x;
        int height = Mathf.Min(e1[1] + e1[3], e2[1] + e2[3]) - y;
        return new int[] { x, y, width, height };
    }

    /// <summary>
    /// Calculates the parts of the specified street part which are in the crossing
    /// </summary>
    /// <param name="part">the street part</param>
    /// <returns>the bounds of the crossed part of the street part</returns>
    private int[] getInCrossingBounds(StreetPart part)
    {
        // Returns a zero-thickness strip across the end of the part that touches this crossing,
        // plus the side the part enters from as a fifth element. For example, a horizontal part
        // {2,5,4,3} whose Upper is this crossing gives {6,5,0,3,LEFT}.
        if (part.horizontal())
        {
            if (part.Upper == this)
            {
                return new int[] { part.Bounds[0] + part.Bounds[2], part.Bounds[1], 0, part.Bounds[3], LEFT };
            }
            else
            {
                return new int[] { part.Bounds[0], part.Bounds[1], 0, part.Bounds[3], RIGHT };
            }
        }
        else
        {
            if (part.Upper == this)
            {
                return new int[] { part.Bounds[0], part.Bounds[1] + part.Bounds[3], part.Bounds[2], 0, TOP };
            }
            else
            {
                return new int[] { part.Bounds[0], part.Bounds[1], part.Bounds[2], 0, BOTTOM };
            }
        }
    }

    /// <summary>
    /// Returns the mesh object of this crossing.
    /// </summary>
    /// <returns>the mesh object</returns>
    private Mesh getMesh()
    {
        // The draw object is created lazily on the first mesh update, so CrossingObject is null
        // until update has run.
        if (crossingDrawObject == null)
        {
            crossingDrawObject = new GameObject("Crossing");
            crossingDrawObject.transform.parent = grid.transform;
            MeshRenderer renderer = crossingDrawObject.AddComponent<MeshRenderer>();
            renderer.material = GameObject.Find(StreetRepository.STREET_REPOSITORY_NAME).GetComponent<StreetRepository>().crossingMaterial;
        }
        MeshFilter meshFilter = crossingDrawObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = crossingDrawObject.AddComponent<MeshFilter>();
        }
        // In Unity, reading MeshFilter.mesh gives this object its own mesh instance, so editing it
        // does not affect other crossings.
        return meshFilter.mesh;
    }

    /// <summary>
    /// Returns the vertices used by the mesh object. 
    /// </summary>
    /// <returns>the vertices</returns>
    private Vector3[] getVertices()
    {
        Vector3[] vertices = new Vector3[4];
        // Two parallel parts with a gap between them are bridged by a quad spanning their facing
        // ends. Any other layout fills the rectangle of Bounds.
        if (this.isInterleavedConnection())
        {
            // getPoints returns each end's two corners in an order that makes the four vertices
            // fit the fixed triangles {0,1,2} and {0,2,3}.
            Vector3[] points1 = this.getPoints(streetParts[0]);
            Vector3[] points2 = this.getPoints(streetParts[1]);
            vertices[0] = points1[0];
            vertices[1] = points1[1];
            vertices[2] = points2[0];
            vertices[3] = points2[1];
        }
        else
        {
            // only one upper and one lower street
            vertices[0] = new Vector3(0, 0, 0);
            vertices[1] = new Vector3(Bounds[2], 0, 0);
            vertices[2] = new Vector3(Bounds[2], Bounds[3], 0);
            vertices[3] = new Vector3(0, Bounds[3], 0);
        }
        return vertices;
    }

    /// <summary>
    /// Returns whether the two street parts form an interleaved connection.
    /// </summary>
    /// <returns>true or false</returns>
    private bool isInterleavedConnection()
    {
        // Requires exactly two attached parts with the same orientation.
        if (streetParts.Count == 2 && streetParts[0].horizontal() == streetParts[1].horizontal())
        {
            if (streetParts[0].horizontal())
            {
                // check the x bounds
                return streetParts[0].Bounds[0] + streetParts[0].Bounds[2] < streetParts[1].Bounds[0] || streetParts[1].Bounds[0] + streetParts[1].Bounds[2] < streetParts[0].Bounds[0];
            }
            else
            {
                // check the y bounds
                return streetParts[0].Bounds[1] + streetParts[0].Bounds[3] < streetParts[1].Bounds[1] || streetParts[1].Bounds[1] + streetParts[1].Bounds[3] < streetParts[0].Bounds[1];
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the points to use as vertices for the specified street part.
    /// </summary>
    /// <param name="part">the street part</param>
    /// <returns>the points</returns>
    private Vector3[] getPoints(StreetPart part)
    {
        // The points are relative to this crossing's Bounds origin, matching the position set in
        // updateMesh.
        if (part.horizontal())
        {
            if (part.Upper == this)
            {
                Vector3[] points = { new Vector3(part.Bounds[0] + part.Bounds[2] - this.Bounds[0],
                                                 part.Bounds[1] + part.Bounds[3] - this.Bounds[1], 0),
                                   new Vector3(part.Bounds[0] + part.Bounds[2] - this.Bounds[0],
                                                 part.Bounds[1] - this.Bounds[1], 0)};
                return points;
            }
            else
            {
                Vector3[] points = { new Vector3(part.Bounds[0] - this.Bounds[0],
                                                 part.Bounds[1] - this.Bounds[1], 0),
                                   new Vector3(part.Bounds[0] - this.Bounds[0],
                                                 part.Bounds[1] + part.Bounds[3] - this.Bounds[1], 0)};
                return points;
            }
        }
        else
        {
            if (part.Upper == this)
            {
                Vector3[] points = { new Vector3(part.Bounds[0] - this.Bounds[0],
                                                 part.Bounds[1] + part.Bounds[3] - this.Bounds[1], 0),
                                   new Vector3(part.Bounds[0] + part.Bounds[2] - this.Bounds[0],
                                                 part.Bounds[1] + part.Bounds[3] - this.Bounds[1], 0)};
                return points;
            }
            else
            {
                Vector3[] points = { new Vector3(part.Bounds[0] + part.Bounds[2] - this.Bounds[0],
                                                 part.Bounds[1] - this.Bounds[1], 0),
                                   new Vector3(part.Bounds[0] - this.Bounds[0],
                                                 part.Bounds[1] - this.Bounds[1], 0)};
                return points;
            }
        }

    }

    /// <summary>
    /// Returns the normals use by the mesh object.
    /// </summary>
    /// <returns>the normals</returns>
    private Vector3[] getNormals()
    {
        Vector3[] normals = new Vector3[4];
        for (int i = 0; i < normals.Length; i++)
        {
            normals[i] = new Vector3(0, 0, 1);
        }
        return normals;
    }

    /// <summary>
    /// Returns the tex coords used by the mesh object.
    /// </summary>
    /// <param name="scale">scale factor</param>
    /// <returns>the tex coords</returns>
    private Vector2[] getTexCoords(float scale)
    {
        Vector2[] coords = new Vector2[4];
        coords[0] = new Vector2(0, 0);
        // Texture coordinates always follow the Bounds rectangle, even for an interleaved quad. A
        // width of 8 with scale 0.25 repeats the texture twice.
        coords[1] = new Vector2(this.Bounds[2] * scale, 0);
        coords[2] = new Vector2(this.Bounds[2] * scale, this.Bounds[3] * scale);
        coords[3] = new Vector2(0, this.Bounds[3] * scale);
        return coords;
    }

    /// <summary>
    /// Returns the triangles used by the mesh object.
    /// </summary>
    /// <returns>the triangles</returns>
    private int[] getTriangles()
    {
        return new int[] { 0, 1, 2, 0, 2, 3 };
    }

    /// <summary>
    /// Destroys the game objects of this crossing.
    /// </summary>
    public override void destroy()
    {
        GameObject.Destroy(crossingDrawObject);
        // Back-references are cleared so the parts no longer point at this crossing. The
        // streetParts list itself is kept.
        foreach (StreetPart part in streetParts)
        {
            if (part.Upper == this)
            {
                part.Upper = null;
            }
            if (part.Lower == this)
            {
                part.Lower = null;
            }
        }
        foreach (GameObject obj in sidewalkObjects)
        {
            GameObject.Destroy(obj);
        }
    }

    public int GridHeight
    {
        get { return gridHeight; }
        set { this.gridHeight = value; }
    }

    public int GridWidth
    {
        get { return gridWidth; }
        set { this.gridWidth = value; }
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (!(obj is Crossing))
        {
            return false;
        }
        // Equality depends only on the bounds. Grid size and attached parts are ignored.
        return StreetManagerUtil.equalBounds(this.Bounds, ((Crossing)obj).Bounds);
    }

    public override int GetHashCode()
    {
        // Treats the four bounds as digits in base max. On a 10x8 grid, bounds {1,2,3,4} give
        // 1000+200+30+4 = 1234.
        int max = Mathf.Max(gridWidth, gridHeight);
        return this.Bounds[0] * max * max * max + this.Bounds[1] * max * max + this.Bounds[2] * max + this.Bounds[3];
    }

    public override RouteElement copy()
    {
        // The bounds are copied into a new array so the copy does not share them. Street parts and
        // sidewalks are not copied.
        int[] newBounds = { Bounds[0], Bounds[1], Bounds[2], Bounds[3] };
        return new Crossing(newBounds, this.gridHeight, this.gridWidth);
    }
}
