/*
 * Builds the editor's lane graph for the current grid state. For each street part and crossing
 * filler it creates EditorEdge objects from lane marker children of the part's tiles and adds
 * pedestrian paths over zebra crossings. It then overlays saved edge properties and links
 * neighbouring car lanes. Start and RestoreState run these three steps in order, because copying
 * needs the edges to exist and linking reads their names and car flags. GetPartTilesGroups stores
 * the part's ID prefix and direction in fields that the edge-building helpers read afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InitialGraphBuilder : MonoBehaviour
{
	public GameObject edgeEditorPrefab;
	private string currentStreetPartID;
	private Direction currentStreetPartDirection;
	private GridStateRepository rep;

	void Start()
	{
		rep = FindObjectOfType<GridStateRepository>();
		BuildGraph();
		CopyPropertiesFromState();
		BuildAdjacentRelations();
	}

	void BuildGraph()
	{
		foreach (RouteElement part in rep.getCurrentGridState().RouteElements)
		{
			if (part is StreetPart)
			{
				BuildEdges((StreetPart) part);
			}
		}
		foreach (StreetPart crossingFiller in rep.getCurrentGridState().CrossingFillers)
		{
			BuildEdges(crossingFiller);
		}
	}

	void CopyPropertiesFromState()
	{
		// Each saved property is compared with each edge through IsSameOf, and every matching edge
		// is overwritten and refreshed.
		foreach (EdgeProperties property in rep.getCurrentGridState().Edges)
		{
			foreach (EditorEdge edge in FindObjectsOfType<EditorEdge>())
			{
				if (property.IsSameOf(edge.properties))
				{
					edge.properties.CopyFrom(property);
					edge.UpdateEdge();
				}
			}
		}
	}

	public void ClearScene()
	{
		foreach (EditorEdge edge in GetComponentsInChildren<EditorEdge>())
		{
			Destroy(edge.gameObject);
		}
	}

	public void RestoreState()
	{
		BuildGraph();
		CopyPropertiesFromState();
		BuildAdjacentRelations();
		EdgeEditorManager manager = GetComponent<EdgeEditorManager>();
		manager.ClearSelection();
	}

	private void AddCornerEdge(Vector3 start, Vector3 goal, StreetPart parent)
	{
		// The resulting pedestrian edge is unnamed, non-editable and not parented to this object,
		// so ClearScene does not reach it.
		GameObject currentEdgeGO = Instantiate(edgeEditorPrefab);
		EditorEdge currentEdge = currentEdgeGO.GetComponent<EditorEdge>();
		currentEdge.properties.pedestrians = true;
		currentEdge.properties.maxSpeed = 3f;
		currentEdge.properties.start = start;
		currentEdge.properties.goal = goal;
		currentEdge.parentPart = parent;
		currentEdge.Initialize();
		currentEdge.Editable = false;
	}

	private void BuildEdges(StreetPart part)
	{
		// Groups alternate between plain tiles and a single zebra tile, starting with plain, so
		// toggling zebra after each group marks exactly the zebra groups. An empty plain group
		// yields no edges.
		List<List<GameObject>> tilesGroups = GetPartTilesGroups(part);
		int streetId = part.StreetID;
		bool zebra = false;
		foreach (List<GameObject> tiles in tilesGroups)
		{
			BuildEdgesOfType(tiles, streetId, part, 'C', zebra);
			BuildEdgesOfType(tiles, streetId, part, 'P', zebra);
			BuildEdgesOfType(tiles, streetId, part, 'B', zebra);
			BuildEdgesOfType(tiles, streetId, part, 'T', zebra);

			if (zebra)
			{
				// Car and bike edges in this group took the tile name with SP replaced by ZE as
				// their intersection group. If no ZE child exists, the crossing is looked up under
				// a CZ name, and groups equal to that name after the first two characters are
				// renamed to it.
				string zebraCrossingName = tiles[0].name.Replace("SP", "ZE");
				Transform zebraCrossingTransform = transform.FindChild(zebraCrossingName);
				if (zebraCrossingTransform == null)
				{
					zebraCrossingName = zebraCrossingName.Replace("ZE", "CZ");
					zebraCrossingTransform = transform.FindChild(zebraCrossingName);
					foreach (EditorEdge edge in FindObjectsOfType<EditorEdge>())
					{
						//priority is a separate field, group is needed to check what edges needs to react earlier
						if (!String.IsNullOrEmpty(edge.properties.intersectionGroup) && edge.properties.intersectionGroup.Substring(2).Equals(zebraCrossingName.Substring(2)))
						{
							edge.properties.intersectionGroup = zebraCrossingName;
						}
					}
				}
				ConnectZebraCrossing(tiles[0].transform, zebraCrossingTransform);
			}
			zebra = !zebra;
		}


	}

	/// <summary>
	/// For lane numbers 0, 1, 2 and upward, collects the tiles' children named with typeIndicator,
	/// that lane digit and an index after '_', and builds one edge per lane. It stops at the first
	/// lane number that finds nothing.
	/// </summary>
	private void BuildEdgesOfType(List<GameObject> tiles, int streetID, StreetPart part, char typeIndicator, bool zebra)
	{
		int part_number = 0;
		List<Transform> children = new List<Transform>();
		do
		{
			children.Clear();
			int transformIndex = 0;
			foreach (GameObject tile in tiles)
			{
				Transform current = tile.transform;
				for (int i = 0; i < current.childCount; i++)
				{
					Transform child = current.GetChild(i);
					// ContLine children are skipped because their first letter matches the car
					// type. The second character must be a digit for every child of the requested
					// type.
					if (!child.name.StartsWith("ContLine") && child.name[0] == typeIndicator &&
						int.Parse(child.name[1].ToString()) == part_number)
					{
						// The list position is the tile ordinal plus the index after '_', and a
						// position past the end appends the node. For example, the first tile's
						// C0_0 and C0_1 land at 0 and 1.
						int insertIndex = transformIndex + int.Parse(child.name.Split("_".ToCharArray())[1]);
						if (insertIndex < children.Count)
						{
							children.Insert(insertIndex, child);
						}
						else
						{
							children.Add(child);
						}
					}
				}
				transformIndex++;
			}

			//Build a new edge
			if (children.Count > 0)
			{
				GameObject currentEdgeGO = Instantiate(edgeEditorPrefab);
				// BuildAdjacentRelations parses this '-E' plus lane number suffix to find
				// neighbouring lanes.
				currentEdgeGO.name = currentStreetPartID + "-E" + part_number;
				EditorEdge currentEdge = currentEdgeGO.GetComponent<EditorEdge>();
				currentEdge.parentPart = part;
				// Must be set before Initialize, which rotates the object from it.
				currentEdge.originalParentDirection = currentStreetPartDirection;
				foreach (Transform child in children)
				{
					currentEdge.AddToContainedNodes(child);
				}
				EdgeProperties properties = currentEdge.properties;
				properties.streetPartID = currentStreetPartID;
				properties.priority = 0;
				properties.intersectionGroup = null;
				properties.streetID = streetID;
				// Type flags and speed are set after Initialize, and the timed UpdateEdge passes
				// it starts carry them into the view.
				currentEdge.Initialize();
				if (typeIndicator == 'P')
				{
					properties.pedestrians = true;
					properties.maxSpeed = 3f;
					// Even-numbered pedestrian lanes are reversed, so lanes 0 and 2 run against
					// lanes 1 and 3.
					if (part_number%2 == 0)
					{
						currentEdge.SwitchDirection();
					}
				}
				else if (typeIndicator == 'C')
				{
					properties.cars = properties.largeVehicles = true;
					properties.maxSpeed = 80f;
					// Car and bike lanes on a zebra tile join the crossing's intersection group
					// with priority 2, while the crossing's own pedestrian edges get priority 1.
					if (zebra)
					{
						properties.intersectionGroup = tiles[0].name.Replace("SP", "ZE");
						properties.priority = 2;
					}
				}
				else if (typeIndicator == 'B')
				{
					properties.bicycles = true;
					properties.maxSpeed = 20f;
					if (zebra)
					{
						properties.intersectionGroup = tiles[0].name.Replace("SP", "ZE");
						properties.priority = 2;
					}
				}
				else if (typeIndicator == 'T')
				{
					properties.trams = true;
					properties.maxSpeed = 100f;
				}
				// Pedestrian-only lanes and every lane on a zebra tile are hidden and locked.
				// Parenting the edge here lets ClearScene destroy it.
				currentEdge.Editable = !properties.PedestriansOnly() && !zebra;
				currentEdgeGO.transform.parent = transform;
			}
			part_number++;
		} while (children.Count > 0);
	}

	private void ConnectZebraCrossing(Transform streetTile, Transform zebraCrossing)
	{
		// Builds two pedestrian paths of three edges each. One runs from tile P1_0 through
		// crossing P1_0 and P1_1 to tile P2_0. The other runs from tile P2_1 through crossing P2_0
		// and P2_1 to tile P1_1.
		AddZebraEdge(streetTile.FindChild("P1_0"), zebraCrossing.FindChild("P1_0"), zebraCrossing.name, zebraCrossing.name + "-Z0");
		AddZebraEdge(zebraCrossing.FindChild("P1_0"), zebraCrossing.FindChild("P1_1"), zebraCrossing.name, zebraCrossing.name + "-Z1");
		AddZebraEdge(zebraCrossing.FindChild("P1_1"), streetTile.FindChild("P2_0"), zebraCrossing.name, zebraCrossing.name + "-Z2");
		AddZebraEdge(streetTile.FindChild("P2_1"), zebraCrossing.FindChild("P2_0"), zebraCrossing.name, zebraCrossing.name + "-Z3");
		AddZebraEdge(zebraCrossing.FindChild("P2_0"), zebraCrossing.FindChild("P2_1"), zebraCrossing.name, zebraCrossing.name + "-Z4");
		AddZebraEdge(zebraCrossing.FindChild("P2_1"), streetTile.FindChild("P1_1"), zebraCrossing.name, zebraCrossing.name + "-Z5");
	}

	private void AddZebraEdge(Transform start, Transform goal, string intersectionGroup, string edgeName)
	{
		GameObject currentEdgeGO = Instantiate(edgeEditorPrefab);
		currentEdgeGO.name = edgeName;
		EditorEdge currentEdge = currentEdgeGO.GetComponent<EditorEdge>();
		currentEdge.properties.start = start.position;
		currentEdge.properties.goal = goal.position;
		currentEdge.properties.streetPartID = currentStreetPartID;
		currentEdge.properties.priority = 1;
		currentEdge.properties.intersectionGroup = intersectionGroup;
		currentEdge.properties.pedestrians = true;
		currentEdge.properties.maxSpeed = 3f;
		currentEdge.Initialize();
		currentEdge.Editable = false;
		currentEdgeGO.transform.parent = transform;
	}

	//if they are adjacent then:
	//1. they have the same y
	//2. the left one's left boundary equals to the right ones right boundary
	//3. that  boundary line meets both edges
	private bool IsOnCrossing(StreetPart part, Crossing crossing, out Direction direction)
	{
		// Bounds are used as x, y, width, height. A part whose y lies within the crossing's
		// vertical span is tested against the crossing's left and right sides. Then x within the
		// horizontal span is tested against the top and bottom, always with exact equality.
		if (part.Bounds[1] >= crossing.Bounds[1] && part.Bounds[1] <= crossing.Bounds[1] + crossing.Bounds[3])
		{
			if (part.Bounds[0] == crossing.Bounds[0] + crossing.Bounds[2])
			{
				direction = Direction.Left;
				return true;
			}
			if (part.Bounds[0] + part.Bounds[2] == crossing.Bounds[0])
			{
				direction = Direction.Right;
				return true;
			}
		}
		if (part.Bounds[0] >= crossing.Bounds[0] && part.Bounds[0] <= crossing.Bounds[0] + crossing.Bounds[2])
		{
			if (part.Bounds[1] == crossing.Bounds[1] + crossing.Bounds[3])
			{
				direction = Direction.Up;
				return true;
			}
			if (part.Bounds[1] + part.Bounds[3] == crossing.Bounds[1])
			{
				direction = Direction.Down;
				return true;
			}
		}
		direction = Direction.Down;
		return false;
	}

	List<List<GameObject>> GetPartTilesGroups(StreetPart part)
	{
		List<List<GameObject>> result = new List<List<GameObject>>();
		result.Add(new List<GameObject>());
		List<GameObject> streetTiles = StreetManagerUtil.GetStreetTiles(part, transform);
		// When no street tiles are found, this object's children whose names start with the part's
		// unique name form the single group.
		if (streetTiles.Count == 0)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				if (child.name.StartsWith(part.UniqueName))
				{
					result[0].Add(child.gameObject);
				}
			}
		}
		foreach (GameObject streetTileGO in streetTiles)
		{
			Transform streetTile = streetTileGO.transform;
			var zebraCrossing = HasZebraCrossing(streetTile);
			// Each zebra tile gets its own list, with a fresh list opened before and after it, so
			// it always sits alone at an odd index.
			if (zebraCrossing)
			{
				result.Add(new List<GameObject>());
			}
			List<GameObject> currentTiles = result[result.Count - 1];
			currentTiles.Add(streetTile.gameObject);
			if (zebraCrossing)
			{
				result.Add(new List<GameObject>());
			}
		}

		// The ID is the unique name up to the first '_'. Edge names and continuation-line paths
		// are built from it.
		currentStreetPartID = part.UniqueName.Split("_".ToCharArray())[0];
		currentStreetPartDirection = part.Direction;
		return result;
	}

	void BuildAdjacentRelations()
	{
		EditorEdge[] edges = FindObjectsOfType<EditorEdge>();
		// Checks each unordered pair once. Only car edges of the same part whose lane numbers
		// differ by exactly 1 are linked.
		for (int i = 0; i < edges.Length; i++)
		{
			EditorEdge edge1 = edges[i];
			for (int j = i + 1; j < edges.Length; j++)
			{
				EditorEdge edge2 = edges[j];
				if (edge1.properties.cars && edge2.properties.cars)
				{
					string edgePartName1 = edge1.name.Split("-".ToCharArray())[0];
					string edgePartName2 = edge2.name.Split("-".ToCharArray())[0];
					if (edgePartName1.Equals(edgePartName2))
					{
						// Parses the number after the '-' and one letter, giving 2 for an edge
						// named X-E2.
						int edgeNumber1 = int.Parse(edge1.name.Split("-".ToCharArray())[1].Substring(1));
						int edgeNumber2 = int.Parse(edge2.name.Split("-".ToCharArray())[1].Substring(1));
						EditorEdge higher = null;
						EditorEdge lower = null;
						int lowerIndex = -1;
						int higherIndex = -1;
						if (edgeNumber1 > edgeNumber2 && edgeNumber1 - edgeNumber2 == 1)
						{
							higher = edge2;
							lower = edge1;
							lowerIndex = edgeNumber2;
							higherIndex = edgeNumber1;
						}
						else if (edgeNumber2 > edgeNumber1 && edgeNumber2 - edgeNumber1 == 1)
						{
							higher = edge1;
							lower = edge2;
							lowerIndex = edgeNumber1;
							higherIndex = edgeNumber2;
						}

						if (higher != null && lower != null)
						{
							// The larger-numbered edge gets contLine1 pointing at the smaller one,
							// and the smaller gets contLine2 pointing back. Both share a pattern
							// such as X_{0}/ContLine1_2.
							lower.contLine1 = new ContLineControl();
							lower.contLine1.adjacent = higher;
							lower.contLine1.contLineName = edgePartName1 + "_{0}" + "/ContLine" + lowerIndex + "_" + higherIndex;
							higher.contLine2 = new ContLineControl();
							higher.contLine2.adjacent = lower;
							higher.contLine2.contLineName = edgePartName1 + "_{0}" + "/ContLine" + lowerIndex + "_" + higherIndex;
						}
					}
				}
			}
		}
	}

	private bool HasZebraCrossing(Transform tile)
	{
		foreach (Vector3 zebraCrossing in rep.getCurrentGridState().ZebraCrossings)
		{
			// Matches on exact x and y equality with the stored zebra crossing positions and
			// ignores z.
			if (tile.position.x == zebraCrossing.x && tile.position.y == zebraCrossing.y)
			{
				return true;
			}
		}
		return false;
	}
}
