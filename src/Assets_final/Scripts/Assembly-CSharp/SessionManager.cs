/*
 * Opens a logging session through DataLogic on Awake. sessionID stays -1 until a start succeeds.
 * IsReady retries the start, but a retry gives up once play time passes 3 seconds or the map hash
 * is -1.
 */
using UnityEngine;
using System.Xml.Serialization;

public class SessionManager : MonoBehaviour {
	
	int sessionID = -1;
	float sessionStartTime;
	
	public bool sendData = true;
	
	void Awake() {
		sessionStartTime = Time.time;
		StartSession();
	}
	
	void StartSession() {
		if (!sendData || sessionID != -1) {
			return;
		}
		
		if (DataLogic.MapHash == -1 || GetPlayTime() > 3) {
			return;
		}
		
		try {
			// Back-dates the start by whole seconds already played, so server time 1000 with 2.7 s
			// played gives 998.
			long startUnixTimeStamp = DataLogic.GetServerTime() - (int)GetPlayTime();
			sessionID = DataLogic.StartSession(DataLogic.UserID, DataLogic.SceneID, DataLogic.MapHash, startUnixTimeStamp);
		}
		catch (System.Exception) {
			// A failed start leaves -1, so a later IsReady call can retry.
			sessionID = -1;
		}
	}
	
	public bool IsReady() {
		if (!sendData) {
			return false;
		}
		
		if (sessionID == -1) {
			StartSession();
		}
		
		return sessionID != -1;
	}
	
	public int GetSessionID() {
		return sessionID;
	}
	
	public float GetPlayTime() {
		if (!sendData) {
			return 0;
		}
		
		// Returns 0 when sending is off.
		return Mathf.Abs(Time.time - sessionStartTime);
	}
}
