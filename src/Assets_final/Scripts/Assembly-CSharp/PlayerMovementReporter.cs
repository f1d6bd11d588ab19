/*
 * Reports the player's ground position twice per report. The first report carries the vehicle
 * root's yaw and is tagged "M". The second carries the child camera's yaw and is tagged "K".
 */
using UnityEngine;

public class PlayerMovementReporter : MovementReporter {
	Transform bike;
	Transform cam;

	Transform Bike {
		get {
			// Looks up the TrafficVehicle's transform on first access and caches it for later
			// reports.
			if (bike == null) {
				bike = GetComponent<TrafficVehicle>().transform;
			}
			
			return bike;
		}
		
	}
	
	Transform Cam {
		get {
			if (cam == null) {
				cam = GetComponentInChildren<BicycleCamera>().transform;
			}
			
			return cam;
		}
		
	}
	
	protected override void PerformPositionReport() {
		// Only x and z are sent, and both reports share the same position.
		EventReporter.ReportEvent("P", Bike.position.x, Bike.position.z, transform.rotation.eulerAngles.y, "M");
		EventReporter.ReportEvent("P", Bike.position.x, Bike.position.z, Cam.rotation.eulerAngles.y, "K");
	}
}
