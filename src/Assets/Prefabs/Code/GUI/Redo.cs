using UnityEngine;

public class Redo : MonoBehaviour {

    private float lastPress;

	public float timeSteps = 0.05f;
		
	// Use this for initialization
	void Start () {		
		lastPress = Time.time;
	}

    void Update()
	{
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			if (Input.GetKeyDown(KeyCode.Y ))
            {
                if (Time.time - lastPress > timeSteps)
                {
					GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().redo();
					lastPress = Time.time;
                }
            }
    }

	/// <summary>
	/// Tells the map state to redo a change to the map.
	/// </summary>
	public void PerformRedo()
	{
		if (Time.time - lastPress > timeSteps)
		{
			GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().redo();
			lastPress = Time.time;
		}
	}
}
