/*
 * Static gateway between the game and a remote PHP backend. Each method builds a query string,
 * calls DataAccess.GetData or DataAccess.PostData, and parses the plain-text reply, where records
 * are split by '|' and fields by ';' or ':'. It also keeps shared static state: the user ID,
 * resolved lazily from a per-device GUID, plus the current scene (map) ID and a hash of the last
 * map data loaded or saved. Loading or saving a map sets sceneID and mapHash, which the Current*
 * helpers read; until then both stay -1, and those helpers return null or -1. Most replies go
 * through int.Parse or float.Parse, so a non-numeric reply throws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

public class DataLogic {

	/// <summary>
	/// Sent unchanged as the override parameter of the map queries and as the dump parameter of
	/// UpdateMapSituations.
	/// </summary>
	public const int OVERRIDE_CODE = 0;

    #region properties
	/// <summary>
	/// -1 means not resolved yet, and the UserID getter retries the lookup on every read while it
	/// stays -1.
	/// </summary>
	private static int userID = -1;
	public static int UserID
	{
		get
		{
			// Each read while unresolved makes one or two backend calls, so the first read blocks
			// for as long as DataAccess takes.
			if (userID == -1)
			{
// register computer if not already present in remote db
				string compID = PlayerPrefs.GetString("GUID", "NULL");
				// The GUID is created once and kept in PlayerPrefs, so the same device maps to the
				// same remote computer record across runs.
				if(compID == "NULL"){
					compID = Guid.NewGuid().ToString();
					PlayerPrefs.SetString("GUID", compID);
				}
				if(ComputerExists(compID)){
					userID = GetUserIDForComputer(compID);
				}else{
					// The hardware fields are fixed values and -1s. If the add returns 0, userID
					// stays -1 and the next read of UserID tries the whole registration again.
					if(AddComputer(compID, "PROCESSOR", "GRAPHICS", -1, -1) != 0)
						userID = GetUserIDForComputer(compID);
				}
			}
			return userID;
		}
	}
	
    private static int sceneID = -1;
    public static int SceneID
    {
        get { return sceneID; }
    }

    private static int mapHash = -1;
    public static int MapHash
    {
        get { return mapHash; }
    }
    
    public static string Nickname
    {
        get
        {
            string player = PlayerPrefs.GetString("Nickname");
            if (string.IsNullOrEmpty(player))
                  return "noname";
            else return player;
        }
    }
    
    
    #endregion

    #region backend connection methods

	public static bool ComputerExists(string computerID){
		// Expects a numeric count, and any value above 0 counts as existing.
		string result = DataAccess.GetData("computer_exists.php", "computer_id="+computerID);
		int exists = int.Parse(result);
		return exists > 0;
	}
	
	public static int AddComputer(string computerID, string CPU, string graphicsCard, int gcRAM, int RAM){
		// The account name is "MOBILE/<machine>/<user>", lower-cased below. It is not escaped
		// before being put into the post body.
		string huname = System.Environment.MachineName+"/"+System.Environment.UserName;
		huname = "MOBILE/"+huname;
		return DataAccess.PostData("add_computer.php", string.Format("computer_id={0}&cpu={1}&gc={2}&gcram={3}&pcram={4}&user_name={5}", computerID, CPU, graphicsCard, gcRAM,RAM,huname.ToLower()));
	}
	
	public static int GetUserIDForComputer(string computerID){
		string result = DataAccess.GetData("computer_user.php", "computer_id="+computerID);
		return int.Parse(result);
	}

	public static bool MapCompleted(int sessionID){
		string result = DataAccess.GetData("map_completed.php", "session_id="+sessionID);
		int count = int.Parse(result);
		return count > 0;
	}

	/// <summary>
	/// Gate for opening another user's map by ID: mapKey must equal GetMapKey(mapID), otherwise an
	/// exception is thrown before anything is downloaded. On success the map becomes the current
	/// scene, so the Current* helpers work against it.
	/// </summary>
	public static string LoadMapForPlayer(int mapID, int mapKey){
		if(mapKey != DataLogic.GetMapKey(mapID))
			throw new System.Exception("Invalid map key");
		
		string mapData = DataAccess.GetData("get_map_for_player.php", "map_id="+mapID);
        mapHash = mapData.GetHashCode();
        sceneID = mapID;
		return mapData;
	}

    public static int SaveMap(string mapName, string mapData)
    {

        // The reply chooses the path: 1 updates the existing map, 0 adds a new one, and any other
        // number falls through to -1.
        string result = DataAccess.GetData("map_exists.php", "map_name=" + Uri.EscapeDataString(mapName) + "&user_id=" + UserID + "&override="+OVERRIDE_CODE);
        int exists = Int32.Parse(result);
        if (exists == 1)
        {
            // UpdateMap returns a count of updated rows, while AddMap in the else branch returns
            // the new ID. So the value returned from SaveMap means different things on the two
            // paths.
            int updCount = DataLogic.UpdateMap(UserID, mapName, mapData);
            if (updCount > 0)
            {
                // Only after a successful write is the scene ID looked up again and the hash of
                // the saved data stored. A failed write leaves both from the previous map.
                UpdateSceneID(UserID, mapName);
                mapHash = mapData.GetHashCode();
                return updCount;
            }
        }
        else if (exists == 0)
        {
            int addedID = DataLogic.AddMap(UserID, mapName, mapData);
            if (addedID > 0)
            {
                UpdateSceneID(UserID, mapName);
                mapHash = mapData.GetHashCode();
                return addedID;
            }
        }
        return -1;

    }
    
    private static void UpdateSceneID(int userID, string mapName)
    {
        //find id of scene
        string mapIDres = DataAccess.GetData("get_map_id.php", 
            "user_id=" + userID + "&map_name=" + Uri.EscapeDataString(mapName) + "&override="+OVERRIDE_CODE);
        int mapID = -1;
        // sceneID changes only for a positive numeric reply, so a failed lookup keeps the previous
        // scene.
        if (Int32.TryParse(mapIDres, out mapID) && mapID > 0)
            sceneID = mapID;  
    }
    
	public static int UpdateSessionEvaluation(int sessionID, int evaluation)
	{
		return DataAccess.PostData("update_session_evaluation.php", 
                                   "session_id="+sessionID + "&evaluation="+evaluation);
	}
	
	/// <summary>
	/// Overload that posts a whole evaluation string to a different endpoint than the int version
	/// above.
	/// </summary>
	public static int UpdateSessionEvaluation(int sessionID, string evaluationData)
	{
		return DataAccess.PostData("update_session_evaluations.php", 
                                   "session_id="+sessionID + "&evaluations="+evaluationData);
	}
	
	public static int UpdateAverageFPS(int sessionID, int fps){
		return DataAccess.PostData("update_fps.php", 
                                   "session_id="+sessionID + "&fps="+fps);
	}
	
	public static string GetSessionEvaluation(int sessionID){
		return DataAccess.GetData("get_session_evaluation.php", 
                                  "session_id="+sessionID);
	}

    public static List<string> GetCurrentScenePlayers()
    {
        return GetScenePlayers(SceneID);
    }
    
    public static List<string> GetScenePlayers(int sceneID)
    {
        // -1 is the unset scene, and in that case no request is made.
        if (sceneID == -1) return null;        
        
		string playerInfo = DataAccess.GetData("get_map_players.php", "map_id="+sceneID);
		//always sends some string
		string[] computerIDs = playerInfo.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		for(int i=0;i<computerIDs.Length;i++){
			string compID = computerIDs[i];
			// Entries look like "id:name". The number before the first ':' is compared with
			// UserID, so reading it here can trigger user registration.
			int compIDAsInt = int.Parse(compID.Split(":".ToCharArray())[0]);
			if(compIDAsInt == DataLogic.UserID){
				compID = compID+"[Ihre Sitzungen]";
			}else if(compID.EndsWith(":")){
				compID = compID+" Name unbekannt";
			}
			computerIDs[i] = compID;
		}
		return new List<string>(computerIDs);
    }
    
    public static List<string>[] GetPlayerSessionsForCurrentScene(int playerID)
    {
        return GetPlayerSessions(playerID, SceneID);
    }
	
	/// <summary>
	/// The default bounds Int32.MinValue and Int32.MaxValue cover every session ID, so by default
	/// all events of the map are returned.
	/// </summary>
	public static List<AnalysisEvent> GetAnalysisEvents(int mapID, int sessStartID = Int32.MinValue, int sessEndID = Int32.MaxValue)
	{
		List<AnalysisEvent> toRet = new List<AnalysisEvent>();
		string res = DataAccess.GetData("get_events_for_map.php", "map_id="+mapID+"&sess_from="+sessStartID+"&sess_to="+sessEndID);
		string[] metaParts = res.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		foreach(string mP in metaParts)
		{
			// Each record holds ten fields in this order: event ID, session ID, owner, x, z,
			// rotation, time, event data, user ID, map ID. A shorter record throws
			// IndexOutOfRangeException.
			string[] parts = mP.Split(";".ToCharArray());
			//time is 0 when simulating events for testing purposes
			if(int.Parse(parts[6]) == 0)
				continue;
			AnalysisEvent aEvt = new AnalysisEvent();
			aEvt.eventID = int.Parse(parts[0]);
			aEvt.sessID = int.Parse(parts[1]);
			aEvt.owner = parts[2];
			aEvt.posX = float.Parse(parts[3], CultureInfo.InvariantCulture);
			aEvt.posZ = float.Parse(parts[4], CultureInfo.InvariantCulture);
			aEvt.rotation = float.Parse(parts[5], CultureInfo.InvariantCulture);
			aEvt.time = int.Parse(parts[6]);
			aEvt.eventData = parts[7];
			aEvt.userID = int.Parse(parts[8]);
			aEvt.mapID = int.Parse(parts[9]);
			toRet.Add(aEvt);
		}
		return toRet;
	}
	
	/// <summary>
	/// Records hold six fields: time, owner, x, z, rotation and data. Floats are parsed with the
	/// invariant culture, so the decimal separator is always '.'. The sessionID and eventID of each
	/// event are left at their defaults.
	/// </summary>
	public static List<GameEvent> GetEvents(int sessionID){
        string eventStr = DataAccess.GetData("get_events.php", "session_id=" + sessionID);
        string[] events = eventStr.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        List<GameEvent> list = new List<GameEvent>();
        foreach (string evStr in events)
        {
            string[] parts = evStr.Split(";".ToCharArray());
            GameEvent evt = default(GameEvent);
            evt.time = float.Parse(parts[0], CultureInfo.InvariantCulture);
            evt.owner = parts[1];
            evt.posX = float.Parse(parts[2], CultureInfo.InvariantCulture);
            evt.posZ = float.Parse(parts[3], CultureInfo.InvariantCulture);
            evt.rotation = float.Parse(parts[4], CultureInfo.InvariantCulture);
            evt.data = parts[5];
            list.Add(evt);
        }
        return list;
	}

    /// <summary>
    /// Returns two parallel lists: index 0 holds the session IDs and index 1 holds the display
    /// labels for the same positions. Returns null for scene -1.
    /// </summary>
    public static List<string>[] GetPlayerSessions(int playerID, int sceneID)
    {
        if (sceneID == -1) return null;

        string resPl = DataAccess.GetData("get_player_sessions.php", "map_id=" + sceneID+"&player_id="+playerID);
        string[] plSessions = resPl.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        string[] ids = new string[plSessions.Length];
        for (int i = 0; i < plSessions.Length; i++)
        {
            string[] session = plSessions[i].Split(":".ToCharArray());
            string desc;
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        	// session[1] is read as seconds since the Unix epoch (UTC) and shown in local time.
        	// For example, "17:<seconds>" becomes "[17] " followed by the formatted date.
        	time = time.AddSeconds(long.Parse(session[1]));
        	desc = time.ToLocalTime().ToString("dd.MM.yyyy (HH:m)");
        	ids[i] = session[0];
        	plSessions[i] = "["+session[0]+"] "+desc;
        }
        return new List<string>[] { new List<string>(ids), new List<string>(plSessions) };
    }
    
    public static Dictionary<string, float> GetSituationsDifficulty()
    {
		string resPl = DataAccess.GetData("get_situation_diff.php", string.Empty);                                 
		
        // StringSplitOptions.None keeps empty fields, so position i always lines up with label
        // sit[i].
        string[] diffs = resPl.Split(";".ToCharArray(), StringSplitOptions.None);
        string[] sit = { "A1", "A2", "B1", "B2", "B3", "C1", "C2", "C3", "D1", "D2", "E1", "F1", "F2", "G1", "H1", "J1", "K1", "K2", "L1", "L2", "L3", "L4", "M1", "N1", "N2" };
        Dictionary<string,float> sitDiff = new Dictionary<string, float>();        
        for( int i=0; i<diffs.Length; i++){
        	// An empty field gets 0.5. For example, "0.3;;0.8" gives A1=0.3, A2=0.5 and B1=0.8.
        	float diff = 0.5f;
        	if (!string.IsNullOrEmpty(diffs[i]))
        	{
                diff = float.Parse(diffs[i], CultureInfo.InvariantCulture);
	        }
            sitDiff.Add(sit[i], diff);
        }
        return sitDiff;    
	}

    public static float GetPlayerScore(int playerID)
    {
		string result = DataAccess.GetData("get_player_score.php", "player_id="+playerID);
		// An empty reply gives the neutral score 0.5 instead of a parse exception.
		if(string.IsNullOrEmpty(result)) return 0.5f;
		return float.Parse(result, CultureInfo.InvariantCulture);
    }

    public static Dictionary<int,int> GetPlayCount(int playerID)
    {
        if (playerID == -1) return null;
        string resPl = DataAccess.GetData("get_play_count.php", "player_id=" + playerID);
        // Entries are "mapID;count". A map ID that appears twice makes Dictionary.Add throw
        // ArgumentException.
        string[] playCount = resPl.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        Dictionary<int, int> mapCount = new Dictionary<int, int>();
        for (int i = 0; i < playCount.Length; i++){
        	
            string[] parts = playCount[i].Split(";".ToCharArray());
            mapCount.Add(int.Parse(parts[0]), int.Parse(parts[1]));
        }
        return mapCount;
    }
    
    public static string GetSessionTime(int sessionID)
    {
    	string time = DataAccess.GetData("get_session_time.php", "session_id="+sessionID);
		
		string timeString;
		DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    	date = date.AddSeconds(long.Parse(time));
    	// Same epoch conversion as GetPlayerSessions, but with a sortable format made of dotted
    	// numbers.
    	timeString = date.ToLocalTime().ToString("yyyy.MM.dd.HH.mm");
		
    	return timeString;
    }
    
    public static long GetServerTime()
    {
    	return long.Parse(DataAccess.GetData("get_time.php", string.Empty));
    }
    
    
    public static string GetExtraDetailsForSession(int sessionID)
    {    	
    	return DataAccess.GetData("get_session_nickname.php", "sess_id="+sessionID);
    }
    
	public static int AddMap(int userID, string mapName, string mapData)
	{
		if(userID == -1)
			return -1;

		// The map name is escaped with Uri.EscapeDataString and the map data with
		// WebUtility.UrlEncode, so '&' and '=' inside them cannot split the form fields.
		return DataAccess.PostData("add_map.php", string.Format("user_id={0}&map_name={1}&map_data={2}", userID,Uri.EscapeDataString(mapName), System.Net.WebUtility.UrlEncode(mapData)));
	}

	public static int UpdateMap(int userID, string mapName, string mapData)
	{
		if(userID == -1)
			return -1;

		return DataAccess.PostData("update_map.php", string.Format("user_id={0}&map_name={1}&map_data={2}", userID,Uri.EscapeDataString(mapName), System.Net.WebUtility.UrlEncode(mapData)));
	}
    
    public static string LoadMapForCurrentUser(string mapName, bool toPlay)
    {
        return LoadMap(UserID, mapName, toPlay);
    }

    public static string LoadMap(int userID, string mapName, bool toPlay)
    {
        if (userID == -1) 
            return null;
            
        // The scene ID is looked up under the given user when toPlay is false, and under a fixed
        // different user ID when toPlay is true. Either way sceneID stays unchanged if that lookup
        // fails.
        if (!toPlay)
        {   
        	//we only need this to show the name of the map in play session views
            UpdateSceneID(userID, mapName);
        }
        else
        {   
        	//show it as a tutorial played
            UpdateSceneID(-15, mapName);
        }

        string mapData =  DataAccess.GetData("get_map.php", "user_id=" + userID +"&map_name=" + Uri.EscapeDataString(mapName)+ "&override=" + OVERRIDE_CODE);
        // mapHash is set from whatever text came back, even if no scene ID was found.
        mapHash = mapData.GetHashCode();
        return mapData;
    }
    
    public static string DownloadMapData(int mapID)
    {
        return DataAccess.GetData("download_map_data.php", "map_id=" + mapID);
    }

    public static int StartSession(int userID, int mapID, int mapHash, long startTime)
    {
        // -1 in any argument matches the unset value of UserID, SceneID or MapHash, so the session
        // is refused before any request is made.
        if (userID == -1 || mapID == -1 || mapHash == -1) return -1;

        int id = DataAccess.PostData("add_session.php", "user_id=" + userID + "&map_id=" + mapID +"&map_hash="+ mapHash+
                                    "&start_time="+startTime+"&nickname="+Uri.EscapeDataString(Nickname)+"&lang="+IRMainMenu.language);
        if (id > 0) return id;
        return -1;
    }

	public static string[] GetTutorialMaps()
	{
        string res = DataAccess.GetData("get_tutorial_maps.php", string.Empty);
        return res.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
	}

    public static string[] GetMapsForCurrentUser(bool getShared)
    {
        return GetMapsForUser(UserID, getShared);
    }

    public static int GetCurrentMapKey()
    {
        return GetMapKey(SceneID);
    }

    public static void ReportEvent(int sessionID, string owner, float posX, float posZ, float rotation, float time, string eventData)
    {
		// Nothing is sent from here: the event goes to the DataAccess instance through
		// RegisterEvent, with eventID -1 because no server ID exists yet.
		GameEvent theEvent = new GameEvent();
		theEvent.data = eventData;
		theEvent.eventID = -1;
		theEvent.owner = owner;
		theEvent.posX = posX; 
		theEvent.posZ = posZ;
		theEvent.rotation = rotation;
		theEvent.sessionID = sessionID;
		theEvent.time = time;
		DataAccess.GetInstance().RegisterEvent(theEvent);
    }

	public static int GetMapKey(int mapID)
	{
		if(mapID == -1)
			return -1;
		
		// generate a unique key from the database hash code
		string hashStr = DataAccess.GetData("get_map_key.php", "map_id=" + mapID);
		// "ERROR" is the only reply treated as failure. Any other text, even an empty one, is
		// hashed.
		if(hashStr.Equals("ERROR"))
			return -1;
			
		// The reply text is hashed and made non-negative, then cut or padded to five digits. For
		// example, 1234567 becomes "12345" and then 12345, and 42 becomes "00042" and then 42, so
		// keys range from 0 to 99999.
		int positiveHash = Mathf.Abs(hashStr.GetHashCode()); 
		string key = positiveHash.ToString();
		// cut or pad to exactly 5 digits in length
		if(key.Length > 5)
			key = key.Substring(0, 5);
		else if(key.Length < 5)
		{
			while(key.Length < 5)
				key = "0" + key;
		}
							
		return int.Parse(key);
    }

    public static int SubmitAnswer(int sessionId, string situation, int answerType)
    {
        return DataAccess.PostData("submit_answer.php", string.Format("session_id={0}&situation={1}&answer={2}",sessionId,situation,answerType));
    }

	public static string[] GetMapsForUser(int userID, bool getShared)
	{
		if(userID == -1)
			return null;

        // show_shared is sent as 1 or 0.
        string res = DataAccess.GetData("get_maps.php", "user_id=" + userID+"&show_shared="+(getShared?1:0) + "&override=" + OVERRIDE_CODE);
		return res.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
	}

    public static int UpdateMapSituations(int mapID, int a1, int a2, int b1, int b2, int b3, int c1, int c2, int c3, 
                                         int d1, int d2,  int f2, int g1, int k1, int k2, int l1, int l2, int l3, int l4, 
                                         int m1, int n1)
    {
        // The user ID is only checked here, not sent. Reading it can still trigger registration.
        if (UserID == -1) return -1;       
		
		
        return DataAccess.PostData("update_map_situations.php", string.Format("dump={0}&map_id={1}&a1={2}&a2={3}&b1={4}&b2={5}&b3={6}&c1={7}&c2={8}&c3={9}&d1={10}&d2={11}&f2={12}&g1={13}&k1={14}&k2={15}&l1={16}&l2={17}&l3={18}&l4={19}&m1={20}&n1={21}", 
                                                                            OVERRIDE_CODE, mapID,a1,a2,b1,b2,b3,c1,c2,c3,d1,d2,f2,g1,k1,k2,l1,l2,l3,l4,m1,n1));
    }

	
	#endregion

    public static bool PlayerNameExists(string playerName)
    {
        string res = DataAccess.GetData("player_exists.php", "player_name="+Uri.EscapeDataString(playerName));
        int val;
        // A reply that is not a number is treated as "name exists", so a failed check blocks
        // registering that name.
        if(!Int32.TryParse(res, out val )) return true;
        return val == 1;
    }

    /// <summary>
    /// returns a vector with the player id and the user id if the login is successful or -1,-1 otherwise
/// </summary>
/// <param name="playerName"></param>
/// <param name="pin"></param>
/// <returns></returns>
    public static Vector2 LoginPlayer(string playerName, string pin)
    {
        string res = DataAccess.GetData("get_player_id.php", "player_name=" + Uri.EscapeDataString(playerName)+"&pin="+Uri.EscapeDataString(pin));
        int playerID,userID;
        string[] parts = res.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
    	// Only a reply of exactly two '|' parts counts as a login. Anything else gives the (-1,-1)
    	// failure vector.
    	if(parts.Length == 2){
	    	 playerID = int.Parse(parts[0]);
	    	 userID = int.Parse(parts[1]);
	    	return new Vector2(playerID, userID);
		}
    	return new Vector2(-1,-1);    
    }

    public static int RegisterPlayer(string playerName, string pin)
    {
        return DataAccess.PostData("register_player.php", "player_name=" + Uri.EscapeDataString(playerName) + "&pin=" + Uri.EscapeDataString(pin));
    }
}
