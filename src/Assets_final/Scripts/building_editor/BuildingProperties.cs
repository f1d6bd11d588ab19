using UnityEngine;

/// <summary>
/// Serializable properties of a Building, used in
/// Saving and Loading Maps.
/// 
/// </summary>
[System.Serializable]
public class BuildingProperties {
	public Vector2 position;
	public int rotationCount;
	public int prefabIndex;
}
