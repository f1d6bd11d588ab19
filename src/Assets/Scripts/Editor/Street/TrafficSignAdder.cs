/*
 * Places a traffic sign placeholder when the left mouse button is pressed over the grid while a
 * sign button is selected. A click that closes an open panel, or that hits an existing
 * placeholder, places nothing. Otherwise street colliders are enabled just long enough for a
 * raycast to find the street under the cursor, and that street's direction sets the sign's facing.
 * An undo state is saved, the placeholder is built to look like the selected button, and the sign
 * list is refreshed.
 */
using UnityEngine;

public class TrafficSignAdder : MonoBehaviour
{
    public TrafficSignButtonsManager buttonManager;
    public GameObject placeHolderPrefab;
    public GameObject[] panelSwitches;
    private EditorModeManager editorManager;
    private Cursor cursor;

    void Start()
    {
        // The Cursor must be on this same object. EditorModeManager may be absent, and then undo
        // saving is skipped.
        cursor = this.GetComponent<Cursor>();
        editorManager = FindObjectOfType<EditorModeManager>();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (cursor.IsOnGrid() && buttonManager.currentButton != null)
            {
                // When a panel was open, this click only closes the panels.
                if (SwitchOffPanel())
                {
                    return;
                }

                GridStateRepository repo = FindObjectOfType<GridStateRepository>();
                // Colliders are enabled only for this raycast and are disabled again on both later
                // exits from this block.
                repo.EnableStreetColliders();

                Vector3 rayStart = cursor.GetCurrentCursorPosition();
                rayStart.z = -.5f;

                Ray r = new Ray(rayStart, Vector3.back);
                RaycastHit hit;
                // facingHit defaults to Up, so with no hit or no matching street the sign faces
                // Down. Below, each street direction maps to its opposite: Down to Up, Right to
                // Left, Left to Right and Up to Down.
                Direction facingHit = Direction.Up;
                Direction facing = Direction.Down;
                if (Physics.Raycast(r, out hit))
                {
                    // Hitting a placeholder, or a direct child of one, aborts so signs are not
                    // stacked on an existing sign.
                    if (hit.transform.GetComponent<TrafficSignPlaceHolder>() != null ||
                        (hit.transform.parent != null && 
                        hit.transform.parent.GetComponent<TrafficSignPlaceHolder>() != null))
                    {
                        repo.DisableStreetColliders();
                        return;
                    }

                    // The street part is matched by the hit object's name up to the first
                    // underscore, so "S12_mesh" gives "S12".
                    string uniqueIdName = hit.transform.name.Split("_".ToCharArray())[0];
                    foreach (RouteElement part in repo.getCurrentGridState().RouteElements)
                    {
                        if (part is StreetPart && ((StreetPart)part).UniqueName.Equals(uniqueIdName))
                        {
                            facingHit = ((StreetPart)part).Direction;
                            break;
                        }
                    }
                }

                // This block automatically tries to adjust the angle of the sing according to the road.
                if (facingHit == Direction.Down)
                {
                    facing = Direction.Up;
                }
                else if (facingHit == Direction.Right)
                {
                    facing = Direction.Left;
                }
                else if (facingHit == Direction.Left)
                {
                    facing = Direction.Right;
                }

                if (this.editorManager != null)
                {
                    // The undo snapshot is taken before the placeholder exists, so undoing returns
                    // the grid to its state without it.
                    editorManager.SaveUndoState();
                }
                // The placeholder goes one unit below the cursor in y, in the Grid's local space.
                AddSignPlaceHolder(buttonManager.currentButton, cursor.GetCurrentCursorPosition() + new Vector3(0, -1, 0), facing);
                repo.DisableStreetColliders();

                TrafficSignList.UpdateStateList();
            }
        }
    }

    private bool SwitchOffPanel()
    {
        
        // Only the first switch's isOn decides the return value. Every switch is told to switch
        // off either way.
        bool previous = panelSwitches[0].GetComponent<HUDBinaryStateSwitcher>().isOn;
        foreach(GameObject go in panelSwitches)
        {
            go.SendMessage("SwitchOff");
        }


        return previous;
    }

    public void AddSignPlaceHolder(TrafficSignButton source, Vector3 position, Direction facingDirection)
    {
        GameObject go = Instantiate(placeHolderPrefab);
        TrafficSignPlaceHolder placeholder = go.GetComponent<TrafficSignPlaceHolder>();
        placeholder.manager = buttonManager;

        // The placeholder is parented to the scene object named "Grid", so the given position is a
        // local offset inside it.
        placeholder.transform.parent = GameObject.Find("Grid").transform;
        placeholder.transform.localPosition = position;
        // Copies the button's name, which TrafficSignButtonsManager set from the sign's template
        // child.
        placeholder.name = source.name;

        // The look is copied from the button's OriginalBox, tinted white and switched to the
        // Transparent/Diffuse shader.
        placeholder.GetComponent<Renderer>().material = source.transform.FindChild("OriginalBox").GetComponent<Renderer>().material;
        placeholder.GetComponent<Renderer>().material.color = Color.white;
        placeholder.GetComponent<Renderer>().material.shader = Shader.Find("Transparent/Diffuse");

        Renderer originalAdditional = source.transform.FindChild("AdditionalBox").GetComponent<Renderer>();
        // The additional sign is shown only when the button's AdditionalBox is enabled.
        // TrafficSignButtonsManager enables it for templates with at least four materials.
        if (originalAdditional.enabled)
        {

            Renderer additional = placeholder.transform.FindChild("AdditionalSign").GetComponent<Renderer>();
            additional.enabled = true;
            additional.material = originalAdditional.material;
            additional.material.color = Color.white;
            additional.material.shader = Shader.Find("Transparent/Diffuse");
        }

        // Tells the placeholder to take the actions for the instantiation of a new object.
        placeholder.InitializeInstance();

        // Rotates the sign until it reaches the requested initial position
        while (placeholder.FacingDirection != facingDirection)
        {
            // The loop ends only once FacingDirection equals the requested value, so repeated
            // ImmediateRotate calls must reach it.
            placeholder.ImmediateRotate();
        }
    }
}
