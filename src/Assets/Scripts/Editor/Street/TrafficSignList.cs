/*
 * Keeps a static list of placed sign placeholders and copies it into the current grid state's
 * TrafficSigns. The static methods work through the instance stored in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficSignList : MonoBehaviour
{
    private static TrafficSignList thisList;
    private List<TrafficSignPlaceHolder> signs;
    public GridStateRepository gridStateRepository; 

	// Use this for initialization
	void Start () {
        thisList = this;
        signs = new List<TrafficSignPlaceHolder>();
	}
	
	static public void AddToList (TrafficSignPlaceHolder sign) {
        thisList.signs.Add(sign);
        // Adding appends only the new sign, while removal rebuilds the whole stored list.
        thisList.gridStateRepository.getCurrentGridState().TrafficSigns.Add(sign.Serialize());
	}

    static public void RemoveFromList(TrafficSignPlaceHolder sign)
    {
        thisList.signs.Remove(sign);
        UpdateStateList();
    }

    static public void UpdateStateList()
    {
        // Clearing first and re-adding every placeholder keeps the stored list in the same order
        // as the placeholder list.
        thisList.gridStateRepository.getCurrentGridState().TrafficSigns.Clear();
        foreach (TrafficSignPlaceHolder placeHolder in thisList.signs)
        {
            thisList.gridStateRepository.getCurrentGridState().TrafficSigns.Add(placeHolder.Serialize());
        }
    }
}
