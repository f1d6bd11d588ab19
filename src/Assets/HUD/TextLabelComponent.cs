/*
 * A selectable label that draws displayText in a child TextMesh. Select deselects every TextLabel
 * in the scene, marks this one, wraps its text in the highlight strings with the selection colour,
 * and sends OnSelectionChanged with displayText up the hierarchy. Hide and Show switch the
 * collider and renderer together.
 */
using UnityEngine;

public class TextLabel : MonoBehaviour 
{	
	public string displayText;
	public string valueText;

	public Color selectionColor = Color.blue;
	
	public string selectionHighlightRight = "]]";
	public string selectionHighlightLeft = "[[";
	
	private TextMesh display;
	private Color defaultColor;
	
	private bool selected = false;
	
	private void Start () 
	{
		display = GetComponentInChildren<TextMesh>();
		// The TextMesh's starting colour is stored so Deselect can restore it.
		defaultColor = display.color;
		UpdateTexts();
	}
	
	public void Hide()
	{
		GetComponent<Collider>().enabled = false;
		
		GetComponent<Renderer>().enabled = false;
	}
	
	public void Show()
	{
		GetComponent<Collider>().enabled = true;

		GetComponent<Renderer>().enabled = true;
	}
	
	public void Select()
	{
		TextLabel[] others = FindObjectsOfType<TextLabel>();
		
		foreach(TextLabel tl in others)
		{
			tl.Deselect();
		}
		
		selected = true;
		UpdateTexts();
		
		SendMessageUpwards("OnSelectionChanged",displayText, SendMessageOptions.DontRequireReceiver);
	}
	
	public void Deselect()
	{
		selected = false;
		UpdateTexts();	
	}
	
	public void UpdateTexts()
	{
		// Trailing newlines are trimmed so the right marker sits right after the text; e.g.
		// "Road\n" selected shows "[[Road]]".
		string text = displayText.TrimEnd("\n".ToCharArray());
		if(selected)
			text = selectionHighlightLeft + text + selectionHighlightRight;
		display.color = selected ? selectionColor : defaultColor;

		display.text = text;
	}	 
}
