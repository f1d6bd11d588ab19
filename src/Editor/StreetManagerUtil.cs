using UnityEngine;
using System.Collections.Generic;

public class StreetManagerUtil {

	public StreetManagerUtil() {
	}


	// check whether two route elements intersect (special check for crossings)
	public static bool intersects(RouteElement e1, RouteElement e2) {
		// Two crossings that only share an edge count as intersecting. Every other pair needs real
		// overlap.
		if (e1 is Crossing && e2 is Crossing) {
			return intersectsEqual (e1, e2);
		} else {
			return intersects (e1.Bounds, e2.Bounds);
		}
	}
	// check whether two bounds intersect (touching edges do not count)
	public static bool intersects(int[] b1, int[] b2) {
		// Boxes are half-open, so [0,0,2,2] and [2,0,2,2] share an edge but do not intersect.
		if (b1 [0] + b1 [2] <= b2 [0] || b1 [1] + b1 [3] <= b2 [1] || b1 [0] >= b2 [0] + b2 [2] || b1 [1] >= b2 [1] + b2 [3]) {
			return false;
		} else {
			return true;
		}
	}

	// special case: edges are treated to essentially interesect
	public static bool intersectsEqual(RouteElement e1, RouteElement e2) {
		return intersectsEqual (e1.Bounds, e2.Bounds);
	}
	public static bool intersectsEqual(int[] b1, int[] b2) {
		// Boxes are closed here, so that same pair intersects, and so does a zero-width strip
		// lying on an edge.
		if (b1 [0] + b1 [2] < b2 [0] || b1 [1] + b1 [3] < b2 [1] || b1 [0] > b2 [0] + b2 [2] || b1 [1] > b2 [1] + b2 [3]) {
			return false;
		} else {
			return true;
		}
	}

	// compute bounds from scene (the naming convention of "number.number_name" is used)
	// name convention for street parts in the scene (<xpos>.<ypos>_<any name for the street>)
	public static int[] GetBounds(Transform streetPart) {
		// cut away the "1 " or "2 " in the name
		string name = streetPart.name.Substring(2);

		// cut away the name of the road since it is irrelevant for the bounds
		name = name.Split ("_".ToCharArray ()) [0];

		// Only x and y are parsed, so width and height stay 0. Example: "1 3.5_main" gives
		// [3,5,0,0]. More than four dot-separated numbers throw IndexOutOfRangeException, and
		// non-numeric ones throw FormatException.
		int[] bounds = new int[4];
		// get x and y position for part.bounds
		string[] nameBoundsSepXY = name.Split (".".ToCharArray ());
		for (int i = 0; i < nameBoundsSepXY.Length; i++) {
			bounds [i] = int.Parse (nameBoundsSepXY [i]);
		}
		return bounds;
	}

	// bounds for intersection of two routeElements
	public static int[] getIntersection(RouteElement e1, RouteElement e2) {
		return getIntersection (e1.Bounds, e2.Bounds);
	}
	/// <summary>
	/// Disjoint boxes give a negative width or height, and touching boxes give 0. Example:
	/// [0,0,4,2] and [2,1,4,4] give [2,1,2,1].
	/// </summary>
	public static int[] getIntersection(int[] b1, int[] b2) {
		int x = Mathf.Max(b1[0], b2[0]);
		int y = Mathf.Max(b1[1], b2[1]);
		int width = Mathf.Min(b1[0] + b1[2], b2[0] + b2[2]) - x;
		int height = Mathf.Min(b1[1] + b1[3], b2[1] + b2[3]) - y;
		return new int[]{ x, y, width, height};
	}

	public static List<GameObject> GetStreetTiles(StreetPart parentPart, Transform gridTransform) {
		List<GameObject> parts = new List<GameObject> ();

		// get children tiles, name is like "parent_21"
		for (int i = 0; i < gridTransform.childCount; i++) {
			Transform child = gridTransform.GetChild (i);
			string[] nameParts = child.name.Split ("_".ToCharArray ());
			int tileNumber;
			// check whether child belongs to this part
			if (nameParts.Length == 2 && nameParts [0].Equals (parentPart.UniqueName) && int.TryParse (nameParts [1], out tileNumber)) {
				// insert child at correct position in parts list (before the first with a higher number in its name)
				int index = parts.FindIndex (p => int.Parse (p.name.Split ("_".ToCharArray ()) [1]) > tileNumber);
				parts.Insert (index < 0 ? parts.Count : index, child.gameObject);
			}
		}

		return parts;
	}

	public static int[] getTotalIntersection(RouteElement e1, RouteElement e2) {
		return getTotalIntersection (e1.Bounds, e2.Bounds);
	}
	/// <summary>
	/// Returns the smallest box containing both, including any gap between them. Example: [0,0,2,2]
	/// and [5,1,1,1] give [0,0,6,2].
	/// </summary>
	public static int[] getTotalIntersection(int[] b1, int[] b2) {
		int x = Mathf.Min(b1[0], b2[0]);
		int y = Mathf.Min(b1[1], b2[1]);
		int width = Mathf.Max(b1[0] + b1[2], b2[0] + b2[2]) - x;
		int height = Mathf.Max(b1[1] + b1[3], b2[1] + b2[3]) - y;
		return new int[]{ x, y, width, height};
	}

	public static bool equalBounds(int[] bounds1, int[] bounds2) {
		return bounds1 [0] == bounds2 [0] && bounds1 [1] == bounds2 [1] && bounds1 [2] == bounds2 [2] && bounds1 [3] == bounds2 [3];
	}
}
