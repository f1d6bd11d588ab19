using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the editor's route network as one flat list of crossings and street parts. Bounds are [x,
/// y, width, height] in grid cells, and a zero width or height marks an empty piece or an edge
/// strip.
/// </summary>
public class StreetManager : MonoBehaviour {

	private EditorGrid grid;

	// array with all route elements (Crossings and StreetParts)
	private List<RouteElement> routeElements = new List<RouteElement>();

	/// <summary>
	/// Parts with these three IDs skip intersection splitting in insertStreetPart. They go to the
	/// current grid state's crossing fillers instead.
	/// </summary>
	public int fillerStreetID = 1;
	public int fillerStreetSize = 2;
	public int cornerStreetID = 9;
	public int externalCornerStreetID = 10;

	// Use this for initialization
	void Start () {
		// GameObject.Find returns null when no object named "Grid" exists, so this line throws in
		// that case. mountCrossing needs grid to be set here first.
		this.grid = GameObject.Find ("Grid").GetComponent<EditorGrid> ();
	}

	/// <summary>
	/// Inserts a street part, cutting it around every existing element it overlaps, so that only
	/// the pieces that overlap nothing get mounted.
	/// </summary>
	public void insertStreetPart(StreetPart streetPart) {
		// put road part to list
		List<StreetPart> parts = new List<StreetPart> ();
		parts.Add(streetPart);

		// Filler and corner parts are never added to routeElements here, so later intersection
		// tests do not see them.
		if (streetPart.StreetID != fillerStreetID && streetPart.StreetID != cornerStreetID && streetPart.StreetID != externalCornerStreetID) {
			// destroy in iteration, see break statement
			for (int i = 0; i < parts.Count; i++) {
				// check for intersections
				for (int j = 0; j < routeElements.Count; j++) {
					StreetPart partsElement = parts [i];
					RouteElement routeElement = routeElements [j];

					// check for intersections
					if (StreetManagerUtil.intersects (partsElement, routeElement)) {
						// an intersection occured
						int[][] newBounds = computeSmallestIntersectionBounds (partsElement, routeElement);

						// delete inserting element which leads to an intersection
						parts.RemoveAt (i);
						partsElement.destroy ();

						// Pieces [0] and [2] lie before and after the overlap, and a piece with
						// zero width or height is dropped. Appended pieces are checked again later
						// in the outer loop, so a part that crosses several elements is cut once
						// per element.
						if (newBounds [0] [2] != 0 && newBounds [0] [3] != 0) {
							parts.Add (new StreetPart (newBounds [0], partsElement.getDirection (), partsElement.StreetID
								, partsElement.StreetLength, partsElement.StreetWidth, partsElement.GridHeight, partsElement.GridWidth));
						}

						if (newBounds [2] [2] != 0 && newBounds [2] [3] != 0) {
							parts.Add (new StreetPart (newBounds [2], partsElement.getDirection (), partsElement.StreetID
								, partsElement.StreetLength, partsElement.StreetWidth, partsElement.GridHeight, partsElement.GridWidth));
						}
						i--; // go one back because for-loop also increases i
						// Together with the decrement, this tests the element now at index i
						// against every route element from the start.
						break;
					}
				}
			}

			// mount resulting parts
			foreach (StreetPart part in parts) {
				mountStreetPart (part);
			}
		} else {
			UnityEngine.Object.FindObjectOfType<GridStateRepository> ().getCurrentGridState ().CrossingFillers.Add (streetPart);
			streetPart.update ();
		}
	}

