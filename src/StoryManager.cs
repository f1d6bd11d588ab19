/*
 * Holds the player's current objectives scenario in a public field.
 */
using UnityEngine;

public class StoryManager : MonoBehaviour
{
    public PlayerScenario currentObjectives;
}
