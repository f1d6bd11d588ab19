/*
 * Switches among five menu panels: each Show method activates exactly one panel and deactivates
 * the other four. The tutorial and load paths also record in PlayerPrefs whether hints should be
 * shown.
 */
using UnityEngine;

public class MainMenuManager : MonoBehaviour {

    public GameObject mainMenu;
    public GameObject helpScreen;
    public GameObject helpScreen2;
    public GameObject tutorialList;
    public GameObject loadDialog;

	void Start () {
        // With ShowSummary unset or 0, the panels keep the active state they have in the scene.
        if (PlayerPrefs.GetInt("ShowSummary", 0) == 0) {
            return;
        }
        ShowMainMenu();
	}

    public void ShowMainMenu() {
        mainMenu.SetActive(true);
        helpScreen.SetActive(false);
        helpScreen2.SetActive(false);
        tutorialList.SetActive(false);
        loadDialog.SetActive(false);
    }

    public void ShowTutorials() {
        // ShowHints is set to 1 here and in ShowLoadDialog, and to 0 in ShowLoadDialogTest.
        PlayerPrefs.SetInt("ShowHints", 1);
        mainMenu.SetActive(false);
        helpScreen.SetActive(false);
        helpScreen2.SetActive(false);
        tutorialList.SetActive(true);
        loadDialog.SetActive(false);
    }

    public void ShowHelp() {
        mainMenu.SetActive(false);
        helpScreen.SetActive(true);
        helpScreen2.SetActive(false);
        tutorialList.SetActive(false);
        loadDialog.SetActive(false);
    }

    public void ShowLoadDialog() {
        PlayerPrefs.SetInt("ShowHints", 1);
        mainMenu.SetActive(false);
        helpScreen.SetActive(false);
        helpScreen2.SetActive(false);
        tutorialList.SetActive(false);
        loadDialog.SetActive(true);
    }
    public void ShowLoadDialogTest() {
        PlayerPrefs.SetInt("ShowHints", 0);
        mainMenu.SetActive(false);
        helpScreen.SetActive(false);
        helpScreen2.SetActive(false);
        tutorialList.SetActive(false);
        loadDialog.SetActive(true);
    }

    public void ShowHelp2() {
        mainMenu.SetActive(false);
        helpScreen.SetActive(false);
        helpScreen2.SetActive(true);
        tutorialList.SetActive(false);
        loadDialog.SetActive(false);
    }

    public void ExitGame() {
        Application.Quit();
    }

    /// <summary>
    /// Unlike the Show methods, this activates the load dialog without deactivating the other
    /// panels.
    /// </summary>
    void StartIRT() {
        loadDialog.SetActive(true);
    }
}