	/// <summary>
	/// Adds the part and checks each end that has no crossing attached. val1 is a zero-thickness
	/// strip across the right (horizontal) or bottom (vertical) end, and val2 lies across the left
	/// or top end. Example: horizontal [4,2,6,2] gives val1 [10,2,0,2] and val2 [4,2,0,2].
	/// </summary>
	private void mountStreetPart(StreetPart streetPart) {
		int[] val1 = null;
		int[] val2 = null;
		if (streetPart.horizontal ()) {
			val1 = new int[]{ streetPart.Bounds [0] + streetPart.Bounds [2], streetPart.Bounds [1], 0, streetPart.Bounds [3] };
			val2 = new int[]{ streetPart.Bounds [0], streetPart.Bounds [1], 0, streetPart.Bounds [3] };
		} else {
			val1 = new int[]{ streetPart.Bounds [0], streetPart.Bounds [1] + streetPart.Bounds [3], streetPart.Bounds [2], 0 };
			val2 = new int[]{ streetPart.Bounds [0], streetPart.Bounds [1], streetPart.Bounds [2], 0 };
		}
		// The part must already be listed when insertCrossing runs, because that scan counts it as
		// one of the roads touching the strip.
		routeElements.Add (streetPart);
		streetPart.update ();
		if (streetPart.Upper == null) {
			insertCrossing (val1);
		}
		if (streetPart.Lower == null) {
			insertCrossing (val2);
		}
	}

	// mount a crossing filler and insert crossings at its open ends
	private void mountCrossingFiller(StreetPart filler) {
		// crossing bounds at the right/bottom end (val1) and the left/top end (val2)
		int[] val1 = null;
		int[] val2 = null;
		if (filler.horizontal ()) {
			val1 = new int[]{ filler.Bounds [0] + filler.Bounds [2], filler.Bounds [1], 0, filler.Bounds [3] };
			val2 = new int[]{ filler.Bounds [0], filler.Bounds [1], 0, filler.Bounds [3] };
		} else {
			val1 = new int[]{ filler.Bounds [0], filler.Bounds [1] + filler.Bounds [3], filler.Bounds [2], 0 };
			val2 = new int[]{ filler.Bounds [0], filler.Bounds [1], filler.Bounds [2], 0 };
		}
		routeElements.Add (filler);
		filler.update ();
		if (filler.Upper == null) {
			insertCrossing (val1);
		}
		if (filler.Lower == null) {
			insertCrossing (val2);
		}
	}

	/// <summary>
	/// Grows an end strip across every element touching it until the bounds stop changing, then
	/// decides what the end becomes. If the strip gained both width and height it becomes a
	/// crossing. If exactly two parts touch it, they are joined. Otherwise nothing is mounted.
	/// </summary>
	private void insertCrossing(int[] bounds) {
		// check how many roads are in place before point
		int count = 0;
		//  check for intersections
		for (int j = 0; j < routeElements.Count; j++) {
			RouteElement routeElement = routeElements [j];

			// check whether intersection is on edge, equal is fine, because it checks whether on is just on the edge
			// check for crossing boundaries
			if (StreetManagerUtil.intersectsEqual (bounds, routeElement.Bounds)) {
				// compute intersection bounds
				int[] intersection = StreetManagerUtil.getIntersection (bounds, routeElement.Bounds);

				// if bounds are zero -> discard, the bounds have width/height if the edges have been removed
				if (intersection [2] != 0 || intersection [3] != 0) {
					count++;
					// update inserting bounds
					int[] total = getIntersection (bounds, routeElement);
					// When the bounds grow, the scan restarts at the first element (j is 0 after
					// the loop increment) and count is reset, so count always refers to the final
					// bounds.
					if (!StreetManagerUtil.equalBounds (bounds, total)) {
						bounds = total;
						j = -1;
						count = 0;
					}
				}
			}
		}

		// if there is an intersection everywhere on the edges it is an intersection, when bounds widths/height aren't 0
		if (bounds [2] != 0 && bounds [3] != 0) {
			// A strip gains its missing dimension only from a perpendicular street or a crossing,
			// because getIntersection keeps the strip's own extent along a parallel street.
			mountCrossing (bounds);
			// after crossing has been mounted, there are two new streets left and right of the new crossing
			// are there already two parts before the new crossing, they are connected
		} else if (count == 2) {
			// A strip that stayed zero-thick with exactly two parts on it means the two parts meet
			// end to end.
			connectTwoStreets (bounds);
		} else if (count > 1) {
			Debug.Log ("do some weird stuff with " + count + " roads");
		}
	}

