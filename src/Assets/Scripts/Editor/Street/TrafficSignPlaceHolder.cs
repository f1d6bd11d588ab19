/*
 * Controls one traffic sign placed on the grid: it tracks the facing direction, keeps the sign
 * registered in TrafficSignList and converts the sign to and from TrafficSign data.
 * InitializeInstance registers the sign and points the tooltip messages of the Rotate and Delete
 * children, and of the sign itself, at the manager's tooltips. Rotate and Delete first save an
 * undo state, while ImmediateRotate and DeleteWithoutSave skip that. Deserialize rebuilds a sign
 * through the cursor's TrafficSignAdder, using the palette button whose name matches the stored
 * sign name.
 */
using UnityEngine;

public class TrafficSignPlaceHolder : MonoBehaviour
{
    private Direction facingDirection;
    private Transform rotateButton;
    private Transform deleteButton;
    public TrafficSignButtonsManager manager;
    private EditorModeManager editorManager;
    static private Transform buttonsParent;

    // Use this for initialization
    void Start()
    {
        this.editorManager = FindObjectOfType<EditorModeManager>();
    }

    public void InitializeInstance()
    {
        // Every new placeholder starts facing Down, and PerformRotation steps on from there.
        this.facingDirection = Direction.Down;
        TrafficSignList.AddToList(this);
        this.rotateButton = this.transform.FindChild("Rotate");
        this.deleteButton = this.transform.FindChild("Delete");

        ActionListener rotateListner = this.rotateButton.GetComponent<ActionListener>();
        ActionListener deleteListener = this.deleteButton.GetComponent<ActionListener>();
        ActionListener listener = this.GetComponent<ActionListener>();

        foreach(MouseActionListener l in deleteListener.monitoredMouseActions)
        {
            foreach(MessageSender s in l.customMessages)
            {
                // Only the show and hide tooltip messages are retargeted, and every other message
                // keeps its target.
                if (s.messageName.Equals("ShowToolTip") || s.messageName.Equals("HideToolTip"))
                {
                    s.target = this.manager.deleteTooltip;
                }
            }
        }

        foreach (MouseActionListener l in rotateListner.monitoredMouseActions)
        {
            foreach (MessageSender s in l.customMessages)
            {
                if (s.messageName.Equals("ShowToolTip") || s.messageName.Equals("HideToolTip"))
                {
                    s.target = this.manager.rotateTooltip;
                }
            }
        }

        foreach (MouseActionListener l in listener.monitoredMouseActions)
        {
            foreach (MessageSender s in l.customMessages)
            {
                if (s.messageName.Equals("ShowToolTip") || s.messageName.Equals("HideToolTip"))
                {
                    s.target = this.manager.dragTooltip;
                }
            }
        }
    }

    void Update()
    {
        // Holds local z at 1 every frame. For example, Deserialize places the sign at z 0, and the
        // next Update moves it to 1.
        if (this.transform.localPosition.z != 1)
        {
            Vector3 pos = this.transform.localPosition;
            pos.z = 1;
            transform.localPosition = pos;
        }
    }

    void OnMouseUp()
    {
        // Releasing the mouse over the sign rebuilds the whole state list, so a moved sign's new
        // local position is stored.
        TrafficSignList.UpdateStateList();
    }
    private void PerformRotation(bool finalPosition)
    {
        // Each call steps the direction one place in the cycle Down, Left, Up, Right, Down,
        // matching the quarter turn below.
        if (this.facingDirection == Direction.Down)
        {
            this.facingDirection = Direction.Left;
        }
        else if (this.facingDirection == Direction.Left)
        {
            this.facingDirection = Direction.Up;
        }
        else if (this.facingDirection == Direction.Up)
        {
            this.facingDirection = Direction.Right;
        }
        else if (this.facingDirection == Direction.Right)
        {
            this.facingDirection = Direction.Down;
        }

        // Forces children to be unrelated and keep the position
        this.rotateButton.parent = this.deleteButton.parent = null;

        // A rotation of -90 about z turns only the sign. The buttons were detached above and are
        // reattached afterwards, so they do not turn with it.
        this.transform.Rotate(0, 0, -90);
        this.rotateButton.parent = this.deleteButton.parent = this.transform;

        // Updates the repository
        if (finalPosition)
        {
            TrafficSignList.UpdateStateList();
        }
    }

    public void Rotate()
    {
        // editorManager is null when the scene has no EditorModeManager or while DeleteWithoutSave
        // runs, and then no undo state is saved.
        if (this.editorManager != null)
        {
            editorManager.SaveUndoState();
        }
        PerformRotation(true);
    }

    public void ImmediateRotate()
    {
        PerformRotation(false);
    }

    public void Delete()
    {
        if (this.editorManager != null)
        {
            editorManager.SaveUndoState();
        }
        TrafficSignList.RemoveFromList(this);
        // Destroy is deferred to the end of the frame, and the sign is already out of the list, so
        // the rebuilt state no longer contains it.
        Destroy(this.gameObject);
    }

    public void DeleteWithoutSave()
    {
        // Nulling editorManager for the duration of Delete makes it skip SaveUndoState; the field
        // is restored afterwards.
        EditorModeManager placeholderManager = this.editorManager;
        this.editorManager = null;
        Delete();
        this.editorManager = placeholderManager;
    }

    public Direction FacingDirection
    {
        get { return this.facingDirection; }
    }

    public TrafficSign Serialize()
    {
        TrafficSign sign = new TrafficSign();
        // The GameObject name is stored, and Deserialize looks up the palette button by this name,
        // so the two must match.
        sign.SignName = this.name;
        sign.FacingDirection = this.facingDirection;
        // Only local x and y are stored, and TrafficSign rounds them to one decimal, so 3.14
        // becomes 3.1.
        sign.Position = new Vector2(this.transform.localPosition.x, this.transform.localPosition.y);

        return sign;
    }

    private static Transform ButtonsParent
    {
        get
        {
            // The button parent is looked up once and cached in a static field; it is looked up
            // again only when the cached one compares equal to null.
            if (buttonsParent == null)
            {
                TrafficSignButton btn = FindObjectOfType<TrafficSignButton>();
                buttonsParent = btn.transform.parent;
            }
            return buttonsParent;
        }
    }

    public static void Deserialize(TrafficSign sign)
    {

        TrafficSignAdder adder = GameObject.Find("Cursor").GetComponent<TrafficSignAdder>();
        adder.AddSignPlaceHolder(
            ButtonsParent.FindChild(sign.SignName).GetComponent<TrafficSignButton>(),
            new Vector3(sign.Position.x, sign.Position.y, 0),
            sign.FacingDirection
        );
    }
}
