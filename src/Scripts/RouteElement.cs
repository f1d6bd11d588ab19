/*
 * Base for grid placements whose integer Bounds are x, y, width and height in grid cells, turned
 * into scene positions centred on the EditorGrid.
 */
using UnityEngine;

public abstract class RouteElement {
	
    private int[] bounds;
    public int[] Bounds
    {
        get { return bounds; }
        set { bounds = value; }
    }
	private EditorGrid grid;
	
	/// <summary>
	/// Looked up in the scene on first use, then cached.
	/// </summary>
	private EditorGrid Grid
	{
	    get
	    {
	        if (grid == null)
	        {
	            grid = GameObject.FindObjectOfType<EditorGrid>();
	        }
	        return grid;
	    }
	}

	/// <summary>
	/// A fresh float copy on each read, so halving widths is not integer division; Bounds needs at
	/// least four entries.
	/// </summary>
	private float[] FBounds 
	{
		get {
			float[] boundsF = new float[4];
			for (int i = 0; i < 4; i++)
			{
			    boundsF[i] = Bounds[i];
		    }
			return boundsF;
		}
	}
	
	public Vector3 LowerRight
	{
	    get
	    {
	        var result = Vector3.zero;
	        result.x = FBounds[0] - Grid.width * 0.5f;
	        result.y = FBounds[1] - Grid.height * 0.5f;
	        return result;
	    }
	}

	public Vector3 Center
    {
        get
        {
            var result = Vector3.zero;
            // Bounds {4,2,2,2} on a 10 by 10 grid: x = 4+1-5 = 0, y = 2+1-5 = -2.
            result.x = FBounds[0] + FBounds[2] * 0.5f  - Grid.width * 0.5f ;
            result.y = FBounds[1] + FBounds[3] * 0.5f  - Grid.height * 0.5f;
            return result;
        }
    }

	public Vector3 UpperLeft 
	{
		get {
			Vector3 center = Vector3.zero;
			center.x = (FBounds [0] + FBounds[2]) - Grid.width * 0.5f;
			center.y = (FBounds [1] + FBounds[3]) - Grid.height * 0.5f;
			
			return center;
		}
	}
	
	public abstract void update();
	public abstract void destroy();

	public abstract RouteElement copy();
}