	/// <summary>
	/// Places a crossing over bounds. Elements lying fully inside are removed. A street part that
	/// sticks out is cut into a leading piece, kept in place, and a trailing new piece; both are
	/// attached to the crossing.
	/// </summary>
	private void mountCrossing(int[] bounds) {
		// New and deleted elements are applied after the loop, because changing routeElements
		// while the foreach enumerates it throws InvalidOperationException.
		List<StreetPart> parts = new List<StreetPart> ();
		List<RouteElement> toBeDeleted = new List<RouteElement> ();

		// mount new crossing element
		Crossing crossing =  new Crossing(bounds, grid.height, grid.width);
		// destroy intersecting elements and add them and inserted parts afterwards
		foreach (RouteElement element in routeElements) {
			// check for intersections
			if (StreetManagerUtil.intersectsEqual(bounds, element.Bounds)) {
				// an intersection occured
				int[] intersectionBounds = StreetManagerUtil.getIntersection(bounds, element.Bounds);

				// check whether intersection is equal to the old crossing
				if (StreetManagerUtil.equalBounds(intersectionBounds, element.Bounds)) {
					toBeDeleted.Add (element);
					element.destroy ();
				}
				// a road has been disturbed by the new crossing
				else if (element is StreetPart) {
					StreetPart part = element as StreetPart;
					// Saved before the split so the trailing piece can be attached to the crossing
					// that the whole part pointed to.
					Crossing upperCrossing = part.Upper;

					// compute intersection bounds for update method (not exact, corrected within the update method)
					int[][] newIntersB = computeIntersectionBounds (part, crossing.Bounds);

					// new first part of road (which will have end removed, where the crossing begins)
					if (newIntersB [0] [2] != 0 && newIntersB [0] [3] != 0) {
						part.update (newIntersB [0], part.Direction);
						crossing.addStreetPart (part, true);
					} else {
						// part is deleted, because road starts at crossing
						toBeDeleted.Add (part);
					}

					// old crossing is unmounted from existing street parts, the parts will be mounted together with their crossings afterwards
					if (upperCrossing != null) {
						upperCrossing.removeStreetPart (part);
					}

					// second part is inserted (if it has size/width/height)
					if (newIntersB [2] [2] != 0 && newIntersB [2] [3] != 0) {
						StreetPart newPart = new StreetPart (newIntersB [2], part.Direction, part.StreetID
							, part.StreetLength, part.StreetWidth, part.GridHeight, part.GridWidth);
						crossing.addStreetPart (newPart, false);
						parts.Add (newPart);
						if (upperCrossing != null) {
							upperCrossing.addStreetPart (newPart, true);
						}
					}
					// there has to be something wrong in the development process if this case occurs
				} else {
					Debug.LogError ("This is not supposed to happen");
				}
			}
		}

		// mount new parts (which have been created by "destroying" the old crossing)
		foreach (StreetPart part in parts) {
			part.update ();
			routeElements.Add (part);
		}

		// delete and destroy elements
		foreach (RouteElement x in toBeDeleted) {
			x.destroy ();
			routeElements.Remove (x);
		}

		// update edges of crossing and add it
		crossing.update ();
		routeElements.Add (crossing);
	}

