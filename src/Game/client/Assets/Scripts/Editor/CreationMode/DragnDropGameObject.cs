/*
 * Drags this object with the mouse at its own screen depth, snapping it to a grid. Pressing saves
 * an undo state and stores the depth and grab offset that dragging reuses, and the cursor stays
 * hidden until release.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DragnDropGameobject : MonoBehaviour
{
    private Vector3 screenPoint;
    private Vector3 offset;
    private EditorModeManager manager;

    void Start () {
        manager = FindObjectOfType<EditorModeManager> ();
    }

    void OnMouseDown()
    {
        if (manager != null) {
            manager.SaveUndoState ();
        }
        screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
        UnityEngine.Cursor.visible = false;
        GameObject.Find ("Cursor").GetComponent<MeshRenderer> ().enabled = false;
    }

    void OnMouseDrag()
    {
        Vector3 currentScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        Vector3 currentPosition = Camera.main.ScreenToWorldPoint(currentScreenPoint) + offset;
        // Snaps x to an integer plus 0.5, y to an integer minus 0.5 and z to an integer, so a raw
        // (2.3, 2.3, 0.7) lands at (2.5, 1.5, 1).
        transform.position = new Vector3 (Mathf.Round (currentPosition.x) + 0.5f, Mathf.Round (currentPosition.y) - 0.5f, Mathf.Round (currentPosition.z));
    }

    void OnMouseUp()
    {
        UnityEngine.Cursor.visible = true;
        GameObject.Find ("Cursor").GetComponent<MeshRenderer> ().enabled = true;
    }
}
