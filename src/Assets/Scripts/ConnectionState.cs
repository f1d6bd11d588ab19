using UnityEngine;

public class ConnectionState : MonoBehaviour
{
    public Renderer[] renderers;
    private float errorTime;
    private bool currentState;
    private string messageText;

    public TextMesh message;

    void Start()
    {
        SetRenderers(false);
        errorTime = 0.0f;
        messageText = message.text;
    }

    /// <summary>
    /// While __error is 1 the timer runs: after 5 s the message changes, and from 8 s SetPlayerMain
    /// is called every frame until the error clears. Any success resets the timer and restores the
    /// text captured in Start.
    /// </summary>
    void Update()
    {
        if (DataAccess.__error == 1)
        {
            // Enable text
            if (!currentState)
            {
                SetRenderers(true);
            }

            errorTime += Time.deltaTime;

            if (errorTime >= 5.0f)
            {
                message.text = "WIRD BEENDET";
            }

            if (errorTime >= 8.0f)
            {
                EditorModeManager editorModeManager = (EditorModeManager)FindObjectOfType(typeof(EditorModeManager));
                editorModeManager.SetPlayerMain();
            }
        }
        else
        {
            // Disable text
            if (currentState)
            {
                SetRenderers(false);
                message.text = messageText;
            }

            errorTime = 0.0f;
        }
    }

    private void SetRenderers(bool state)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = state;
        }

        currentState = state;
    }
}
