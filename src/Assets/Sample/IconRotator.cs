/*
 * Rocks the object's rotation back and forth, easing toward one end rotation each frame and
 * swapping the two ends once its z angle is within one degree of the target.
 */
using UnityEngine;

public class IconRotator : MonoBehaviour {
	Quaternion initialRotation, targetRotation;
	public float targetAngle = .35f;
	public float speed = 6f;
	
	void Start() {
		initialRotation = transform.rotation;
		targetRotation = initialRotation;
		// Adds to the raw quaternion z component, not to an angle in degrees.
		targetRotation.z += targetAngle;
	}
	
	void Update() {
		transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * speed);
		if(Mathf.Abs(transform.rotation.eulerAngles.z - targetRotation.eulerAngles.z) < 1)
		{
			Quaternion temp = targetRotation;
			targetRotation = initialRotation;
			initialRotation = temp;
		}	
	}
}
