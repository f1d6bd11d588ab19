using UnityEngine;

public class Rotator : MonoBehaviour {

	public float speed = 10;
	
	// Update is called once per frame
	void Update () {
		transform.RotateAround(transform.parent.up, Time.deltaTime * speed);
	}
}
