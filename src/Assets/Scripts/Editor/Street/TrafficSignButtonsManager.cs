/*
 * Builds the sign picker at start. Each child of this object is a sign template, and for each one
 * a button is instantiated under guiRoot, laid out in rows of numebrOfColumns from the start
 * position, and given the template's materials. The first button is activated and its texture
 * switchers are turned on.
 */
using UnityEngine;

public class TrafficSignButtonsManager : MonoBehaviour
{

    public Transform guiRoot;
    public float xStartPosition;
    public float yStartPosition;
    public int numebrOfColumns;
    public float xIncrement;
    public float yIncrement;
    public GameObject buttonPrefab;
    public TrafficSignButton currentButton;

    public Renderer mainDisplay;
    public Renderer secondaryDisplay;

    public GameObject rotateTooltip;
    public GameObject deleteTooltip;
    public GameObject dragTooltip;

	// Use this for initialization
	void Start () {
        float x = xStartPosition;
        float y = yStartPosition;

        int currentCol = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            // The wrap happens before a button is placed. With 3 columns, buttons 0-2 share the
            // first row, and button 3 starts a new row at xStartPosition, moved by yIncrement.
            // With 0 columns the wrap fires only before the first button, so all buttons share one
            // row.
            if (currentCol == numebrOfColumns)
            {
                currentCol = 0;
                y += yIncrement;
                x = xStartPosition;
            }
            Transform builder = transform.GetChild(i);
            Renderer bRenderer = builder.GetComponent<Renderer>();
            // Slot 1 becomes the button's OriginalBox material, and slot 3 becomes the
            // AdditionalBox material when the template has at least four slots. Every template
            // needs at least two slots.
            Material mat = bRenderer.materials[1];
            Material addMat = null;
            if (bRenderer.materials.Length >= 4)
            {
                addMat = bRenderer.materials[3];
            }

            GameObject buttonGO = Instantiate(this.buttonPrefab);
            buttonGO.name = builder.name;
            buttonGO.transform.FindChild("OriginalBox").GetComponent<Renderer>().material = mat;

            if (addMat != null)
            {
                buttonGO.transform.FindChild("AdditionalBox").GetComponent<Renderer>().enabled = true;
                buttonGO.transform.FindChild("AdditionalBox").GetComponent<Renderer>().material = addMat;
            }

            // Buttons sit at z = -0.1 in guiRoot's local space. x then advances by xIncrement for
            // the next column.
            Vector3 position = new Vector3(x, y, -0.1f);
            x += xIncrement;
            currentCol++;

            buttonGO.transform.parent = this.guiRoot;
            buttonGO.transform.localPosition = position;
            TrafficSignButton btn = buttonGO.GetComponent<TrafficSignButton>();
            btn.manager = this;

            // Marks the first button of the group as the current selected one.
            if (i == 0)
            {
                btn.ActivateThisButton();
                foreach (TextureSwitcher switcher in buttonGO.GetComponents<TextureSwitcher>())
                {
                    switcher.SwitchOn();
                }
            }
        }
	}
}
