/*
 * Shows the target's renderer, or this object's own renderer when no target is set, only while the
 * mouse is over this collider.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class MouseOverShower : MonoBehaviour {
  public Transform target;

	// Use this for initialization
	void Start () {
    if (target==null)
      target = transform;
    
    target.GetComponent<Renderer>().enabled = false;
	}
	
	void OnMouseEnter(){
    target.GetComponent<Renderer>().enabled = true;
	}
  
  void OnMouseExit(){
    target.GetComponent<Renderer>().enabled = false;
  }
}
