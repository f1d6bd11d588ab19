/*
 * Fills the attached scroll pane with tutorial map names at start. On request, it loads the
 * selected entry as a scene after setting fixed pedestrian and vehicle counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetTutorials : MonoBehaviour
{
    
    void Start()
    {
        GetComponent<ScrollPane>().SetData(new List<string>(DataLogic.GetTutorialMaps()));
    }

    public void LoadSelectedTutorial()
    {
        UnityEngine.PlayerPrefs.SetInt("PedestriansCount", 25);
        UnityEngine.PlayerPrefs.SetInt("VehiclesCount", 20);
        // The selected list item is used directly as the scene name.
        string sceneName = GetComponent<ScrollPane>().GetSelectedItem();
        LoadScene loadSceneScript = GetComponent<LoadScene>();
        loadSceneScript.sceneName = sceneName;
        loadSceneScript.PerformLoad();
    }

}
