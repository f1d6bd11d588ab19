/*
 * Keeps the current editor mode in PlayerPrefs and loads the scene that belongs to it, so mode and
 * camera survive scene changes. ChangeEditorMode records the old and new mode, then _Update
 * compares the stored mode with the loaded scene and calls SwitchEditorMode when they differ.
 * Before a switch a flag is set, and Start in the next scene reloads the temp map file when it
 * sees the flag. Undo and redo keep numbered snapshot files in the system temp directory and
 * rebuild the scene from them.
 */
using UnityEngine;
using System;
using System.IO;

public class EditorModeManager : MonoBehaviour {   
	/// <summary>
	/// Scene build indices, one per mode. They are not the mode constants below: VIEW_EVENTS is 8
	/// while viewEventsIndex defaults to 9, and only the switch in _Update maps one to the other.
	/// </summary>
	public int drawStreetsMapIndex;
	public int addTrafficSignsMapIndex;
	public int editPathsMapIndex;
	public int editCrossingsMapIndex;
	public int editTrafficLightsIndex;
	public int environmentAndObjectivesIndex;
	public int playMapIndex;
	public int gameIndex;
	public int viewEventsIndex = 9;
	public int playerMainIndex = 10;
	public int playerGameIndex = 11;
	/// <summary>
	/// Minimum seconds between two undo snapshots; SaveUndoState ignores calls that come sooner.
	/// </summary>
	public float timeBetweenUndoSaves;
	public bool playerMode = false;

	/// <summary>
	/// Mode values stored under EDITOR_MODE_KEY; a missing key reads as 0, DRAW_STREETS.
	/// </summary>
	public const int DRAW_STREETS = 0;
	public const int ADD_TRAFFIC_SIGNS = 1;
	public const int EDIT_PATHS = 2;
	public const int EDIT_CROSSINGS = 3;
	public const int PLAY = 4;
	public const int EDIT_TRAFFIC_LIGHTS = 5;
	public const int ENV_AND_OBJECTIVES = 6;
	public const int GAME = 7;
	public const int VIEW_EVENTS = 8;
	public const int PLAYER_MAIN = 9;
	public const int PLAYER_GAME = 10;
	
	/// <summary>
	/// PlayerPrefs keys carrying state from one scene load to the next.
	/// </summary>
	public const string EDITOR_MODE_KEY = "EditorMode";
	public const string LOAD_TMP_MAP_KEY = "LoadTempMap";
	public const string CAM_X_KEY = "CameraX";
	public const string CAM_Y_KEY = "CameraY";
	public const string CAM_SIZE_KEY = "CameraSize";
	public const string NEW_FILE = "NewFile";
	public const string LAST_MODE = "LastMode";
	public const string PEDS_COUNT = "PedestriansCount";
	public const string VECS_COUNT = "VehiclesCount";
	public const string USER_ID = "UserID";
	public const string SESSION_ID = "SessionID";
	public const string MAP_NAME = "MapName";
	public const string SHOW_SUMMARY = "ShowSummary";
	
	/// <summary>
	/// Undo snapshots append their level to this name, e.g. level 3 is "_TEMP_MAP.rms3".
	/// </summary>
	public const string TEMP_FILE_NAME = "_TEMP_MAP.rms";
	
	private float lastUndoSaveTime;
	/// <summary>
	/// undoLevel is the snapshot index of the current state and maxUndoLevel the highest one saved;
	/// redo is possible while undoLevel &lt; maxUndoLevel.
	/// </summary>
	private int undoLevel = 0;
	private int maxUndoLevel = 0;
	public string areaName;
	
	public GameObject undoButton;
	public GameObject redoButton;
	public ToolTipBox undoToolTip;
	public ToolTipBox redoToolTip;

