/*
 * Records gameplay events for the running session. ReportEvent sends each event through DataLogic
 * to storage and also keeps a copy in a static in-memory cache. The session comes from a
 * SessionManager that is found in the scene the first time it is needed; until one exists and
 * reports ready, events are dropped rather than queued. A few player events (accidents, stop
 * mistakes, hand signals, wrong direction) are throttled, so the same code is not posted twice
 * within two seconds. Helper methods turn vehicles and traffic lights into short actor names that
 * carry stable numeric indices.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class used to report events to the database.
/// Events are typically position updates, hence they
/// carry type (property owner) and position and
/// orientation (posX, posZ, rotation).
/// A special String property data is used to store
/// arbitrary data.
/// </summary>
public class EventReporter : MonoBehaviour
{
    /// <summary>
    /// Owner codes written to the owner field; GetVehicleActorName appends a number and an index
    /// after the vehicle prefixes.
    /// </summary>
    public const string PLAYER = "P";
    public const string TRAFFIC_LIGHT = "T";
    public const string SYSTEM = "S";
    public const string CAR = "C";
    public const string TRAM = "T";
    public const string BICYCLE = "B";
    public const string PEDESTRIAN = "E";

    /// <summary>
    /// Event codes carried in the data string; the ten listed in IsPlayerSpecialEvent go through
    /// the throttle in ReportEvent.
    /// </summary>
    public const string MOVE = "M";
    public const string LOOK = "K";
    public const string UNNECESSARY_STOP = "U";
    public const string DID_NOT_STOP = "D";
    public const string OPPOSITE_DIRECTION = "T";
    public const string CORRECT_HAND_SIGNAL = "H";
    public const string THROUGH_CROSSING = "C";
    public const string SIDEWALK_DRIVE = "W";
    public const string ACCEDENT_CAR = "AC";
    public const string ACCEDENT_PEDESTRIAN = "AP";
    public const string ACCEDENT_BIKE = "AB";
    public const string ACCEDENT_TRAM = "AT";
    public const string RIGHT_HAND_SIGNAL = "R";
    public const string LEFT_HAND_SIGNAL = "L";

    public const string LEVEL_COMPLETED_MESSAGE = "LC";
    public const string GOOD_JOB_MESASSAGE_STOPPED = "GS";
    public const string GOOD_JOB_MESSAGE_TURNED = "GT";
    public const string SHOULD_STOP_MESSAGE = "SS";
    public const string OPPOSITE_DIR_MESSAGE = "OD";
    public const string OUT_OF_AREA_MESSAGE = "OA";
    public const string TIME_OUT = "TO";
    public const string MUST_MOVE_MESSAGE = "MM";
    public const string WRONG_HAND_SIGNAL_MESSAGE = "WH";

    /// <summary>
    /// Input codes; the entries ending in '-' below pair with these as the release of the same key
    /// or button.
    /// </summary>
    public const string KEY_SPACE = "KP";
    public const string KEY_A = "KA";
    public const string KEY_S = "KS";
    public const string KEY_D = "KD";
    public const string KEY_W = "KW";

    public const string MOUSE_R = "MR";
    public const string MOUSE_L = "ML";

    public const string KEY_SPACE_UP = "KP-";
    public const string KEY_A_UP = "KA-";
    public const string KEY_S_UP = "KS-";
    public const string KEY_D_UP = "KD-";
    public const string KEY_W_UP = "KW-";
    public const string MOUSE_R_UP = "MR-";
    public const string MOUSE_L_UP = "ML-";

    public const string OBJECTIVE = "O";

    /// <summary>
    /// Traffic light state codes, which EventsCache reads back to colour lights; any other value is
    /// shown as green there.
    /// </summary>
    public const string TL_RED = "r";
    public const string TL_GREEN = "g";
    public const string TL_YELLOW = "y";

    [SerializeField]
    private static SessionManager manager;

    /// <summary>
    /// Copy of every event posted in the current session, in posting order; cleared when the
    /// session ID changes or by ClearEventCache.
    /// </summary>
    private static List<GameEvent> eventCache = new List<GameEvent>();
    /// <summary>
    /// Running ID for cached events; only ClearEventCache resets it, so it keeps counting when the
    /// session changes.
    /// </summary>
    private static int tmpEventID = 0;

    private static int managerFailCount = 0;
    /// <summary>
    /// Starts at -1, so the first posted event counts as a new session unless its session ID is
    /// also -1.
    /// </summary>
    private static int lastSessionID = -1;
    /// <summary>
    /// Play time and codes of the last two posted special events, which the two-second throttle in
    /// ReportEvent compares against.
    /// </summary>
    private static float lastSpecialEventTime = 0f;
    private static string lastSpecialEventType1 = string.Empty;
    private static string lastSpecialEventType2 = string.Empty;

    /// <summary>
    /// Name-to-index tables: an entry's position is its number, and entries are never removed, so
    /// numbers stay stable for the whole run.
    /// </summary>
    private static List<string> vehiclesIDs;
    private static List<string> trafficLightsIDs;

    /// <summary>
    /// Searches the scene on first use and keeps the result; while no SessionManager exists, it
    /// searches again on every access.
    /// </summary>
    private static SessionManager Manager {
        get {
            if (manager == null) {
                manager = FindObjectOfType<SessionManager> ();
            }
            return manager;
        }
    }

    private static List<string> VehiclesIDs {
        get {
            if (vehiclesIDs == null) {
                vehiclesIDs = new List<string> ();
            }
            return vehiclesIDs;
        }
    }

    private static List<string> TrafficLightsIDs {
        get {
            if (trafficLightsIDs == null) {
                trafficLightsIDs = new List<string> ();
            }
            return trafficLightsIDs;
        }
    }

    /// <summary>
    /// The main method to report an event.
    /// </summary>
    /// <param name="owner">The name/type of the owner of the event.</param>
    /// <param name="posX">the x position.</param>
    /// <param name="posZ">the z position.</param>
    /// <param name="rotation">The current rotation (y axis) of the owner.</param>
    /// <param name="data">Any further data that might need reporting.</param>
    public static void ReportEvent (string owner, float posX, float posZ, float rotation, string data)
    {
        // With no manager, or one that is not ready, the event is lost.
        if (Manager == null) {
            return;
        }
        if (!Manager.IsReady ()) {
            return;
        }

        bool shouldBePosted = true;
        if (IsPlayerSpecialEvent (data)) {
            
            // The event is posted if more than 2 s have passed since the last posted special event
            // of any code, or if the code matches neither remembered code. Example: 'AC' at 10.0
            // is posted; 'U' at 10.5 is posted because it is new; 'AC' at 11.5 is dropped (1.0 s
            // after 'U', and it matches the older code); 'AC' at 12.6 is posted.
            if ((Manager.GetPlayTime () - lastSpecialEventTime > 2.0f) || (!data.Equals (lastSpecialEventType1) && !data.Equals (lastSpecialEventType2))) {
                lastSpecialEventTime = Manager.GetPlayTime ();
                lastSpecialEventType2 = lastSpecialEventType1;
                lastSpecialEventType1 = data;
            } else {
                shouldBePosted = false;
            }
        }

        if (shouldBePosted) {
            // The event is stored first, and the cache is reset afterwards if the session changed,
            // so the cache only holds events of one session.
            int sessionID = Manager.GetSessionID ();
            DataLogic.ReportEvent (sessionID, owner, posX, posZ, rotation, Manager.GetPlayTime (), data);
            if (sessionID != lastSessionID) {
                lastSessionID = sessionID;
                eventCache.Clear ();
            }
            // The cached copy reads the session ID and play time again instead of reusing the
            // values passed to DataLogic.
            eventCache.Add (new GameEvent () {
                data = data,
                eventID = tmpEventID++,
                owner = owner,
                posX = posX,
                posZ = posZ,
                rotation = rotation,
                sessionID = Manager.GetSessionID (),
                time = Manager.GetPlayTime ()
            });
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers see later additions and clears.
    /// </summary>
    public static List<GameEvent> GetEventCache ()
    {
        return eventCache;
    }

    public static void ClearEventCache ()
    {
        eventCache.Clear ();
        // Resetting the running ID makes the next cached event number 0.
        tmpEventID = 0;
    }

    public static void UpdateFPS (int frameCount)
    {
        if (Manager != null && Manager.IsReady ()) {
            // Average FPS is frames divided by play time, truncated to int; for example, 1800
            // frames over 60 s gives 30. If no stored row is updated, an error is logged.
            int updatedCount = DataLogic.UpdateAverageFPS (Manager.GetSessionID (), (int)(frameCount / Manager.GetPlayTime ()));
            if (updatedCount == 0) {
                Debug.LogError ("FPS Not reported!");
            }
        }
    }

    /// <summary>
    /// True for the ten throttled codes. eventData must not be null, because Equals is called on
    /// it.
    /// </summary>
    private static bool IsPlayerSpecialEvent (string eventData)
    {
        return (eventData.Equals (EventReporter.ACCEDENT_BIKE)
                || eventData.Equals (EventReporter.ACCEDENT_CAR)
                || eventData.Equals (EventReporter.ACCEDENT_TRAM)
                || eventData.Equals (EventReporter.ACCEDENT_PEDESTRIAN)
                || eventData.Equals (EventReporter.UNNECESSARY_STOP)
                || eventData.Equals (EventReporter.DID_NOT_STOP)
                || eventData.Equals (EventReporter.RIGHT_HAND_SIGNAL)
                || eventData.Equals (EventReporter.LEFT_HAND_SIGNAL)
                || eventData.Equals (EventReporter.OPPOSITE_DIRECTION)
                || eventData.Equals (EventReporter.CORRECT_HAND_SIGNAL));
    }

    /// <summary>
    /// Builds prefix + digits + ':' + index. The object name is split on spaces. The digits of the
    /// first word form the number, and the second word (empty if absent) is looked up in
    /// VehiclesIDs. Example: a car 'Car12 a' seen first gives 'C12:0'; a bicycle 'Bike3 b' seen
    /// next gives 'B3:1'. Names with the same second word share one index, and all names without
    /// one share the empty entry.
    /// </summary>
    public static string GetVehicleActorName (TrafficVehicle v)
    {
        string[] nameParts = v.name.Split ((" ").ToCharArray ());
        string specialID = string.Empty;
        if (nameParts.Length > 1) {
            specialID = nameParts [1];
        }
        string shortName = string.Empty;
		char nameChar;
        for (int i = 0; i < nameParts [0].Length; i++) {
			nameChar = nameParts [0] [i];

            if (char.IsDigit (nameChar)) { // get only the numbers

				shortName += nameChar;
            }
        }

        string prefix = EventReporter.CAR;
        if (v.typeOfVehicle == VehicleType.Bicycle) {
            prefix = EventReporter.BICYCLE;
        } else if (v.typeOfVehicle == VehicleType.Pedestrian) {
            prefix = EventReporter.PEDESTRIAN;
        } else if (v.typeOfVehicle == VehicleType.Tram) {
            prefix = EventReporter.TRAM;
        }
        if (!VehiclesIDs.Contains (specialID)) {
            VehiclesIDs.Add (specialID);
        }
        return "" + prefix + shortName + ":" + VehiclesIDs.IndexOf (specialID);
    }

    /// <summary>
    /// Each distinct object name gets its own index, so the first light seen becomes 'T0', and the
    /// same name always maps to the same result.
    /// </summary>
    public static string GetTrafficLightActorName (TrafficLightSystem tl)
    {
        if (!TrafficLightsIDs.Contains ("" + tl.name)) {
            TrafficLightsIDs.Add ("" + tl.name);
        }
        return "" + TRAFFIC_LIGHT + TrafficLightsIDs.IndexOf ("" + tl.name);
    }
}
