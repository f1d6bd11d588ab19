using UnityEngine;

/// <summary>
/// Shows and hides by scaling between zero and originalScale over a period. It can also pulse in
/// size or blink its renderers.
/// </summary>
public class HUDElement : MonoBehaviour {
  //true if HUD element is currently visible
  private bool visible;
  
  //states for showing and hiding
  private bool showing;
  private bool hiding;
  
  //time showing or hiding animation started
  private float updateStartTime;
  
  //the HUD element should resume its original scale
  private Vector3 originalScale;
  
  //time taken to show or hide the HUD element
  private float updatePeriod;
  
  //emphasize speed of slide element
  private float emphasizeSpeed;
  
  private Renderer rend;
  
  // Use this for initialization
  void Start(){
    rend = GetComponent<Renderer>();
    
    if (rend!=null)
      visible = rend.enabled;
    
    showing = hiding = false;
    // Every show and StopEmphasize returns to this scale captured at Start.
    originalScale = transform.localScale;
  }

  // Update is called once per frame
  void Update(){
    UpdateShowing();
    UpdateEmphasize();
    
  }  
  
  void SwitchRenderer(){
    //enable/disable renderer for blinking purpouse
    SetRenderer(!GetComponentInChildren<Renderer>().enabled);
  }
  
  //deal with showing and hiding the HUD Element
  void UpdateShowing(){
    // Showing ends 0.05 s after the period. Meanwhile the ratio exceeds 1: with period 0.3 at 0.33
    // s the scale is 1.1 times originalScale.
    if (showing){
      //element is being shown
      if (Time.time-updatePeriod>updateStartTime+0.05f){
        //showing process is finished
        transform.localScale = originalScale;
        showing = false;
        visible = true;
      }
      else{
        //element is still being shown
        transform.localScale = originalScale * ( (Time.time-updateStartTime) / updatePeriod);
      }
    }
    else if (hiding){
      //element is being hidden
      if (Time.time-updatePeriod>updateStartTime){
        //element has been be hidden
        transform.localScale = Vector3.zero;
        hiding = false;
        visible = false;
        // Finishing a hide also turns off renderers and colliders and cancels any pulse and blink.
        SetRenderer(false);
        emphasizeSpeed = 0;
        StopBlinking();
      }
      else{
        //element is still being hidden
        transform.localScale = originalScale - originalScale * ( (Time.time-updateStartTime) / updatePeriod);
      }
    }
  }
  
  //deal with emphasizing animation
  void UpdateEmphasize(){
    if (emphasizeSpeed!=0){
      // The bounds test last frame's scale. The pulse snaps to originalScale or 1.1 times it and
      // reverses there.
      Vector3 scale = transform.localScale;
      scale += Vector3.one*Time.deltaTime*emphasizeSpeed;
      
      //clamp scale
      if (transform.localScale.magnitude<originalScale.magnitude){
        emphasizeSpeed *= -1;
        scale = originalScale;
      }
      if (transform.localScale.magnitude>(originalScale*1.1f).magnitude){
        emphasizeSpeed *= -1;
        scale = originalScale*1.1f;
      }
      
      transform.localScale = scale;
    }
    
  }
  
  //make HUD element pulse in size
  public void StartEmphasize(float speed){
    emphasizeSpeed = speed;
  }
  
  public void StartBlinking(float timeStep){
    // Cancelling first keeps a single repeat running. The first toggle happens immediately.
    if (IsBlinking()){
      StopBlinking();
    }
    InvokeRepeating("SwitchRenderer",0,timeStep);
  }
  
  public void StopBlinking(){
    if (IsInvoking("SwitchRenderer")){
      CancelInvoke("SwitchRenderer");
    }
  }
  
  //stop emphasizing and return to original size
  public void StopEmphasize(){
    if (visible){
      transform.localScale = originalScale;
    }
    else{
      transform.localScale = Vector3.zero;
    }
    emphasizeSpeed = 0;
  }
  
  //set state of HUD element visible or not, and time it takes for animation to complete
  public void SetVisible(bool state, float period){
    // Requests made during an animation are dropped, not queued.
    if (showing || hiding)
      return;
    
    // A zero period switches instantly and does not set showing or hiding.
    if (period==0){
      SetRenderer(state);
      if (state && !visible)
        transform.localScale = originalScale;
      visible = state;
    }
    else if (visible!=state){
      //if state is different than current visibility
      if (visible)
        hiding = true;
      else{
        showing = true;
        // Renderers are enabled at the start of a show. A hide disables them only when it
        // finishes.
        SetRenderer(true);
      }
      updateStartTime = Time.time;
      updatePeriod = period;
    } // else do nothing
  }

  public bool IsVisible(){
    return visible;
  }
  
  public bool IsEmphasizing(){
    return emphasizeSpeed!=0;
  }
  
  //is current element blinking
  public bool IsBlinking(){
    return IsInvoking("SwitchRenderer");
  }
  
  //turn on/off all renderers inside this object
  void SetRenderer(bool state){
    if (rend!=null)
      rend.enabled = state;
    
    // This lookup includes this object's own components, so rend is toggled again here.
    Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
    foreach (Renderer r in renderers){
      r.enabled = state;
    }
    
    // Colliders follow visibility, so hidden elements cannot be hit by raycasts.
    Collider[] colliders = this.GetComponentsInChildren<Collider>();
    foreach (Collider c in colliders){
      c.enabled = state;
    }
  }
}
