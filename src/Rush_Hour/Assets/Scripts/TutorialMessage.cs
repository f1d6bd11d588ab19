/*
 * Hides its renderers on `Awake` and shows them in `Start` only when `DataLogic.SceneID` matches
 * `tutorialID`. It then fills the Title and Text children and sets the `TrafficGenerator` limits.
 * Pressing Return destroys the message.
 */
using UnityEngine;

public class TutorialMessage : MonoBehaviour {

	public int tutorialID;
	public string title;
	public string text;
	public int pedestriansCount;
	public int vehiclesCount;

	void Awake()
	{
		Hide ();
	}

	// Use this for initialization
	void Start () {
		if (DataLogic.SceneID == tutorialID) 
		{
			foreach (Renderer r in GetComponentsInChildren<Renderer> ()) {
				r.enabled = true;
			}

			transform.FindChild ("Text").GetComponent<TextMesh> ().text = text;
			transform.FindChild ("Title").GetComponent<TextMesh> ().text = title;

			TrafficGenerator gen = GameObject.FindObjectOfType<TrafficGenerator> ();
			gen.maxPedestrians = pedestriansCount;
			gen.maxNonPedestrians = vehiclesCount;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (KeyCode.Return))
		{
			// Once destroyed, `LateUpdate` stops and the limits are no longer reapplied.
			Destroy(this.gameObject);
		}
	}


	void LateUpdate()
	{
		// Reapplied every frame while shown, so these limits win over other changes to the
		// generator.
		if (GetComponent<Renderer> ().enabled && DataLogic.SceneID == tutorialID) 
		{
			TrafficGenerator gen = GameObject.FindObjectOfType<TrafficGenerator> ();
			gen.maxPedestrians = pedestriansCount;
			gen.maxNonPedestrians = vehiclesCount;
		}
	}

	void Hide()
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer> ()) 
		{
			r.enabled = false;
		}
	}

}
