/*
 * Lists the current user's saved maps on start and saves the current grid under a typed name.
 * Start fills the child scroll pane from DataLogic. If that throws, it shows the error tooltip and
 * destroys this object. PerformSave needs a non-empty name set through SetSceneName. It serializes
 * the current grid state to XML and stores it.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

public class SaveScene : MonoBehaviour
{
    public string sceneName;
    public ToolTipBox successMessage;
    public ToolTipBox errorMessage;

    private void Start()
    {
        try
        {
            ScrollPane scroller = GetComponentInChildren<ScrollPane>();
            scroller.SetData(new List<string>(DataLogic.GetMapsForCurrentUser(false)));
        }
        catch
        {
            //error message go
            errorMessage.transform.parent = null;
            errorMessage.ShowToolTip();
            Destroy(errorMessage.gameObject, errorMessage.hideAfter + 0.5f);
            Destroy(gameObject);
        }
    }

    public void SetSceneName(string name)
    {
        sceneName = name.Trim();
    }

    public void PerformSave()
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        try
        {
            int saved = DataLogic.SaveMap(sceneName, GetMapData());
            // Any result other than 1 jumps to the catch, so the error tooltip shows and this
            // object stays for another try.
            if (saved != 1)
            {
                throw new Exception();
            }

            // Detaching keeps the tooltip alive after this object is destroyed; the tooltip itself
            // goes half a second after it hides.
            successMessage.transform.parent = null;
            successMessage.ShowToolTip();
            Destroy(successMessage.gameObject, successMessage.hideAfter + 0.5f);
            Destroy(gameObject);
        }
        catch
        {
            errorMessage.ShowToolTip();
        }
    }

    string GetMapData()
    {
        GridStateRepository gridRepository = GameObject.FindObjectOfType<GridStateRepository>();

        GridState gridState = gridRepository.getCurrentGridState();

        // Using the runtime type means the XML covers the actual GridState subclass, not only the
        // declared type.
        XmlSerializer serializer = new XmlSerializer(gridState.GetType());

        StringWriter stringWriter = new StringWriter();
        serializer.Serialize(stringWriter, gridState);

        return stringWriter.ToString();
    }
}
