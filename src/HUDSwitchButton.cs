/*
 * A clickable HUD button that behaves like a radio button. A click switches it on, switches off
 * every other button with the same non-empty group name, and sends the named message. The switch
 * and hover methods only store the state and hover flags. Update then repaints colour and texture
 * from those flags each frame, and the on state takes priority over hover.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDSwitchButton : MonoBehaviour {
  public Color mouseOverColor;
  public Color switchedOnColor;
  public Color switchedOffColor;
  public Texture switchedOnTexture;
  public Texture switchedOffTexture;
  public string groupName;
  public string messageName;
  public GameObject messageReceiver;
  
  const int OFF = 0;
  const int ON = 1;
  
  private bool hilight;
  private int state;
  private List<HUDSwitchButton> groupMembers;
  
  private Renderer rend;
  
  // Use this for initialization
  void Start () {
    rend = GetComponent<Renderer>();
    
    SwitchOff();
    Unhilight();
    // The group is collected once here, so buttons created later join only if BuildGroupList is
    // called again.
    BuildGroupList();
  }
  
  //this go through all HUDSwitchButtons and add them to groupMembers list if they have same groupName
  public void BuildGroupList(){
    if (!string.IsNullOrEmpty(groupName)){
      GroupMembers.Clear();
      HUDSwitchButton[] buttons = FindObjectsOfType<HUDSwitchButton>();
      foreach (HUDSwitchButton h in buttons){
        // Excluding this button keeps SwitchOn from switching itself back off.
        if (this != h && groupName.Equals(h.groupName)){
          GroupMembers.Add(h);
        }
      }
    }
  }
  
  private List<HUDSwitchButton> GroupMembers{
    get{
      if (groupMembers == null)
        groupMembers = new List<HUDSwitchButton>();
      return groupMembers;
    }
  }
  
  // Update is called once per frame
  void Update () {
    if (state == ON){
      SetColor(switchedOnColor);
      if (switchedOnTexture!=null){
        rend.material.mainTexture = switchedOnTexture;
      }
    }
    else if (hilight){
      SetColor(mouseOverColor);
    }
    else{
      SetColor(switchedOffColor);
      if (switchedOffTexture!=null){
        rend.material.mainTexture = switchedOffTexture;
      }
    }
  }
  
  void OnMouseUpAsButton(){
    SwitchOn(true);
  }
  
  void SetColor(Color c){//changes color of this object and all of its children that are meshes
    foreach (Renderer r in transform.GetComponentsInChildren<Renderer>()){
      foreach (Material m in r.materials){
        m.color = c;
      }
    }
  }
  
  void OnMouseEnter(){
    Hilight();
  }
  
  void OnMouseExit(){
    Unhilight();
  }
  
  /// <summary>
  /// Passing false sets the button without sending its message, for example to restore a selection
  /// from code.
  /// </summary>
  public void SwitchOn(bool fireEvent){
    state = ON;
    //Switch off all buttons in group
    
    if (!string.IsNullOrEmpty(groupName)){
      foreach (HUDSwitchButton h in GroupMembers){
        h.SwitchOff();
      }
    }
    
    //Fire message
    if (fireEvent){
      // With no receiver set, the message goes to this object's own components and is ignored if
      // none handles it.
      if (messageReceiver == null)
        SendMessage(messageName, SendMessageOptions.DontRequireReceiver);
      else
        messageReceiver.SendMessage(messageName);
    }
  }
  
  public void SwitchOff(){
    state = OFF;
  }
  
  public void Hilight(){
    hilight = true;
  }
  
  public void Unhilight(){
    hilight = false;
  }
  
  public bool IsSwitchedOn(){
    return state==ON;
  }
}
