/*
 * Selecting a button sets up the editor for one building. It sets the cursor footprint to width by
 * height and redraws it, then sets the adder's prefab index. It switches the objectives builder
 * off and sends SwitchOn to the matching display object. Start must have run first, because it
 * finds those scene objects.
 */
using UnityEngine;

/// <summary>
/// 
/// Controls the availible buildings on the BuildingEditor interface
/// 
/// </summary>

public class BuildingButton : MonoBehaviour {
	Cursor cursor;
	BuildingAdder adder;
	public int width;
	public int height;
	
	public int buildingPrefabIndex;
	
	PlayerObjectivesBuilder builder;
	GameObject display;
	
	// Use this for initialization
	void Start () {
		cursor = FindObjectOfType<Cursor>();
		adder = FindObjectOfType<BuildingAdder>();
		builder = FindObjectOfType<PlayerObjectivesBuilder>();
		// The display is the child of the sibling "Display" that shares this button's first
		// child's name.
		display = transform.parent.FindChild("Display").FindChild(transform.GetChild(0).name).gameObject;
	}
	
	public void SetCurrentBuilding() {
		cursor.width = width;
		cursor.height = height;
		cursor.RedrawCursor();
		
		adder.SetCurrentPrefab(buildingPrefabIndex);
		
		builder.SwitchOff();
		
		display.SendMessage("SwitchOn");
	}
}
