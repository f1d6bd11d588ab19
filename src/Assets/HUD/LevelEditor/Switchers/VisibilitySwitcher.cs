/*
 * Fades this object's material alpha toward a target value each frame, hides the renderer once a
 * fade-out reaches zero, and can copy the resulting alpha and enabled state onto every renderer
 * under the object. Start records the starting alpha and picks the first target from isOn.
 * PerformSwitchOn and PerformSwitchOff only set the target (switching on also re-enables the
 * renderer), and Update then does the actual fading.
 */
using UnityEngine;

[RequireComponent (typeof (Renderer))]
public class VisibilitySwitcher : HUDBinaryStateSwitcher 
{
	private float originalAlpha;
	private float targetAlpha;
	public bool applyToChildren = true;
	
	private void Start () 
	{
		originalAlpha = GetComponent<Renderer>().material.color.a;
		if(isOn)
		{
			targetAlpha = originalAlpha;
		}
		else
		{
			targetAlpha = 0.0f;
		}
	}

    private void Update()
    {
        Color color = GetComponent<Renderer>().material.color;

        if (color.a != targetAlpha)
        {
            float deltaAlpha  = targetAlpha - GetComponent<Renderer>().material.color.a;

            // Snaps to the target when the remaining gap is no larger than one frame's step or
            // 0.01; e.g. speed 2 at deltaTime 0.02 gives a step of 0.04, so a gap of 0.03 snaps
            // while a gap of 0.3 moves 0.04 toward the target.
            if(Mathf.Abs(deltaAlpha) <= Mathf.Max(0.01f, speed * Time.deltaTime))
            {
                if (targetAlpha == 0.0f)
                {
                    GetComponent<Renderer>().enabled = false;
                    Color hiddenColor = GetComponent<Renderer>().material.color;
                    hiddenColor.a = 0.0f;
                    GetComponent<Renderer>().material.color = hiddenColor;
                }
                else
                {
                    Color shownColor = GetComponent<Renderer>().material.color;
                    shownColor.a = targetAlpha;
                    GetComponent<Renderer>().material.color = shownColor;
                }
            }
            else
            {
                Color fadingColor = GetComponent<Renderer>().material.color;
                fadingColor.a = fadingColor.a + speed * Time.deltaTime * ((deltaAlpha > 0.0f) ? 1.0f : -1.0f);
                GetComponent<Renderer>().material.color = fadingColor;
            }
            // GetComponentsInChildren also returns this object's own renderer, so that renderer
            // gets its own alpha and enabled state written back.
            if(applyToChildren)
            {
				Renderer[] children = GetComponentsInChildren<Renderer>();
				foreach(Renderer child in children)
				{
					Color childColor = child.material.color;
					childColor.a = GetComponent<Renderer>().material.color.a;
					child.material.color = childColor;
					child.enabled = GetComponent<Renderer>().enabled;
				}
            }
        }
    }

	protected override bool PerformSwitchOn()
	{
		// Accepted only once a fade-out has finished and disabled the renderer; while a fade-out
		// is still running the renderer stays enabled, so this returns false.
		if(!GetComponent<Renderer>().enabled)
		{
			GetComponent<Renderer>().enabled=true;
			targetAlpha = originalAlpha;
			return true;
		}
		return false;
	}
	protected override bool PerformSwitchOff()
	{
		// Refused when the object is already hidden or already at zero alpha.
		if(GetComponent<Renderer>().enabled && GetComponent<Renderer>().material.color.a != 0)
		{
			targetAlpha = 0.0f;
			return true;
		}			
		return false;
	}
}
