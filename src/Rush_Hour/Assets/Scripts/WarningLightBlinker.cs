/*
 * Toggles the attached light every `switchTime` seconds, starting at once.
 */
using UnityEngine;

public class WarningLightBlinker : MonoBehaviour 
{
    private Light light;
    public float switchTime = 0.5f;

	// Use this for initialization
	void Start () 
    {
        light = GetComponent<Light>();
        // `switchTime` is read only here.
        InvokeRepeating("SwitchState", 0, switchTime);
	}

    void SwitchState()
    {
        light.enabled = !light.enabled;
    }
}
