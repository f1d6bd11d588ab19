/*
 * Serializable pairing of a mouse action type with the messages to send.
 */
using UnityEngine;

[System.Serializable()]
public class MouseActionListener {
    public MouseActionType eventType;
    public MessageSender[] customMessages;
}