	/// <summary>
	/// Finds the two elements with real overlap on the strip. Aligned parts of the same type are
	/// merged; otherwise a crossing is put between them.
	/// </summary>
	private void connectTwoStreets(int[] bounds) {
		StreetPart s1 = null;
		StreetPart s2 = null;
		// find two streets intersecting with the bounds
		foreach (RouteElement element in routeElements) {
			if (StreetManagerUtil.intersectsEqual(bounds, element.Bounds)) {
				int[] intersect = StreetManagerUtil.getIntersection (bounds, element.Bounds);
				if (intersect [2] != 0 || intersect [3] != 0) {
					if (s1 == null) {
						s1 = element as StreetPart;
					} else {
						s2 = element as StreetPart;
						break;
					}
				}
			}
		}
		// find orientation of street parts, there are four possible cases
		if (s1.horizontal () && s2.horizontal ()) {
			// horizontal street, s1 is still in place, s2 is hidden, if they are equal
			if (s1.StreetID == s2.StreetID && s1.Bounds[1] == s2.Bounds[1]) {
				connect (s1, s2);
				// horizontal street, but s1 and s2 are interleaved
			} else {
				connectInterleaved (s1, s2);
			}
			// vertical street, s1 is still in place, s2 is hidden
		} else if (s1.vertical () && s2.vertical ()) {
			if (s1.StreetID == s2.StreetID && s1.Bounds[0] == s2.Bounds[0]){
				connect (s1, s2);
				// vertical street, but s1 and s2 are interleaved
			} else {
				connectInterleaved (s1, s2);
			}
		} else {
			Debug.LogError ("This should not happen");
		}
	}

	/// <summary>
	/// Merges two aligned parts into part2 and removes part1. Example: [0,0,3,2] and [3,0,4,2]
	/// become one part [0,0,7,2].
	/// </summary>
	private void connect(StreetPart part1, StreetPart part2) {
		// order parts from top/left to down/right
		if (part1.Bounds[0] > part2.Bounds[0 ] || part1.Bounds [1] > part2.Bounds[1]) {
			StreetPart keep = part2;
			part2 = part1;
			part1 = keep;
		}

		part2.update (StreetManagerUtil.getTotalIntersection (part1, part2), part2.getDirection ());

		// get street below out of the way
		if (part1.Lower != null) {
			part1.Lower.addStreetPart (part2, false);
			part1.Lower.removeStreetPart (part1);
		} else {
			part2.Lower = null;
		}

		// destroy old part1
		part1.destroy();
		routeElements.Remove (part1);
	}

	/// <summary>
	/// Joins two parallel parts whose cross-sections are offset by opening a crossing between them.
	/// d is the larger offset of their two side edges. part1 loses d/2 at its far end and part2
	/// loses d/2 rounded up at its near end, which leaves a gap of exactly d. Example (horizontal):
	/// [0,0,5,2] and [5,1,5,2] give d = 1, part1 stays [0,0,5,2], part2 becomes [6,1,4,2], and the
	/// crossing is [5,0,1,3].
	/// </summary>
	private void connectInterleaved(StreetPart part1, StreetPart part2) {
		// interchange if part2 is left before part1
		if (part1.horizontal ()) {
			if (part2.Bounds[0] < part1.Bounds[0]) {
				StreetPart keep = part2;
				part2 = part1;
				part1 = keep;
			}

			int diffHeight = Mathf.Max (Mathf.Abs (part1.Bounds[1] - part2.Bounds[1]), Mathf.Abs (part1.Bounds[1] + part1.Bounds[3] - (part2.Bounds[1] + part2.Bounds[3])));

			// update part1
			int[] b1 = part1.Bounds;
			b1 [2] -= diffHeight / 2;
			part1.update (b1, part1.Direction);

			// update part2
			int[] b2 = part2.Bounds;
			b2 [2] -= diffHeight / 2 + diffHeight % 2;
			b2 [0] += diffHeight / 2 + diffHeight % 2;
			part2.update (b2, part2.Direction);

			// update crossing
			int[] b3 = new int[]{ part1.Bounds [0] + part1.Bounds [2], Mathf.Min(part1.Bounds [1], part2.Bounds [1])
			, diffHeight, Mathf.Max(part1.Bounds [1] + part1.Bounds [3], part2.Bounds [1] + part2.Bounds [3]) - Mathf.Min(part1.Bounds [1], part2.Bounds [1])};
			// The crossing spans the gap along the street and the combined cross-section of both
			// parts.
			Crossing c = new Crossing(b3, part1.GridHeight, part1.GridWidth);
			routeElements.Add (c);
			c.addStreetPart (part1, true);
			c.addStreetPart (part2, false);

			c.update ();
		// part1 is on top of part2
		} else {
			if (part2.Bounds[1] < part1.Bounds[1]) {
				StreetPart keep = part2;
				part2 = part1;
				part1 = keep;
			}

			int diffWidth = Mathf.Max (Mathf.Abs (part1.Bounds[0] - part2.Bounds[0]), Mathf.Abs (part1.Bounds[0] + part1.Bounds[2] - (part2.Bounds[0] + part2.Bounds[2])));

			// update part 1
			int[] b1 = part1.Bounds;
			b1 [3] -= diffWidth / 2;
			part1.update (b1, part1.Direction);

			// update part 2
			int[] b2 = part2.Bounds;
			b2 [3] -= diffWidth / 2 + diffWidth % 2;
			b2 [1] += diffWidth / 2 + diffWidth % 2;
			part2.update (b2, part2.Direction);

			// update crossing
			int[] b3 = new int[]{ Mathf.Min(part1.Bounds [0], part2.Bounds [0]), part1.Bounds [1] + part1.Bounds [3]
				, Mathf.Max(part1.Bounds [0] + part1.Bounds [2], part2.Bounds [0] + part2.Bounds [2]) - Mathf.Min(part1.Bounds [0], part2.Bounds [0]), diffWidth};
			Crossing c = new Crossing(b3, part1.GridHeight, part1.GridWidth);
			routeElements.Add (c);
			c.addStreetPart (part1, true);
			c.addStreetPart (part2, false);

			c.update ();
		}
	}
		

