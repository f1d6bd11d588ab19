using UnityEngine;

public class HUDText : HUDElement {
  public string text;
  
  // Update is called once per frame
  void Update () {
    // Copied to the child TextMesh every frame, so a change to text appears on the next frame.
    GetComponentInChildren<TextMesh>().text = text;
  }
}
