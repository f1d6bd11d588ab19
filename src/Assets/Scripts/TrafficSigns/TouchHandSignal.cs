using UnityEngine;

public class TouchHandSignal : MonoBehaviour
{
    // The controller of the player for this scene, used to set the player's hand signal
    private BikingController controller;

    // The camera taking the perspective of the player in this scene
    public Camera fpsCam;

    // Reference to collider of this object
    private Collider myCollider;

    // Boolean flag for whether or not a touch was handled
    private bool touchHandled = false;

    // The signal time this icon sets on the player's controller
    public float targetSignalTime = 2.0f;

    /**
    * Find and set player's controller, and save reference to our collider
    */
	void Start ()
	{
        controller = FindObjectOfType<BikingController>();
        myCollider = GetComponent<Collider>();
	}

    /**
     * Whether a touch ended on this object during the last update
    **/
    public bool IsTouchHandled()
    {
        return touchHandled;
    }

    /**
     * Detect player touch. If a touch ends on this object, set the player's signal time
     * to the time this object corresponds to
    **/
    void Update ()
    {

        // Find all touch events
		foreach (Touch touch in Input.touches)
        {
            // Only handle "Ended" touch events, indicated lifting of finger(s) from screen
            if (touch.phase == TouchPhase.Ended)
            {
                // Use the camera to ray cast into the scene from player perspective
                Ray ray = fpsCam.ScreenPointToRay(touch.position);

                // Hold raycast hit object info
                RaycastHit hit;

                // The raycast only checks hits on layer 14 (signs)
                if (Physics.Raycast(ray, out hit, 10.0f, 1 << 14))
                {
                    // Did we hit this sign icon?
                    if (hit.collider == myCollider)
                    {
                        // Set signal time
                        controller.SetSignalTime(targetSignalTime);

                        // Set touch handle flag to true
                        touchHandled = true;

                        return;
                    }
                }

            }
        }

        // No touch ended on this sign icon, so touch was not handled on screen
        touchHandled = false;

    }

}
