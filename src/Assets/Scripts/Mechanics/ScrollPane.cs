/*
 * Shows a window of strings from data, creating one elementPrefab per visible item under the child
 * named "data" at fixed vertical offsets. index is the first item shown, and ScrollUp/ScrollDown
 * move it by one and rebuild the window. SetData replaces the list, makes duplicate texts
 * distinct, and resets index to 0. values is read by position alongside data. OnSelectionChanged
 * records the selected text and forwards it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollPane : MonoBehaviour {

    public MessageSender[] selectionChangeMessages;
    public int index;
    public int visibleElements = 7;
    public Transform upButton;
    public Transform downButton;
    public List<string> data;
    public List<string> values;
    public GameObject elementPrefab;

    private float[] positions;
    private string selectedData;

    public int maxDataLength = 0;

	// Use this for initialization
	void Start () {
	    InitPositions();
        ShowData();
	}

    private void InitPositions() {
        index = 0;
        // An even count is lowered by one so there is a centre slot. For 7, middle is 3 and delta
        // is 0.1, giving positions 0.3, 0.2, 0.1, 0, -0.1, -0.2, -0.3 from top to bottom.
        if (visibleElements % 2 == 0) {
            visibleElements--;
        }
        positions = new float[visibleElements];
        int middle = visibleElements / 2;
        positions[middle] = 0;
        float delta = 0.7f / visibleElements;
        for (int i = 1; i <= middle; i++) {
            positions[middle + i] = delta * -i;
            positions[middle - i] = delta * i;
        }
    }

    public void SetData(List<string> data) {
        this.data = data;
        DetectDublications();
        InitPositions();
        ShowData();
	}

    private void DetectDublications() {

        if (data == null) {
            return;
        }

        // The counter grows over the whole list, so each later duplicate gets more trailing spaces
        // than any before. For "a","a","a", the second becomes "a " and the third "a  ", so all
        // texts differ. The caller's list is changed in place.
        int countDuplicates = 1;
        //compare to other
        for (int current = 0; current < data.Count; current++) {
            for (int other = current + 1; other < data.Count; other++) {
                //we have a dublication
                if (data[current].Equals(data[other])) {
                    //apply changes that are only visible
                    for (int k = 0; k < countDuplicates; k++) {
                        data[other] += " ";
                    }
                    //one more time
                    countDuplicates++;
                }
            }
        }
    }

    public void SetData(List<string> values, List<string> data) {
        this.values = values;
        SetData(data);
    }

    private void ShowData() {
        if (data == null) {
            return;
        }
        //destroy old data
        Transform dataContainer = transform.FindChild("data");
        // Unity's Destroy only takes effect at the end of the frame, so the old children still
        // exist while the new ones are added.
        for (int i = 0; i < dataContainer.childCount; i++) {
            Destroy(dataContainer.GetChild(i).gameObject);
        }
        //create data container
        for (int i = 0; i < positions.Length && index + i < data.Count; i++) {
            GameObject element = Instantiate(elementPrefab);
            element.transform.parent = dataContainer;

            TextLabel label = element.GetComponent<TextLabel>();
            string text = data[index + i];
            // With maxDataLength 5, "abcdefgh" is shown as "abcde...", and the full text goes into
            // the tooltip.
            if (maxDataLength > 0 && text.Length > maxDataLength) {
                label.displayText = text.Substring(0, maxDataLength) + "...";
                label.GetComponentInChildren<ToolTipBox>().GetComponentInChildren<TextMesh>().text = text;
            }
            else {
                label.displayText = text;
            }

            element.transform.localPosition = new Vector3(0, positions[i], -0.1f);
        }

        //update listing controlls
        upButton.gameObject.SetActive(index > 0);
        // The down button shows only while items remain below the window.
        downButton.gameObject.SetActive(index + visibleElements < data.Count);

    }
    public string GetSelectedItem() {
        return selectedData;
    }

    public string GetSelectedValue() {
        // Duplicates were made distinct by padding, so each text maps to one position. A selection
        // not found in data gives index -1, which throws ArgumentOutOfRangeException.
        return values[data.IndexOf(selectedData)];
    }

    public void OnSelectionChanged(string newValue) {
        this.selectedData = newValue;
        foreach (MessageSender sender in selectionChangeMessages) {
            if (sender.target == null) {
                // Sends to this object need no receiver, but sends to an explicit target require
                // one.
                SendMessage(sender.messageName, newValue, SendMessageOptions.DontRequireReceiver);
            }
            else {
                sender.target.SendMessage(sender.messageName, newValue, SendMessageOptions.RequireReceiver);
            }
        }
    }

    public void ScrollUp() {
        if (index > 0) {
            index--;
            ShowData();
        }
    }

    public void ScrollDown() {
        if (index + visibleElements < data.Count) {
            index++;
            ShowData();
        }
    }

    /// <summary>
    /// The call with an argument resolves to Unity's Object.Destroy and removes the whole pane
    /// object.
    /// </summary>
    public void Destroy() {
        Destroy(this.gameObject);
    }

}
