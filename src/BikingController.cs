/*
 * Drives the player's bike from touch, tilt, mouse and keyboard input. Each frame, Update reads
 * input, turns hand-signal hold time into an intended turn, changes currentSpeed on the shared
 * TrafficVehicle, and updates sound and the first-person animator. FixedUpdate then moves the
 * Rigidbody by that speed and turns it by the steering input. Touch swipes latch vInput and
 * braking, and those persist until another swipe changes them. handSignalTimer is shared state:
 * its sign is the direction and its size is the held time.
 */
using UnityEngine;

public class BikingController : MonoBehaviour {
  public float rotationSpeed = 45;
  private TrafficVehicle bike;
  
  [HideInInspector]
  public float vInput, hInput, lookInput;
  [HideInInspector]
  public bool braking;
  
  private Rigidbody rb;

  private Animator fpsAnimator;
  private bool mobileDevice;
  
  //positive or negative - pressing left or right
  private float handSignalTimer;
  
  private CompiledGraph graph;
  
  //controls steering pull when steering wheel is on
  private float steeringTimer;
  private float steeringStart = -1;

  private float fixTimer;
  private float noTurnTimer;
  private MouseLook mouseLook;
  private TouchHandSignal[] signals;

  public AudioSource bikeSound;
  
  private Vector2 touchStart;

  // Use this for initialization
  void Start () {
    Input.simulateMouseWithTouches = false;
    
    signals = FindObjectsOfType<TouchHandSignal>();
    
    rb = GetComponent<Rigidbody>();
    bike = GetComponent<TrafficVehicle>();
    bike.isPlayer = true;
  
    fpsAnimator = GetComponentInChildren<Animator>();
    
    graph = GlobalSceneManager.GetGraph();
    
    mouseLook = GetComponentInChildren<MouseLook>();

    // Because this is set to true, Update takes the touch and tilt path, and GetHInput returns
    // hInput rather than the keyboard axis.
    mobileDevice = true;
    mouseLook.returnSpeed = 180.0F;

  }
  
  // Update is called once per frame
  void Update () {
    if (mobileDevice){
      ReadTouchInput();
    }
    else{
      ReadMouseSignals();
    }
    
    // Runs after input is read, so a signal held on this frame is seen at once.
    ApplyHandSignals();
    
    UpdateSpeed();

    // Sound plays only while moving forward; it pauses at zero speed and in reverse.
    if (bike.currentSpeed > 0) {
      if (!bikeSound.isPlaying)
        bikeSound.Play();
    }
    else
      bikeSound.Pause();
    
    UpdateFPSAnimation();
  }

  void ReadTouchInput() {
    hInput = 0.0F;
    // Swipes are ignored while any on-screen hand-signal control reports that it is handling a
    // touch.
    bool readSwipes = true;
    foreach (TouchHandSignal t in signals) {
      if (t.IsTouchHandled())
        readSwipes = false;
    }
    if (readSwipes ) {
      foreach (Touch t in Input.touches) {
        if (t.phase == TouchPhase.Began) {
          touchStart = t.position;
          // A new touch only records its start point, and the return also skips the tilt steering
          // below for this frame.
          return;
        }
        Vector2 swipe = (t.position - touchStart);
        if (t.phase == TouchPhase.Ended) {
          // A mostly vertical swipe controls throttle or brake. Swiping up sets full throttle and
          // resets the look offset, and swiping down cuts throttle and brakes. A mostly horizontal
          // swipe shifts the view by swipe.x instead.
          if (Mathf.Abs(swipe.x) < Mathf.Abs(swipe.y)) {
            if (swipe.y > 0.1F) {
              vInput = 1.0F;
              braking = false;
              mouseLook.SetTouchLook(0);
              continue;
            } else if (swipe.y < -0.1F) {
              vInput = 0;
              braking = true;
            }
          } else
            mouseLook.SetTouchLook(swipe.x);
        }
      }
    }
    float accelerator = Input.acceleration.x;
    if (Mathf.Abs(accelerator) > 0.15F )
      noTurnTimer = 0;
    else
      noTurnTimer += Time.deltaTime;
    
    // Tilting the device at least 0.1 while faster than 1 takes 20 speed units per second off, so
    // the bike slows while turning.
    if (Mathf.Abs(accelerator) >= 0.1F && bike.currentSpeed > 1 )
      bike.currentSpeed -= Time.deltaTime * 20;
    float steeringFactor = accelerator>0?2.75F:-2.75F;
    // Squaring loses the sign, so steeringFactor puts it back. For example, a tilt of 0.3 gives
    // 0.09 × 2.75 ≈ 0.25, and any tilt of 0.5 or more is capped at 0.25 × 2.75 = 0.6875.
    hInput = Mathf.Pow(Mathf.Clamp(accelerator,-0.5F,0.5F),2)*steeringFactor;
    if (Mathf.Abs(hInput) > 0.15F)
      steeringTimer += Time.deltaTime;
    else {
      if (steeringTimer > 1.0F)
        fixTimer = 1.5F;
      steeringTimer = 0;
    }
  }

