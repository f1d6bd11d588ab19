/*
 * Forwards on, off and cycle requests to the PositionSwitcher on the same GameObject, looking it
 * up on each call.
 */
using UnityEngine;

public class RemotePositionSwitcherControl : MonoBehaviour {

    public void SwitchPositionOn() {
        GetComponent<PositionSwitcher>().SwitchOn();
    }

    public void SwitchPositionOff() {
        GetComponent<PositionSwitcher>().SwitchOff();
    }

    public void CyclePositionState() {
        GetComponent<PositionSwitcher>().CycleState();
    }
}
