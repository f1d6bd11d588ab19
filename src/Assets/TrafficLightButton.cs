/*
 * Links a traffic light button in the crossing editor to the grid state's list of traffic lights
 * and to the edges it shows. On its first LateUpdate it restores a saved light that matches its
 * properties. After that, activation changes keep the edges' visibility and the grid state's list
 * in step. Edit mode reserves a named position from the manager and highlights the attached edges
 * in that name's color, and it only works while the light is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficLightButton : MonoBehaviour {
	public TrafficLightEditorsManager manager;
	public TrafficLightProperties properties;
	public GameObject nameDisplay;
	public List<CrossingEdge> attachedEdges;
	public List<EditorEdge> attachedEditorEdges;
	public bool isZeebra;
	private bool editMode = false;
	public Transform configButton;
	private bool trafficSignActive = false;
	/// <summary>
	/// Stays false until the first LateUpdate; while it is false, OnActiveChanged leaves the grid
	/// state untouched.
	/// </summary>
	private bool buttonsConfigured;

	/// <summary>
	/// Runs once. A saved light with the same position and type triggers the click messages and has
	/// its settings copied into properties. OnActiveChanged runs before the flag is set, so the
	/// restore does not write back to the grid state.
	/// </summary>
	void LateUpdate() {
		if (!buttonsConfigured) {
			nameDisplay.SetActive (false);
			GridState gs = FindObjectOfType<GridStateRepository>().getCurrentGridState();
			foreach (TrafficLightProperties p in gs.TrafficLights) {
				//Position und Typ stimmen überein
				if (p.IsSameOf (properties)) { 
					GetComponent<ActionListener> ().SendMouseClickedMessages ();
					properties.CopyFrom (p);
					break;
				}
			}
			OnActiveChanged ();
			buttonsConfigured = true;
			transform.Translate (0, 0, 1, Space.World);
		}
	}

	void Update() {
		// The config button is shown and clickable only while the light is active, and only if
		// this object has a Renderer.
		if (GetComponent<Renderer> () != null) {
			bool cbActive = trafficSignActive;
			configButton.GetComponent<Renderer> ().enabled = cbActive;
			configButton.GetComponent<Collider> ().enabled = cbActive;
		}
	}
		
	public void ActivateTrafficLight() {
		trafficSignActive = true;
		OnActiveChanged ();
	}

	/// <summary>
	/// Leaves edit mode first so that the reserved position is released before deactivation.
	/// </summary>
	public void DeactivateTrafficLight() {
		if (IsInEditMode ()) {
			SwitchEditMode ();
		}
		trafficSignActive = false;
		OnActiveChanged ();
	}

	public void CycleTrafficLightState() {
		if (trafficSignActive) {
			DeactivateTrafficLight ();
		} else {
			ActivateTrafficLight ();
		}
	}

	private void OnActiveChanged() {
		foreach (CrossingEdge ce in attachedEdges) {
			if (ce != null) {
				ce.gameObject.SetActive (IsTrafficLightActive ());
			}
		}

		//GridState anpassen (wenn nicht im Initialisierungsmodus)
		if (buttonsConfigured) {
			// Deactivation removes the first matching entry. Activation adds properties only when
			// no match exists, so this button never adds a duplicate.
			GridState gs = FindObjectOfType<GridStateRepository> ().getCurrentGridState ();
			if (!IsTrafficLightActive ()) { //Ampel wurde deaktiviert, also aus dem Gridstate entfernen
				TrafficLightProperties removeMe = null;
				foreach (TrafficLightProperties p in gs.TrafficLights) {
					if (p.IsSameOf(properties)) {//Position und Typ stimmen überein
						removeMe = p;
						break;
					}
				}
				if (removeMe != null) {
					gs.TrafficLights.Remove (removeMe);
				}
			} else { //Ampel hinzufügen wenn noch nicht geschehen
				foreach (TrafficLightProperties p in gs.TrafficLights) {
					if (p.IsSameOf(properties)) {//Position und Typ stimmen überein
						return;
					}
				}
				gs.TrafficLights.Add (properties);	
			}
		}

	}

	public bool IsTrafficLightActive() {
		return trafficSignActive;
	}

	public void SwitchEditMode() {
		if (!IsTrafficLightActive ()) {
			return;
		}
		editMode = !editMode;
		nameDisplay.SetActive (editMode);
		TrafficLightEditor editor = GetComponentInChildren<TrafficLightEditor> ();
		if (IsInEditMode ()) {
			// Both the editor and this object take the reserved name; "NA" means no position was
			// given, and edit mode is undone.
			editor.name = name = manager.ReservePosition(this);
			if (name.Equals("NA")) {
				editMode = false;
				nameDisplay.SetActive (false);
				return;
			}
			foreach (CrossingEdge ce in attachedEdges) {
				if (ce != null) {
					ce.hilightColor = editor.GetColorOfName (name);
					ce.trafficSignSelected = true;
				}
			}
		} else {
			// Releases the reserved name so the manager can hand it out again.
			manager.ClearPosition (name);
			foreach (CrossingEdge ce in attachedEdges) {
				if (ce != null) {
					ce.trafficSignSelected = false;
				}
			}
		}
	}

	public bool IsInEditMode() {
		return editMode;
	}

}
