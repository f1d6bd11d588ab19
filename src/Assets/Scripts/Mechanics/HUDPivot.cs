/*
 * Each LateUpdate, while parented directly to the HUD camera, shifts the element's local position
 * by half its scale toward its anchor side. When autoPivot is set, the anchor comes from the
 * HUDElementLock on the same object. It also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class HUDPivot : MonoBehaviour {
    public bool autoPivot;
    public HUDAnchor anchor;
    private HUDElementLock eLock;

	// Use this for initialization
	void Start () {
        eLock = GetComponent<HUDElementLock>();
	}

    void LateUpdate() {

        // Elements that are not direct children of the HUD camera are left untouched.
        if (transform.parent != HUDCamera.GetInstance().transform) {
            return;
        }
        
        //get lock properties
            if (autoPivot && eLock != null) {
                anchor = eLock.anchor;
            }

            //calculate pivot settings
            Vector3 pivot = Vector3.zero;
            Vector3 scale = transform.localScale;
            // Example: scale x of 2 with a right anchor gives pivot.x = -1, and left gives +1. The
            // upCenter and downCenter anchors have x reset to 0 below.
            if (anchor == HUDAnchor.right || anchor == HUDAnchor.upRight || anchor == HUDAnchor.downRight) {
                pivot.x = -scale.x / 2;
            }
            if (anchor == HUDAnchor.left || anchor == HUDAnchor.upLeft || anchor == HUDAnchor.downLeft) {
                pivot.x = scale.x / 2;
            }
            if (anchor == HUDAnchor.up || anchor == HUDAnchor.upRight || anchor == HUDAnchor.upLeft || anchor == HUDAnchor.upCenter) {
                pivot.y = -scale.y / 2;
            }
            if (anchor == HUDAnchor.down || anchor == HUDAnchor.downRight || anchor == HUDAnchor.downLeft || anchor == HUDAnchor.downCenter) {
                pivot.y = scale.y / 2;
            }
            if (anchor == HUDAnchor.downCenter || anchor == HUDAnchor.upCenter) {
                pivot.x = 0;
            }

            //set pivot
            transform.localPosition += pivot;
  }

}
