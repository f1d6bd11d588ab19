using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Edits a light's stateString, one character and one marker per step of secondsPerMarker seconds.
/// 'R', 'G' and 'Y' map to the red, green and yellow materials.
/// </summary>
public class TransitionEditor : MonoBehaviour
{
    private TrafficLightButton _btn;

    public GameObject trafficLightMarkPrefab;
    public Material red;
    public Material green;
    public Material yellow;

    [HideInInspector]
    public Material paintMaterial;

    /// <summary>
    /// Local position where the first marker wiil be placed
    /// </summary>
    public float firstMarkerPosition = -0.5f;

    /// <summary>
    /// Horizontal distance between two consecutive markers
    /// </summary>
    public float markerDisplacement = 0.025f;

    private float originalScale;

    /// <summary>
    /// How much markers can be displayed before resizing them.
    /// </summary>
    public int displayCapacity = 40;

    public int secondsPerMarker = 3;

    private List<GameObject> generatedMarkers = new List<GameObject>();

    public TextMesh timeDisplay;

    public TrafficLightButton connectedButton
    {
        get
        {
            return _btn;
        }
        set
        {
            // Setting null keeps the existing markers. Only a non-null button refreshes them.
            _btn = value;
            if (_btn != null)
            {
                SetStateString(_btn.properties.stateString);
            }
        }
    }

    /// <summary>
    /// Appends one red step. Requires connectedButton to be set.
    /// </summary>
    public void IncreaseTime()
    {
        
        if (string.IsNullOrEmpty(connectedButton.properties.stateString))
        {
            connectedButton.properties.stateString = "R";
        } 
        else
        {
            connectedButton.properties.stateString += "R";
        }

        OnStateStringUpdate();
        UpdateMarkersFromStateString();
    }

    public void DecreaseTime()
    {
        // Never shortens the program below one step.
        if (!string.IsNullOrEmpty(connectedButton.properties.stateString) && connectedButton.properties.stateString.Length > 1)
        {
            connectedButton.properties.stateString = connectedButton.properties.stateString.Substring(0, connectedButton.properties.stateString.Length - 1);
        }

        OnStateStringUpdate();
        UpdateMarkersFromStateString();
    }

    /// <summary>
    /// Sets the state string of the connected button and refreshes the markers.
    /// </summary>
    public void SetStateString(string stateString)
    {
        connectedButton.properties.stateString = stateString;
        UpdateMarkersFromStateString();
    }

    public void CloseEditor()
    {
        connectedButton.SwitchEditMode();
    }

    public void UpdateStateStringFromMarkers()
    {
        string stateString = string.Empty;
        foreach (GameObject go in generatedMarkers)
        {
            // Markers are read back by material color, tested red, then green, then yellow. A
            // marker of any other color is dropped from the string.
            if (go.GetComponent<Renderer>().material.color == red.color)
            {
                stateString += "R";
            }
            else if (go.GetComponent<Renderer>().material.color == green.color)
            {
                stateString += "G";
            }
            else if (go.GetComponent<Renderer>().material.color == yellow.color)
            {
                stateString += "Y";
            }
        }

        connectedButton.properties.stateString = stateString;
        OnStateStringUpdate();
    }

    /// <summary>
    /// Updates the state program of the connected button and updates the state program in the repository
    /// </summary>
    void OnStateStringUpdate()
    {
        GridStateRepository repo = FindObjectOfType<GridStateRepository>();
        GridState state = repo.getCurrentGridState();

        // Only the first stored light matching the button is updated. If none matches, the
        // repository is left unchanged.
        foreach (TrafficLightProperties props in state.TrafficLights)
        {
            if (props.IsSameOf(connectedButton.properties))
            {
                props.CopyFrom(connectedButton.properties);
                return;
            }
        }
    }

    /// <summary>
    /// Recreates the markers based on the current string state.
    /// </summary>
    void UpdateMarkersFromStateString()
    {
        if (connectedButton == null)
        {
            foreach (GameObject go in this.generatedMarkers)
            {
                Destroy(go);
            }
            this.generatedMarkers.Clear();
        }
        else
        {
            // If I have less marks that I need to display, creates the lacking markers.
            int missingMarks = connectedButton.properties.stateString.Length - generatedMarkers.Count;

            // If there are more Markers than the needed in the property, removes the unneeded markers.
            if (missingMarks < 0)
            {
                while (generatedMarkers.Count > connectedButton.properties.stateString.Length)
                {
                    Destroy(generatedMarkers[generatedMarkers.Count - 1]);
                    generatedMarkers.RemoveAt(generatedMarkers.Count - 1);
                }
            }

            // When missingMarks is negative, the surplus was already removed above and this loop
            // runs zero times.
            for (int i = 0 ; i < missingMarks; i++)
            {
                GameObject mark = Instantiate(trafficLightMarkPrefab);
                generatedMarkers.Add(mark);
            }

            // Updates all the markers to correspond with the string state.
            for (int i = 0; i < generatedMarkers.Count; i++)
            {
                GameObject mark = generatedMarkers[i];
                mark.transform.parent = this.transform;
                Vector3 markPosition = new Vector3(firstMarkerPosition + markerDisplacement * i, 0, -0.1f);
                mark.transform.localPosition = markPosition;

                MarkerColorSwitcher switcher = mark.GetComponent<MarkerColorSwitcher>();
                switcher.parentEditor = this;

                // The first marker's width is captured once, where zero means not yet captured.
                // Every marker is reset to it before any shrinking.
                if (originalScale == 0)
                {
                    originalScale = mark.transform.localScale.x;
                }

                Vector3 newMarkScale = mark.transform.localScale;
                newMarkScale.x = originalScale;
                mark.transform.localScale = newMarkScale;
                // Any other character leaves the marker's previous material.
                switch (connectedButton.properties.stateString[i])
                {
                    case 'R':
                        mark.GetComponent<Renderer>().material = red;
                        break;
                    case 'G':
                        mark.GetComponent<Renderer>().material = green;
                        break;
                    case 'Y':
                        mark.GetComponent<Renderer>().material = yellow;
                        break;
                }
            }

            // Updates the time display based on the string state
            timeDisplay.text = (connectedButton.properties.stateString.Length * secondsPerMarker).ToString() + "s";

            float fDisplayCapacity = displayCapacity;

            // Resize the markers if there is more than the display capacity
            if (generatedMarkers.Count > fDisplayCapacity)
            {
                float prop = fDisplayCapacity / generatedMarkers.Count;

                int ind = 0;
                foreach (GameObject go in this.generatedMarkers)
                {
                    Transform t = go.transform;
                    Vector3 scale = t.localScale;
                    scale.x = originalScale * prop;
                    t.localScale = scale;

                    Vector3 pos = t.localPosition;
                    pos.x = pos.x - (1 - prop) *(ind) * markerDisplacement;
                    t.localPosition = pos;

                    ind++;
                }
            }
        }
    }
}
