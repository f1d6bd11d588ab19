/*
 * Holds street data and shared crossing assets set in the inspector; getStreet returns null for an
 * out-of-range index.
 */
using UnityEngine;

public class StreetRepository : MonoBehaviour {

	public Street[] streets;
	public Material crossingMaterial;
	public GameObject sidewalkEdgePrefab;
	public GameObject crossingPathPrefab;

	public static string STREET_REPOSITORY_NAME = "StreetRepository";

	public Street getStreet (int i) {
		if (streets.Length > i && i >= 0) {
			return this.streets [i];
		}
		return null;
	}

	void Start () {
	}
}
