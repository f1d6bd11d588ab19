/*
 * Reports this object's x/z position and y rotation as a MOVE event through EventReporter, once at
 * Start when reportAtStart is set and then every reportTimeout seconds from Update. The actor name
 * comes from the TrafficVehicle component on first use and is cached until ClearActorName resets
 * it.
 */
using UnityEngine;

public class MovementReporter : MonoBehaviour
{
        private float reportTimeout = 0.5f;
        private float nextReportTimeout = 0;
        public string ownerType;
        public bool reportAtStart = true;
        private string actorName = string.Empty;

        // Use this for initialization
        void Start ()
        {
                if (reportAtStart) {
                        this.PerformPositionReport ();
                }
                this.nextReportTimeout = this.reportTimeout; // avoids immediate report
        }
	
        // Update is called once per frame
        void Update ()
        {
                this.nextReportTimeout -= Time.deltaTime;
                if (this.nextReportTimeout < 0) {
                        // Resetting to the full interval rather than adding to the remainder drops
                        // any overshoot, so reports run slightly later than exact half-second
                        // steps.
                        this.nextReportTimeout = this.reportTimeout;
                        this.PerformPositionReport ();
                }

        }

        private string ActorName {
                get {
                        // Null and empty both count as unset, so after ClearActorName the next
                        // report looks the name up again.
                        if (string.IsNullOrEmpty (actorName)) {
                                actorName = EventReporter.GetVehicleActorName (GetComponent<TrafficVehicle> ());
                        }
                        return actorName;
                }
        
        }

        public void ClearActorName ()
        {
                actorName = null;
        }

        /// <summary>
        /// Reports the current position and the rotation (y axis)
        /// of the main body as a move event.
        /// </summary>
        protected virtual void PerformPositionReport ()
        {
                EventReporter.ReportEvent (
                ActorName,
                this.transform.position.x,
                this.transform.position.z,
                this.transform.rotation.eulerAngles.y,
                EventReporter.MOVE);
        }
}
