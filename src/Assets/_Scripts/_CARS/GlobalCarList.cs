using UnityEngine;
using System.Collections.Generic;

public class GlobalCarList : MonoBehaviour {

	//this script manages the cars in the scene
	//i only consider cars active, who are near the player

	public List<TrafficVehicle> allVehicles;	//list of all vehicles
	public float activeRadius=300f;				//the radius - a car must be in

	private TrafficVehicle player;				//player vehicle
	[HideInInspector]
	public bool playMode;
	private CompiledGraph graph;
	private TrafficGenerator tGen;

	// Use this for initialization
	void Start () {
		playMode = true;
		graph = GlobalSceneManager.GetGraph ();
		player = GlobalSceneManager.GetPlayerVehicle ();
		allVehicles = new List<TrafficVehicle> ();
		tGen = FindObjectOfType<TrafficGenerator> ();
	}
	//empty
	// Update is called once per frame
	void Update () {
	}

	//these methods can be used to get immidiate information about the amount of vehicles of certain categories- used for i.e., statistics
	public int GetPedestrianCount() {
		int pedCount = 0;
		int vehCount = allVehicles.Count;
		for (int i = 0; i < vehCount; i++) {
			if (allVehicles [i].typeOfVehicle == VehicleType.Pedestrians) {
				pedCount++;
			}
		}
		return pedCount;
	}
	public int GetNonPedestrianCount() {
		int npedCount = 0;
		int vehCount = allVehicles.Count;
		for (int i = 0; i < vehCount; i++) {
			if(allVehicles[i].typeOfVehicle != VehicleType.Pedestrians ) {
				npedCount++;
			}
		}
		return npedCount;
	}
	public int GetTramsCount() {
		int trams = 0;
		foreach (TrafficVehicle tv in allVehicles) {
			if (tv.typeOfVehicle == VehicleType.Tram) {
				trams++;
			}
		}
		return trams;
	}
	public int GetBicyclesCount() {
		int bikes = 0;
		foreach (TrafficVehicle tv in allVehicles) {
			if (tv.typeOfVehicle == VehicleType.Bicycle) {
				bikes++;
			}
		}
		return bikes;
	}
}
