/*
 * Fades a renderer between on and off materials. Start and the switch methods set the fade
 * direction and reset distance to 1, and Update counts distance down to 0, blending each frame.
 */
using UnityEngine;

[RequireComponent (typeof (Renderer))]
public class TextureSwitcher : HUDBinaryStateSwitcher
{
	public Material switchedOnMaterial;
	public Material switchedOffMaterial;

	private Material sourceMaterial;
	private Material targetMaterial;
	private Renderer targetRenderer;
	
	/// <summary>
	/// Remaining fade fraction: 1 starts a fade and 0 means idle, so an initial fade plays on the
	/// first frames.
	/// </summary>
	private float distance = 1;

	private void Start ()
	{
		targetRenderer = GetComponent<MeshRenderer>();
		if(isOn)
		{
			sourceMaterial = switchedOffMaterial;
			targetMaterial = switchedOnMaterial;
		}
		else
		{
			sourceMaterial = switchedOnMaterial;
			targetMaterial = switchedOffMaterial;
		}
	}
	
	private void Update()
	{
		if(distance != 0)
		{
		    if(distance <=0.01f || speed <= 0)
		    {
				distance=0;
				targetRenderer.material = targetMaterial;
			    return;
		    }
			distance -= Time.deltaTime * speed;

			// With speed 2 and a 0.1 s frame, distance 1 becomes 0.8, which blends 20% toward the
			// target.
			targetRenderer.material.Lerp(sourceMaterial, targetMaterial, 1-distance);
		}
	}

	protected override bool PerformSwitchOn()
	{
		// Rejects a switch mid-fade unless speed is zero or negative.
		if(distance == 0 || speed <= 0){
			targetMaterial = switchedOnMaterial;
			sourceMaterial = switchedOffMaterial;
			distance = 1;
			return true;
		}
		return false;
	}
	protected override bool PerformSwitchOff()
	{
		if(distance == 0 || speed <= 0){
			targetMaterial = switchedOffMaterial;
			sourceMaterial = switchedOnMaterial;
			distance = 1;
			return true;
		}
		return false;
	}
}
