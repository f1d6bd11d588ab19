/*
 * Draws the start menu with immediate-mode GUI on every OnGUI call. It shows a language choice
 * first, then a main menu for entering a name, starting play, opening an evaluation page, changing
 * language or quitting. Layout uses a running cursor: OnGUI resets xpos and ypos, and each Do
 * helper draws at the cursor and moves it down, so call order sets screen order. The PlayerPrefs
 * value 'AutoLoadNextMap' lets the menu offer next map or try again, and a later frame then
 * triggers the map load.
 */
using UnityEngine;
using System;

public class IRMainMenu : MonoBehaviour
{
    /// <summary>
    /// Player balance, set from the second value LoginPlayer returns.
    /// </summary>
    public static int money;
    public float width = 250;
    public float height = 35;
    public int fontSize = 15;
    private Dialog dialogState;
    private string playerName = string.Empty;
    /// <summary>
    /// Defaults used until a login or the name field replaces them.
    /// </summary>
    public static string loggedPlayerName = "demoplayer";

    public static int playerID = 2;

    private string pin = string.Empty;
    /// <summary>
    /// 'DE', 'EN' or empty; empty makes OnGUI show the language choice. Start loads it from
    /// PlayerPrefs.
    /// </summary>
    public static string language;
    private float xpos;
    private float ypos;

    private Font arealFont;
    private bool buttonClicked = false;
    /// <summary>
    /// Seconds left to show the connection problem text; ShowMain counts it down by frame time.
    /// </summary>
    private float errorMessageTime = 0.0f;

    /// <summary>
    /// Cleared after a successful automatic load so the main menu is not drawn again.
    /// </summary>
    private bool showMenu = true;

    // Use this for initialization
    void Start ()
    {
        this.playerName = PlayerPrefs.GetString ("Nickname", string.Empty);
        language = PlayerPrefs.GetString ("Language", string.Empty);
        // Scales sizes from an 800x600 reference; for example, a width of 250 on a 1600-pixel-wide
        // screen becomes 500.
        width *= Screen.width / 800.0f;
        height *=  Screen.height / 600.0f;
        this.ypos = -Screen.height * 0.5f + this.height;
        arealFont = Resources.Load<Font> ("AREAL");

    }

    void Update ()
    {
       
    }

    private void OnGUI ()
    {
        this.xpos = 0.0f;
        this.ypos = -100.0f;
        // Font size steps by screen width: up to 640 gives 15, up to 827 gives 20, up to 939 gives
        // 21, and anything wider gives 23.
        if (Screen.width <= 640)
            fontSize = 15;
        else if (Screen.width <= 827)
            fontSize = 20;
        else if (Screen.width <= 939)
            fontSize = 21;
        else
            fontSize = 23;

        GUI.skin.label.fontSize = fontSize;
        GUI.skin.button.fontSize = fontSize;
        GUI.skin.textField.fontSize = fontSize;
        GUI.skin.label.font = arealFont;
        GUI.skin.button.font = arealFont;
        GUI.skin.textField.font = arealFont;
        GUI.skin.button.wordWrap = true;
        if (string.IsNullOrEmpty (language)) {
            this.ShowLanguage ();
        } else {
            this.ShowMain ();
        }
    }

    /// <summary>
    /// Buttons are centred horizontally, and ypos is an offset from the screen centre that starts
    /// at -100 each frame. Each button moves the cursor down by 1.1 heights; with height 35 that is
    /// 38.5.
    /// </summary>
    private bool DoButton (string text)
    {
        bool click = GUI.Button (new Rect ((Screen.width / 2) - width / 2.0f + xpos,
                                    (Screen.height / 2) - height / 2.0f + ypos,
                                    width,
                                    height),
                                    text);
        this.ypos += height * 1.1f;
        return click;
    }

    /// <summary>
    /// Labels are drawn two heights tall but move the cursor only 1.5 heights, so the next control
    /// overlaps the label's lower part.
    /// </summary>
    private void DoLabel (string text)
    {
        GUI.Label (new Rect ((Screen.width / 2) - width / 2.0f + xpos,
                                (Screen.height / 2) - height / 2.0f + ypos,
                                width,
                                height * 2),
                                text);
        this.ypos += height * 1.5f;
    }

