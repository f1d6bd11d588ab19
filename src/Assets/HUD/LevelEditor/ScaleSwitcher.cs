using UnityEngine;

public class ScaleSwitcher : HUDBinaryStateSwitcher
{
	public Vector2 switchOnScaleFactor; // factor by which we scale the size up if activated
	private Vector3 originalScale; // original scaling vector
	private Vector3 sourceScale;
	private Vector3 targetScale;
	
	/// <summary>
	/// Animation progress, counting down from 1 to 0; the Lerp weight is 1 - distance. Starting at
	/// 1 means the first LateUpdate animates from sourceScale to targetScale as set up in Start.
	/// </summary>
	private float distance = 1;
	
	// Use this for initialization
	private void Start ()
	{
		originalScale = transform.localScale;
		
		if(isOn)
		{
			// we're likely loading a model which has the switchers configured as on.
			// the problem is that we don't check that in LateUpdate() so we do it here
			// to get the desired state if the widget is switched on for whatever reason
			sourceScale = originalScale;
			targetScale = Vector3.Scale(originalScale, new Vector3(switchOnScaleFactor.x, switchOnScaleFactor.y, 1.0f));	
		}
		else
		{
			sourceScale = Vector3.Scale(originalScale, new Vector3(switchOnScaleFactor.x, switchOnScaleFactor.y, 1.0f));
			targetScale = originalScale;	
		}
	}
	
	private void LateUpdate()
	{
		if(distance != 0)
		{
			// Snap to the target near the end. A speed of zero or below would never reduce
			// distance, so it also snaps at once.
			if(distance <= 0.01f || speed <= 0)
			{
				transform.localScale = targetScale;
				distance=0;
				return;
			}
		
	      	// With speed 2 at 60 fps, distance drops by about 0.033 per frame, so the change takes
	      	// about 30 frames. Lerp clamps the weight, so overshooting below 0 is harmless and the
	      	// next frame snaps.
	      	distance -= speed*Time.deltaTime;
			transform.localScale = Vector3.Lerp(sourceScale, targetScale, 1-distance);
		}
	}

	protected override bool PerformSwitchOn()
	{
		// A switch is refused (false) while an animation is running, unless speed is zero or
		// below, where transitions are instant.
		if(distance == 0 || speed <= 0){
			targetScale = Vector3.Scale(originalScale, new Vector3(switchOnScaleFactor.x, switchOnScaleFactor.y, 1.0f));
			sourceScale = originalScale;
			distance = 1;
			return true;
		}
		return false;
	}
	protected override bool PerformSwitchOff()
	{
		if(distance == 0 || speed <= 0){
			targetScale = originalScale;
			sourceScale = Vector3.Scale(originalScale, new Vector3(switchOnScaleFactor.x, switchOnScaleFactor.y, 1.0f));
			distance = 1;
			return true;
		}
		return false;
	}
}
