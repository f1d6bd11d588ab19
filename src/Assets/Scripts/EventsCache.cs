/*
 * Replays a stored session in the scene. GetEvents loads the selected session's events and details
 * through DataLogic. It then rebuilds actors from prefabs, traffic lights, event markers and a
 * line trail of player steps. Playback is driven by the time field: stepping, jumping, SetTime and
 * the repeating Play timer each change it and then call UpdateTimeTick, which puts every actor at
 * its nearest recorded position and recolours the lights. Actors with no movement recorded around
 * the current time are hidden by moving them down instead of being destroyed. The event searches
 * scan in list order and stop at the first later event, so they expect events sorted by time.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A class that holds a reference to all the events in
/// a certain session.
/// It also holds the prefabs of all required actors in
/// the level so that they could be spown or hidden as
/// time goes forward.
/// This MonoBehaviour is usually attached to the Cache
/// object.
/// </summary>
public class EventsCache : MonoBehaviour
{
        /// <summary>
        /// Events of the loaded session in stored order; null until GetEvents runs.
        /// </summary>
        public List<GameEvent> events;
        /// <summary>
        /// Scene objects built for the loaded session; GetEvents destroys and rebuilds each of
        /// these lists.
        /// </summary>
        private List<GameObject> actors;
        private List<GameObject> trafficLights;
        private List<GameObject> eventMarkers;
        private List<GameObject> playerSteps;
        /// <summary>
        /// Prefabs are matched by name: an owner string up to ':' must equal a prefab name, and the
        /// name 'T' supplies the traffic light prefab.
        /// </summary>
        public GameObject[] prefabs;
        public GameObject playerStep;
        public GameObject completedMessage;
        public GameObject notCompletedMessage;
        public TextBox evaluationDisplay;
        /// <summary>
        /// Current playback time in play-time seconds. StepBackwards and JumpToFirst clamp it to 1,
        /// StepForward caps it at maxTime, Stop may reset it to 0, and SetTime accepts any value.
        /// </summary>
        public float time = 0.0f;
        /// <summary>
        /// Seconds moved per step. Play steps every 0.5 s, so with the default 0.25 playback runs
        /// at half speed.
        /// </summary>
        public float timeResolution = 0.25f;
        public TextMesh timeDisplay;
        public TextMesh nameDisplay;
        public GameObject eventMarkerPrefab;
        public Texture accedent;
        public Texture dangerousEvent;
        public Texture infoEvent;
        public Color accedentColor;
        public Color dangerousColor;
        public Color infoColor;
        /// <summary>
        /// Latest event time found while filling actors and lights; GetEvents sets it to 1 before
        /// refilling.
        /// </summary>
        private float maxTime = 0;
        private bool playing = false;
        private int currentSessionID = 0;

        void Start ()
        {
                // Both messages stay hidden until FillEventMarkersList turns one of them on for a
                // loaded session.
                this.completedMessage.SetActive (false);
                this.notCompletedMessage.SetActive (false);
        }

        void Update ()
        {
                // Allow keyboard keys to step one step forward in time.
                if (Input.GetKeyDown (KeyCode.RightArrow)) {
                        this.StepForward (); 
                } else if (Input.GetKeyDown (KeyCode.LeftArrow)) {
                        this.StepBackwards ();             
                } else if (Input.GetKeyDown (KeyCode.Space)) {
                        if (this.playing) {
                                this.Stop ();
                        } else {
                                this.Play ();
                        }
                }

        }

        /// <summary>
        /// Create the actors and display them on screen.
        /// </summary>
        public void GetEvents ()
        {
                // Stops any running playback, then starts the new session at time 1.
                this.Stop ();
                this.time = this.maxTime = 1.0f;
                // The ScrollPane on this object supplies the selected session ID as text;
                // int.Parse throws if that text is not a number.
                string active = GetComponent<ScrollPane> ().GetSelectedValue ();
                currentSessionID = int.Parse (active);
                this.events = DataLogic.GetEvents (currentSessionID);
                string evaluation = DataLogic.GetSessionEvaluation (currentSessionID);
                this.evaluationDisplay.SetTextPassive (evaluation);
                this.nameDisplay.text = DataLogic.GetExtraDetailsForSession (currentSessionID);
                // Actors and lights are filled before UpdateTimeTick, because they raise maxTime
                // and the tick places actors and shows maxTime; steps and markers do not change
                // it.
                this.FillActorsList ();
                this.FillTrafficLightsList ();
                this.FillEventMarkersList ();
                this.DrawPlayerSteps ();
                this.UpdateTimeTick ();
        }

        /// <summary>
        /// Update the session evalution. Called by the user.
        /// </summary>
        /// <param name="data">The data enter by the user.</param>
        public void UpdateSessionEvaluation (string data)
        {
                // Only whole numbers from 0 to 10 are saved; input such as '11' or 'abc' is
                // ignored without feedback.
                int evaluation = 0;

                if (int.TryParse (data, out evaluation)) {
                        if (evaluation <= 10 && evaluation >= 0) {
                                DataLogic.UpdateSessionEvaluation (this.currentSessionID, evaluation);
                        }
                }

        }

        /**
    * Create all the required actors as specified by the
    * list of events.
    */
        private void FillActorsList ()
        {
                // Actors from the previously loaded session are destroyed before the new ones are
                // made.
                if (this.actors != null) {
                        foreach (GameObject g in this.actors) {
                                GameObject.Destroy (g);
                        }
                }

                this.actors = new List<GameObject> ();
                foreach (GameEvent current in this.events) {
                        // Creates one actor per owner that has at least one MOVE event, named
                        // after the owner. It starts hidden; UpdateObjectsMovement shows it while
                        // time lies between two of its MOVE events.
                        if ((current.data.Equals (EventReporter.MOVE))
                            && !this.ActorExists (current.owner)) {

                                GameObject prefab = this.FindPrefab (current.owner);

                                if (prefab != null) {
                                        GameObject actor = Instantiate (prefab);
                                        actor.name = current.owner;
                                        this.actors.Add (actor);
                                        this.SetActive (actor, false);
                                } else {
                                        print ("WARNING: NULL PREFAB for " + current.owner);
                                }
                        }

                        // maxTime covers every event, not only MOVE events.
                        if (current.time > this.maxTime) {
                                this.maxTime = current.time;
                        }
                }
        }

        /// <summary>
        /// Connects each pair of consecutive player MOVE positions with a segment. Each segment's
        /// PlayerStep gets the earlier event's time, and segments from a previous session are
        /// destroyed first.
        /// </summary>
        private void DrawPlayerSteps ()
        {
                if (this.playerSteps == null) {
                        this.playerSteps = new List<GameObject> ();
                } else {
                        // clean old steps:
                        foreach (GameObject g in playerSteps) {
                                Destroy (g);
                        }
                        playerSteps.Clear ();
                }

                // With zero or one event there is nothing after the first event to connect.
                if ((events.Count <= 1)) {
                        return;
                }
                
                // Sentinel meaning no player MOVE has been seen yet, so the first one only starts
                // the trail and draws nothing.
                GameEvent previous = new GameEvent (){data = "DUMMY"};
                // GetRange(1, Count-1) leaves out the first event; with 5 events it walks indices
                // 1 to 4.
                foreach (GameEvent current in this.events.GetRange(1, events.Count-1)) {


                        if (current.owner.Equals (EventReporter.PLAYER)
                            && current.data.Equals (EventReporter.MOVE)
                            ) {  

                                if (!previous.data.Equals ("DUMMY")) {
                                        GameObject step = Instantiate (playerStep);
                                        step.GetComponent<PlayerStep> ().cache = this;
                                        step.GetComponent<PlayerStep> ().stepTime = previous.time;
                                        LineRenderer line = step.GetComponent<LineRenderer> ();
                                        // Both ends sit at the fixed height 0.17. The step object
                                        // is placed at the midpoint and turned toward the end
                                        // point, while the LineRenderer draws the segment itself.
                                        Vector3 from = new Vector3 (previous.posX, 0.17f, previous.posZ);
                                        Vector3 to = new Vector3 (current.posX, 0.17f, current.posZ);
                                        step.transform.position = Vector3.Lerp (from, to, 0.5f);
                                        step.transform.LookAt (to);
                                        line.SetPosition (0, from);
                                        line.SetPosition (1, to);                       
                                        playerSteps.Add (step);
                                }
                                previous = current;
                        }
                }
        }

        /// <summary>
        /// Places an icon marker for each accident, informational or dangerous event, then shows
        /// either the completed or the not-completed message for the session.
        /// </summary>
        private void FillEventMarkersList ()
        {
                if (this.eventMarkers != null) {
                        foreach (GameObject g in this.eventMarkers) {
                                GameObject.Destroy (g);
                        }
                }

                this.eventMarkers = new List<GameObject> ();
                int objectivesCounter = 0;

                foreach (GameEvent current in this.events) {

                        Texture icon = null;
                        Color color = Color.white;
                        if (EventReporter.OBJECTIVE.Equals (current.data)) {
                                ++objectivesCounter;
                        }
                        // Three groups choose the icon and colour: accidents, informational codes,
                        // and dangerous codes. Events in no group, such as MOVE or key codes, get
                        // no marker.
                        if (EventReporter.ACCEDENT_CAR.Equals (current.data)
                            || EventReporter.ACCEDENT_BIKE.Equals (current.data)
                            || EventReporter.ACCEDENT_PEDESTRIAN.Equals (current.data)
                            || EventReporter.ACCEDENT_TRAM.Equals (current.data)
                            ) {
                                icon = accedent;
                                color = accedentColor;
                        } else if (EventReporter.LEFT_HAND_SIGNAL.Equals (current.data)
                                   || EventReporter.RIGHT_HAND_SIGNAL.Equals (current.data)
                                   || EventReporter.OBJECTIVE.Equals (current.data)
                                   || EventReporter.CORRECT_HAND_SIGNAL.Equals (current.data)
                                   || EventReporter.THROUGH_CROSSING.Equals (current.data)) {
                                icon = infoEvent;
                                color = infoColor;
                        } else if (EventReporter.UNNECESSARY_STOP.Equals (current.data)
                                   || EventReporter.DID_NOT_STOP.Equals (current.data)
                                   || EventReporter.OPPOSITE_DIRECTION.Equals (current.data)
                                   || EventReporter.SIDEWALK_DRIVE.Equals (current.data)) {
                                icon = dangerousEvent;
                                color = dangerousColor;
                        }
                        // Events at time 0 or earlier are not marked even if they belong to a
                        // group.
                        if (icon != null && current.time > 0) {
                                string eventMeaning = EventDictionary.GetEventMeaning (current.data, current.time);
                                GameObject marker = Instantiate (this.eventMarkerPrefab);
                                marker.GetComponent<Renderer> ().material.mainTexture = icon;
                                marker.GetComponentInChildren<TextMesh> ().text = eventMeaning;
                                marker.transform.position = new Vector3 (current.posX, 0.2f, current.posZ);
                                EventMarker markerScript = marker.GetComponent<EventMarker> (); 
                                markerScript.cache = this;
                                markerScript.eventTime = current.time;

                                if (color == dangerousColor || color == infoColor) { // make black for the better visibility
                                        marker.GetComponentInChildren<TextMesh> ().color = Color.black; 
                                }

                                // The tooltip background takes the group colour.
                                marker.GetComponentInChildren<ToolTipBox> ().GetComponent<Renderer> ().material.color = color;
                                this.eventMarkers.Add (marker);
                        }
                }
                // Completion is read from storage for the session, not worked out from the events
                // shown.
                bool mapCompleted = DataLogic.MapCompleted (currentSessionID);
                completedMessage.SetActive (mapCompleted);
                notCompletedMessage.SetActive (!mapCompleted);
        }

        /// <summary>
        /// Creates one light per distinct owner whose name starts with 'T'. It is placed at height
        /// 2, and its starting colour comes from the first event seen for it; UpdateTrafficLights
        /// recolours it on each tick.
        /// </summary>
        private void FillTrafficLightsList ()
        {
                if (this.trafficLights != null) {
                        foreach (GameObject g in this.trafficLights) {
                                GameObject.Destroy (g);
                        }
                }
                this.trafficLights = new List<GameObject> ();
                foreach (GameEvent current in this.events) {
                        if (current.owner.StartsWith (EventReporter.TRAFFIC_LIGHT)
                            && !this.TrafficLightExists (current.owner)) {
                                // Every light uses the prefab named 'T', whatever its owner name.
                                GameObject prefab = this.FindPrefab (EventReporter.TRAFFIC_LIGHT);

                                if (prefab != null) {
                                        GameObject tLight = Instantiate (prefab);
                                        tLight.name = current.owner;
                                        this.trafficLights.Add (tLight);
                                        // 'r' gives red, 'y' gives yellow, and any other data
                                        // gives green.
                                        tLight.GetComponent<Renderer> ().material.color = current.data.Equals (EventReporter.TL_RED) 
                                                ? Color.red 
                                                        : current.data.Equals (EventReporter.TL_YELLOW) 
                                                                ? Color.yellow 
                                                                : Color.green;
                                        tLight.transform.position = new Vector3 (current.posX, 2.0f, current.posZ);
                                        this.SetActive (tLight, true);
                                } else {
                                        print ("WARNING: NULL PREFAB");
                                }
                        }

                        if (current.time > this.maxTime) {
                                this.maxTime = current.time;
                        }
                }
        }


        /// <summary>
        /// Linear scan by object name. It is called once per MOVE event, so the cost grows with
        /// events times actors.
        /// </summary>
        private bool ActorExists (string actorName)
        {
                foreach (GameObject current in this.actors) {
                        if (current.name.Equals (actorName))
                                return true;
                }

                return false;
        }

        private bool TrafficLightExists (string tlName)
        {
                foreach (GameObject current in this.trafficLights) {
                        if (current.name.Equals (tlName))
                                return true;
                }
                
                return false;
        }

        /// <summary>
        /// Owner 'C12:0' looks up prefab 'C12', and a name without ':' is used whole. Returns null
        /// when nothing matches; callers then print a warning and skip the object.
        /// </summary>
        private GameObject FindPrefab (string actorName)
        {
                // remove unique IDs from pedestrians and cars
                string prefabName = actorName.Split (":".ToCharArray ()) [0];
                foreach (GameObject current in this.prefabs) {
                        if (current.name.Equals (prefabName))
                                return current;
                }
                
                return null;
        }

        /// <summary>
        /// Jump one time resolution point forward.
        /// </summary>
        public void StepForward ()
        {
                // Past the end, time is capped at maxTime and playback stops. If the timer was
                // running, Stop then rewinds to 0. Example: maxTime 10.1, time 10.0 becomes 10.25,
                // then 10.1, then 0 during Play; pressing the arrow key leaves it at 10.1.
                this.time += this.timeResolution;
                if (this.time > this.maxTime) {
                        this.time = this.maxTime; // set to max
                        this.Stop ();
                }
                this.UpdateTimeTick ();
        }

        /// <summary>
        /// Changes the time of the whole system.
        /// Called by scene objects.
        /// </summary>
        /// <param name="time">Time.</param>
        public void SetTime (float time)
        {
                // The value is used as given, without clamping to 1 or maxTime.
                this.time = time;
                this.UpdateTimeTick ();
        }

        /// <summary>
        /// Jump one time resolution point backwards.
        /// </summary>
        public void StepBackwards ()
        {
                this.time -= this.timeResolution;
                // Clamped to 1, the same floor JumpToFirst uses.
                if (this.time < 1.0f) {
                        this.time = 1.0f;
                }
                this.UpdateTimeTick ();
        }

        /// <summary>
        /// Mimic the creation/destruction of a game object by moving it
        /// far away (creating) and back to its real game world position
        /// (destroying).
        /// </summary>
        /// <param name="actor">Actor.</param>
        /// <param name="state">If set to <c>true</c> state.</param>
        private void SetActive (GameObject actor, bool state)
        {
                if (state) {
                        Vector3 p = actor.transform.position;
                        if (p.y < 0.0f) {
                                actor.transform.Translate (0.0f, -25.0f, 0.0f, Space.World);
                        }
                } 
                // Hides by moving the object 25 units down in world space. The y >= 0 test stops a
                // second call from moving it again; for example, y 0.25 becomes -24.75 and stays
                // there.
                if (!state) {
                        if (actor.transform.position.y >= 0.0f) {
                                actor.transform.Translate (0.0f, -25.0f, 0.0f, Space.World);
                        }
                }

        }

        /// <summary>
        /// Jumps to time frame 1.
        /// Called by other scene objects.
        /// </summary>
        public void JumpToFirst ()
        {
                this.time = 1.0f;
                this.UpdateTimeTick ();
        }

        /// <summary>
        /// Jump to the last time frame.
        /// Called by other scene objects.
        /// </summary>
        public void JumpToEnd ()
        {
                this.time = this.maxTime;
                this.UpdateTimeTick ();
        }

        /// <summary>
        /// Start the automatic time slider.
        /// Called by other scene objects.
        /// </summary>
        public void Play ()
        {
                // Calls StepForward at once and then every 0.5 s of scaled time until Stop cancels
                // it.
                this.InvokeRepeating ("StepForward", 0.0f, 0.5f); 
                this.playing = true;
        }

        /// <summary>
        /// Stop the automatic time slider.
        /// Called by other scene objects.
        /// </summary>
        public void Stop ()
        {
                // Only a running timer leads to a rewind, and only when time has reached maxTime;
                // a manual Stop partway through keeps the time. The display is not refreshed here.
                if (this.IsInvoking ("StepForward")) {
                        this.CancelInvoke ("StepForward"); 
                        if (time >= maxTime) {
                                this.time = 0; // replay
                        }
                }
                this.playing = false;
        }

        /// <summary>
        /// Use to switch between play and stop. Used by the GUI
        /// items.
        /// </summary>
        public void CycleState ()
        {
                if (this.playing) {
                        this.Stop ();
                } else {
                        this.Play ();
                }
        }

        /// <summary>
        /// Called whenever the time changes.
        /// </summary>
        private void UpdateTimeTick ()
        {
                // The display truncates both values; for example, time 3.75 of 12.4 shows '3/12'.
                this.UpdateObjectsMovement ();
                this.UpdateTrafficLights ();
                this.timeDisplay.text = (int)this.time + "/" + (int)this.maxTime;
        }

        /**
    * Update the movements of all the created actors.
    */

        private void UpdateObjectsMovement ()
        {
                // Nothing to move before the first GetEvents.
                if (this.actors == null) {
                        return;
                }
                foreach (GameObject current in this.actors) {
                        // Between two MOVE events the actor snaps to whichever event is nearer in
                        // time, without interpolation; before its first MOVE or after its last one
                        // it is hidden. Example: events at 2.0 and 3.0 with time 2.4 give delta
                        // 0.4, so the 2.0 position is used; at 2.5, delta is 0.5, so the 3.0
                        // position is used.
                        int[] indices = this.FindSurroundingEvents (current.name, time, EventReporter.MOVE);
                        if (indices [0] == -1 || indices [1] == -1) {
                                this.SetActive (current, false);
                        } else {
                                this.SetActive (current, true);
                                GameEvent from = this.events [indices [0]];
                                GameEvent to = this.events [indices [1]];
                                float delta = (time - from.time) / (to.time - from.time);
                                Vector3 pos = (delta < 0.5f
                                        ? new Vector3 (from.posX, 0.25f, from.posZ)
                                        : new Vector3 (to.posX, 0.25f, to.posZ));
                                float rot = (delta < 0.5f
                                        ? from.rotation
                                        : to.rotation);
                                current.transform.position = pos;
                                // Rotation is reset to identity and then set around y only.
                                current.transform.rotation = Quaternion.Euler (0, 0, 0);
                                current.transform.Rotate(0,rot,0);
                                // The LOOK events turn the child named 'Look' with the same
                                // nearest-event snapping; without LOOK events on both sides, the
                                // child keeps its last rotation.
                                if (current.name.Equals ("P")) { // the player second position is the head
                                        int[] lookIndices = this.FindSurroundingEvents (current.name, time, EventReporter.LOOK);
                                        if (lookIndices [0] != -1 && lookIndices [1] != -1) {
                                                from = this.events [lookIndices [0]];
                                                to = this.events [lookIndices [1]];
                                                delta = (time - from.time) / (to.time - from.time);
                                                rot = (delta < 0.5f
                                                        ? from.rotation
                                                        : to.rotation);       
                                 
                                                Transform child = current.transform.FindChild ("Look");
                                                child.rotation = Quaternion.Euler (0, 0, 0); 
                                                child.Rotate(0,rot,0);
                                        }
                                }
                        }             
                }
        }

        private void UpdateTrafficLights ()
        {
                if (this.trafficLights == null) {
                        return;
                }

                foreach (GameObject current in this.trafficLights) {
                        
                        Color color = this.GetLastColorState (current.name);
                        current.GetComponent<Renderer> ().material.color = color;
                }
        }

        /// <summary>
        /// Returns the colour of this light's last event strictly before the current time. The
        /// search starts from events[0] whatever its owner, so if the light has no earlier event,
        /// the colour comes from the session's first event: green unless its data is 'r' or 'y'.
        /// </summary>
        private Color GetLastColorState (string trafficLightName)
        {
                GameEvent previous = this.events [0]; // dummy
                foreach (GameEvent current in this.events) {
                        if (current.owner.Equals (trafficLightName)) {
                                // The first event of this light at or after the current time ends
                                // the search, because later events are expected to be later in
                                // time.
                                if (current.time < time) {
                                        previous = current;
                                } else {
                                        return previous.data.Equals (EventReporter.TL_RED) 
                                                ? Color.red : previous.data.Equals (EventReporter.TL_YELLOW) 
                                                        ? Color.yellow : Color.green;
                                }

                        }

                }

                return previous.data.Equals (EventReporter.TL_RED) 
                        ? Color.red : previous.data.Equals (EventReporter.TL_YELLOW) 
                                ? Color.yellow : Color.green;
        }
        /**
    * Find those two events around the given time. 
    * 
    */

        private int[] FindSurroundingEvents (string actorName, float time, string eventType)
        {
                // Returns [last index with time <= t, first index with time > t] for the given
                // owner and type, with -1 where none exists. Example: MOVE times 1, 2 and 3 with t
                // = 2.5 give the indices of the 2 and 3 events; t = 3.5 gives [index of 3, -1].
                int indexFrom = -1;
                int indexTo = -1;

                for (int i = 0; i < this.events.Count; i++) {
                        GameEvent current = this.events [i];

                        string data = current.data;
                        if (current.owner.Equals (actorName)
                            && data.Equals (eventType)) {
                                if (current.time <= time) {
                                        indexFrom = i;
                                } else if (indexTo == -1) {
                                        indexTo = i;
                                        break;
                                }
                        }        
                }
                return new[]{indexFrom, indexTo};
        }
}
