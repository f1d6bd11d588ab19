/*
 * Slides the object between its base local position and that position plus
 * switchOnTranslationDelta. In LateUpdate, distance falls from 1 to 0 at speed per second and
 * drives a Lerp from source to target. The switch methods start a new slide only when the last one
 * has finished or speed is not positive.
 */
using UnityEngine;

public class PositionSwitcher : HUDBinaryStateSwitcher {

    public Vector2 switchOnTranslationDelta;
    private Vector3 originalPosition;
    /// <summary>
    /// Starts at 1, so the first frames animate from the source to the target of the initial state.
    /// </summary>
    private float distance = 1f;
    private Vector3 sourcePosition;
    private Vector3 targetPosition;

    void Start() {
        InitializePosition();
    }

    private void InitializePosition() {
        originalPosition = transform.localPosition;
        if (isOn) {
            sourcePosition = originalPosition;
            targetPosition = originalPosition + (Vector3) switchOnTranslationDelta;
        }
        else {
            sourcePosition = originalPosition + (Vector3) switchOnTranslationDelta;
            targetPosition = originalPosition;
        }
    }

    void LateUpdate() {
        if (distance != 0) {
            if (distance <= 0.01f || speed <= 0) {
                transform.localPosition = targetPosition;
                distance = 0;
            }
            else {
                distance -= speed * Time.deltaTime;
                // With speed 2 at 0.1 s per frame, distance goes from 1 to 0.8 to 0.6, giving Lerp
                // fractions 0.2 and 0.4; Lerp clamps at 1 if distance overshoots below 0.
                transform.localPosition = Vector3.Lerp(sourcePosition, targetPosition, 1 - distance);
            }
        }
        else {
            transform.localPosition = targetPosition;
        }
    }

    public void OnCameraAspectChange(){
        InitializePosition();
    }

    protected override bool PerformSwitchOn() {
        if (distance == 0 || speed <= 0) {
            targetPosition = originalPosition + (Vector3) switchOnTranslationDelta;
            sourcePosition = originalPosition;
            distance = 1;
            return true;
        }
        return false;
    }

    protected override bool PerformSwitchOff() {
        if (distance == 0 || speed <= 0) {
            targetPosition = originalPosition;
            sourcePosition = originalPosition + (Vector3) switchOnTranslationDelta;
            distance = 1;
            return true;
        }
        return false;
    }
}
