/*
 * Turns Unity mouse callbacks and ended touches into mouse-action messages. Each action is sent by
 * its enum name to every component on this object, and also to the custom targets set for that
 * action. Update polls touches and a hover timer. OnMouseEnter starts the timer. OnMouseExit
 * schedules the exit message after a delay worked out from the HUDBinaryStateSwitcher speeds on
 * the same object, so re-entering before it fires cancels it.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ActionListener : MonoBehaviour {

    public bool resendMouseStayEvent;
    public MouseActionListener[] monitoredMouseActions;

    public float mouseStayTimeout = 1.0f;
    /// <summary>
    /// -1 means no hover is pending or the stay was already reported; any value of 0 or more is the
    /// Time.time of the last enter.
    /// </summary>
    private float mouseEnterTime = -1f;

    void Update() {
        CheckForMouseStay();
        CheckTouch();
    }

    private void CheckTouch() {

        foreach (Touch t in Input.touches) {
            if (t.phase == TouchPhase.Ended) {
                //only a touch that ends on this object's collider clicks it
                foreach (Camera cam in Camera.allCameras) {
                    RaycastHit hit;
                    // Each camera's culling mask limits the ray to the layers that camera draws.
                    // The break stops after the first camera that hits this object, so one touch
                    // sends one click.
                    if (Physics.Raycast(cam.ScreenPointToRay(t.position), out hit, Mathf.Infinity, cam.cullingMask)
                        && hit.collider.gameObject == gameObject) {
                        SendMessages(MouseActionType.MouseClicked);
                        break;
                    }
                }
            }
        }

    }

    private void CheckForMouseStay() {
        if (mouseEnterTime >= 0f) {
            float mouseStayTime = Time.time - mouseEnterTime;
            // Example: timeout 1 and an enter at time 3 send MouseStayed on the first frame at
            // time 4 or later. With resendMouseStayEvent set, the timer is kept, so the message
            // repeats every frame after that.
            if (mouseStayTime >= mouseStayTimeout) {
                SendMessages(MouseActionType.MouseStayed);
                if (!resendMouseStayEvent) {
                    mouseEnterTime = -1f;
                }
            }
        }
    }

    public void SendMouseClickedMessages() {
        SendMessages(MouseActionType.MouseClicked);
    }

    public void SendMouseDownMessages() {
        SendMessages(MouseActionType.MouseDown);
    }

    public void SendMouseUpMessages() {
        SendMessages(MouseActionType.MouseUp);
    }

    void OnMouseDown() {
        SendMessages(MouseActionType.MouseDown);
    }

    void OnMouseUp() {
        SendMessages(MouseActionType.MouseUp);
    }

    void OnMouseUpAsButton() {
        SendMessages(MouseActionType.MouseClicked);
    }

    void OnMouseDrag() {
        SendMessages(MouseActionType.MouseDragged);
    }

    void OnMouseEnter() {
        // Drops a pending exit so a quick leave-and-return does not deliver MouseExited after this
        // MouseEntered.
        CancelInvoke("SendMouseExitMessages");
        SendMessages(MouseActionType.MouseEntered);
        this.mouseEnterTime = Time.time;
    }

    void OnMouseExit() {
        SendDelayedMessage("SendMouseExitMessages");
    }

    private void SendDelayedMessage(string messageName) {
        HUDBinaryStateSwitcher[] switchers = GetComponents<HUDBinaryStateSwitcher>();
        float delay = 0;
        if (switchers.Length > 0) {
            
            //determine the slowest swith off animation
            float minDelta = switchers[0].speed;
            // Picks the smallest speed, which is the slowest switch-off animation. Speeds 20 and 5
            // give 5, so the delay is 1/5 = 0.2 s.
            for (int i = 1; i < switchers.Length; i++) {
                if (switchers[i].speed < minDelta) {
                    minDelta = switchers[i].speed;
                }
            }

            //determine the time span (switchers that do not animate with constant speed
            //are not considered)
            if (minDelta > 0) {
                delay = 1 / minDelta;
            }
        }
        // With no switchers, or a smallest speed of 0 or less, the delay stays 0.
        Invoke("SendMouseExitMessages", delay);
    }

    void SendMouseExitMessages() {
        SendMessages(MouseActionType.MouseExited);
        this.mouseEnterTime = -1f;
    }

    private void SendMessages(MouseActionType action) {
        // The enum name matches the public methods on HUDBinaryStateSwitcher, such as
        // MouseEntered. No receiver is required here, but the custom messages below require one.
        SendMessage(action.ToString(), SendMessageOptions.DontRequireReceiver);
        foreach (MouseActionListener listener in monitoredMouseActions) {
            if (listener.eventType == action) {
                foreach (MessageSender sender in listener.customMessages) {
                    // A null target sends the custom message to this object itself.
                    if (sender.target != null) {
                        sender.target.SendMessage(sender.messageName, SendMessageOptions.RequireReceiver);
                    } else {
                        SendMessage(sender.messageName, SendMessageOptions.RequireReceiver);
                    }
                }
            }
        }
    }
}
