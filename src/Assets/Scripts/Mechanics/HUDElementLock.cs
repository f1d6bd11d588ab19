/*
 * Each frame, in edit mode too, pins a child of the HUD camera to an anchor on the edge of that
 * camera's orthographic view and sets its depth from priority; during play, an aspect change sends
 * OnCameraAspectChange to its own GameObject, which PositionSwitcher handles by rebasing its
 * position.
 */
using UnityEngine;

[ExecuteInEditMode()]

public class HUDElementLock : MonoBehaviour {
    public HUDAnchor anchor = HUDAnchor.center;
    public bool snap = true;
    public int priority;
    private Camera cam;
    private float lastAspect;

    void Update () {
        if (GetCam() != null && transform.parent == GetCam().transform) {

            Vector3 pos = transform.localPosition;
            if (snap) {
                // Casting truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
                pos.x = (int)transform.localPosition.x;
                pos.y = (int) transform.localPosition.y;
                pos.z = (int) transform.localPosition.z;
            }

            //custom calc
            if (anchor == HUDAnchor.center) {
                pos = Vector3.zero;
            }

            //priority (depth) is counted from camera's position
            priority = Mathf.Clamp(priority, 1, (int) GetCam().farClipPlane);
            // Depth is clamped to the range 1 through the far clip plane, so a priority of 0
            // becomes 1.
            pos.z = priority;

            //orthographic calculations
            float height = GetCam().orthographicSize;
            if (anchor == HUDAnchor.right || anchor == HUDAnchor.upRight || anchor == HUDAnchor.downRight) {
                // Half the view width is aspect times orthographicSize; with size 5 and aspect 1.6
                // this gives x = 8, the right edge. The plain up and down anchors keep the snapped
                // x.
                pos.x = GetCam().aspect * height;
            }
            if (anchor == HUDAnchor.left || anchor == HUDAnchor.upLeft || anchor == HUDAnchor.downLeft) {
                pos.x = -GetCam().aspect * height;
            }
            if (anchor == HUDAnchor.up || anchor == HUDAnchor.upRight || anchor == HUDAnchor.upLeft || anchor == HUDAnchor.upCenter) {
                pos.y = height;
            }
            if (anchor == HUDAnchor.down || anchor == HUDAnchor.downRight || anchor == HUDAnchor.downLeft || anchor == HUDAnchor.downCenter) {
                pos.y = -height;
            }
            if (anchor == HUDAnchor.downCenter || anchor == HUDAnchor.upCenter) {
                pos.x = 0;
            }

            transform.localPosition = pos;

            //runtime check for aspect changes
            if (Application.isPlaying && GetCam().aspect != lastAspect) {
                lastAspect = GetCam().aspect;
                SendMessage("OnCameraAspectChange", SendMessageOptions.DontRequireReceiver);
            }

        }
    }

    private Camera GetCam() {
        if (cam == null) {
            cam = HUDCamera.GetInstance();
        }
        return cam;
    }
}
