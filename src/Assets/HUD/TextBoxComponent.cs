/*
 * A keyboard-driven text field drawn through a child TextMesh. While it is active and not
 * read-only, Update turns at most one key press per frame into a character and hands it to
 * AppendChar, which edits userInput within maxLength. UpdateVisualText then redraws the text,
 * masked in password mode and with the cursor shown while editable, and when asked it sends each
 * configured message with the new text. Activate deactivates every TextBox in the scene before
 * activating itself, so typing goes to the box activated last.
 */
using UnityEngine;

public class TextBox : MonoBehaviour 
{
	public bool password = false;
	public bool readOnly = false;

	public int maxLength = 30;
	public string passwordCharacter = "■";
	public string typingCursor = "|";
	public Color activeColor;
	public Color inactiveColor;

	private TextMesh visualText = null;
	private bool active = false;
	
	/// <summary>
	/// Each entry names a message that receives the new text whenever the text changes through
	/// typing or SetText. An entry with no target sends the message to this object.
	/// </summary>
	public MessageSender[] textChangedMessages;
	
	private string userInput = string.Empty;

	private char passChar;
	private char typeChar;
	
	/// <summary>
	/// A sentinel that tells AppendChar to delete the last character; it is never inserted into the
	/// text.
	/// </summary>
	private const char BACKSPACE = '←';

	private void Start () 
	{
		visualText = GetComponentInChildren<TextMesh>();
		GetComponent<Renderer>().material.color = inactiveColor;

		if(passwordCharacter.Length > 0)
			passChar = passwordCharacter[0];
		else
			passChar = '■';

		if(typingCursor.Length > 0)
			typeChar = typingCursor[0];
		else
			typeChar = '|';
	}	

	public void Activate()
	{
		// The result also contains this box, so it is deactivated as well and then set active
		// again below.
		TextBox[] others = FindObjectsOfType<TextBox>();
		
		foreach(TextBox tb in others)
		{
			tb.Deactivate();
		}
		
		active = true;
		GetComponent<Renderer>().material.color = activeColor;

		// Passes false, so activation only redraws the text (the cursor appears) without firing
		// the text-changed messages.
		UpdateVisualText(false);
	}
	
	public void Deactivate()
	{
		active = false;
		GetComponent<Renderer>().material.color = inactiveColor;

		UpdateVisualText(false);
	}
	
	private void Update()
	{
		// Inactive or read-only boxes ignore the keyboard. In the chain below only the first
		// matching key counts, so pressing A and B in the same frame appends only 'a'. Letters are
		// always lowercase because Shift is not checked.
		if(!active || readOnly)
			return;

		//Check for input 
		
		if(Input.GetKeyDown(KeyCode.Backspace))
			AppendChar(BACKSPACE);
		else if(Input.GetKeyDown(KeyCode.A))
			AppendChar('a');
		else if(Input.GetKeyDown(KeyCode.B))
			AppendChar('b');
		else if(Input.GetKeyDown(KeyCode.C))
			AppendChar('c');
		else if(Input.GetKeyDown(KeyCode.D))
			AppendChar('d');
		else if(Input.GetKeyDown(KeyCode.E))
			AppendChar('e');
		else if(Input.GetKeyDown(KeyCode.F))
			AppendChar('f');
		else if(Input.GetKeyDown(KeyCode.G))
			AppendChar('g');
		else if(Input.GetKeyDown(KeyCode.H))
			AppendChar('h');
		else if(Input.GetKeyDown(KeyCode.I))
			AppendChar('i');
		else if(Input.GetKeyDown(KeyCode.J))
			AppendChar('j');
		else if(Input.GetKeyDown(KeyCode.K))
			AppendChar('k');
		else if(Input.GetKeyDown(KeyCode.L))
			AppendChar('l');
		else if(Input.GetKeyDown(KeyCode.M))
			AppendChar('m');
		else if (Input.GetKeyDown(KeyCode.N))
			AppendChar('n');
		else if (Input.GetKeyDown(KeyCode.O))
			AppendChar('o');
		else if (Input.GetKeyDown(KeyCode.P))
			AppendChar('p');
		else if (Input.GetKeyDown(KeyCode.Q))
			AppendChar('q');
		else if (Input.GetKeyDown(KeyCode.R))
			AppendChar('r');
		else if (Input.GetKeyDown(KeyCode.S))
			AppendChar('s');
		else if (Input.GetKeyDown(KeyCode.T))
			AppendChar('t');
		else if (Input.GetKeyDown(KeyCode.U))
			AppendChar('u');
		else if (Input.GetKeyDown(KeyCode.V))
			AppendChar('v');
		else if (Input.GetKeyDown(KeyCode.W))
			AppendChar('w');
		else if (Input.GetKeyDown(KeyCode.X))
			AppendChar('x');
		else if (Input.GetKeyDown(KeyCode.Y))
			AppendChar('y');
		else if (Input.GetKeyDown(KeyCode.Z))
			AppendChar('z');
		else if (Input.GetKeyDown(KeyCode.Space))
			AppendChar(' ');
		else if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
			AppendChar('1');
		else if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
			AppendChar('2');
		else if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
			AppendChar('3');
		else if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
			AppendChar('4');
		else if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
			AppendChar('5');
		else if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
			AppendChar('6');
		else if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
			AppendChar('7');
		else if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
			AppendChar('8');
		else if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
			AppendChar('9');
		else if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
			AppendChar('0');
		else if (Input.GetKeyDown(KeyCode.Period) || Input.GetKeyDown(KeyCode.KeypadPeriod))
			AppendChar('.');
		else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
			AppendChar('-');
	}
	
