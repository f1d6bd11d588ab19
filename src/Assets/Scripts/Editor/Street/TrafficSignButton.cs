/*
 * Drives one sign button in the editor palette. Start caches the scene's RoadMarkerManager and
 * GridStateRepository and sorts this object's TextureSwitchers into a hover one and a click one.
 * Update makes the manager's current button show its clicked background and tints child renderers
 * to the root color. ActivateThisButton makes this the current button, clears any road marker,
 * copies this button's box materials to the manager's displays and turns off street colliders.
 */
using UnityEngine;

public class TrafficSignButton : MonoBehaviour
{
    private TrafficSign trafficSign;

    public TrafficSignButtonsManager manager;

    private RoadMarkerManager rmManager;
    private GridStateRepository repository;

    private TextureSwitcher mouseOverSwitcher;
    private TextureSwitcher mouseClickSwitcher;

    private Material mouseOverOffMat;

    void Start()
    {
        // Needed for matching requirements of GUI
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            foreach (Material m in r.materials)
            {
                m.shader = Shader.Find("Diffuse");
            }
        }

        rmManager = FindObjectOfType<RoadMarkerManager>();
        repository = FindObjectOfType<GridStateRepository>();

        // Gets the switchers for mouse over and mouse click behavior.
        foreach(TextureSwitcher sw in GetComponents<TextureSwitcher>()){
            // A switcher with an empty switchGroup is taken as the hover one and any other as the
            // click one; if several match, the last one found wins.
            if (string.IsNullOrEmpty(sw.switchGroup))
            {
                this.mouseOverSwitcher = sw;
                // The hover switcher's own off material is kept so Update can put it back once
                // this button is no longer current.
                this.mouseOverOffMat = this.mouseOverSwitcher.switchedOffMaterial;
            }
            else
            {
                this.mouseClickSwitcher = sw;
            }
        }

    }

    void Update()
    {
        // Checked every frame, so when another button becomes current this one gets its normal
        // background back on the next Update.
        if (this.manager.currentButton == this)
        {
            // Forces the background of this button to display the same texture as if it was clicked.
            mouseOverSwitcher.switchedOffMaterial = this.mouseClickSwitcher.switchedOnMaterial;
        }
        else
        {
            mouseOverSwitcher.switchedOffMaterial = this.mouseOverOffMat;
        }

        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.material.color = GetComponent<Renderer>().material.color; 
        }
    }

    public TrafficSign TrafficSign
    {
        get { return this.trafficSign; }
        set { this.trafficSign = value; }
    }

    /// <summary>
    /// Marks this sign as the current selected one.
    /// </summary>
    public void ActivateThisButton()
    {
        this.manager.currentButton = this;

        // The null check covers scenes where Start found no RoadMarkerManager.
        if (rmManager != null)
        {
            rmManager.currentMarker = null;
        }

        manager.mainDisplay.material = this.transform.FindChild("OriginalBox").GetComponent<Renderer>().material;
        // The secondary display is shown only when this button's AdditionalBox renderer is
        // enabled.
        manager.secondaryDisplay.enabled = this.transform.FindChild("AdditionalBox").GetComponent<Renderer>().enabled;
        manager.secondaryDisplay.material = this.transform.FindChild("AdditionalBox").GetComponent<Renderer>().material;

        if (repository != null)
        {
            repository.DisableStreetColliders();
        }
    }
}
