/*
 * Shows a traffic sign icon with no controls. SetTrafficSign sets the main material and, if a
 * second one is given, enables the AdditionalSign child to show it. Rotate turns the icon a
 * quarter turn and steps its direction through Down, Left, Up and Right, while Update holds local
 * z at 1.
 */
using UnityEngine;

public class TrafficSignStaticIcon : MonoBehaviour
{
    private Direction facingDirection;

    public void Initialize()
    {
        this.facingDirection = Direction.Down;
    }

    void Update()
    {
        if (this.transform.localPosition.z != 1)
        {
            Vector3 pos = this.transform.localPosition;
            pos.z = 1;
            transform.localPosition = pos;
        }
    }

    public Direction FacingDirection
    {
        get { return this.facingDirection; }
    }

    public void SetTrafficSign(Material sign1, Material sign2)
    {
        this.GetComponent<Renderer>().material = sign1;
        // Without a second material the AdditionalSign renderer is left as it was.
        if (sign2 != null)
        {
            Renderer add = this.transform.FindChild("AdditionalSign").GetComponent<Renderer>();
            add.enabled = true;
            add.material = sign2;
        }
    }

    public void Rotate()
    {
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
            this.facingDirection  = Direction.Down;
        }
        // Turns the icon by -90 about z, one quarter turn per step of the direction cycle above.
        this.transform.Rotate(0, 0, -90);
    }
}
