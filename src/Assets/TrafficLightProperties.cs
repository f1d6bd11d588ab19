/*
 * Serializable traffic light data: a state string and a position rounded to one decimal on each
 * axis.
 */
using UnityEngine;
using System;

[Serializable]
public class TrafficLightProperties { // logisches Protokoll für Ampeldaten in Gridstate
	public string stateString = "RRRRRRRRRRRRRRR";
	private Vector3 _position;

	public Vector3 position{
		get { return _position; }
		set { //Rundung auf Gridbreite (0.1)
			this._position = new Vector3((float)System.Math.Round(value.x, 1), (float)System.Math.Round(value.y, 1), (float)System.Math.Round(value.z, 1));
		}
	}

	/// <summary>
	/// Compares only x and y; z and the state string are ignored.
	/// </summary>
	public bool IsSameOf(TrafficLightProperties other) {
		return position.x == other.position.x && position.y == other.position.y;
	}

	/// <summary>
	/// Copies only the state string, not the position.
	/// </summary>
	public void CopyFrom(TrafficLightProperties source) {
		stateString = source.stateString;
	}

	/// <summary>
	/// The first R becomes Y, later Rs become G, Gs become R, and other characters are unchanged;
	/// then the last G becomes Y. Example: "RRG" gives "YGR", then "YYR".
	/// </summary>
	public string GetOppositeStateString (){
		string oppositeStateString = string.Empty;
		bool sawRed = false;
		foreach (char c in this.stateString) {
			if (c == 'R') {
				if (!sawRed) {
					sawRed = true;
					oppositeStateString += 'Y';
				} else {
					oppositeStateString += 'G';
				}
				continue;
			}
			if (c == 'G') {
				oppositeStateString += 'R';
				continue;
			}
			oppositeStateString += c;
		}

		int lastGreenIndex = oppositeStateString.LastIndexOf ("G");
		if (lastGreenIndex >= 0) {
			oppositeStateString = oppositeStateString.Substring (0, lastGreenIndex) + "Y" + oppositeStateString.Substring (lastGreenIndex + 1);
		}

		return oppositeStateString;
	}
}
