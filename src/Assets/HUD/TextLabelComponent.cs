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
		defaultColor = display.color;
		UpdateTexts();
	}
	
	public void Hide()
	{
		bool value = false;
		GetComponent<Collider>().enabled = value;
		
		GetComponent<Renderer>().enabled = value;
	}
	
	public void Show()
	{
		bool value = true;
		GetComponent<Collider>().enabled = value;

		GetComponent<Renderer>().enabled = value;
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
		string text = displayText.TrimEnd("\n".ToCharArray());
		if(selected)
			text = selectionHighlightLeft + text + selectionHighlightRight;
		display.color = selected ? selectionColor : defaultColor;

		display.text = text;
	}	 
}
