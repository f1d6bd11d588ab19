/*
 * Hides the attached renderer at start and toggles its visibility each time F1 is pressed.
 */
using UnityEngine;

public class F1HelpShower : MonoBehaviour
{

	void Start ()
	{
		GetComponent<Renderer>().enabled = false;
	}
	
	void Update () {
	    if(Input.GetKeyDown(KeyCode.F1))
		{
            GetComponent<Renderer>().enabled = !GetComponent<Renderer>().enabled;
		}
	}
}