    private string DoTextField (string text, int length)
    {
        // Spaces are removed from the text before it is shown, so a typed space disappears on the
        // next frame; length caps the number of characters.
        string input = GUI.TextField (new Rect ((Screen.width / 2) - width / 2.0f + xpos,
                                        (Screen.height / 2) - height / 2.0f + ypos,
                                        width,
                                        height),
                                        text.Replace(" ", string.Empty),
                                            length);
        this.ypos += height * 1.1f;
        return input;
    }

    /// <summary>
    /// Draws a backing box size rows tall, each row 10% wider and 25% taller than a button. The
    /// cursor does not move, so the following controls are drawn inside the box. The same box is
    /// drawn four times at one spot.
    /// </summary>
    private void DoRect (int size)
    {
        float realwidth = (width) * (1.1f);
        float realheight = (height) * (1.25f);
        GUI.Box (new Rect ((Screen.width / 2) - realwidth / 2.0f + xpos,
                            (Screen.height / 2) - realheight / 2.0f + ypos,
                            realwidth,
                            realheight * size),
                            string.Empty);
        GUI.Box (new Rect ((Screen.width / 2) - realwidth / 2.0f + xpos,
                            (Screen.height / 2) - realheight / 2.0f + ypos,
                            realwidth,
                            realheight * size),
                            string.Empty);
        GUI.Box (new Rect ((Screen.width / 2) - realwidth / 2.0f + xpos,
                            (Screen.height / 2) - realheight / 2.0f + ypos,
                            realwidth,
                            realheight * size),
                            string.Empty);
        GUI.Box (new Rect ((Screen.width / 2) - realwidth / 2.0f + xpos,
                            (Screen.height / 2) - realheight / 2.0f + ypos,
                            realwidth,
                            realheight * size),
                            string.Empty);
    }

    /// <summary>
    /// The chosen language is saved to PlayerPrefs so Start skips this choice next time.
    /// </summary>
    private void ShowLanguage ()
    {
        this.DoRect (2);
        if (this.DoButton ("Deutsch")) {
            this.dialogState = Dialog.name;
            language = "DE";
            PlayerPrefs.SetString ("Language", "DE");
        }
        if (this.DoButton ("English")) {
            this.dialogState = Dialog.name;
            language = "EN";
            PlayerPrefs.SetString ("Language", "EN");
        }
    }

    private void ShowName ()
    {
        this.DoRect (4);
        this.DoLabel (DialogDictionary.GetWelcome (language));
        // The name is copied to loggedPlayerName on every frame while it is typed, before Go is
        // pressed.
        this.playerName = this.DoTextField (this.playerName, 20);
        loggedPlayerName = this.playerName;
        if (this.DoButton (DialogDictionary.GetGo (language))) {
            PlayerPrefs.SetString ("Nickname", this.playerName);
            // A name that already exists goes to login; a new name goes to registration.
            if (DataLogic.PlayerNameExists (this.playerName)) {
                this.dialogState = Dialog.login;
            } else {
                this.dialogState = Dialog.registration;
            }
        }
    }

    private void ShowLogin ()
    {
        
        this.DoRect (5);
        // A playerID of 0 shows the name-exists text; any other value shows the invalid-pin text.
        if (playerID == 0) {
            this.DoLabel (String.Format (DialogDictionary.GetNameExists (language), this.playerName));
        } else {
            this.DoLabel (String.Format (DialogDictionary.GetInvalidPin (language), this.playerName));
        }
        this.pin = this.DoTextField (this.pin, 4);
        int val = 0;
        // Go is drawn only when the pin has exactly four characters that parse as an int; the &&
        // chain skips the button until then.
        if (!string.IsNullOrEmpty (this.pin) && this.pin.Length == 4
            && int.TryParse (this.pin, out val)
            && this.DoButton (DialogDictionary.GetGo (language))) {
            Vector2 loginInfo = DataLogic.LoginPlayer (this.playerName, this.pin);
            // LoginPlayer returns the ID and balance as a Vector2, whose float parts are cast back
            // to int.
            playerID = (int)loginInfo [0];
            money = (int)loginInfo [1];
            if (playerID > 0) {
                this.dialogState = Dialog.main;
            } 
        }
    }