	// Use this for initialization
	void Start () {
		// Backdated by one interval so the first SaveUndoState call passes its time check.
		lastUndoSaveTime = Time.time - timeBetweenUndoSaves;
		
		// Entering the draw-streets or player-main scene clears mode and camera keys, so the next
		// switch starts from mode 0 and camera (0, 0) with size 70.
		if(Application.loadedLevel == drawStreetsMapIndex || Application.loadedLevel == playerMainIndex){
			PlayerPrefs.DeleteKey(EDITOR_MODE_KEY);
			PlayerPrefs.DeleteKey(CAM_X_KEY);
			PlayerPrefs.DeleteKey(CAM_Y_KEY);
			PlayerPrefs.DeleteKey(CAM_SIZE_KEY);
		}

		// Game scenes take traffic counts saved by ChangeEditorMode when leaving PLAY; -1 means
		// none saved and the generator keeps its own values. The session ID starts at 1, so the
		// first game run stores 2.
		if(Application.loadedLevel == gameIndex || Application.loadedLevel == playerGameIndex){
			TrafficGenerator tg = FindObjectOfType<TrafficGenerator>();
			int oldPedsCount = PlayerPrefs.GetInt(PEDS_COUNT, -1);
			int oldVecsCount = PlayerPrefs.GetInt(VECS_COUNT, -1);
			int sessionID = PlayerPrefs.GetInt(SESSION_ID, 1);
			sessionID++;
			PlayerPrefs.SetInt(SESSION_ID, sessionID);
			if(oldPedsCount != -1){
				tg.maxPedestrians = oldPedsCount;
			}
			if(oldVecsCount != -1){
				tg.maxNonPedestrians = oldVecsCount;
			}
		}
		// NEW_FILE is consumed once and suppresses loading the temp map; NewFile and
		// OnApplicationQuit set it.
		if(PlayerPrefs.GetInt(NEW_FILE, 0) == 1){
			PlayerPrefs.SetInt(NEW_FILE, 0);
		}else{
			LoadTempMap();
		}
		Screen.lockCursor = (Application.loadedLevel == playerGameIndex);
	}

	public void SetMapName(string mapName){
		// Rejects empty names and any prefix of TEMP_FILE_NAME, e.g. "_TEMP", so the temp file
		// name is never stored as the map name.
		if(string.IsNullOrEmpty(mapName) || TEMP_FILE_NAME.StartsWith(mapName)){
			return;
		}
		PlayerPrefs.SetString(MAP_NAME, mapName);
	}
	
	public string GetMapName(){
		return PlayerPrefs.GetString(MAP_NAME, string.Empty);
	}
	
	public int GetPlayerID(){
		  // Hash of the stored GUID string, or of "NULL" if none, integer-divided by 100; the
		  // result can be negative.
		  return PlayerPrefs.GetString("GUID", "NULL").GetHashCode() / 100;
	}

	public string GetPlayerName(){
		return "U" + GetPlayerID();
	}

