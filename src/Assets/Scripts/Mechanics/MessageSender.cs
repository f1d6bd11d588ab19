/*
 * Serializable pair of a target GameObject and the message name to send it.
 */
using UnityEngine;

[System.Serializable()]
public class MessageSender {
    public GameObject target;
    public string messageName;
}
