using UnityEngine;

public class NoMouseOnGrid : MonoBehaviour {
	public Camera cam;
	// Update is called once per frame
	void Update () {
		

		//check for mouse position
		RaycastHit hit;
		if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, 100)) {
            Camera.main.GetComponent<Fixed2DCamera>().Moveable = false;
		}
		else {
            Camera.main.GetComponent<Fixed2DCamera>().Moveable = true;

		}

	}
}
