/*
 * Keeps one randomly chosen child active and deactivates all the others.
 */
using UnityEngine;

public class RandomCarbodySelector : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// The integer overload excludes the maximum, so the index runs from 0 to childCount-1.
		int index = Random.Range(0,transform.childCount);
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(i == index);
		}
	}
}
