using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using UnityEngine;

/// <summary>
/// Buffers game events as seven '|'-joined columns in eventCache and posts them to the telemetry
/// server. Each request's outcome is written to __error, which ConnectionState polls.
/// </summary>
public class DataAccess : MonoBehaviour {

	private const string BASE_URL = "http://telemetry.example/admintools/YOUR_ACCESS_TOKEN/";
	private const string DATA_DELIM_STRING = "|";
	private readonly char[] DATA_DELIM = new char[] { '|' };

	private static HttpWebRequest request = null;
	private static DataAccess instance = null;
	
	/// <summary>
	/// Column indices into eventCache. Awake restores each column from the PlayerPrefs key
	/// "Dropped" plus this index, so the values must stay 0 to 6 in this order.
	/// </summary>
	private const int SESS = 0;
	private const int OWNER = 1;
	private const int POSX = 2;
	private const int POSZ = 3;
	private const int ROT = 4;
	private const int TIME = 5;
	private const int DATA = 6;
	private string[] eventCache = new string[]{string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty};
	private List<string> toStoreData = new List<string>();
	private List<int> toStoreIndices = new List<int>();

	public float sendDataEvery = 5f;

	// Debug
	public static int __error = 0;

	private Thread thread = null;
	private string dataPath = null;

