/*
 * Reads the current scene ID from DataLogic at start and, if it is not -1, the map key, then shows
 * both in text boxes. On -1 or an exception it shows "?", raises the error tooltip and removes its
 * game object after the tooltip's hideAfter time.
 */
using UnityEngine;

public class SceneKey : MonoBehaviour
{
    public int sceneID;
    public int sceneKey;

    public TextBox sceneIDDisplay;
    public TextBox sceneKeyDisplay;

    public ToolTipBox errorMessage;

    private void Start()
    {
        try
        {
            sceneID = DataLogic.SceneID;
            if (sceneID != -1)
            {
                sceneKey = DataLogic.GetCurrentMapKey();
            }
            UpdateDisplay();
        }
        catch
        {
            sceneID = -1;
            UpdateDisplay();
        }
    }

    void UpdateDisplay()
    {
        if (sceneID == -1)
        {
            sceneIDDisplay.SetText("?");
            sceneKeyDisplay.SetText("?");
            errorMessage.ShowToolTip();
            // Invoke by name calls the parameterless Destroy below, which destroys the whole game
            // object.
            Invoke("Destroy", errorMessage.hideAfter);
        }
        else
        {
            sceneIDDisplay.SetText(sceneID.ToString());
            sceneKeyDisplay.SetText(sceneKey.ToString());
        }
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