	/// <summary>
	/// Extends bounds across e. A crossing contributes its full box. A street part contributes only
	/// its cross-section at the position of bounds, so a strip keeps its length along a parallel
	/// street. Other element types give null.
	/// </summary>
	private int[] getIntersection(int[] bounds, RouteElement e) {
		if (e is Crossing) {
			return StreetManagerUtil.getTotalIntersection (bounds, e.Bounds);
		} else if (e is StreetPart) {
			int[] sB = null;
			if ((e as StreetPart).horizontal ()) {
				sB = new int[]{ bounds [0], e.Bounds [1], bounds [2], e.Bounds [3] };
			} else {
				sB = new int[]{ e.Bounds [0], bounds [1], e.Bounds [2], bounds [3] };
			}
			return StreetManagerUtil.getTotalIntersection (bounds, sB);
		}
		return null;
	}
	/// <summary>
	/// Splits the inserting part around the conflict. For parts where isInititial is true, the
	/// perpendicular direction is tried as well. The split whose middle piece [1] has the smaller
	/// area wins, and a direction changed for a losing try is switched back.
	/// </summary>
	private int[][] computeSmallestIntersectionBounds(StreetPart insertingElement, RouteElement conflictElement) {
		int[][] newBounds = computeIntersectionBounds (insertingElement, conflictElement.Bounds);

		// inserting part is near a 90 degree curve, or near a t-crossing
		if (insertingElement.isInititial () && conflictElement is StreetPart && ((StreetPart)conflictElement).isInititial ()) {
			StreetPart keep = conflictElement as StreetPart;
			changeDirection (keep);
			changeDirection (insertingElement);
			int[][] newBoundsAlt = computeIntersectionBounds (insertingElement, keep.Bounds);

			// use bounds with smaller area
			if (newBoundsAlt [1] [2] * newBoundsAlt [1] [3] < newBounds [1] [2] * newBounds [1] [3]) {
				newBounds = newBoundsAlt;
			} else {
				// else swaped directions must be swapped again
				changeDirection (keep);
				changeDirection (insertingElement);
			}
		}

		// start and end are initially the same or 90 degree curve or t-crossing
		if (insertingElement.isInititial ()) {
			changeDirection (insertingElement);
			int[][] newBoundsAlt = computeIntersectionBounds (insertingElement, conflictElement.Bounds);

			// use bounds with smaller area
			if (newBoundsAlt [1] [2] * newBoundsAlt [1] [3] < newBounds [1] [2] * newBounds [1] [3]) {
				newBounds = newBoundsAlt;
			} else {
				// else swaped directions must be swapped again
				changeDirection (insertingElement);
			}
		}

		// same cases as before, but now the conflictElements must be switched
		if (conflictElement is StreetPart && ((StreetPart)conflictElement).isInititial ()) {
			// For the conflicting part, only its direction is kept or restored here. The returned
			// split is always of the inserting part.
			StreetPart keep = conflictElement as StreetPart;
			int[][] newBounds2 = computeIntersectionBounds (keep, insertingElement.Bounds);
			changeDirection (keep);
			int[][] newBoundsAlt = computeIntersectionBounds (keep, insertingElement.Bounds);

			// use bounds with smaller area
			if (newBoundsAlt [1] [2] * newBoundsAlt [1] [3] < newBounds2 [1] [2] * newBounds2 [1] [3]) {
				newBounds = computeIntersectionBounds (insertingElement, keep.Bounds);
			} else {
				// else swaped directions must be swapped again
				changeDirection (keep);
			}
		}

		return newBounds;
	}