	/// <summary>
	/// Returns the response body, or "404_ERROR" on any download failure.
	/// </summary>
	public static string GetData(string page, string urlParameters) {
		using (var wc = new WebClient()) {
			string proxyData = Application.dataPath + "/proxy.txt";
			
			if (File.Exists(proxyData)) {
				StreamReader sr = new StreamReader(new FileStream(proxyData, FileMode.Open));
				string ip = sr.ReadLine();
				string port = sr.ReadLine();
				sr.Close();
				sr.Dispose();
				if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(port)) {
					// Each proxy.txt line must contain '='. The second '='-separated field is
					// used, so "port=8080" gives 8080. These parses run outside the try, so a
					// malformed file throws to the caller.
					string ip_arg = ip.Split("=".ToCharArray())[1];
					int port_arg = Int32.Parse(port.Split("=".ToCharArray())[1]);
					wc.Proxy = new WebProxy(ip_arg, port_arg);
				}
			}
			
			try {
				string ret = wc.DownloadString(BASE_URL + page + "?" + urlParameters);
				__error = 0;
				return ret;
			} catch(Exception) {
				__error = 1;
				return "404_ERROR";
			}
		}
	}

	private void Awake() {
		// init the cache with dropped events
		for (int i = 0; i < eventCache.Length; ++i) {
			eventCache[i] = GetDroppedEvent(i);
		}

		instance = this;
		dataPath = Application.dataPath;
	}

	public static DataAccess GetInstance() {
		return instance;
	}
	
	void OnApplicationQuit() {
		SendEventData();
	}

	private static void OpenRequestStream(string pageName) {
		CloseRequestStream();

		request = (HttpWebRequest)WebRequest.Create(BASE_URL + pageName);

		string proxyData = Application.dataPath + "/proxy.txt";
		if (File.Exists(proxyData)) {
			StreamReader sr = new StreamReader(new FileStream(proxyData, FileMode.Open));
			string ip = sr.ReadLine();
			string port = sr.ReadLine();
			sr.Close();
			sr.Dispose();
			if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(port)) {
				string ip_arg = ip.Split("=".ToCharArray())[1];
				int port_arg = Int32.Parse(port.Split("=".ToCharArray())[1]);
				request.Proxy = new WebProxy(ip_arg, port_arg);
			}
		}
		request.Method = "POST";
		request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
	}

	private static void CloseRequestStream() {
		if (request != null && request.GetRequestStream() != null)
			request.GetRequestStream().Close();
	}
	
	/// <summary>
	/// Appends one '|'-terminated field per column, so the n-th field of every column belongs to
	/// the same event. "###.00" drops a leading zero: 0.25 becomes ".25" and 3.5 becomes "3.50".
	/// </summary>
	public void RegisterEvent(GameEvent evt) {
		eventCache[SESS] += evt.sessionID + DATA_DELIM_STRING;
		eventCache[OWNER] += (string.IsNullOrEmpty(evt.owner) ? "UNKNOWN" : evt.owner) + DATA_DELIM_STRING;
		eventCache[POSX] += evt.posX.ToString("###.00", CultureInfo.InvariantCulture) + DATA_DELIM_STRING;
		eventCache[POSZ] += evt.posZ.ToString("###.00", CultureInfo.InvariantCulture) + DATA_DELIM_STRING;
		eventCache[ROT] += evt.rotation.ToString("###.0", CultureInfo.InvariantCulture) + DATA_DELIM_STRING;
		eventCache[TIME] += (evt.time * 2).ToString("###.0", CultureInfo.InvariantCulture) + DATA_DELIM_STRING;
		eventCache[DATA] += (!string.IsNullOrEmpty(evt.data) ? evt.data : "NULL") + DATA_DELIM_STRING;
	}

	/// <summary>
	/// Returns the integer the server replies with. Returns -1 when the reply is not an integer or
	/// anything throws, and __error mirrors the outcome.
	/// </summary>
	public static int PostData(string page, string urlParameters) {
		try {
			OpenRequestStream(page);

			byte[] data = UTF8Encoding.UTF8.GetBytes(urlParameters);
			// HttpWebRequest needs ContentLength set before the request stream is opened.
			request.ContentLength = data.Length;

			request.GetRequestStream().Write(data, 0, data.Length);

			StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream());
			string rawResponse = reader.ReadToEnd();
			reader.Close();

			int parsedId = -1;
			if (Int32.TryParse(rawResponse, out parsedId)) {
				__error = 0;
				return parsedId;
			} else {
				__error = 1;
				return -1;
			}
		} catch (Exception) {
			__error = 1;
			return -1;
		} finally {
			// Clearing the static request means the next OpenRequestStream has no earlier request
			// to close.
			request = null;
		}
	}

	public void SendEventData() {
		string[] sessions = eventCache[SESS].Split(DATA_DELIM, StringSplitOptions.RemoveEmptyEntries);
		int count = sessions.Length;
		if (count > 0) {
			// Only the first session ID is sent. The other columns go whole, each still holding
			// every buffered event.
			string sessionID = sessions[0];
			string pageName = "report_event.php";
			string variables = string.Format("session_id={0}&owner={1}&pos_x={2}&pos_z={3}&rot={4}&time={5}&data={6}", 
			                                 sessionID, WebUtility.UrlEncode(eventCache[OWNER]), eventCache[POSX], eventCache[POSZ], 
			                                 eventCache[ROT], eventCache[TIME], WebUtility.UrlEncode(eventCache[DATA]));

			try	{
				int actuallySent = 0;

				actuallySent = PostData(pageName, variables);
				int dropped = count - actuallySent;
			} catch (Exception e) {
				Debug.LogError("Unable to send event data: " + e.Message);
			}

			// reset the cache now
			for (int i = 0; i < eventCache.Length; ++i) {
				// Runs whether or not the post succeeded, so buffered events are discarded either
				// way.
				eventCache[i] = string.Empty;
			}
		}
	}

	private void SaveDropeedEvent(int dataIndex, string droppedData) {
		toStoreData.Add (droppedData);
		toStoreIndices.Add (dataIndex);
	}

	/// <summary>
	/// Appends each queued string to its stored PlayerPrefs value. toStoreIndices and toStoreData
	/// are parallel lists and must stay the same length.
	/// </summary>
	private void UpdateDroppedEvents() {
		for (int i = 0; i < toStoreIndices.Count; i++) {
			int index = toStoreIndices[i];
			string data = toStoreData[i];
			
			string storedData = PlayerPrefs.GetString(DROPPED + index, string.Empty);
			storedData += data;
			PlayerPrefs.SetString(DROPPED + index, storedData);
		}

		toStoreData.Clear ();
		toStoreIndices.Clear ();
	}

	private string GetDroppedEvent(int dataIndex) {
		return PlayerPrefs.GetString (DROPPED + dataIndex, string.Empty);
	}

	/// <summary>
	/// Key prefix for persisted columns; for example, "Dropped3" holds the POSZ column.
	/// </summary>
	private const string DROPPED = "Dropped";
}
