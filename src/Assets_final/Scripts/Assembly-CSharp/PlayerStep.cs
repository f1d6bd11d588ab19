/*
 * Releasing a click over this object's collider moves the shared events cache to this step's time.
 */
using UnityEngine;

public class PlayerStep : MonoBehaviour {
	public EventsCache cache;
	public float stepTime;
	
	void OnMouseUpAsButton() {
		cache.SetTime(stepTime);
	}
}
