/*
 * Shows `stepNumber` on the first child's `TextMesh` every frame. Toggling shows or hides that
 * child and asks the scene's `PlayerObjectivesBuilder` to refresh. `Initialize` must run before
 * `LateUpdate` or toggling, since both use the cached child and builder.
 */
using UnityEngine;

public class PlayerObjectiveButton : MonoBehaviour 
{
    bool active = false;
    public int stepNumber;
    Transform text;
    PlayerObjectivesBuilder builder;

	// Use this for initialization
	void Start () 
    {
        Initialize();
	}

    public void Initialize()
    {
        text = transform.GetChild(0);
        builder = GameObject.FindObjectOfType<PlayerObjectivesBuilder>();
    }

    void LateUpdate()
    {
        // Written every frame, so changing `stepNumber` elsewhere shows up without an extra call.
        text.GetComponent<TextMesh>().text = stepNumber.ToString();
    }

    public void SwitchObjectiveState()
    {
        if (active)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }

        // Runs after the flip, so the builder reads the new `IsActive` value.
        builder.UpdateListFromScene(true);
    }

    public void Activate()
    {
        text.gameObject.SetActive(true);
        active = true;
    }

    public void Deactivate()
    {
        text.gameObject.SetActive(false);
        active = false;
    }

    public bool IsActive()
    {
        return active;
    }
}
