/*
 * Shows an in-game file browser, drawn with Unity's immediate-mode GUI, for picking an XML map
 * under Application.dataPath and loading it into the editor. PerformLoad opens the window. Each
 * OnGUI call then runs FileBrowser, which rebuilds the directory and file lists from location, a
 * path relative to the data folder, and returns true when the user closes the window or selects an
 * .xml file. FileBrowserWindow then hides the window, and on a selection passes the full path to
 * GridStateRepository.load and switches to street drawing mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using System.Linq;


public class Load : MonoBehaviour {
	
	public GameObject blocker;
		
	bool fileBrowser;

	private DirectoryInfo directoryInfo;
	private DirectoryInfo directorySelection;
	private FileInfo fileSelection;
	private Vector2 directoryScroll;
	private Vector2 fileScroll;
	bool closed;
	
	string location;

	
	public void PerformLoad () {
		fileBrowser = true;
		// Directory locations end with "/" while file locations do not; "/" is the data folder
		// itself.
		location = "/";
		fileScroll = new Vector2(0, 1);
		directoryScroll = new Vector2(0, 1);
		// Activates the blocker for as long as the browser is open.
		setColliderTo (false);
		closed = false;
	}
	
	void FileBrowserWindow(int idx) {
		if (FileBrowser()) {
			fileBrowser = false;
			setColliderTo (true);
			// closed is set only by the X button, so closing the window loads nothing.
			if (!closed)
			{
				GameObject.Find (GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().load(Application.dataPath + "/" + location);
				FindObjectOfType<EditorModeManager>().SetDrawStreetsMode();
			}
		}
	}

	private void setColliderTo (Boolean colliderOn )
	{
		blocker.SetActive( !colliderOn );
	}
	
	public void OnGUI() {
		// The 430 by 380 window is centred by offsetting half the spare screen width and height.
		if (fileBrowser)
			GUI.Window(0, new Rect((Screen.width - 430) / 2, (Screen.height - 380) / 2, 430, 380), FileBrowserWindow, ("What you want to load?"));
	}

	bool FileBrowser() {
		bool ret = false;
		
		// When location names a file, its containing directory is listed, so the lists stay
		// visible after a file is picked.
		fileSelection = new FileInfo(Application.dataPath + location);
		if (((FileAttributes.Directory & fileSelection.Attributes) == FileAttributes.Directory)) {
			directoryInfo = new DirectoryInfo(Application.dataPath + location);
		} else {
			directoryInfo = fileSelection.Directory;
		}
		
		if(GUI.Button(new Rect(10, 20, 25, 20), "X"))
		{
			closed = true;
			ret = true;
		}
		
		
		// not in the data folder itself ("/", or a file "/name.xml" in it)
		if (location.LastIndexOf('/') > 0) {
			if (GUI.Button(new Rect(45, 20, 375, 20), "Up one level")) {
				directoryInfo = directoryInfo.Parent;
				// The relative path is the text after dataPath in the slash-normalised full name,
				// e.g. dataPath "C:/Game/Assets" and folder "C:\Game\Assets\maps" give "/maps/".
				location = directoryInfo.FullName.Replace("\\", "/").Split(new string[]{Application.dataPath}, StringSplitOptions.None)[1] + "/";
			}
		}
		
		GUILayout.BeginArea(new Rect(10, 40, 200, 300));
		GUILayout.Label("Directories:");
		directoryScroll = GUILayout.BeginScrollView(directoryScroll);
		directorySelection = SelectListDirectories(directoryInfo.GetDirectories(), null, GUI.skin.GetStyle("Button"), GUI.skin.GetStyle("Label")) as DirectoryInfo;
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		if (directorySelection != null) {
			location = directorySelection.FullName.Replace("\\", "/").Split(new string[]{Application.dataPath}, StringSplitOptions.None)[1] + "/";
		}
		
		GUILayout.BeginArea(new Rect(220, 40, 200, 300));
		GUILayout.Label("Files:");
		fileScroll = GUILayout.BeginScrollView(fileScroll);
		fileSelection = SelectListFiles(directoryInfo.GetFiles(), null, GUI.skin.GetStyle("Button"), GUI.skin.GetStyle("Label")) as FileInfo;
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		if (fileSelection != null) {
			// A picked file replaces location without a trailing slash, which is what the Select
			// check below relies on.
			location = fileSelection.FullName.Replace("\\", "/").Split(new string[]{Application.dataPath}, StringSplitOptions.None)[1];
		}
		
		GUILayout.BeginArea(new Rect(10, 350, 410, 20));
		GUILayout.BeginHorizontal();
		GUILayout.Label(location);
		int buttonWidth = (int)GUI.skin.GetStyle("Button").CalcSize(new GUIContent("Select")).x;
		if (GUILayout.Button("Select", GUILayout.Width(buttonWidth))) {
			// Select does nothing unless location ends in ".xml", so a directory can never be
			// loaded.
			if (location.EndsWith(".xml")) {
				ret = true;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		return ret;
	}
	
	/// <summary>
	/// Called with null as selected, so it returns the file whose button was clicked in this GUI
	/// pass, or null.
	/// </summary>
	static object SelectListFiles(ICollection list, object selected, GUIStyle defaultStyle, GUIStyle selectedStyle) {
		foreach (object o in list) {
			// Unity's ".xml.meta" companion files also contain ".xml" and are filtered out by the
			// second test.
			if (o.ToString().Contains(".xml") && ! o.ToString().Contains(".meta")) {
			if (GUILayout.Button(o.ToString().Substring(o.ToString().LastIndexOf('\\') + 1), (selected == o) ? selectedStyle : defaultStyle)) {
				selected = o;
			}
			}
		}
		return selected;
	}
	
	public static object SelectListDirectories(ICollection list, object selected, GUIStyle defaultStyle, GUIStyle selectedStyle) {
		foreach (object o in list) {
			// Each button is labelled with the last path segment after backslashes are turned into
			// slashes.
			String[] parts = o.ToString().Replace("\\", "/").Split(new string[]{"/"}, StringSplitOptions.None);
			if (GUILayout.Button(parts[parts.Length - 1], (selected == o) ? selectedStyle : defaultStyle)) {
				selected = o;
			}
		}
		return selected;
	}
	
}
