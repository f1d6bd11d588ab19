/*
 * Makes the start scenario the story manager's current objectives, then restarts it.
 */
using UnityEngine;

public class GameStarter : MonoBehaviour {
  public PlayerScenario startScenario;
  public StoryManager storyManager;
  
  public void StartGame(){
    storyManager.currentObjectives = startScenario;
    startScenario.RestartScenario();
  }
}
