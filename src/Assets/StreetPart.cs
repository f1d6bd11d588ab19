/*
 * Draws one straight street section on the grid as a row of copies of the street's prefab, one
 * copy for every streetLength cells along the section. The constructor sets up the geometry. Both
 * update methods call updateObjects, which tiles the Bounds rectangle and creates, reuses or
 * destroys GameObjects by index. It passes each object to setStreetPosition for world placement,
 * and setStreetPosition then calls ChangeSize to shorten a piece that only partly fits.
 * underlayingStreets and originalScale are parallel lists that must keep the same length and
 * order. destroy releases the objects and detaches the part from its crossings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using static UnityEngine.Object;


public class StreetPart: RouteElement {
	
	private Direction direction;
	private int streetID;
	private int streetWidth; //Breite in Grid-Feldern (steht aktuell für Gesamtbreite aber ohne Peripherie)
	private int streetLength; //Länge in Grid-Feldern
	private Street street;
	private int gridHeight;
	private int gridWidth;
	/// <summary>
	/// These are the crossings at the two ends of the part; destroy asks each non-null one to drop
	/// this part.
	/// </summary>
	private Crossing upper;
	private Crossing lower;
	/// <summary>
	/// The drawn objects are excluded from XML serialization.
	/// </summary>
	[XmlIgnore]
	public List<GameObject> UnderlyingStreets{ get { return underlayingStreets; } }
	/// <summary>
	/// Holds the x scale of each prefab copy at the moment it was inserted, at the same index as
	/// its object in underlayingStreets; ChangeSize scales relative to this value.
	/// </summary>
	private List<float> originalScale;
	private StreetManager streetManager;
	private List<GameObject> underlayingStreets = new List<GameObject>();

	public StreetPart() {}

	/// <summary>
	/// Bounds are read as x, y, extent along x and extent along y, in grid cells. A null array is
	/// only logged, and construction continues. The street is resolved by ID from the repository
	/// object, which is found by name.
	/// </summary>
	public StreetPart (int[] bounds, Direction direction, int streetID, int streetLength, int streetWidth, int gridHeight, int gridWidth) {
		if (bounds == null) {
			Debug.LogError("A street part must have bounds");
		}
		this.Bounds = bounds;
		this.direction = direction;
		this.streetID = streetID;
		this.streetLength = streetLength;
		this.streetWidth = streetWidth;
		street = GameObject.Find(StreetRepository.STREET_REPOSITORY_NAME).GetComponent<StreetRepository>().getStreet(streetID);

		this.gridHeight = gridHeight;
		this.gridWidth = gridWidth;
		this.originalScale = new List<float>();
		this.streetManager = FindObjectOfType<StreetManager>();
	}

	/// <summary>
	/// Builds the objects only while none exist, re-resolving the street by ID first; once they are
	/// built this does nothing, so geometry changes must go through update(bounds, direction).
	/// </summary>
	public override void update () {
		if (underlayingStreets.Count == 0) {
			this.street = GameObject.Find(StreetRepository.STREET_REPOSITORY_NAME).GetComponent<StreetRepository>().getStreet(streetID);
			updateObjects();
		}
	}

	/// <summary>
	/// Always rebuilds the objects, reusing existing ones by index.
	/// </summary>
	public void update(int[] bounds, Direction direction){
		if (bounds == null) {
			Debug.LogError("Bounds must be updated without null values");
		}
		this.Bounds = bounds;
		this.direction = direction;
		updateObjects();
	}

	private void updateObjects() {
		int aktU = 0;
		bool zusaetzl = false;
		if (horizontal()) { // waagrechter Abschnitt
			// Example: streetLength 4 and a horizontal extent of 14 starting at x 0 give 14 >= 11.
			// Tiling then runs from x 1 over 8 cells, with full pieces at 1 and 5. An extra full
			// piece covers 9 to 12, and one-cell pieces sit at 0 and 13, so 14 cells in all.
			if (Bounds [2] >= (3 + streetLength * 2)) { //Wenn das Teil lang genug ist, um die Ecken durch zusätzliche Flächen plastisch zu machen
				//Anpassung der Zeichenkoordinaten
				Bounds [0]++;
				Bounds [2] -= 2 + streetLength;
				zusaetzl = true;
			}
			for (int i = Bounds [0]; i < Bounds [0] + Bounds [2]; i += streetLength) { //Abschnitt in Teilflächen einteilen

				// Objects are matched to slots by index, so on a rebuild an object can take a
				// different role, such as a former end piece at index 0 becoming an ordinary tile.
				if (aktU >= underlayingStreets.Count) { //wenn mehr Teilflächen als aktuell vorhanden gebraucht werde --> Buildobject muss ergänzt werden
					GameObject localObj = Instantiate(street.streetObject);
					AddToUnderlayingList(localObj, aktU);
				}

				// Example: streetLength 4 with 2 cells left gives 0.5, which ChangeSize turns into
				// a half-length piece.
				float drawLength = Mathf.Min (streetLength, Bounds [0] + Bounds [2] - i) / (float) streetLength; //Wenn noch nicht die volle Länge der Fläche gezeichnet werden kann, Länge skalieren

				this.setStreetPosition (underlayingStreets[aktU], i, Bounds[1], drawLength);
				aktU++;
			}
			// The end pieces placed below are positioned against the full, restored rectangle.
			if (zusaetzl) { //Anpassung der Zeichenkoordinaten rückgängig machen
				Bounds [0]--;
				Bounds [2] += 2 + streetLength;
			}
		} else { //das gleiche wie oben, nur auf senkrechten Abschnitten
			
			if (Bounds[3] >= (3 + streetLength*2)) {
				Bounds [1]++;
				Bounds [3] -= 2 + streetLength;
				zusaetzl = true;
			}
			for (int i = Bounds [1]; i < (Bounds [1] + Bounds [3]); i = i + streetLength) {
				if (aktU >= underlayingStreets.Count) {
					GameObject localObj = Instantiate(street.streetObject);
					AddToUnderlayingList(localObj, aktU);
				}
				float drawLength = (float)Mathf.Min (streetLength, Bounds [3] - i + Bounds[1]) / (float) streetLength;
				this.setStreetPosition (underlayingStreets[aktU], Bounds[0], i, drawLength);
				aktU++;
			}
			if (zusaetzl) {
				Bounds [1]--;
				Bounds [3] += 2 + streetLength;
			}
		}

		// Surplus objects left over from a longer earlier layout are destroyed from the end of the
		// list.
		while (aktU < underlayingStreets.Count) { //wenn mehr Buildobjects exisitieren als jetzt gebraucht werden --> Objekt soll entfernt werden
			GameObject go = underlayingStreets [underlayingStreets.Count - 1];
			underlayingStreets.Remove(go);
			// Count has already dropped by one here, so it equals the old last index and removes
			// the scale entry that belonged to go.
			originalScale.RemoveAt (underlayingStreets.Count);
			Destroy (go);
		}


		// The start piece is inserted at index 0, which shifts the tiles to index 1 onward. The
		// extra piece and the wall are appended, so the list runs: start, tiles, extra piece,
		// wall.
		if (zusaetzl) { //Falls die Enden mit Zwischenflächen ausgestattet werden sollen
			GameObject zusatz1 = Instantiate (street.streetObject);
			GameObject zusatz2 = Instantiate (street.streetObject);
			GameObject wand = Instantiate (street.streetObject);
			AddToUnderlayingList (zusatz1, 0);
			AddToUnderlayingList (zusatz2, underlayingStreets.Count);
			AddToUnderlayingList (wand, underlayingStreets.Count);
			bool torichtig; 
			if (horizontal ()) {
				setStreetPosition (underlayingStreets[0], Bounds [0], Bounds [1], (1f/((float) streetLength))); //Position der Rundung, die nur in einer Richtung gezeichnet wird
				setStreetPosition (underlayingStreets[underlayingStreets.Count - 2], Bounds [0] + Bounds [2] - (1 + streetLength), Bounds [1], 1); //Position des Anpassungsstücks (ohne Rundung)
				setStreetPosition (underlayingStreets[underlayingStreets.Count - 1], Bounds [0] + Bounds [2] - 1, Bounds [1], (1f/((float) streetLength))); //Position der Wand, welche nur von innen sichtbar sein soll
				// This is true when the start piece lies beyond the first tile along the axis, as
				// happens for Right and Down, where setStreetPosition mirrors positions inside the
				// bounds.
				torichtig = underlayingStreets [0].transform.position.x > underlayingStreets [1].transform.position.x;
			} else {
				setStreetPosition (underlayingStreets[0], Bounds [0], Bounds [1], (1f/((float) streetLength))); //Position der Rundung, die nur in einer Richtung gezeichnet wird
				setStreetPosition (underlayingStreets[underlayingStreets.Count - 2], Bounds [0], Bounds [1] + Bounds [3] - (1 + streetLength), 1); //Position des Anpassungsstücks (ohne Rundung)
				setStreetPosition (underlayingStreets[underlayingStreets.Count - 1], Bounds [0], Bounds [1] + Bounds [3] - 1, (1f/((float) streetLength))); //Position der Wand, welche nur von innen sichtbar sein soll
				torichtig = underlayingStreets [0].transform.position.y > underlayingStreets [1].transform.position.y;
			}

			// In that case each tile, but not the extra piece or the wall, is moved one
			// streetLength further along the axis in world space.
			for (int i = 1; torichtig && i < underlayingStreets.Count - 2; i++) { //Anpassungsstücke ggf zur Seite verschieben, falls upside-down
				if (horizontal ()) {
					underlayingStreets [i].transform.Translate (streetLength, 0, 0, Space.World);
				} else {
					underlayingStreets [i].transform.Translate (0, streetLength, 0, Space.World);
				}
			}
		}

		if (StreetID == streetManager.cornerStreetID) {
			underlayingStreets [0].name = UniqueName + "_C";
		} else if (StreetID == streetManager.externalCornerStreetID) {
			underlayingStreets [0].name = UniqueName + "_E";
		} else {
			int index = 0;
			foreach (var item in underlayingStreets) {
				item.name = UniqueName + "_" + index;
				index++;
			}
		}

	}

	public string UniqueName {
		get {
			return "SP" + Bounds [0] + "." + Bounds [1] + "." + Bounds [2] + "." + Bounds [3];
		}
	}

	/// <summary>
	/// Inserts into both parallel lists at the same index, recording the current x scale before any
	/// ChangeSize alters it.
	/// </summary>
	private void AddToUnderlayingList(GameObject g, int position) {
		this.underlayingStreets.Insert(position, g);
		this.originalScale.Insert (position, g.transform.localScale.x);
	}

	/**
	 * Reduce Bounds by Lane width
	 * */
	public int[] ReducedBounds {
		// Works on a copy, so Bounds itself is never changed. Only streets with at least three
		// lanes are reduced. For each end whose lane is a sidewalk, one bounds entry, chosen by
		// Direction, is shifted or shrunk by the StreetManager's fillerStreetSize.
		get {
			int[] resultBounds = new int[this.Bounds.Length];
			for (int i = 0; i < resultBounds.Length; i++) {
				resultBounds [i] = this.Bounds [i];
			}
			int delta = FindObjectOfType<StreetManager>().fillerStreetSize;
			if (street.lanes != null && street.lanes.Length >= 3) {
				bool startsWithSidewalk = street.lanes [0] == Lanes.Sidewalk; 
				bool endsWithSidewalk = street.lanes [street.lanes.Length-1] == Lanes.Sidewalk;
				if (startsWithSidewalk) {
					if (Direction == Direction.Right) {
						resultBounds [3] -= delta;
					} else if (Direction == Direction.Left) {
						resultBounds [1] += delta;
					} else if (Direction == Direction.Up) {
						resultBounds [2] -= delta;
					} else if (Direction == Direction.Down) {
						resultBounds [0] += delta;
					}
				}
				// The last lane uses the mapping the first lane uses for the opposite direction,
				// with Left swapped for Right and Up for Down.
				if (endsWithSidewalk) {
					if (Direction == Direction.Left) {
						resultBounds [3] -= delta;
					} else if (Direction == Direction.Right) {
						resultBounds [1] += delta;
					} else if (Direction == Direction.Up) {
						resultBounds [0] += delta;
					} else if (Direction == Direction.Down) {
						resultBounds [2] -= delta;
					}
				}
			}
			return resultBounds;
		}
	}

	/// <summary>
	/// Converts a cell coordinate, the left or bottom edge of a piece, to the world centre of that
	/// piece, with the grid centred on the origin. Length is applied along the axis and width
	/// across it. Example under Left with gridWidth 20, streetLength 5 and x 3: 3 - 10 + 0.5 + 2 =
	/// -4.5.
	/// </summary>
	private void setStreetPosition( GameObject g, int x, int y, float drawLength) {
		float calibratedX = 0; // x als x-Wert des linken Randes eines Feldes, diese Position aber Mittelpunkt des Feldes: position
		float calibratedY = 0;
		float rotation = 0;
		// The rotation is about the z axis: Right 0, Down 90, Left 180 and Up 270 degrees.
		if (direction == Direction.Left) {
			// streetLength%2/2f + streetLength/2 gives exactly half of streetLength as a float,
			// for example 2.5 for 5; integer division alone would give 2.
			calibratedX = x - gridWidth / 2 + streetLength%2/2f + streetLength / 2;
			calibratedY = y - gridHeight / 2 + streetWidth%2/2f + streetWidth / 2;
			rotation = 180;
		} else if (direction == Direction.Right) {
			// Mirrors x inside the bounds so Right pieces are laid out from the far end. With
			// bounds starting at 0, extent 12 and streetLength 4, x 0 maps to 8 and x 8 maps to 0.
			x = Bounds[0] + Bounds[2] - (x - Bounds[0]) - streetLength;
			calibratedX = x - gridWidth / 2 + streetLength%2/2f  + streetLength / 2;
			calibratedY = y - gridHeight / 2 + streetWidth%2/2f  + streetWidth / 2;
			rotation = 0;
		} else if (direction == Direction.Up) {
			calibratedX = x - gridWidth / 2 + streetWidth%2/2f  + streetWidth / 2;
			calibratedY = y - gridHeight / 2 + streetLength%2/2f  + streetLength / 2;
			rotation = 270;
		} else {
			// Any direction not matched above is treated as Down, with y mirrored in the same way
			// x is for Right.
			y = Bounds[1] + Bounds[3] - (y - Bounds[1]) - streetLength;
			calibratedX = x - gridWidth / 2 + streetWidth%2/2f  + streetWidth / 2;
			calibratedY = y - gridHeight / 2 + streetLength%2/2f  + streetLength / 2;
			rotation = 90;
		}

		g.transform.position = new Vector3 (calibratedX, calibratedY, -1);
		g.transform.rotation = Quaternion.AngleAxis(rotation, new Vector3(0,0,1));
		g.transform.parent = GameObject.Find ("Grid").transform;
		// This must come after the position is set, because ChangeSize translates the object away
		// from that position.
		ChangeSize (g, drawLength);
	}

	private void changeMaterial(GameObject g, float size) {
		if (size < 0.99) { //Shader nötig um Fläche zu clippen
			foreach (Renderer r in g.GetComponentsInChildren<Renderer> ()) {
				for (int i = 0; i < r.materials.Length; i++) {
					r.materials [i].shader = Shader.Find ("Custom/Clipping Shader");
					r.materials [i].SetFloat ("_ClipEnd", size);
				}
			}
		} else {
			foreach (Renderer r in g.GetComponentsInChildren<Renderer> ()) {
				for (int i = 0; i < r.materials.Length; i++) {
					r.materials [i].shader = Shader.Find ("Diffuse");
				}
			}
		}
	}

	/// <summary>
	/// g must already be in underlayingStreets, because IndexOf is used to find its original scale.
	/// Sizes below 0.99 count as partial.
	/// </summary>
	private void ChangeSize(GameObject g, float size) {
		Vector3 scale = g.transform.localScale;
		float originOfThisGameObject = this.originalScale [this.underlayingStreets.IndexOf (g)];
		if (size < 0.99f) {
			//Größe auf X-Achse anpassen (Fläche auf ein Feld)
			scale.x = size * originOfThisGameObject;
			g.transform.localScale = scale;

			// Scaling about the centre shrinks both ends, so the piece is moved by half the
			// removed length along its own x axis. Example: streetLength 4 and size 0.5 move it by
			// 1 cell, so it stays flush with one end of its slot.
			g.transform.Translate (streetLength * (1-size)*0.5f, 0, 0, Space.Self); //Objekt muss neu positioniert werden, da es sich durch Skalierung verschoben hat
			foreach (Renderer r in g.GetComponentsInChildren<Renderer> ()) {
				for (int i = 0; i < r.materials.Length; i++) {
					Vector2 matScale = r.materials[i].mainTextureScale;
					// The texture repeat on x follows the scale, so the texture is cut off rather
					// than squeezed.
					matScale.x = size;
					r.materials[i].mainTextureScale = matScale;
				}
			}

		} else {
			// Full-size pieces get back their recorded scale and a texture scale of 1, which
			// undoes an earlier shrink of a reused object.
			scale.x = originOfThisGameObject;
			g.transform.localScale = scale;
			foreach (Renderer r in g.GetComponentsInChildren<Renderer> ()) {
				for (int i = 0; i < r.materials.Length; i++) {
					Vector2 matScale = r.materials[i].mainTextureScale;
					matScale.x = 1;
					r.materials[i].mainTextureScale = matScale;
				}
			}
		}
	}

	public override void destroy () {
		foreach (GameObject go in underlayingStreets) {
			GameObject.Destroy (go);
		}
		underlayingStreets.Clear ();
		// The parameterless constructor leaves originalScale null, so it is checked before
		// clearing.
		if(originalScale != null) {
			originalScale.Clear ();
		}

		if (Lower != null) {
			Lower.removeStreetPart (this);
		}
		if (Upper != null) {
			Upper.removeStreetPart (this);
		}
	}

	public Direction Direction {
		get { return this.direction; }
		set { this.direction = value; }
	}

	public bool vertical() {
		return direction==Direction.Up || direction==Direction.Down;
	}
	public bool horizontal() {
		return direction==Direction.Left || direction==Direction.Right;
	}

	public Direction getDirection() {
		return direction;
	}
		
	public int StreetID {
		get { return this.streetID; }
		set { this.streetID = value; }
	}

	public int StreetLength {
		get { return this.streetLength; }
		set { this.streetLength = value; }
	}

	public int StreetWidth {
		get { return this.streetWidth; }
		set { this.streetWidth = value; }
	}

	[XmlIgnore]
	public Street StreetObject {
		get { return this.street; }
		set { this.street = value; }
	}

	public int GridHeight {
		get { return this.gridHeight; }
		set { this.gridHeight = value; }
	}

	public int GridWidth {
		get { return this.gridWidth; }
		set { this.gridWidth = value; }
	}

	public Crossing Upper {
		get { return this.upper; }
		set { this.upper = value; }
	}

	public Crossing Lower {
		get { return this.lower; }
		set { this.lower = value; }
	}

	public bool isInititial() {
		// True for a square part that has no crossing attached.
		return Bounds [2] == Bounds [3] && Upper == null && Lower == null; // im initialen Zustand sind Länge und Breite identisch
	}

	public override RouteElement copy () {
		// Uses a fresh bounds array so the copy does not share the array. The copy starts with its
		// own empty object list and draws nothing until it is updated.
		int[] bounds = {Bounds[0], Bounds[1],Bounds[2],Bounds[3]};
		return new StreetPart(bounds, direction, streetID, streetLength, streetWidth, gridHeight, gridWidth);
	}
}
