/*
 * Each frame shows the editor's name and tints its renderer with the inspector color assigned to
 * that single-letter name.
 */
using UnityEngine;

public class TrafficLightEditor : MonoBehaviour {
	public string name;
	public Color a, b, c, d, e, f, g, h, i, j, k, l, m;
	public TextMesh nameDisplay;

	void Update() {
		nameDisplay.text = this.name;
		GetComponent<Renderer> ().material.color = GetColorOfName (this.name);
	}

	/// <summary>
	/// Only "A" through "M" map to fields; null or any other name falls back to white.
	/// </summary>
	public Color GetColorOfName(string name) {
		if (name != null) {
			switch (name) {
			case "A":
				return a;
			case "B":
				return b;
			case "C":
				return c;
			case "D":
				return d;
			case "E":
				return e;
			case "F":
				return f;
			case "G":
				return g;
			case "H":
				return h;
			case "I":
				return i;
			case "J":
				return j;
			case "K":
				return k;
			case "L":
				return l;
			case "M":
				return m;
			default:
				break;
			}
		}
		return Color.white;
	}
}