	// swap direction of part to a perpendicular direction (applying it twice restores the original)
	private void changeDirection(StreetPart part) {
		if (part.Direction == Direction.Left) {
			part.Direction = Direction.Down;
		} else if (part.Direction == Direction.Right) {
			part.Direction = Direction.Up;
		} else if (part.Direction == Direction.Up) {
			part.Direction = Direction.Right;
		} else {
			part.Direction = Direction.Left;
		}
	}
		
	// conflicting element could overlap or part could be completely contained in conflicting element
	private int[][] computeIntersectionBounds(StreetPart insertingElement, int[] conflictBounds) {
		int[] intersection = StreetManagerUtil.getIntersection (insertingElement.Bounds, conflictBounds);
		int[][] newBounds = new int[3][];

		if (insertingElement.horizontal ()) {
			newBounds [0] = new int[]{insertingElement.Bounds [0], insertingElement.Bounds [1]
				, intersection [0] - insertingElement.Bounds [0], insertingElement.Bounds [3]};
			newBounds [1] = new int[]{ intersection [0], insertingElement.Bounds [1], intersection [2], insertingElement.Bounds [3] };
			newBounds [2] = new int[]{intersection [0] + intersection [2], insertingElement.Bounds [1]
				, insertingElement.Bounds [2] - newBounds [0] [2] - newBounds [1] [2], insertingElement.Bounds [3]};
		} else {
			newBounds [0] = new int[]{ insertingElement.Bounds [0], insertingElement.Bounds [1], insertingElement.Bounds [2]
				, intersection [1] - insertingElement.Bounds [1] };
			newBounds [1] = new int[]{ insertingElement.Bounds [0], intersection [1], insertingElement.Bounds [2], intersection [3] };
			newBounds [2] = new int[]{ insertingElement.Bounds [0], intersection [1] + intersection [3], insertingElement.Bounds [2]
				, insertingElement.Bounds [3] - newBounds [0] [3] - newBounds [1] [3] };
		}

		return newBounds;
	}

