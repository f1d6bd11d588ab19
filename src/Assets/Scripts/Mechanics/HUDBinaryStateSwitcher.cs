/*
 * Keeps an on/off state for a HUD element and lets subclasses do the visual change in
 * PerformSwitchOn/PerformSwitchOff. Their boolean result decides isOn. The public mouse-action
 * methods match the names ActionListener sends, and each one checks the three configured triggers
 * in the order on, off, cycle. Switching on can schedule an automatic switch-off and turns off the
 * other switchers in the same group.
 */
using UnityEngine;

public abstract class HUDBinaryStateSwitcher : MonoBehaviour {

    public bool listenToMouseEvents = true;
    public bool isOn;
    /// <summary>
    /// A value above 0 switches the element off that many seconds after each successful switch-on.
    /// A value of 0 or less disables this.
    /// </summary>
    public float switchOffTimeout;
    public MouseActionType switchOnWhen;
    public MouseActionType switchOffWhen;
    public MouseActionType cycleStateWhen;
    /// <summary>
    /// Null or empty means no group. Otherwise, at most one switcher per group name stays on after
    /// a switch-on.
    /// </summary>
    public string switchGroup;
    /// <summary>
    /// ActionListener delays MouseExited by 1/speed seconds, based on the slowest switcher on its
    /// object. The default of 20 gives 0.05 s.
    /// </summary>
    public float speed = 20;

    public void SwitchOn() {
        if (isOn) {
            return;
        }
        // If PerformSwitchOn returns false, the element stays off, and neither the timeout nor the
        // group is touched.
        this.isOn = PerformSwitchOn();
        if (this.isOn) {
            if (switchOffTimeout > 0) {
                // Cancelling first drops a timer left over from an earlier on-period that was
                // ended another way, so it cannot cut this one short.
                CancelInvoke("SwitchOff");
                Invoke("SwitchOff", switchOffTimeout);
            }
            //switch off all others in the same group
            if (!string.IsNullOrEmpty(switchGroup)) {
                // Scans every active switcher in the scene. SwitchOff returns at once for any that
                // is already off.
                foreach (HUDBinaryStateSwitcher switcher in (HUDBinaryStateSwitcher[])FindObjectsOfType(typeof(HUDBinaryStateSwitcher))) {
                    if (switcher != this && switchGroup.Equals(switcher.switchGroup)) {
                        switcher.SwitchOff();
                    }
                }
            }
        }
    }

    public void SwitchOff() {
        if (!isOn) {
            return;
        }
        // If PerformSwitchOff returns false, isOn stays true.
        this.isOn = !PerformSwitchOff();
    }

    public void CycleState() {
        if (isOn) {
            SwitchOff();
        }
        else {
            SwitchOn();
        }
    }

    protected abstract bool PerformSwitchOn();

    protected abstract bool PerformSwitchOff();

    /// <summary>
    /// The checks run one after another, so matching triggers combine. With switchOnWhen and
    /// cycleStateWhen both set to MouseEntered, an off element switches on and is then cycled back
    /// off.
    /// </summary>
    public void MouseEntered() {
        if (listenToMouseEvents) {
            if (switchOnWhen == MouseActionType.MouseEntered) {
                SwitchOn();
            }
            if (switchOffWhen == MouseActionType.MouseEntered) {
                SwitchOff();
            }
            if (cycleStateWhen == MouseActionType.MouseEntered) {
                CycleState();
            }
        }
    }

    public void MouseClicked() {
        if (listenToMouseEvents) {
            if (switchOnWhen == MouseActionType.MouseClicked) {
                SwitchOn();
            }
            if (switchOffWhen == MouseActionType.MouseClicked) {
                SwitchOff();
            }
            if (cycleStateWhen == MouseActionType.MouseClicked) {
                CycleState();
            }
        }
    }

    public void MouseDragged() {
        if (listenToMouseEvents) {
            if (switchOnWhen == MouseActionType.MouseDragged) {
                SwitchOn();
            }
            if (switchOffWhen == MouseActionType.MouseDragged) {
                SwitchOff();
            }
            if (cycleStateWhen == MouseActionType.MouseDragged) {
                CycleState();
            }
        }
    }
    public void MouseDown() {
        if (listenToMouseEvents) {
            if (switchOnWhen == MouseActionType.MouseDown) {
                SwitchOn();
            }
            if (switchOffWhen == MouseActionType.MouseDown) {
                SwitchOff();
            }
            if (cycleStateWhen == MouseActionType.MouseDown) {
                CycleState();
            }
        }
    }

    public void MouseUp() {
        if (listenToMouseEvents) {
            if (switchOnWhen == MouseActionType.MouseUp) {
                SwitchOn();
            }
            if (switchOffWhen == MouseActionType.MouseUp) {
                SwitchOff();
            }
            if (cycleStateWhen == MouseActionType.MouseUp) {
                CycleState();
            }
        }
    }

    public void MouseExited() {
        if (listenToMouseEvents) {
            if (switchOnWhen == MouseActionType.MouseExited) {
                SwitchOn();
            }
            if (switchOffWhen == MouseActionType.MouseExited) {
                SwitchOff();
            }
            if (cycleStateWhen == MouseActionType.MouseExited) {
                CycleState();
            }
        }
    }

    /// <summary>
    /// ActionListener may send this every frame while resendMouseStayEvent is set, so a cycle
    /// trigger here flips the state on each call.
    /// </summary>
    public void MouseStayed() {
        if (listenToMouseEvents) {
            if (switchOnWhen == MouseActionType.MouseStayed) {
                SwitchOn();
            }
            if (switchOffWhen == MouseActionType.MouseStayed) {
                SwitchOff();
            }
            if (cycleStateWhen == MouseActionType.MouseStayed) {
                CycleState();
            }
        }
    }
}
