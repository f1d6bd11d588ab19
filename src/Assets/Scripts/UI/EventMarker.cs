using UnityEngine;

public class EventMarker : MonoBehaviour {
	public float eventTime;
	public EventsCache cache;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void MoveToEventTime(){
		cache.SetTime(eventTime);
	}
}
