/*
 * Tags its own GameObject as the HUD camera and hands out a cached reference to the first Camera
 * found with that tag.
 */
using UnityEngine;

[ExecuteInEditMode()]

public class HUDCamera : MonoBehaviour {
    public const string TAG = "HUDCamera";
    private static Camera instance;

    // Use this for initialization
    void Start () {
        tag = TAG;
    }

    public static Camera GetInstance() {
        if (instance == null) {
            instance = GameObject.FindGameObjectWithTag(TAG).GetComponent<Camera>();
        }
        return instance;

    }
}
