/*
 * A tooltip whose renderers are all hidden in Awake. ShowToolTip shows it only when the child
 * TextMesh has text, and it hides itself again after hideAfter seconds. A negative value keeps it
 * up. While shown, Update keeps it at the mouse position through HUDCamera.
 */
using UnityEngine;

public class ToolTipBox : MonoBehaviour 
{
	private bool visible;
	private TextMesh text;
	public float hideAfter = 5.0f;
	public Vector2 offset;

	private void Awake () 
	{
		HideToolTip();
		text = GetComponentInChildren<TextMesh>();
	}

	public void ShowToolTip()
	{
		if(string.IsNullOrEmpty(GetComponentInChildren<TextMesh>().text))
			return;

		Renderer[] children = GetComponentsInChildren<Renderer>();
		foreach(Renderer child in children)
			child.enabled = true;
		visible = true;

		// Cancelling a pending hide makes each ShowToolTip call restart the countdown.
		if(IsInvoking("HideToolTip"))
		{
			CancelInvoke("HideToolTip");
		}

		if(hideAfter >= 0.0f)
		{
			Invoke("HideToolTip", hideAfter);
		}
	}
	
	public void HideToolTip()
	{
		Renderer[] children = GetComponentsInChildren<Renderer>();
		foreach(Renderer child in children)
			child.enabled = false;
		visible = false;
	}

	public void SetText(string text)
	{
		this.text.text = text;
	}

	private void Update()
	{
		if(visible)
		{
			Vector3 viewportPoint = HUDCamera.GetInstance().ScreenToViewportPoint(Input.mousePosition);
			// The z value is the distance in front of the HUD camera at which ViewportToWorldPoint
			// places the tooltip.
			viewportPoint.z = 0.35f;
			transform.position = HUDCamera.GetInstance().ViewportToWorldPoint(viewportPoint) + new Vector3(offset.x, offset.y, 0);
		}
	}
}