	/// <summary>
	/// Called from ChangeEditorMode after the new mode is stored. In player mode any editor mode is
	/// forced to PLAYER_MAIN. When the scene already matches, GAME and VIEW_EVENTS return to
	/// LAST_MODE if Escape is held at the time of the call.
	/// </summary>
	private void _Update () {
		
		int editorMode = PlayerPrefs.GetInt(EDITOR_MODE_KEY, 0);

		if(playerMode && editorMode != PLAYER_MAIN && editorMode != PLAYER_GAME){
			editorMode = PLAYER_MAIN;
		}

		switch(editorMode){
		case DRAW_STREETS:
			if(Application.loadedLevel != drawStreetsMapIndex){
				SwitchEditorMode(drawStreetsMapIndex);
			}
			break;
		case ADD_TRAFFIC_SIGNS:
			if(Application.loadedLevel != addTrafficSignsMapIndex){
				SwitchEditorMode(addTrafficSignsMapIndex);
			}
			break;
		case EDIT_PATHS:
			if(Application.loadedLevel != editPathsMapIndex){
				SwitchEditorMode(editPathsMapIndex);
			}
			break;
		case EDIT_CROSSINGS:
			if(Application.loadedLevel != editCrossingsMapIndex){
				SwitchEditorMode(editCrossingsMapIndex);
			}
			break;
		case PLAY:
			if(Application.loadedLevel != playMapIndex){
				SwitchEditorMode(playMapIndex);
			}
			break;
		case EDIT_TRAFFIC_LIGHTS:
			if(Application.loadedLevel != editTrafficLightsIndex){
				SwitchEditorMode(editTrafficLightsIndex);
			}
			break;
		case ENV_AND_OBJECTIVES:
			if(Application.loadedLevel != environmentAndObjectivesIndex){
				SwitchEditorMode(environmentAndObjectivesIndex);
			}
			break;
		case GAME:
			if(Application.loadedLevel != gameIndex){
				SwitchEditorMode(gameIndex);
			}else if(Input.GetKey(KeyCode.Escape)){
				ChangeEditorMode(PlayerPrefs.GetInt(LAST_MODE, 0));
			}
			break;
		case VIEW_EVENTS:
			if(Application.loadedLevel != viewEventsIndex){
				SwitchEditorMode(viewEventsIndex);
			}else if(Input.GetKey(KeyCode.Escape)){
				ChangeEditorMode(PlayerPrefs.GetInt(LAST_MODE, 0));
			}
			break;
		case PLAYER_MAIN:
			if(Application.loadedLevel != playerMainIndex){
				SwitchEditorMode(playerMainIndex);
			}
			break;
		case PLAYER_GAME:
			if(Application.loadedLevel != playerGameIndex){
				SwitchEditorMode(playerGameIndex);
			}else if(Input.GetKey(KeyCode.Escape)){
				// Event data is sent before returning to the player main scene.
				FindObjectOfType<DataAccess>().SendEventData();
				SetPlayerMain();
			}
			break;
		}
	}

	public void ExitApplication(){
		Application.Quit();		
	}
	
	private void SwitchEditorMode(int mapIndex){
		// Camera is stored only when leaving an editing scene; play, game and view-events scenes
		// keep the last editing camera.
		if(Application.loadedLevel != playMapIndex && Application.loadedLevel != gameIndex && Application.loadedLevel != viewEventsIndex){
			SaveCamPosition();
		}
		RegisterLoadTempMap();
		GC.Collect();
		Application.LoadLevel(mapIndex);
	}
	
	private void SaveCamPosition(){
		// Player mode never writes camera keys, so LoadCamPosition then falls back to stored or
		// default values.
		if(!playerMode){
			PlayerPrefs.SetFloat(CAM_X_KEY, Camera.main.transform.position.x);
			PlayerPrefs.SetFloat(CAM_Y_KEY, Camera.main.transform.position.y);
			PlayerPrefs.SetFloat(CAM_SIZE_KEY, Camera.main.orthographicSize);
		}
	}
	
	private void LoadCamPosition(){
		// Starting from Vector3.one keeps the camera z at 1; x and y default to 0 and size to 70.
		Vector3 pos = Vector3.one;
		pos.x = PlayerPrefs.GetFloat(CAM_X_KEY, 0);
		pos.y = PlayerPrefs.GetFloat(CAM_Y_KEY, 0);
		Camera.main.transform.position = pos;
		Camera.main.orthographicSize = PlayerPrefs.GetFloat(CAM_SIZE_KEY, 70);
	}

	private void RegisterLoadTempMap(){
		PlayerPrefs.SetInt(LOAD_TMP_MAP_KEY, 1);
	}

	private void DeRegisterLoadTempMap(){
		PlayerPrefs.SetInt(LOAD_TMP_MAP_KEY, 0);
	}

	private void SaveTempMap(){
		SaveMap(TEMP_FILE_NAME);
	}
	
	private void SaveMap(string fileName){
		// Repository path is the system temp directory plus "/" plus the file name.
		FindObjectOfType<GridStateRepository>().save(Path.GetTempPath() + "/" + fileName);
	}
	
