using UnityEngine;

/// <summary>
/// 
/// Represents a type of Model used in any Map or MapEditor, with some 
/// properties.
/// 
/// Has context sensitive methods to call combinatorial models.
/// 
/// </summary>
public class Building : MonoBehaviour {
	
	public BuildingProperties properties;
	
	// only referenced in dynamic mode
	public BuildingAdder adder;
	
	Transform delete;
	Transform rotate;
	
	// doesn't need to be referenced in dynamic mode.
	public bool isTree;
	public bool isCar;
	
	// set for a building restored from the map: it already stands at its stored rotation
	public bool restored;
	
	bool deleted = false;
	EditorModeManager editorManager;
	
	// Use this for initialization
	void Start () {		
		InitializeReferences();
		editorManager = FindObjectOfType<EditorModeManager>();
		
		// we apply standard rotations to certain assets, when they are placed
		string name = this.name.Split("(".ToCharArray())[0];
		this.name = name;
		if (name.Equals("Tram") || name.Equals("Sign1") || name.Equals("Sign2") || name.Equals("Sign3")
			|| name.Equals("Sign4") || name.Equals("ParkingSpace")) {
			
		} else if (name.Equals("Logo") && !restored) {
			// Three quarter-turns give 270 degrees. A restored Logo already has its stored
			// rotation from StaticRotate.
			Rotate();
			Rotate();
			Rotate();
		} else {
			
		}
	}
	
	public void InitializeReferences() {
		delete = this.transform.FindChild("Delete");
		rotate = this.transform.FindChild("Rotate");
		if (delete == null && rotate == null) {
			return;
		}
		
		ActionListener deleteListener = delete.GetComponent<ActionListener>();
		ActionListener dragListener = GetComponent<ActionListener>();
		
		foreach (MouseActionListener listener in deleteListener.monitoredMouseActions) {
			foreach (MessageSender msg in listener.customMessages) {
				if (msg.messageName.Equals("ShowToolTip") || msg.messageName.Equals("HideToolTip")) {
					// The handles' tooltip messages are pointed at the adder's shared tooltips, so
					// adder must already be set.
					msg.target = isTree ? adder.deleteTreeTooltip.gameObject : adder.deleteTooltip.gameObject;
				}
			}
		}
		
		if (rotate != null){
			ActionListener rotateListener = rotate.GetComponent<ActionListener>();
			foreach (MouseActionListener listener in rotateListener.monitoredMouseActions) {
				foreach (MessageSender msg in listener.customMessages) {
					if (msg.messageName.Equals("ShowToolTip") || msg.messageName.Equals("HideToolTip")) {
						msg.target = adder.rotateTooltip.gameObject;
					}
				}
			}
		}
		
		foreach (MouseActionListener listener in dragListener.monitoredMouseActions) {
			foreach (MessageSender msg in listener.customMessages) {
				if (msg.messageName.Equals("ShowToolTip") || msg.messageName.Equals("HideToolTip")) {
					msg.target = adder.dragTooltip.gameObject;
				}
			}
		}
	}
	
	int updateCount = 0;
	Vector3 lastPos = new Vector3(0, 0, 10);
	// Update is called once per frame
	void Update () {
		// once settled, only a move (a drag) is written to the map
		if (updateCount > 10 && lastPos == transform.position) return;
		
		updateCount++;
		
		// slightly hacky, as this is called on every Update, whether the building is moving or not
		// though it is not more special than static mode anyhow.
		// 
		// Nothing in dynamic mode should be called without a mouse click, though this guarantees
		// correct placement at all times.
		if (lastPos.z == 10 || lastPos.x != transform.position.x || lastPos.y != transform.position.y) {
			if (adder != null) {
				properties.position.x = transform.position.x;
				properties.position.y = transform.position.y;
				adder.UpdateList();
			}
			
			lastPos = transform.position;
		}
	}
	
	// in BuildingEditor, we know the exact state.
	// this function handles rotation alone, constant over
	// all buildings and maps.
	void PerformRotate (bool updateList) {
		if (adder == null) {
			adder = FindObjectOfType<BuildingAdder>();
		}
		properties.rotationCount++;
		// rotationCount stays in 0..3, one step per quarter turn.
		properties.rotationCount %= 4;
		
		// retrieve all children
		Transform[] children = new Transform[transform.childCount];
		
		if (isCar && adder.staticMode) {
			// A car in static mode turns as a whole, children included, about z.
			this.transform.Rotate(0, 0, 90);
			return;
		}
		
		for (int i = 0; i < transform.childCount; i++) {
			children[i] = transform.GetChild(i);
		}
		
		// Children are detached, and only those whose name is a prefix of this name or
		// "___COLLIDER" are re-attached. The rest are re-attached after the turn, so they keep
		// their world orientation.
		transform.DetachChildren();
		foreach (Transform child in children) {
			if (name.StartsWith(child.name) || child.name.Equals("___COLLIDER")) {
				child.parent = transform;
			}
		}
		
		if (isCar) {
			// Car models turn about y, all others about z.
			transform.Rotate(0, 90, 0);
		} else {
			transform.Rotate(0, 0, 90);  
		}
		
		for (int i = 0; i < children.Length; i++) {
			children[i].parent = transform;
		}
		
		if (adder != null) {
			if (updateList) {
				adder.UpdateList();
			}
		}
	}

	public void StaticRotate() {
		PerformRotate(false);
	}
	
	
	
	// in MapEditor, we may not know what kind of modification took place
	// since rotations may be shared across successive buildings or bigger groups
	// so we keep track of the angle, and fires the more specific method, when the
	// time for saving has arrived.
	public void Rotate() {
		if (editorManager != null) {
			// The undo state is saved before the change so undo restores the earlier rotation.
			editorManager.SaveUndoState();
		}
		PerformRotate(true);
	}
	
	public void SilentDelete() {
		// Marks the building without saving undo state or rebuilding the list.
		deleted = true;
	}
	
	// same thing as with rotations, applies blindly in MapEditor, whereas it
	// is accessed in situation dependent contexts in BuildingEditor
	public void Delete() {
		if (editorManager != null) {
			editorManager.SaveUndoState();
		}
		// This must be set before adder.Delete. Destroy is deferred, so UpdateList still finds the
		// object and skips it only by this flag.
		deleted = true;		
		adder.Delete(this);
		
	}
	
	// for map saving
	public bool IsDeleted() {
		return deleted;
	}
}
