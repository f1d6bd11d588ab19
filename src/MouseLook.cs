/*
 * Turns the transform about its local Y axis from a touch value set through SetTouchLook, and
 * tilts it about X in proportion to that yaw. When input is near zero, the yaw eases back toward
 * zero at returnSpeed. A nonzero lookBackPos instead turns it down to that angle at lookBackSpeed.
 * rotX stores the yaw itself and is clamped to minimumX..maximumX.
 */
using UnityEngine;

/// <summary>
/// <para>MouseLook rotates the transform based on the mouse delta.</para>
/// <para>Minimum and Maximum values can be used to constrain the possible rotation</para>
/// </summary>
[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLook : MonoBehaviour
{
  [System.NonSerialized]
  public float lookBackSpeed = 90;
	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float sensitivityX = 15;
  [System.NonSerialized]
  public float returnSpeed;
	public float sensitivityY = 15;
	public float minimumX = -360;
	public float maximumX = 360;
  [System.NonSerialized]
  public float yMovement;
	public float minimumY = -60;
	public float maximumY = 60;
	private float rotationY = 0;
	private float rotX = 0;
  
	void Start ()
	{
	}
  
  private float lookBackPos;
  private float touchLook;
  
	void Update () {
    // Skips all rotation while the game is paused.
    if (Time.timeScale == 0)
      return;
    float newMovement = touchLook;
    float storedMovement = Mathf.Abs(newMovement);
    if (lookBackPos != 0) {
      if (rotX > lookBackPos) {
        rotX -= lookBackSpeed * Time.deltaTime;
        if (rotX < lookBackPos) {
          lookBackPos = 0;
        }
        transform.localEulerAngles = new Vector3(0, rotX, 0);
      }
    }
    else if (rotX > 1.0F && storedMovement < 0.1F) {
      rotX -= returnSpeed * Time.deltaTime;
      if (rotX < 0) {
        rotX = 0;
      }
      transform.localEulerAngles = new Vector3 (0, rotX, 0);
    }
    else if (rotX < -1.0F && storedMovement < 0.1F) {
      rotX += returnSpeed * Time.deltaTime;
      if (rotX > 0) {
        rotX = 0;
      }
      transform.localEulerAngles = new Vector3(0, rotX, 0);
		}
		float rotationX = transform.localEulerAngles.y + newMovement * sensitivityX;
    rotX += newMovement * sensitivityX;
    rotationY += Input.GetAxis ("Mouse Y") * sensitivityY;
    rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
    rotX = Mathf.Clamp (rotX, minimumX, maximumX);
    float newY = 0.0F;
    // Pitch grows with yaw up to 90 degrees and shrinks back to zero at 180, mirrored for negative
    // yaw. For example, rotX 120 with yMovement 0.1 gives newY 6, which is applied as -6 about X.
    if (rotX > 0.0F && rotX < 90.0F) {
      newY = rotX * yMovement;
    }
    else if (rotX >= 90.0F && rotX < 180.0F) {
      newY = (180.0F - rotX) * yMovement;
    }
    else if (rotX < 0.0F && rotX > -90.0F) {
      newY = rotX * -yMovement;
    }
    else if (rotX <= -90.0F && rotX > -180.0F) {
      newY = (180.0F + rotX) * yMovement;
    }
    transform.localEulerAngles = new Vector3( - newY, rotX, 0);
    }

  /// <summary>
  /// A nonzero look moves touchLook one step toward its sign within -1..1, so going from 1 to -1
  /// takes two calls that pass through 0. A zero look resets it to 0.
  /// </summary>
  public void SetTouchLook (float look) {
    if (look > 0) {
      look = 1.0F;
      touchLook += look;
      touchLook = Mathf.Clamp(touchLook, 0, 1);
    } else if (look < 0) {
      look = -1.0F;
      touchLook += look;
      touchLook = Mathf.Clamp(touchLook, -1, 0);
    } else
      touchLook = look;
  }
}
