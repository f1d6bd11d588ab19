using Assets.Scripts.Menu;
using UnityEngine;

public class NicknameUpdater : MonoBehaviour
{
	private bool alreadyTried = false;

	// Use this for initialization
	void Start () 
	{
		Invoke("SetSavedName", 0.5f);
	}
	
	/// <summary>
	/// One failure retries 0.5 s later. A second failure is rethrown.
	/// </summary>
	private void SetSavedName()
	{
		//first try silently fails, unity console doesnt say much
		try
		{
			var name = PlayerPrefs.GetString("Nickname", null);
			if (!string.IsNullOrEmpty(name))
			{
				GetComponent<TextBox>().SetTextPassive(name);
			}
		}
		catch
		{
			if (alreadyTried)
			{
				throw;
			}
			alreadyTried = true;
			Invoke("SetSavedName", 0.5f);
		}
	}

    private void UpdateNickname(string newName)
    {
        PlayerPrefs.SetString("Nickname", newName);
    }
}
