/*
 * Loads a grid map, either from the ID and key the player typed or from one this class picks
 * itself, and deserializes its XML into a GridState. It then hands the map to the
 * GridStateRepository (add, load, then save with an empty string) and switches the
 * EditorModeManager into player mode. names, timeLimits, maps and keys are parallel: position i in
 * each describes one map. The chosen ID, key and settings go into PlayerPrefs, and Start refills
 * the text boxes from them.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

public class PlayerMapLoader : MonoBehaviour {

	public TextBox mapID;
	public TextBox mapKey;
	public ToolTipBox errorMessage;

	/// <summary>
	/// Only the first five entries are read, while LastCompletedMapIndex is 0 to 4; each value is a
	/// position into the parallel arrays below.
	/// </summary>
	private int[] mapsOrder = {17, 18, 19, 20, 21, 9, 6, 1, 7, 8, 11, 13, 14, 16, 0, 3, 4, 10, 12, 15, 2, 5};
	private string[] names = {"A1", "A2", "B1", "B2", "B3", "C1", "C2", "C3", "D1", "E1", "F1", "F2", "G1", "L1", "L2", "L3", "L4", "T1", "T2", "T3", "T4", "T5"};
	private float[] timeLimits = {50, 45, 42, 42, 36, 53, 46, 52, 68, 48, 63, 37, 35, 37, 50, 62, 53, 25, 34, 66, 79, 55};
	private int[] maps = {126, 127, 128, 129, 130, 124, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141, 20, 21, 22, 23, 24};
	private int[] keys = {13840, 13520, 19659, 83861, 11881, 14627, 18020, 10025, 14188, 22521, 96836, 52207, 11359, 84369, 64674, 16214, 13102, 68707, 34475, 96425, 14348, 52574};
	
	// Use this for initialization
	void Start () {
		mapID.SetText(PlayerPrefs.GetString("LastMapID", "00"));
		mapKey.SetText(PlayerPrefs.GetString("LastMapKey", "00000"));
	}
	
	public void LoadMap() {

		try {
			// A parse, load or repository exception jumps to the catch, which only shows the
			// tooltip; PlayerPrefs are written only after every earlier step succeeded.
			string map = DataLogic.LoadMapForPlayer(int.Parse(mapID.GetText()), int.Parse(mapKey.GetText()));
			GridStateRepository repo = GameObject.FindObjectOfType<GridStateRepository>();
			GridState load = LoadMap(map);
			repo.addGridState(load);
			repo.load(load);
			repo.save(string.Empty);


			PlayerPrefs.SetString("LastMapID", mapID.GetText());
			PlayerPrefs.SetString("LastMapKey", mapKey.GetText());

			GameObject.FindObjectOfType<EditorModeManager>().SetPlayerGame();
		} catch {
			errorMessage.ShowToolTip();
		}
	}

	public void LoadIRT() {
		int index = PlayerPrefs.GetInt("LastCompletedMapIndex", 0);
		if (index == 0) {
			PlayerPrefs.SetInt("LastCompletedMapIndex", index);
		}
		int nextMapIndex = -1;
		// Indices 0 to 4 follow the fixed mapsOrder; from 5 on, the map is chosen by play counts
		// and difficulty closeness to the player's score.
		if (index <= 4) {
			nextMapIndex = mapsOrder[index];
		} else {
			float score = DataLogic.GetPlayerScore(DataLogic.UserID);
			Dictionary<string, float> situationDiffs = DataLogic.GetSituationsDifficulty();
			Dictionary<int, int> playCounts = DataLogic.GetPlayCount(DataLogic.UserID);
			// Unplayed maps above 24 are added with count 0 so they rank as least played; maps 20
			// to 24 take part only if playCounts already has them.
			foreach (int map in maps) {
				if (!playCounts.ContainsKey(map)) {
					if (map > 24) {
						playCounts.Add(map, 0);
					}
				}
			}

			// Find the smallest count for the maps.
			int minCount = 99999;
			foreach (int count in playCounts.Values) {
				if (count < minCount) {
					minCount = count;
				}
			}

			// Find the maps that were played the minCount amount.
			List<int> leastPlayedMaps = new List<int> ();
			foreach (int map in playCounts.Keys) {
				if (playCounts [map] == minCount) {
					leastPlayedMaps.Add (map);
				}
			}

			List<string> situations = new List<string> ();
			foreach (int map in leastPlayedMaps) {
				for (int i = 0; i < maps.Length; i++) {
					if (map == maps[i]) {
						situations.Add (names[i]);
						break;
					}
				}
			}

			// Find the situation with the smallest difference.
			float minDiff = 1;
			string minSituation = situations[0];
			foreach (string situation in situations) {
				if (situationDiffs.ContainsKey(situation)) {
					float diff = Mathf.Abs (situationDiffs [situation] - score);
					if (diff < minDiff) {
						minDiff = diff;
						minSituation = situation;
					}
				}
			}

			// Find the index of the chosen situation.
			for (int i = 0; i < names.Length; i++) {
				if (names [i].Equals (minSituation)) {
					nextMapIndex = i;
					break;
				}
			}
			print("Player score = " + score + ". Loading map " + maps[nextMapIndex] + " with situation " + names[nextMapIndex] + " as min diff = " + minDiff);
		}

		int nextMap = maps[nextMapIndex];
		int nextMapKey = keys[nextMapIndex];
		PlayerPrefs.SetString("LastMapID", nextMap.ToString ());
		PlayerPrefs.SetString("LastMapKey", nextMapKey.ToString ());
		// The stored limit is one and a half times the table value, so 50 becomes 75.
		PlayerPrefs.SetFloat ("TimeLimit", timeLimits[nextMapIndex] * 1.5f);
		PlayerPrefs.SetString ("QuestionToAsk", names [nextMapIndex]);
		
		string mapData = DataLogic.LoadMapForPlayer(nextMap, nextMapKey);
		GridStateRepository repo = GameObject.FindObjectOfType<GridStateRepository>();
		GridState load = LoadMap(mapData);
		repo.addGridState (load);
		repo.load (load);
		repo.save (string.Empty);

		// Default peds and vehichles.
		if (nextMapIndex == 10 || nextMapIndex == 11 || nextMapIndex == 13) {
			PlayerPrefs.SetInt("PedestriansCount", 15);
			PlayerPrefs.SetInt("VehiclesCount", 5);
		} else {
			PlayerPrefs.SetInt("PedestriansCount", 5);
			PlayerPrefs.SetInt("VehiclesCount", 25);
		}

		// Hints are turned on only for map IDs 24 and below.
		if (nextMap <= 24) {
			PlayerPrefs.SetInt("ShowHints", 1);
		} else {
			PlayerPrefs.SetInt("ShowHints", 0);
		}

		GameObject.FindObjectOfType<EditorModeManager>().SetPlayerGame();

	}

	private GridState LoadMap(string mapData) {
		XmlSerializer deserializer = new XmlSerializer(typeof(GridState));
		TextReader rdr = new StringReader(mapData);
		XmlReaderSettings settings = new XmlReaderSettings();
		// A null resolver stops the reader from fetching external DTDs or entities named in the
		// map XML.
		settings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create(rdr, settings);
		return deserializer.Deserialize(xmlReader) as GridState;
	}
}