  void FixedUpdate() {
    // Physics velocities are cleared so that only MovePosition moves the body. Speed is kept in
    // km/h and converted to metres per second here.
    rb.velocity = Vector3.zero;
    rb.angularVelocity = Vector3.zero;
    rb.MovePosition (transform.position + transform.forward*Time.fixedDeltaTime*bike.currentSpeed*TrafficVehicle.KMPH_TO_MPS);
    // Yaw changes by rotationSpeed degrees per second at a steering input of 1.
    transform.Rotate (0,Time.fixedDeltaTime * GetHInput()  * rotationSpeed,0);
  }

  float GetHInput () {
    if (mobileDevice)
      return hInput;
    float retVal = Input.GetAxis ("Horizontal");
    if (retVal == 0)
      steeringStart = -1;
    else if (steeringStart == -1) {
      steeringStart = Time.time;
      if (retVal < 0)
        steeringStart = -steeringStart;
    }

    return retVal;
  }
  
  void UpdateFPSAnimation(){

    if (mobileDevice) {
      if (handSignalTimer > 0) {
        handSignalTimer -= Time.deltaTime;
        if (handSignalTimer < 0)
          handSignalTimer = 0;
      } else  if (handSignalTimer < 0) {
        handSignalTimer += Time.deltaTime;
        if (handSignalTimer > 0)
          handSignalTimer = 0;
      }

    }

    if (fpsAnimator!=null){
      fpsAnimator.SetFloat("Steering",GetHInput());
      fpsAnimator.SetBool("RightSignal",handSignalTimer>0);
      fpsAnimator.SetBool("LeftSignal",handSignalTimer<0);
      fpsAnimator.SetBool("Braking",GetBraking());
    }
  }
  
  //update bike's speed
  void UpdateSpeed(){
    bike.currentSpeed += GetVInput() * Time.deltaTime * bike.acceleration;
      
    //clamp speed
    if (bike.currentSpeed>bike.maxSpeed)
      bike.currentSpeed = bike.maxSpeed;
    else if (bike.currentSpeed<-bike.maxSpeed)
      bike.currentSpeed = -bike.maxSpeed;
    
    // Braking decelerates at the full acceleration rate, coasting with no throttle at 10 percent
    // of it, and held throttle not at all. For example, with an acceleration of 10, braking
    // removes 10 per second and coasting removes 1.
    float deceleration =  bike.acceleration *  (GetBraking()?1:GetVInput()==0?0.1f:0);
    if (bike.currentSpeed > 0) {
      bike.currentSpeed -= Time.deltaTime * deceleration;
      if (bike.currentSpeed < 0)// dont allow decelerations to go beyond back
        bike.currentSpeed = 0;
    }
    else if (bike.currentSpeed < 0 ) {
      bike.currentSpeed += Time.deltaTime * deceleration;
      if (bike.currentSpeed > 0)// dont allow decelerations to go beyond forward
        bike.currentSpeed = 0;
    }
  }
  
  public float GetSteeringTime () {
    if (steeringStart == -1)
      return 0;
    if (steeringStart < 0)
      return -(Time.time + steeringStart);
    return Time.time - steeringStart;
  }

//hand signal mouse control and animation
  void  ReadMouseSignals (){  
    if (Input.GetMouseButton(1)) { //right click
      handSignalTimer += Time.deltaTime;
    }
    else if (Input.GetMouseButton(0)) { //left click
      handSignalTimer -= Time.deltaTime;
    }
    else{
      handSignalTimer = 0;
    }

  }

  
  void ApplyHandSignals(){
    //set intended turn from hand signal timer
    if (handSignalTimer>=2){
      bike.intendedTurn = DirectionLabel.Right;
    }
    else if (handSignalTimer<=-2){
      bike.intendedTurn = DirectionLabel.Left;
    }
    else if (bike.intendedTurn!=DirectionLabel.Forward){//Restore signals to default after some time elapses
      // The IsInvoking check keeps a single pending restore instead of scheduling a new one every
      // frame. The turn returns to Forward 7 seconds after the signal drops below the 2-second
      // hold.
      if (!IsInvoking("RestoreSignal"))
        Invoke("RestoreSignal", 7.0F);
    }
  }
  
  public void SetSignalTime(float time) {
    handSignalTimer = time;
  }

  // Restore signal to default state after some time has elepsed
  void RestoreSignal() {
    bike.intendedTurn = DirectionLabel.Forward;
  }
  
  float GetVInput(){
    // Touch-latched throttle and the keyboard Vertical axis are added together.
    return vInput + Input.GetAxis("Vertical");
  }
  
  bool GetBraking(){
    return braking || Input.GetButton("Brake");
  }
}
