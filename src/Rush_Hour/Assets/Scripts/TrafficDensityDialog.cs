/*
 * Keeps pedestrian and vehicle counts in `PlayerPrefs`, moves them in steps of 5, and mirrors both
 * into two labels. `Start` writes 25 and 20 each time, replacing any stored counts.
 */
using UnityEngine;

public class TrafficDensityDialog : MonoBehaviour 
{
    public TextMesh pedsCountDisplay;
    public TextMesh vecsCountDisplay;

	// Use this for initialization
	void Start () {
		PlayerPrefs.SetInt("PedestriansCount", 25);
		PlayerPrefs.SetInt("VehiclesCount", 20);
        UpdateDisplay();
	}
	
    public void IncreaseVehiclesDensity()
    {
		int count = PlayerPrefs.GetInt("VehiclesCount", 0);
        // Cap check on the old value: 195 becomes 200 and 200 stays 200, but 198 would become 203.
        if (count < 200)
        {
            count += 5;
        }
		PlayerPrefs.SetInt("VehiclesCount", count);
        UpdateDisplay();
    }

    public void DecreaseVehiclesDensity()
    {
		int count = PlayerPrefs.GetInt("VehiclesCount", 5);
        // Floor check: 5 becomes 0 and values 0 to 4 stay as they are, so a decrease never goes
        // below zero.
        if (count >= 5)
        {
            count -= 5;
        }
		PlayerPrefs.SetInt("VehiclesCount", count);
        UpdateDisplay();
    }

    public void IncreasePedestriansDensity()
    {
		int count = PlayerPrefs.GetInt("PedestriansCount", 0);
        if (count < 200)
        {
            count += 5;
        }
		PlayerPrefs.SetInt("PedestriansCount", count);
        UpdateDisplay();
    }

    public void DecreasePedestriansDensity()
    {
		int count = PlayerPrefs.GetInt("PedestriansCount", 5);
        if (count >= 5)
        {
            count -= 5;
        }
		PlayerPrefs.SetInt("PedestriansCount", count);
        UpdateDisplay();
    }

    void UpdateDisplay()
    {
		// Reads the stored values back rather than taking the local counts, so the labels show
		// what `PlayerPrefs` holds.
		pedsCountDisplay.text = PlayerPrefs.GetInt ("PedestriansCount", 0).ToString ();
		vecsCountDisplay.text = PlayerPrefs.GetInt ("VehiclesCount", 0).ToString ();
    }
}