	public void NewFile(){
		PlayerPrefs.SetInt(NEW_FILE, 1);
		Application.LoadLevel(drawStreetsMapIndex);	
	}
	
	public void SaveUndoState(){
		// Saves the current state as level N, then increments; each save sets maxUndoLevel to the
		// new level, which drops any redo states. After three saves: undoLevel 3, max 3, files 0
		// to 2.
		if(Time.time - lastUndoSaveTime > timeBetweenUndoSaves){
			SaveCamPosition();
			SaveMap(TEMP_FILE_NAME + undoLevel);
			undoLevel++;
			maxUndoLevel = undoLevel;
			AllowRedo(false);
			AllowUndo(true);
			lastUndoSaveTime = Time.time;
		}	
	}
	
	public void PerformUndo(){
		if(undoLevel>0){
			// At the top level the current state is not yet on disk, so it is saved as file max
			// for redo. Example: level 3 of 3 saves file 3, then loads file 2.
			if(undoLevel == maxUndoLevel){
				SaveMap(TEMP_FILE_NAME + undoLevel);
			}
			// Scene objects are cleared before loading so old and loaded objects do not mix.
			ClearScene();
			undoLevel--;
			LoadMap(TEMP_FILE_NAME + undoLevel);
			// Rebuilds the scene-specific helpers from the freshly loaded grid state.
			RestoreState();
			LoadCamPosition();
			AllowRedo(true);
			AllowUndo(undoLevel > 0);
		}
	}
	
	void OnApplicationQuit(){
		// Quitting sets NEW_FILE so the next launch starts without loading the temp map.
		PlayerPrefs.SetInt(NEW_FILE, 1);
	}
	
	public void PerformRedo(){
		if(undoLevel<maxUndoLevel){
			ClearScene();
			undoLevel++;
			LoadMap(TEMP_FILE_NAME + undoLevel);
			RestoreState();
			LoadCamPosition();
			AllowUndo(true);
			AllowRedo(undoLevel < maxUndoLevel);
		}
	}
	
	private void ClearScene(){
		// Requires an object named "Grid"; each editing scene clears its own content, others are
		// left as is.
		Transform grid = GameObject.Find("Grid").transform;
		if(Application.loadedLevel == drawStreetsMapIndex){
			// Destroy takes effect at frame end, so children stay in place while this loop walks
			// the indices.
			for(int i=0; i<grid.childCount; i++){
				Destroy(grid.GetChild(i).gameObject);
			}
		}else if(Application.loadedLevel == addTrafficSignsMapIndex){
			TrafficSignPlaceHolder[] trafficSigns = grid.GetComponentsInChildren<TrafficSignPlaceHolder>();
			foreach(TrafficSignPlaceHolder tsph in trafficSigns){
				tsph.DeleteWithoutSave();
			}
			grid.GetComponent<RoadMarkerManager>().ClearAllMarkers();
		}else if(Application.loadedLevel == editPathsMapIndex){
			grid.GetComponent<InitialGraphBuilder>().ClearScene();
		}else if(Application.loadedLevel == editCrossingsMapIndex){
			grid.GetComponent<CrossingBuilder>().ClearScene();
		}else if(Application.loadedLevel == environmentAndObjectivesIndex){
			FindObjectOfType<BuildingAdder>().ClearScene();
		}
	}
	
	private void RestoreState(){
		Transform grid = GameObject.Find("Grid").transform;
		if(Application.loadedLevel == drawStreetsMapIndex){
			//intentionally empty
		}else if(Application.loadedLevel == addTrafficSignsMapIndex){
			grid.GetComponent<RoadMarkerManager>().RestoreMarkersFromState();
		}else if(Application.loadedLevel == editPathsMapIndex){
			grid.GetComponent<InitialGraphBuilder>().RestoreState();
		}else if(Application.loadedLevel == editCrossingsMapIndex){
			grid.GetComponent<CrossingBuilder>().RestoreState();
		}else if(Application.loadedLevel == environmentAndObjectivesIndex){
			FindObjectOfType<BuildingAdder>().RestoreState();
		}
	}
	
