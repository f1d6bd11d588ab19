using UnityEngine;

public class CameraFly : MonoBehaviour
{
    public float zoomSpeed = 30f;
    public float movementSpeed = 20f;
    public float maxHeight = 180f;
    public Transform mainCam;
    public float maxX;
    public float maxZ;

    public float minX;
    public float minZ;

    // Use this for initialization
    Vector3 lastMouse;
    bool inputEnabled;
    void Start()
    {
        if (GetComponent<Camera>().orthographic == false)
        {
            transform.position = new Vector3(0, 90, 0);

            //Avoid touchscreen e.g. a tablet starting immediately at a top-down view
            Invoke("EnableInput", 2);
        }
        else
        {
            transform.position = new Vector3(0, 20, 0);

            EnableInput();
        }
    }

    private void EnableInput()
    {
        lastMouse = Input.mousePosition;
        inputEnabled = true;
    }

    void Update()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");

        if (GetComponent<Camera>().orthographic == false) 
        {
            //You can look around by holding down the right button.
            if (
                !inputEnabled //Turn off until slightly after start
                ||
                (!Input.GetMouseButton(1) //Right button to look around
                && scroll == 0) //Scrolling
                )
            {
                // Keeping lastMouse current while idle stops the first frame of a drag from
                // jumping by all the mouse movement since the last drag.
                lastMouse = Input.mousePosition;
                return;
            }
        }

        if (GetComponent<Camera>().orthographic == false)
        {
            //Scroll wheel for moving up and down
            transform.Translate(Vector3.up * zoomSpeed * Time.deltaTime * -scroll, Space.World);
            // Keeps the perspective height within [3, maxHeight] by translating back by the
            // overshoot.
            if (!(transform.position.y >= 3))
            {
                transform.Translate(0, 3 - (transform.position.y), 0, Space.World);
            }
            if (!(transform.position.y <= maxHeight))
            {
                transform.Translate(0, maxHeight - (transform.position.y), 0, Space.World);
            }
        }
        else
        {
            // An orthographic camera zooms by view size rather than height, clamped to [3, 100].
            GetComponent<Camera>().orthographicSize += zoomSpeed * Time.deltaTime * -scroll;
            if(GetComponent<Camera>().orthographicSize < 3)
            {
                GetComponent<Camera>().orthographicSize = 3;
            }
			
			if(GetComponent<Camera>().orthographicSize > 100)
			{
				GetComponent<Camera>().orthographicSize = 100;
			}
        }
       
        Vector3 delta = Input.mousePosition - lastMouse;

        //Adjust the movement speed so that zoomed in (at a smaller Y height) it moves slower,
        //to prevent being easily disorientable when zoomed in.
        float maxSpeed = movementSpeed;
        // Below a height of 40 this is under movementSpeed (0.025 × 40 = 1), so panning slows as
        // the camera descends. With movementSpeed 20 at y = 10 it gives 20 × 10 × 0.025 = 5 per
        // second; above y = 40 it is capped at 20.
        float height_relativeMaxSpeed = movementSpeed * transform.position.y * 0.025f;
        float movePerSecond = Mathf.Min(maxSpeed, height_relativeMaxSpeed);

        if (Input.GetMouseButton(1))
        {
            // Mouse Y maps to world Z, so dragging pans over the ground plane and never changes
            // height.
            transform.Translate(delta.x * movePerSecond * Time.deltaTime, 0, delta.y * movePerSecond * Time.deltaTime, Space.World);
        }
        lastMouse = Input.mousePosition;

        // Clamps only X and Z to the min/max bounds; height was already limited above.
        var maxPos = transform.position;
        if (maxPos.x > maxX)
        {
            maxPos.x = maxX;
        }

        if (maxPos.x < minX)
            maxPos.x = minX;

        if (maxPos.z > maxZ)
            maxPos.z = maxZ;

        if (maxPos.z < minZ)
            maxPos.z = minZ;
        if (GetComponent<Camera>().orthographic == false)
        {
            transform.position = new Vector3(maxPos.x, transform.position.y, maxPos.z);
        }
        else
        {
            // The orthographic camera is always pinned at height 20.
            transform.position = new Vector3(maxPos.x, 20f, maxPos.z);
        }
    }
}
