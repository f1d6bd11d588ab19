/*
 * Shows an in-game save dialog and writes the grid state to an XML file under the application's
 * data folder. PerformSave opens the dialog, and OnGUI then draws a window on each GUI pass whose
 * callback, FileBrowserWindow, runs FileBrowser. The shared field location holds the chosen path
 * relative to the data folder, and clicks and typing change it. When FileBrowser reports the
 * dialog finished, the window closes and, unless it was cancelled, location is turned into an .xml
 * file name and passed to the grid state repository's save.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class Save : MonoBehaviour
{
    #region Variables
    public GameObject blocker;

    bool fileBrowser;

    DirectoryInfo directoryInfo;
    DirectoryInfo directorySelection;
    FileInfo fileSelection;
    Vector2 directoryScroll;
    Vector2 fileScroll;
    /// <summary>
    /// Set when the dialog ends without saving, either from the X button or from a location that
    /// cannot form a path.
    /// </summary>
    bool closed;

    /// <summary>
    /// Path relative to Application.dataPath that starts as "/"; it ends in '/' when a folder was
    /// chosen and not when a file was.
    /// </summary>
    string location;
    #endregion

    public ToolTipBox errorMessage;
    #region Methods
    public void PerformSave()
    {
        fileBrowser = true;
        location = "/";
        fileScroll = new Vector2(0, 1);
        directoryScroll = new Vector2(0, 1);
        setColliderTo(false);
        closed = false;
    }

    /// <summary>
    /// GUI.Window calls this for each GUI event, and FileBrowser returns true only on the pass that
    /// finishes the dialog.
    /// </summary>
    public void FileBrowserWindow(int idx)
    {
        if (FileBrowser())
        {
            fileBrowser = false;
            setColliderTo(true);
            if (!closed)
            {
                if (location.EndsWith(".xml"))
                {
                    // Index Length-5 is the character just before ".xml"; if it is '/', the name
                    // is only ".xml", so "Saves/.xml" is saved as "Saves/SaveFile.xml".
                    if (location[(location.Length - 1) - 4] != '/')
                    {
                        GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().save(Application.dataPath + "/" + location);
                    }
                    else
                    {
                        GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().save(Application.dataPath + "/" + location.Substring(0, location.LastIndexOf('/') + 1) + "SaveFile.xml");
                    }
                }
                else
                {
                    // Without the extension, "Saves/level" gets ".xml" appended, while a folder
                    // path ending in '/' gets "SaveFile.xml".
                    if (location[location.Length - 1] != '/')
                    {
                        try
                        {
                            GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().save(Application.dataPath + "/" + location + ".xml");
                        }
                        catch
                        {
                            errorMessage.ShowToolTip();
                        }
                    }
                    else
                    {
                        GameObject.Find(GridStateRepository.GRID_STATE_REPOSITORY_NAME).GetComponent<GridStateRepository>().save(Application.dataPath + "/" + location + "SaveFile.xml");
                    }
                }
            }
        }
    }

    /// <summary>
    /// The blocker is active exactly while colliderOn is false, which is the time the dialog is
    /// open.
    /// </summary>
    void setColliderTo(bool colliderOn)
    {
        blocker.SetActive(!colliderOn);
    }

    // FileBrowser GUI
    public void OnGUI()
    {
        if (fileBrowser)
        {
            GUI.Window(0, new Rect((Screen.width - 430) / 2, (Screen.height - 380) / 2, 430, 380), FileBrowserWindow, "Where you want to save?");
        }
    }

    public bool FileBrowser()
    {
        #region Variables
        bool value = false;
        int ButtonWidth;
        #endregion
        /*FileBrowser*/
        #region Try to get the curret location
        try
        {
            fileSelection = new FileInfo(Application.dataPath + location);
        }
        catch
        {
            // a location that no path can be: nothing is saved
            closed = true;
            errorMessage.ShowToolTip();
            return true;
        }
        #endregion

        #region Get Directory
        // An existing folder is listed itself; otherwise the folder holding the named file is
        // listed, so a typed new file name still shows its folder.
        if (Directory.Exists(fileSelection.FullName))
        {
            directoryInfo = new DirectoryInfo(Application.dataPath + location);
        }
        else
        {
            directoryInfo = fileSelection.Directory;
        }
        #endregion

        #region GO Back
        if (GUI.Button(new Rect(10, 20, 25, 20), "X"))
        {
            closed = true;
            value = true;
        }
        if (GUI.Button(new Rect(45, 20, 375, 20), "Up one level"))
        {
            try
            {
                directoryInfo = directoryInfo.Parent;
                // Splitting the slash-normalised full path on dataPath and taking the second part
                // gives the path relative to the data folder; above the data folder there is no
                // second part, the exception is swallowed and location is unchanged.
                location = directoryInfo.FullName.Replace("\\", "/").Split(new string[] { Application.dataPath }, System.StringSplitOptions.None)[1] + "/";
            }
            catch { /*Do Nothing*/}
        }
        #endregion

        #region Folders

        GUILayout.BeginArea(new Rect(10, 40, 200, 300));
        GUILayout.Label("Directories:");
        directoryScroll = GUILayout.BeginScrollView(directoryScroll);
        // With null passed as selected, the result is only the folder clicked in this GUI event,
        // or null; a click moves location into that folder for the next pass.
        directorySelection = SelectListDirectories(
                    directoryInfo.GetDirectories(),
                    null,
                    GUI.skin.GetStyle("Button"),
                    GUI.skin.GetStyle("Label")) as DirectoryInfo;
        GUILayout.EndScrollView();

        GUILayout.EndArea();

        if (directorySelection != null)
        {
            location = directorySelection.FullName.Replace("\\", "/").Split(new string[] { Application.dataPath }, System.StringSplitOptions.None)[1] + "/";
        }

        #endregion

        #region Files
        GUILayout.BeginArea(new Rect(220, 40, 200, 300));
        GUILayout.Label("Files:");

        fileScroll = GUILayout.BeginScrollView(fileScroll);
        fileSelection = SelectListFiles(
                    directoryInfo.GetFiles(),
                    null,
                    GUI.skin.GetStyle("Button"),
                    GUI.skin.GetStyle("Label")) as FileInfo;
        GUILayout.EndScrollView();

        GUILayout.EndArea();

        if (fileSelection != null)
        {
            // A clicked file sets location without a trailing '/', so saving targets that file.
            location = fileSelection.FullName.Replace("\\", "/").Split(new string[] { Application.dataPath }, System.StringSplitOptions.None)[1];
        }
        #endregion

        #region Info
        GUILayout.BeginArea(new Rect(10, 350, 410, 20));
        GUILayout.BeginHorizontal();

        // An edit is kept only while the last '/' stays at the same index, so the file name can
        // change but not the folder part; "Saves/a" to "Saves/ab" is kept, while deleting the
        // slash is undone.
        string lastLocation = location;
        location = GUILayout.TextArea(location);
        if (lastLocation.LastIndexOf('/') != location.LastIndexOf('/'))
        {
            location = lastLocation;
        }

        ButtonWidth = (int)GUI.skin.GetStyle("Button").CalcSize(new GUIContent("Select")).x;
        // Select ends the dialog with closed still false, so the current location is saved.
        if (GUILayout.Button("Select", GUILayout.Width(ButtonWidth)))
        {
            value = true;
        }

        GUILayout.EndHorizontal();
        GUILayout.EndArea();
        #endregion

        return value;
    }


    public static object SelectListFiles(System.Collections.ICollection list, object selected, GUIStyle defaultStyle, GUIStyle selectedStyle)
    {
        foreach (object c in list)
        {
            // Only entries whose names contain ".xml" and not ".meta" are listed, each labelled
            // with the text after its last backslash.
            if (c.ToString().Contains(".xml") && !c.ToString().Contains(".meta"))
            {
                if (GUILayout.Button(c.ToString().Substring(c.ToString().LastIndexOf('\\') + 1), (selected != c) ? defaultStyle : selectedStyle))
                {
                    selected = c;
                }
            }
            else
            {
                continue;
            }
        }
        return selected;
    }

    public static object SelectListDirectories(System.Collections.ICollection list, object selected, GUIStyle defaultStyle, GUIStyle selectedStyle)
    {
        foreach (object c in list)
        {
            // Backslashes become '/' before splitting, so the button shows the last folder name
            // with either separator.
            string[] folders = c.ToString().Replace("\\", "/").Split(new string[] { "/" }, System.StringSplitOptions.None);
            if (GUILayout.Button(folders[folders.Length - 1], (selected != c) ? defaultStyle : selectedStyle))
            {
                selected = c;
            }
        }
        return selected;
    }
    #endregion
}
