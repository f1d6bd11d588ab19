/*
 * Lends a fixed pool of editors to buttons. The first LateUpdate switches on each editor's
 * DeactivateTrafficSign buttons and hides the editor. After that, the board offset follows the
 * highest active index, and time messages go to active editors.
 */
using UnityEngine;

public class TrafficLightEditorsManager : MonoBehaviour {
	public TrafficLightEditor[] editors;
	public float step=0.125f;
	public Transform editorBoard;
	private float lastY = 0f;
	public GameObject globalTimeController;
	bool updated = false;

	void LateUpdate() {
		//Lazy initialization
		if (!updated) {
			updated = true;
			foreach (TrafficLightEditor editor in editors) {
				foreach(HUDSwitchButton hsb in editor.GetComponentsInChildren<HUDSwitchButton>()) {
					if (hsb.messageName.Equals ("DeactivateTrafficSign")) {
						hsb.SwitchOn (true);
					}
				}
				editor.gameObject.SetActive (false);
			}
		}

		int firstActive = -1;
		for (int i = editors.Length - 1; i >= 0; i--) {
			if (editors [i].gameObject.activeInHierarchy) {
				firstActive = i;
				break;
			}
		}

		// This uses the highest active index, not the count: with step 0.125 and editor 2 highest
		// active, the offset is 3 * 0.125 = 0.375; with none active it is 0.
		float newY = (firstActive + 1) * step;
		if (newY != this.lastY) {
			this.lastY = newY;

			PositionSwitcher pSwitcher = editorBoard.GetComponent<PositionSwitcher> ();
			pSwitcher.switchOnTranslationDelta.y = lastY;
			// Off then on reapplies the move with the new delta.
			pSwitcher.SwitchOff ();
			pSwitcher.SwitchOn ();

			globalTimeController.SetActive (firstActive != -1);
		}
	}

	public void IncreaseTime() {
		SendToActiveEditors ("IncreaseTime");
	}

	public void DecreaseTime() {
		SendToActiveEditors ("DecreaseTime");
	}

	private void SendToActiveEditors(string messageName) {
		for (int i = 0; i < editors.Length; i++) {
			if (editors [i].gameObject.activeInHierarchy) {
				editors [i].gameObject.GetComponentInChildren<TransitionEditor>().SendMessage (messageName);
			}
		}
	}
		
	/// <summary>
	/// Takes the first hidden editor, binds it to the button and returns its name; returns "NA"
	/// when all are in use.
	/// </summary>
	public string ReservePosition(TrafficLightButton button) {
		for (int i = 0; i < editors.Length; i++) {
			if (!editors [i].gameObject.activeInHierarchy) {
				editors [i].gameObject.SetActive (true);
				editors [i].gameObject.GetComponentInChildren<TransitionEditor>().connectedButton = button;
				return editors [i].name;
			}
		}
		return "NA";
	}

	/// <summary>
	/// Releases every editor whose name matches.
	/// </summary>
	public void ClearPosition(string name) {
		foreach (TrafficLightEditor editor in editors) {
			if (editor.name.Equals (name)) {
				editor.gameObject.GetComponentInChildren<TransitionEditor>().connectedButton = null;
				editor.gameObject.SetActive (false);
			}
		}
	}
}
