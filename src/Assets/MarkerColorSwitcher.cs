/*
 * Cycles the renderer's material from red to yellow to green to red by comparing colors, then has
 * the parent editor rebuild its state string.
 */
using UnityEngine;

public class MarkerColorSwitcher : MonoBehaviour {
	public Material red;
	public Material green;
	public Material yellow;
	public TransitionEditor parentEditor;

	public void SwitchColor() {
		if (GetComponent<Renderer> ().material.color == red.color) {
			GetComponent<Renderer> ().material = yellow;
		} else if (GetComponent<Renderer> ().material.color == yellow.color) {
			GetComponent<Renderer> ().material = green;
		} else if (GetComponent<Renderer> ().material.color == green.color) {
			GetComponent<Renderer> ().material = red;
		}
		// This runs even when no color matched, so the parent always re-reads the markers.
		parentEditor.UpdateStateStringFromMarkers ();
	}
}