    private void ShowRegister ()
    {
        this.DoRect (5);
        this.DoLabel (String.Format (DialogDictionary.GetRegisterName (language), this.playerName));
        this.pin = this.DoTextField (this.pin, 4);
        int val = 0;
        if (!string.IsNullOrEmpty (this.pin) && this.pin.Length == 4
            && int.TryParse (this.pin, out val)
            && this.DoButton (DialogDictionary.GetRegister (language))
            && DataLogic.RegisterPlayer (this.playerName, this.pin) == 1) {
            Vector2 loginInfo = DataLogic.LoginPlayer (this.playerName, this.pin);
            playerID = (int)loginInfo [0];
            money = (int)loginInfo [1];
            this.dialogState = Dialog.main;
        }
    }

    private void ShowMain ()
    {
        // Resets the time scale to 1 on every draw of the main menu.
        Time.timeScale = 1.0f;
        // AutoLoadNextMap: 1 offers the next map, -1 offers try again, 2 loads now, and 0 or any
        // other value shows the normal menu.
        int loadNextState = PlayerPrefs.GetInt ("AutoLoadNextMap", 0);
        if (loadNextState == 1 || loadNextState == -1) {
            this.DoRect (2);
            if (this.DoButton (loadNextState == 1 ? DialogDictionary.GetNext (language) : 
                               DialogDictionary.GetTryAgain (language))) {
                PlayerPrefs.SetInt ("AutoLoadNextMap", 2);
                // buttonClicked stays set, so once the load resets the state to 0 the loading or
                // error text shows instead of the menu.
                buttonClicked = true;
            } else if (this.DoButton (DialogDictionary.GetToMainMenu (language))) {
                PlayerPrefs.SetInt ("AutoLoadNextMap", 0);
            }
        } else if (loadNextState == 2) {
            this.DoRect (1);
            this.DoLabel (DialogDictionary.GetLoading (language));
            PlayerPrefs.SetInt ("AutoLoadNextMap", 0);
            // If no loader is found or loading throws, the error text shows for 3 seconds;
            // showMenu stays true, so the menu comes back afterwards.
            try {
                GameObject.FindObjectOfType<PlayerMapLoader> ().LoadIRT ();
                showMenu = false;
            } catch {
                errorMessageTime = 3.0f;
            }
            return;
        } else if (!buttonClicked && showMenu) {
            this.DoRect (6);
            this.DoLabel (DialogDictionary.GetYourName (language));
            this.playerName = this.DoTextField (this.playerName, 20);
            // Play needs a non-empty name. If loading fails, the same 3-second error path runs,
            // after which buttonClicked is cleared and the menu returns.
            if (this.DoButton (DialogDictionary.GetPlay (language))
                && !string.IsNullOrEmpty (this.playerName)) {
                PlayerPrefs.SetString ("Nickname", this.playerName);
                try {
                    GameObject.FindObjectOfType<PlayerMapLoader> ().LoadIRT ();
                } catch {
                    errorMessageTime = 3.0f;
                }
                buttonClicked = true;
            }

            if (this.DoButton (DialogDictionary.GetMyEvaluation (language))) {
                // The ID is transformed before being added to the page request; for example, 5
                // gives 2 * (65 - 741) = -1352. The page is then opened with that value and the
                // language.
                long hashedID = DataLogic.UserID;
                hashedID = 2 * (hashedID * 13 - 741);
                Application.OpenURL ("http://www.cycling-training.example/admintools/webtools/get_player_evaluation.php?hid=" + hashedID + "&lang=" + language);
            }
            if (this.DoButton ("Sprache / Language")) {
                // Clearing only the static field brings back the language choice on the next
                // frame; the stored preference remains until a new choice overwrites it.
                language = string.Empty;
            }
            if (this.DoButton (DialogDictionary.GetExit (language))) {
                this.buttonClicked = true;
                Application.Quit ();
            }

        } else {
            // Loading or error state: the error text counts down by frame time and then clears
            // buttonClicked so the menu is drawn again.
            this.DoRect (1);
            if (errorMessageTime > 0.0f) {
                errorMessageTime -= Time.deltaTime;
                this.DoLabel (DialogDictionary.GetConnectionProblem (language));
                if (errorMessageTime <= 0.0f) {
                    buttonClicked = false;
                }
            } else {
                this.DoLabel (DialogDictionary.GetLoading (language));
            }
        }
    }
}
