using UnityEngine;

/// <summary>
/// Marks the camera of the player's bike, whose rotation PlayerMovementReporter reports.
/// </summary>
public class BicycleCamera : MonoBehaviour
{
}
