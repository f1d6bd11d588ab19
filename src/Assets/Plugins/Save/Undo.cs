using UnityEngine;

public class Undo : MonoBehaviour
{
    float lastPress;
    public float timeSteps = 0.05f; //the amount of seconds minimum seperating subsequent presses
    // Use this for initialization
    void Start()
    {
        lastPress = Time.time;
    }

    // Update is called once per frame    
    void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Z) && Time.time - lastPress > timeSteps)
            {
                GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().undo();
                lastPress = Time.time;
            }
        }
    }

    public void PerformUndo()
    {
        if (Time.time - lastPress > timeSteps)
        {
            GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().undo();
            lastPress = Time.time;
        }
    }
}
