using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class LoadScene : MonoBehaviour {

	public string sceneName;

	public ToolTipBox successMessage;
	public ToolTipBox errorMessage;

	public bool playerMode = false;

    /// <summary>
    /// If we are in the editor mode, we need to grab the list of maps the user has availible to load. 
    /// We display this list in the Scroll Pane ingame component. 
    /// </summary>
    void Start()
	{
		// Player mode has no map list to fill.
		if (!playerMode)
		{
			try
			{
				ScrollPane scrollPane = GetComponentInChildren<ScrollPane>();
				scrollPane.SetData(new List<string>(DataLogic.GetMapsForCurrentUser(true)));
			}
			catch (Exception e)
			{
				print(e);

				// Unparented first so the message outlives this object. It is removed half a
				// second after it hides.
				errorMessage.transform.parent = null;
				errorMessage.ShowToolTip ();
				Destroy(errorMessage.gameObject, errorMessage.hideAfter + 0.5f);
				Destroy(this.gameObject);
			}
		}
	}

	public void SetSceneName(string name)
	{
		sceneName = name;
	}

	/// <summary>
	/// Called when the components EnterMap button is pressed.
	/// Grabs the contents of the XML file, deserialises it into a GridState and hands it off to the map editor
	/// to be deserialised into a map usign the load function
	/// </summary>
	public void PerformLoad () 
	{
		//for some strange reason, hitting enter triggers this with an empty map name
		if (string.IsNullOrEmpty(sceneName))
			return;
		


		try
        {
            GridStateRepository gridStateRepository = FindObjectOfType<GridStateRepository>();
			
			GridState gridState = LoadMap(DataLogic.LoadMapForCurrentUser(sceneName, playerMode));
			// The new state goes after the current one in the history, and load then builds the
			// grid from it.
			gridStateRepository.addGridState(gridState);
			gridStateRepository.load(gridState);
			
			if (!playerMode)
			{
				successMessage.transform.parent = null;
				successMessage.ShowToolTip ();
				Destroy(successMessage.gameObject, successMessage.hideAfter + 0.5f);
				Destroy(this.gameObject);
				FindObjectOfType<EditorModeManager>().SetDrawStreetsMode();
			}
			else
			{
				// An empty path maps to the "TmpMap" prefs key, so the loaded map is kept as the
				// temporary map.
				gridStateRepository.save(string.Empty);
				FindObjectOfType<EditorModeManager>().SetPlayerGame();	
			}

		}
        catch (Exception e)
		{
			print(e);
			errorMessage.ShowToolTip();
		}
	}

	private GridState LoadMap(string mapData)
	{
		// Built without the StreetPart/Crossing element overrides that GridStateRepository sets
		// up.
		XmlSerializer serializer = new XmlSerializer(typeof(GridState));
		StringReader reader = new StringReader(mapData);
		return serializer.Deserialize(reader) as GridState;
	}
	

}
