/*
 * Eases the object toward an offset of its start each frame; with a vertical offset it snaps back
 * to the start on arrival, otherwise the target x flips sign.
 */
using UnityEngine;

public class IconSlider : MonoBehaviour {
	
    Vector3 originalPos, targetPos;
    public float deltaX = 0f;
    public float deltaY = 4f;
    float speed = 2.5f;

	void Awake() {
		originalPos = transform.position;
		targetPos = new Vector3(originalPos.x + deltaX, originalPos.y + deltaY, originalPos.z);
	}
	
	void Update() {
		transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * speed);
		if(deltaY != 0 && Mathf.Abs(transform.position.y - targetPos.y) < 0.05f)
		{
			transform.position = originalPos;
		}
		else if(deltaX != 0 && Mathf.Abs(transform.position.x - targetPos.x) < 0.05f)
		{
			// Negates the world x, not the offset: a target x of 3 becomes -3.
			targetPos.x *= -1;
		}
	}
}
