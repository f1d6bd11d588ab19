/*
 * Sends the ScrollPane's selected value to the manager as a message name.
 */
using UnityEngine;

public class MainMenuCommands : MonoBehaviour {

    public MainMenuManager manager;

	public void SendSelectedMessage() {
        manager.SendMessage(GetComponent<ScrollPane>().GetSelectedValue());
    }
}