	/// <summary>
	/// Backspace on empty input does nothing. Other characters are dropped once the length reaches
	/// maxLength. The redraw always sends events, so a rejected key still fires the text-changed
	/// messages.
	/// </summary>
	private void AppendChar(char c)
	{
		if(c == BACKSPACE)
		{
			if(userInput.Length > 0)
				userInput = userInput.Substring(0, userInput.Length - 1);
		}
		else if(userInput.Length < maxLength)
		{
			userInput += c;
		}

		UpdateVisualText(true);
	}
	
	public void SetText(string text)
	{
		// Keeps at most maxLength characters; e.g. with maxLength 30 a 40-character string keeps
		// its first 30. Listeners are notified.
		userInput = text.Substring(0, Mathf.Min(text.Length, maxLength));

		UpdateVisualText(true);
	}

	public void SetTextPassive(string text)
	{
		// Uses the same truncation as SetText but fires no messages, so it can fill the box
		// without triggering listeners.
		userInput = text.Substring(0, Mathf.Min(text.Length, maxLength));
		
		UpdateVisualText(false);
	}
	
	public string GetText()
	{
		return userInput;
	}
	
	private void UpdateVisualText(bool sendEvents)
	{

		// Looked up again here in case this runs before Start has cached the TextMesh.
		if(visualText == null)
			visualText = GetComponentInChildren<TextMesh>();
		
		// Draws one copy of the whole passwordCharacter string per input character; e.g. "abc"
		// becomes three copies.
		if(password)
		{
			string passVisual = string.Empty;
			for(int i = 0; i < userInput.Length; i++)
				passVisual+= passwordCharacter;
			visualText.text = passVisual;
		}
		else
		{
			visualText.text = userInput;
		}
		
		// The cursor is shown only while the box is active and editable, so Activate and
		// Deactivate make it appear and disappear.
		if(active && !readOnly)
			visualText.text += typingCursor;

		if(sendEvents)
		{			
			foreach(MessageSender method in textChangedMessages)
			{
				// An untargeted message goes to this object and may go unhandled. A targeted
				// message uses RequireReceiver, so Unity logs an error if no method on the target
				// takes it.
				if(method.target == null)
					SendMessage(method.messageName, userInput, SendMessageOptions.DontRequireReceiver);
				else
					method.target.SendMessage(method.messageName, userInput, SendMessageOptions.RequireReceiver);
			}
		}
	}
}