	private void LoadMap(string fileName){
		// The current mode goes to the repository with the file; a missing key gives 0.
		int editorMode = PlayerPrefs.GetInt(EDITOR_MODE_KEY);
		FindObjectOfType<GridStateRepository>().load(Path.GetTempPath() + "/" + fileName, editorMode);
	}
	
	private void AllowUndo(bool allow){
		// Scenes without an undo button skip the update.
		if(undoButton == null){
			return;
		}
		Renderer undoRenderer = undoButton.GetComponent<Renderer>();
		undoButton.GetComponent<Collider>().enabled = allow;
		undoRenderer.enabled = allow;
		if(!allow){
			undoToolTip.HideToolTip();
		}
	}
	
	private void AllowRedo(bool allow){
		if(redoButton == null){
			return;
		}
		Renderer redoRenderer = redoButton.GetComponent<Renderer>();
		redoButton.GetComponent<Collider>().enabled = allow;
		redoRenderer.enabled = allow;
		if(!allow){
			redoToolTip.HideToolTip();
		}
	}
	
	private void LoadTempMap(){
		// Loads only when a scene switch set the flag; the flag is cleared in every case so a
		// later start without a switch does not reload.
		if(PlayerPrefs.GetInt(LOAD_TMP_MAP_KEY, 0) == 1){
			LoadMap(TEMP_FILE_NAME);	
		}
		DeRegisterLoadTempMap();

		// Camera is restored only in editing and view-events scenes.
		if(Application.loadedLevel != playMapIndex && Application.loadedLevel != gameIndex && Application.loadedLevel != playerMainIndex && Application.loadedLevel != playerGameIndex){
			LoadCamPosition();
		}
		// A new scene starts with empty undo history, so both buttons are hidden.
		AllowUndo(false);
		AllowRedo(false);
	}
	
	public void ChangeEditorMode(int newMode){
		// The previous mode becomes LAST_MODE for the Escape return; leaving PLAY also stores the
		// traffic counts that game scenes read in Start.
		int editorMode = PlayerPrefs.GetInt(EDITOR_MODE_KEY, 0);
		if(editorMode == PLAY){
			TrafficGenerator tg = FindObjectOfType<TrafficGenerator>();
			PlayerPrefs.SetInt(PEDS_COUNT, tg.maxPedestrians);
			PlayerPrefs.SetInt(VECS_COUNT, tg.maxNonPedestrians);
		}
		PlayerPrefs.SetInt(LAST_MODE, editorMode);
		PlayerPrefs.SetInt(EDITOR_MODE_KEY, newMode);
		_Update();
	}
	
	/// <summary>
	/// Parameterless wrappers, one per mode, each passing its constant to ChangeEditorMode.
	/// </summary>
	public void SetDrawStreetsMode(){
		ChangeEditorMode(DRAW_STREETS);		
	}

	public void SetAddTrafficSignsMode(){
		ChangeEditorMode(ADD_TRAFFIC_SIGNS);
	}
	
	public void SetEditPathsMode(){
		ChangeEditorMode(EDIT_PATHS);
	}
	
	public void SetEditCrossingsMode(){
		ChangeEditorMode(EDIT_CROSSINGS);
	}
	
	public void SetPlayMode(){
		ChangeEditorMode(PLAY);
	}
	
	public void PlayGame(){
		ChangeEditorMode(GAME);	
	}
	
	public void ViewEvents(){
		ChangeEditorMode(VIEW_EVENTS);	
	}

	public void SetEditTrafficLights(){
		ChangeEditorMode(EDIT_TRAFFIC_LIGHTS);
	}
	
	public void SetEnvironmentAndObjectives(){
		ChangeEditorMode(ENV_AND_OBJECTIVES);
	}

	public void SetPlayerMain(){
		ChangeEditorMode(PLAYER_MAIN);
	}

	public void SetPlayerGame(){
		ChangeEditorMode(PLAYER_GAME);
	}
}
