using UnityEngine;

/// <summary>
/// 
/// Controls Building creation and inserts Model entries
/// into the current Map.
/// 
/// </summary>
public class BuildingAdder : MonoBehaviour {
	
	public GameObject[] prefabs;
	
	GridStateRepository repository;
	Cursor cursor;
	Transform grid;
	
	// current Building selection by the user
	int currentIndex;
	
	// Should be set in the editor.
	public GameObject deleteTooltip;
	public GameObject rotateTooltip;
	public GameObject dragTooltip;
	public GameObject deleteTreeTooltip;
	
	
	public bool staticMode = false;
	EditorModeManager editorManager;
	
	
	
	// Use this for initialization
	void Start () {
		editorManager = FindObjectOfType<EditorModeManager>();
		cursor = FindObjectOfType<Cursor>();
		grid = GameObject.Find("Grid").transform;
		
		// keep track of buildings already placed
		repository = FindObjectOfType<GridStateRepository>();
		
		LoadBuildingsFromState();
	}
	
	// Update is called once per frame
	void Update () {
		if (!staticMode) {	
			
			// A building is placed when the mouse button is released over the grid. The undo state
			// is saved first.
			if (Input.GetMouseButtonUp(0) && cursor.IsOnGrid() && currentIndex >= 0) {
				if (editorManager != null) {
					editorManager.SaveUndoState();
				}
				
				AddBuilding(cursor.GetCurrentCursorPosition().x, cursor.GetCurrentCursorPosition().y, null);
			}
			
			
		}
	}
	
	public void SetCurrentPrefab(int index) {
		currentIndex = index;
	}
	
	// update the list of buildings
	public void UpdateList() {
		// The list is rebuilt from the scene each time, and deleted buildings are left out.
		repository.getCurrentGridState().Buildings.Clear();
		
		foreach (Building building in FindObjectsOfType<Building>()) {
			if (!building.IsDeleted()) {
				repository.getCurrentGridState().Buildings.Add(building.properties);	
			}
		}
	}
	
	public void ClearScene() {
		GameObject grid = GameObject.Find("Grid");
		foreach (Building building in grid.GetComponentsInChildren<Building>()) {
			// Marking before the deferred Destroy keeps these out of any UpdateList in this frame.
			building.SilentDelete();
			Destroy(building.gameObject);
		}
	}
	
	public void RestoreState() {
		LoadBuildingsFromState();
	}
	
	
	void LoadBuildingsFromState() {
		foreach (BuildingProperties building in repository.getCurrentGridState().Buildings) {
			// StaticRotate does not rebuild the list, so the list being walked here is not changed
			// during loading.
			AddBuilding(0, 0, building);
		}
	}
	
	
	// Creates a new Building in the current Map,
	// parameterized in X and Y for later saving.
	void AddBuilding(float x, float y, BuildingProperties source) {
		GameObject building;
		if (source == null) {
			// currentIndex must be a valid index into prefabs.
			building = Instantiate(prefabs[currentIndex]);
		} else {
			building = Instantiate(prefabs[source.prefabIndex]);
		}
		
		Vector3 pos = Vector3.zero;
		
		pos.x = x;
		pos.y = y;
		pos.z = 1;
		
		building.transform.parent = grid;
		building.transform.localPosition = pos;
		
		// new coordinates for the item
		Building script = building.GetComponent<Building>();
		if (!staticMode) { 
			// In static mode adder stays unset and the delete and rotate handles are not wired.
			script.adder = this;
			script.InitializeReferences();		
		}
		BuildingProperties props = script.properties;
		
		// position is difference after one step, since it's in a grid unit metric
		// starting at 0.
		
		// new building must be saved!
		if (source == null) {
			props.position.x = pos.x;
			props.position.y = pos.y;
			props.prefabIndex = currentIndex;
			props.rotationCount = 0;
		} else {
			props.position = source.position;
			props.prefabIndex = source.prefabIndex;
			script.restored = true;
			
			building.transform.localPosition = new Vector3(source.position.x, source.position.y, 1);
			
			// source.rotationCount must be within 0..3, since the count wraps at 4 and the loop
			// only stops on a match. E.g. 0 to 2 takes two quarter-turns.
			while (props.rotationCount != source.rotationCount) {
				script.StaticRotate();
			}
		}
	}
	
	// removes the building from the internal saved state
	// as well as from the scene
	public void Delete(Building toDelete) {		
		Destroy(toDelete.gameObject);
		UpdateList();
	}
}
