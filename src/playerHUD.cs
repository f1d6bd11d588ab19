/*
 * Switches HUD elements, menus and cameras between main menu, playing and paused states. Start
 * enters the main menu by enabling one randomly chosen menu camera. Update then sets visibility
 * for the current state, fits the GUI camera to the aspect ratio, refreshes the live HUD outside
 * the main menu, and handles Escape for pause outside TestMap. A period of 0 passed to SetVisible
 * switches an element at once, and a nonzero period animates its scale.
 */
using UnityEngine;

public class playerHUD : MonoBehaviour {
  public TrafficVehicle playerVehicle;
  public BikingController playerController;
  
  //HUD Elements animations
  public HUDElement rightHandSign, leftHandSign, infoBox, pauseMenu, mainMenu, warningSign, stopMarker, facingMarker;
  public HUDElement[] inGameStaticElements;
  public HUDText speedMeter;
  
  public Camera GUICam;
  public Camera[] mainMenuCams;
  private Camera activeMMCam;
  
  public GameState currentState = GameState.Playing;

	// Use this for initialization
	void Start () {
    GoToMainMenu();
	}
	
	// Update is called once per frame
	void Update () {
    UpdatePlayerControlState();
    UpdateObjectsVisibility();
    UpdateGUICamScale();
    if (currentState!=GameState.MainMenu){
      UpdateObjectsInfo();
    }
    if (currentState!=GameState.TestMap){
      UpdatePlayerInput();
    }
  }
  
  void UpdatePlayerControlState(){
  } 
  
  //update aspect ratio every frame
  void UpdateGUICamScale(){
    Vector3 scale = Vector3.one;
    // For a 16:9 screen, the aspect ratio is about 1.78, so x becomes about 1.42.
    scale.x = GUICam.aspect*0.8f;
    
    GUICam.transform.localScale = scale;
  }
  
  void UpdatePlayerInput(){
    if (Input.GetKeyDown(KeyCode.Escape)){
      if (currentState==GameState.Playing){
        // A time scale of 0 freezes the speed and steering updates that depend on deltaTime. The
        // pause menu is toggled with period 0 because a scaled animation would stall.
        Time.timeScale = 0;
        if (pauseMenu!=null)
          pauseMenu.SetVisible(true,0);
        
        currentState = GameState.Paused;
      }
      else if (currentState == GameState.Paused){
        Time.timeScale = 1;
        if (pauseMenu!=null)
          pauseMenu.SetVisible(false,0);
        
        currentState = GameState.Playing;
      }
    }
  }
  
  //update HUD properties and variables
  void UpdateObjectsInfo(){
    // These calls run every frame, but HUDElement ignores them while an element is still
    // animating, so a change made mid-animation takes effect on a later frame.
    rightHandSign.SetVisible(playerVehicle.intendedTurn==DirectionLabel.Right,0.3f);
    leftHandSign.SetVisible(playerVehicle.intendedTurn==DirectionLabel.Left,0.3f);
    stopMarker.SetVisible(playerVehicle.stopDistance!=-1,0);    
    infoBox.SetVisible(Input.GetKey(KeyCode.Tab),0.2f);
    
    float angle = Vector3.Angle(playerController.transform.forward, Camera.main.transform.forward);
    // Vector3.Angle is always between 0 and 180, so the sign of the cross product's y decides
    // which way the marker turns. For example, a 30-degree difference shows as -30 on one side and
    // 30 on the other.
    if (Vector3.Cross(playerController.transform.forward, Camera.main.transform.forward).y>0)
      angle *= -1;
    facingMarker.transform.localRotation = Quaternion.Euler(0,0,angle);
  }
  
  void UpdateObjectsVisibility(){
    if (currentState==GameState.MainMenu){
      if (mainMenu!=null)
        mainMenu.SetVisible(true,0);
      
      rightHandSign.SetVisible(false,0);
      leftHandSign.SetVisible(false,0);
      speedMeter.SetVisible(false,0);
      stopMarker.SetVisible(false,0);
      infoBox.SetVisible(false,0);
      if (pauseMenu!=null)
        pauseMenu.SetVisible(false,0);
      facingMarker.SetVisible(false,0);
      
      //keep the player at the main menu camera's position
      playerController.transform.position = activeMMCam.transform.position;
      
      //hide elements
      foreach (HUDElement h in inGameStaticElements){
        h.SetVisible(false,0);
      }
    }
    else{
      // Once play starts, the chosen menu camera is turned off so that other cameras render.
      if (activeMMCam.enabled)
        activeMMCam.enabled = false;
      
      if (mainMenu!=null)
        mainMenu.SetVisible(false,0);
    
      speedMeter.SetVisible(true,0);
      facingMarker.SetVisible(true,0);
      
      //show elements
      foreach (HUDElement h in inGameStaticElements){
        h.SetVisible(true,0);
      }
    }
  }
  
  public void GoToMainMenu(){
    infoBox.SetVisible(false,0);
    if (pauseMenu!=null)
      pauseMenu.SetVisible(false,0);
    
    foreach (Camera c in mainMenuCams){
      c.enabled = false;
    }
    
    // Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 can be
    // chosen.
    int rnd = Random.Range(0,mainMenuCams.Length);
    mainMenuCams[rnd].enabled = true;
    activeMMCam = mainMenuCams[rnd];
    currentState = GameState.MainMenu;
  }
}