	/// <summary>
	/// Removes everything inside bounds. Parts are cut the same way as in mountCrossing, and then
	/// their crossings are adjusted. A crossing left with one part is folded into that part, one
	/// left with none is deleted, and the rest are updated.
	/// </summary>
	public void deleteInBounds(int[] bounds) {
		List<RouteElement> parts = new List<RouteElement> ();
		List<RouteElement> toBeDeleted = new List<RouteElement> ();
		// A set, so that a crossing that lost several parts is adjusted only once.
		HashSet<Crossing> toBeAdjusted = new HashSet<Crossing> ();

		foreach (RouteElement element in routeElements) {
			// check for intersections with street parts
			if (StreetManagerUtil.intersects(bounds, element.Bounds) && element is StreetPart) {
				StreetPart part = element as StreetPart;
				// compute intersection bounds for update method (not exact, corrected within the update method)
				int[][] newIntersB = computeIntersectionBounds (part, bounds);

				// new first part of road (which will have end removed, where the deleted area begins)
				if (newIntersB [0] [2] != 0 && newIntersB [0] [3] != 0) {
					part.update (newIntersB [0], part.Direction);
				} else {
					// part is deleted, because road starts in the deleted area
					if (part.Lower != null) {
						part.Lower.removeStreetPart (part);
						toBeAdjusted.Add (part.Lower);
					}
					toBeDeleted.Add (part);
				}

				// second part is inserted (if it has size/width/height)
				if (newIntersB [2] [2] != 0 && newIntersB [2] [3] != 0) {
					StreetPart newPart = new StreetPart (newIntersB [2], part.Direction, part.StreetID
						, part.StreetLength, part.StreetWidth, part.GridHeight, part.GridWidth);
					parts.Add (newPart);
					if (part.Upper != null) {
						part.Upper.addStreetPart (newPart, true);
					}
				}
				if (part.Upper != null) {
					part.Upper.removeStreetPart (part);
					toBeAdjusted.Add (part.Upper);
					// Cleared so the leading piece keeps no link to the crossing beyond the
					// deleted area.
					part.Upper = null;
				}
			}
		}

		foreach (Crossing crossing in toBeAdjusted) {
			// The crossing's box is absorbed into its only part, which is then trimmed against
			// bounds again. The leading piece is kept if it is non-empty, otherwise the trailing
			// one. Example: part [0,0,4,2] with crossing [4,0,2,2] first becomes [0,0,6,2].
			if (crossing.StreetParts.Count == 1) {
				StreetPart newPart = crossing.StreetParts [0];
				if (newPart.horizontal ()) {
					newPart.Bounds [0] = Mathf.Min (newPart.Bounds [0], crossing.Bounds [0]);
					newPart.Bounds [2] += crossing.Bounds [2];
				} else {
					newPart.Bounds [1] = Mathf.Min (newPart.Bounds [1], crossing.Bounds [1]);
					newPart.Bounds [3] += crossing.Bounds [3];
				}
				newPart.update (newPart.Bounds, newPart.Direction);
				int[][] newIntersB = computeIntersectionBounds (newPart, bounds);
				if (newIntersB [0] [2] == 0 || newIntersB [0] [3] == 0) {
					newPart.update (newIntersB [2], newPart.Direction);
				} else {
					newPart.update (newIntersB [0], newPart.Direction);
				}
				toBeDeleted.Add (crossing);
			} else if (crossing.StreetParts.Count == 0) {
				toBeDeleted.Add (crossing);
			} else {
				crossing.update ();
			}
		}
		// mount new parts (which have been created by cutting the old parts)
		foreach (RouteElement part in parts) {
			part.update ();
			routeElements.Add (part);
		}

		// delete and destroy elements
		foreach (RouteElement x in toBeDeleted) {
			x.destroy ();
			routeElements.Remove (x);
		}
	}

	/// <summary>
	/// Returns the live list rather than a copy, so changes made through it affect the manager. The
	/// setter replaces the list.
	/// </summary>
	public List<RouteElement> RouteElements {
		get {
			return this.routeElements;
		}
		set {
			this.routeElements = value;
		}
	}

	// debug output
	public void print() {
		foreach(RouteElement e in routeElements) {
			if (e is Crossing) {
				Crossing ce = e as Crossing;
				Debug.Log ("crossing: " + ce.StreetParts.Count + " [" + ce.Bounds [0] + ", " + ce.Bounds [1] + ", " + ce.Bounds [2] + ", " + ce.Bounds [3] + "](" + ce.GetHashCode () + ")");
			} else {
				StreetPart ce = e as StreetPart;
				Debug.Log ("streetpart: " + ce.Direction + " [" + ce.Bounds[0] + ", " + ce.Bounds[1] + ", " + ce.Bounds[2] + ", " + ce.Bounds[3] + "] upper: "
					+ ce.Upper + " lower: " + ce.Lower + "(" + ce.GetHashCode () + ")");
			}
		}
		Debug.Log ("---------------------------------------");
	}
}
