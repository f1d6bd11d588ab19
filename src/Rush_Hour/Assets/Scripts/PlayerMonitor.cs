/*
 * Watches the player's bike once per frame, after the normal Update pass, and turns its state into
 * on-screen warnings, sounds and logged events. LateUpdate runs a fixed chain of checks, each
 * reading the TrafficVehicle and the CompiledGraph and switching its own warning object on or off.
 * Most checks keep a timer that grows by Time.deltaTime and acts only once it passes
 * warningTimeout. Events go to EventReporter with a category "S" or "P" and a short code.
 * Completion, running out of time, Escape and 30 seconds off the graph each end in GoToSummary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class PlayerMonitor : MonoBehaviour
{
    /// <summary>
    /// Seconds a condition must last before its warning or event fires; Start overwrites the
    /// inspector value with 2.
    /// </summary>
    public float warningTimeout = 3;
    public AudioClip errorSound;
    public AudioClip correctSound;
    public AudioClip leveCompleteSound;
    /// <summary>
    /// -2 means not sampled yet, so the first LateUpdate copies the bike's edge before any
    /// edge-change comparison runs; -1 is the bike's value for being off the graph.
    /// </summary>
    private int lastEdge = -2;

    public GameObject timerDisplay;
    private TextMesh timer;

    /// <summary>
    /// Time of the last error sound, used to space error sounds at least 1.5 seconds apart.
    /// </summary>
    float lastErrorPlayed = 0;
    [HideInInspector]
    public int totalObjetctives = 0;

    /// <summary>
    /// Edges on which praise for stopping or turning was already given; both checks add to it and
    /// skip listed edges, so each edge earns praise once. Nothing here clears it.
    /// </summary>
    List<int> takenGoodJobEdges;

    public GameObject stopWarning;
    public GameObject oppositeDirWarning;
    public GameObject outOfAreaWarning;
    public GameObject mustMoveWarning;
    public GameObject goodJobNitification;
    public GameObject objectiveCompletedNotification;
    public GameObject rightSignal;
    public GameObject leftSignal;
    public GameObject wrongHandSignal;
    public GameObject levelCompleteMessage;

    /// <summary>
    /// The TrafficVehicle on this object; currentEdge, currentSpeed, stopDistance and intendedTurn
    /// drive every check.
    /// </summary>
    private TrafficVehicle bike;

    /// <summary>
    /// Previous-frame values, used to tell the first frame of a condition from later ones.
    /// </summary>
    private bool lastShouldStop;
    private bool lastOppositeDirection;

    /// <summary>
    /// Per-check timers in seconds, reset to 0 when their condition is absent.
    /// </summary>
    private float shouldStopTime;
    private float oppositeDirectionTime;
    private float outOfAreaTime;
    private float sidewalkReportTime;

    /// <summary>
    /// Countdowns set by ReportAccedent, ReportMustMove and NotifyObjectiveComplete and consumed in
    /// LateUpdate.
    /// </summary>
    float accedentWarningLeftTime;
    float mustMoveWarningLifeTime;
    float objectiveCompleteNotificationLifeTime;

    /// <summary>
    /// Seconds of play before the frame count is sent once.
    /// </summary>
    private float timeTillReport = 15;
    float timeOnWrongDirection;

    CompiledGraph graph;

    /// <summary>
    /// Once true, LateUpdate returns at once, so the completion message stays up and no further
    /// events are logged.
    /// </summary>
    bool levelCompleted = false;
    /// <summary>
    /// Counts LateUpdate frames; ReportFPS sends this raw count, about 15 seconds' worth of frames,
    /// not a rate.
    /// </summary>
    int frameCount;
    /// <summary>
    /// True when the "ShowHints" preference is 0. Warnings are then switched on with
    /// SetActive(false), so they stay hidden while their events are still reported.
    /// </summary>
    bool testMode;

    /// <summary>
    /// Objective node ids in target order, filled lazily in LateUpdate and handed to the situation
    /// extractor.
    /// </summary>
    List<int> objectives;
    float remainingTime;
    bool fpsReported;
    /// <summary>
    /// -1 until UpdateMustMove first runs and stores Time.time there.
    /// </summary>
    float firstPassTime = -1;
    /// <summary>
    /// -1 until the first frame LateUpdate sees a bike; it keeps retrying while the bike reports
    /// edge -1.
    /// </summary>
    int playerStartEdge = -1;

    BikingController controller;

    // Use this for initialization
    void Start()
    {
        // Only the "EN" language replaces these texts; for any other value the scene's texts stay
        // as they are.
        if (IRMainMenu.language == "EN")
        {
            mustMoveWarning.GetComponentInChildren<TextMesh>().text = "KEEP MOVING";
            oppositeDirWarning.GetComponentInChildren<TextMesh>().text = "WRONG DIRECTION";
            objectiveCompletedNotification.GetComponentInChildren<TextMesh>().text = "OBJECTIVE POINT";
            wrongHandSignal.GetComponentInChildren<TextMesh>().text = "WRONG SIGNAL";
            levelCompleteMessage.GetComponentInChildren<TextMesh>().text = "YOU DID IT";
        }

        // Caps the fullscreen resolution at 1024 by 567 without enlarging smaller screens:
        // 1920x1080 becomes 1024x567, 800x600 becomes 800x567.
        Screen.SetResolution(Mathf.Min(1024, Screen.width), Mathf.Min(567, Screen.height), true);

        testMode = PlayerPrefs.GetInt("ShowHints", 1) == 0;

        takenGoodJobEdges = new List<int>();

        bike = GetComponent<TrafficVehicle>();
        graph = GlobalSceneManager.GetGraph();

        // Every message starts hidden so the checks can rely on activeSelf meaning they showed it.
        DisableAllMessages();

        warningTimeout = 2;

        // Cleared at start; completion later sets it to 1, and time-out or Escape to -1.
        PlayerPrefs.SetInt("AutoLoadNextMap", 0);

        // The timer text is cached, and the display stays hidden until 30 seconds remain; the
        // limit defaults to 60 seconds.
        timer = timerDisplay.GetComponentInChildren<TextMesh>();
        timerDisplay.SetActive(false);
        remainingTime = PlayerPrefs.GetFloat("TimeLimit", 60);
    }

    /// <summary>
    /// Builds the objective list in two passes: first gathering every node with an objective id,
    /// then placing each node by its id's last character. An id ending in "2" puts its node in slot
    /// 1. Only one digit is read, so the digits must run from 1 up to the objective count; a last
    /// character that is not a digit makes Int32.Parse throw.
    /// </summary>
    void OnPlayerStart()
    {
        int node;
        for (node = 0; node < graph.GetNodeCount(); node++)
        {
            if (!String.IsNullOrEmpty(graph.GetObjectiveID(node)))
            {
                objectives.Add(node);
            }
        }
        int[] objectivesInOrder = new int[objectives.Count];
        for (int i = 0; i < graph.GetNodeCount(); i++)
        {
            string objID = graph.GetObjectiveID(i);
            if (!String.IsNullOrEmpty(objID))
            {
                int number = Int32.Parse(objID.Substring(objID.Length - 1));
                if (number != -1)
                {
                    objectivesInOrder[number - 1] = i;
                }
            }
        }
        // Slots that no id's digit filled keep the value 0.
        objectives = new List<int>(objectivesInOrder);
    }

    /// <summary>
    /// Only stopWarning is null-checked; it stands in as the guard for the whole set.
    /// </summary>
    void DisableAllMessages()
    {
        if (stopWarning != null)
        {
            stopWarning.SetActive(false);
            oppositeDirWarning.SetActive(false);
            outOfAreaWarning.SetActive(false);
            mustMoveWarning.SetActive(false);
            goodJobNitification.SetActive(false);
            objectiveCompletedNotification.SetActive(false);
            rightSignal.SetActive(false);
            leftSignal.SetActive(false);
            wrongHandSignal.SetActive(false);
            levelCompleteMessage.SetActive(false);
        }
    }

    void ReportFPS()
    {
        EventReporter.UpdateFPS(frameCount);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Completion freezes all monitoring, including the time limit and key logging.
        if (levelCompleted)
        {
            return;
        }

        if (lastEdge == -2)
        {
            lastEdge = bike.currentEdge;
        }


        // Order matters: UpdateShouldStop updates lastEdge at its end, and
        // UpdateSignalDirectionCheck reads stopWarning and mustMoveWarning as the earlier checks
        // left them this frame.
        UpdateShouldStop();
        UpdateOutOfArea();
        UpdateMustMove();
        UpdateOppositeDirection();
        UpdateSidewalk();
        UpdateHandSignalMarks();
        UpdateObjectiveComplete();

        UpdateSignalDirectionCheck();

        UpdateCrossingMovement();
        UpdateInputState();
        UpdateRemainingTime();
        UpdateLevelCompletionCheck();

        // While any error warning is visible, the error sound repeats every 1.5 seconds. In test
        // mode these warnings are never active, so no error sound plays.
        if ((Time.time - lastErrorPlayed) > 1.5f)
        {
            if (stopWarning.activeSelf || oppositeDirWarning.activeSelf || outOfAreaWarning.activeSelf || mustMoveWarning.activeSelf || wrongHandSignal.activeSelf)
            {
                AudioSource.PlayClipAtPoint(errorSound, transform.position);
                lastErrorPlayed = Time.time;
            }
        }

        frameCount++;

        if (playerStartEdge == -1 && bike != null)
        {
            playerStartEdge = bike.currentEdge;
        }

        // Searches the scene every frame until a PlayerScenario with a non-empty target path
        // exists, then copies that path once.
        if (objectives == null)
        {
            PlayerScenario sc = GameObject.FindObjectOfType<PlayerScenario>();
            if (sc != null && sc.targetPath != null && sc.targetPath.Count > 0)
            {
                objectives = new List<int>(sc.targetPath);
            }
        }

        // The 15 seconds count only frames before completion, and the report is sent once.
        if (!fpsReported)
        {
            timeTillReport -= Time.deltaTime;

            if (timeTillReport <= 0)
            {
                ReportFPS();
                fpsReported = true;
            }
        }

    }

    /// <summary>
    /// Fires when no objectives remain and the bike is slower than 1. It shows the completion
    /// message, logs "LC", advances LastCompletedMapIndex by one, sends and analyses the events,
    /// then opens the summary 3 seconds later.
    /// </summary>
    private void UpdateLevelCompletionCheck()
    {
        if (totalObjetctives == 0 && bike.currentSpeed < 1)
        {
            DisableAllMessages();
            levelCompleteMessage.SetActive(true);
            levelCompleted = true;

            AudioSource.PlayClipAtPoint(leveCompleteSound, transform.position);
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "LC");
            int prev = PlayerPrefs.GetInt("LastCompletedMapIndex", 0);
            PlayerPrefs.SetInt("LastCompletedMapIndex", prev + 1);
            PlayerPrefs.SetInt("AutoLoadNextMap", 1);

            DataAccess dataAccess = GameObject.FindObjectOfType<DataAccess>();
            dataAccess.SendEventData();

            AnalyzeEvents();

            // The delay keeps the completion message visible; levelCompleted keeps LateUpdate from
            // running this again in the meantime.
            Invoke("GoToSummary", 3); 
        }
    }

    /// <summary>
    /// Sets a countdown in seconds; while it is above 0, UpdateShouldStop forces the stop warning
    /// on whatever the bike does.
    /// </summary>
    public void ReportAccedent(float warningLifetime)
    {
        accedentWarningLeftTime = warningLifetime;
    }

    /// <summary>
    /// UpdateMustMove shows its warning once this value reaches warningTimeout, so passing 2 or
    /// more shows it at once, after the 8-second start grace.
    /// </summary>
    public void ReportMustMove(float warningLifetime)
    {
        mustMoveWarningLifeTime = warningLifetime;
    }

    /// <summary>
    /// Starts the objective notice, clears the wrong-signal and praise messages so they don't
    /// overlap it, and counts one objective done.
    /// </summary>
    public void NotifyObjectiveComplete(float notifyLifetime)
    {
        objectiveCompleteNotificationLifeTime = notifyLifetime;
        if (wrongHandSignal.activeSelf)
        {
            wrongHandSignal.SetActive(false);
        }

        if (goodJobNitification.activeSelf)
        {
            goodJobNitification.SetActive(false);
        }

        totalObjetctives--;
    }

    /// <summary>
    /// Builds situations from the ordered objectives for the current scene, then analyses the
    /// cached events against them for the current session.
    /// </summary>
    private void AnalyzeEvents()
    {
        SituationsExtractor extractor = GameObject.FindObjectOfType<SituationsExtractor>();
        extractor.ExtractSituations(0, objectives, DataLogic.SceneID);
        extractor.AnalyzeEventsRealtime(EventReporter.GetEventCache(),
            GameObject.FindObjectOfType<SessionManager>().GetSessionID(),
            DataLogic.SceneID);
    }

    /// <summary>
    /// Leaves flags for the summary screen and hands control back to the main player mode.
    /// </summary>
    private void GoToSummary()
    {
        PlayerPrefs.SetInt("ShowSummary", 1);
        PlayerPrefs.SetString("LastMapID", DataLogic.SceneID.ToString());

        GameObject.FindObjectOfType<EditorModeManager>().SetPlayerMain();
    }

    /// <summary>
    /// Decides whether to show the stop warning, praises a stop made after the warning, and logs
    /// "D" events. Warning conditions: near a closed node while moving, or still moving within 2 of
    /// a stop line. shouldStopTime only grows while the warning shows, so passing warningTimeout
    /// means 2 seconds in a row.
    /// </summary>
    void UpdateShouldStop()
    {
        // stopDistance -1 means no stop ahead. Outside the zone of moving faster than 0.5 within 2
        // of a stop, the timer resets.
        if (bike.stopDistance != -1 && bike.stopDistance < 2 && bike.currentSpeed > 0.5)
        {
            if (!lastShouldStop)
            {
                shouldStopTime = 0;
            }
        }
        else
        {
            shouldStopTime = 0;
        }

        // Praise needs the stop warning already showing, so it follows a warning. In test mode the
        // warning is never active, so this never fires.
        if (bike.currentEdge != -1 && bike.currentSpeed < 0.2 && !takenGoodJobEdges.Contains(bike.currentEdge) && !graph.OnlyPedestrians(bike.currentEdge) && stopWarning.activeSelf)
        {
            stopWarning.SetActive(false);
            takenGoodJobEdges.Add(bike.currentEdge);
            if (!goodJobNitification.activeSelf)
            {
                goodJobNitification.SetActive(true && !testMode);
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "GS");
                AudioSource.PlayClipAtPoint(correctSound, transform.position);

                if (!testMode)
                {
                    goodJobNitification.GetComponentInChildren<TextMesh>().text = IRMainMenu.language == "DE" ? "GESTOPPT" : "STOPPED";
                }
            }

            // One hide is scheduled at a time, so a fresh praise can vanish sooner than 2.5
            // seconds.
            if (!IsInvoking("HideGoodJobNotification"))
            {
                Invoke("HideGoodJobNotification", 2.5f);
            }
        }

        bool show;
        // A warning already showing for longer than warningTimeout stays on without rechecking
        // geometry.
        if(shouldStopTime > warningTimeout)
        {
            show = true;
        }
        else
        {
            show = false;

            if (bike.currentEdge != -1)
            {
                int endNode = graph.GetGoalNode(bike.currentEdge);
                // Example: 2.5 from the edge's end node, moving at 1, node closed, so the warning
                // shows.
                if (Vector3.Distance(transform.position, graph.GetNodePosition(endNode)) < 3)
                {
                    show = bike.currentSpeed > 0.5 && !graph.IsNodeOpen(endNode);
                }

                // if player hasn't stopped before stop sign
                if (bike.stopDistance != -1 && bike.stopDistance < 2)
                {
                    // if player has continued past stop line
                    if (!show)
                    {
                        show = bike.currentSpeed > 0.5;
                    }
                    // or player has continued past intersection
                    if (!show)
                    {
                        // Only the first outgoing edge is checked for an intersection group.
                        List<int> edges = graph.GetOutgoingEdges(endNode);
                        if (edges != null && edges.Count > 0)
                        {
                            show = bike.currentSpeed > 0.5 && !String.IsNullOrEmpty(graph.GetIntersectionGroup(edges[0]));
                        }
                    }
                }
            }
        }

        if (show)
        {
            if (!stopWarning.activeSelf)
            {
                stopWarning.SetActive(true && !testMode);
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "SS");
            }
            // Any warning hides the praise so the two never show together.
            HideGoodJobNotification();
            shouldStopTime += Time.deltaTime;
        }
        else
        {
            if (stopWarning != null)
            {
                if (stopWarning.activeSelf)
                {
                    stopWarning.SetActive(false);
                }
            }
            shouldStopTime = 0;
        }

        // Once past the timeout, a "P" "D" event is logged every frame the warning keeps showing:
        // at 60 fps, about 60 events per second.
        if (shouldStopTime > warningTimeout)
        {
            EventReporter.ReportEvent(
                "P",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "D");
        }

        // A move from lastEdge straight onto an outgoing edge of its end node while that node is
        // closed logs "D" at the node's position. Frames off the graph on either side are skipped.
        if (bike.currentEdge != lastEdge && bike.currentEdge != -1 && lastEdge != -1)
        {
            int endNode = graph.GetGoalNode(lastEdge);
            List<int> edges = graph.GetOutgoingEdges(endNode);

            if (edges.Contains(bike.currentEdge) && !graph.IsNodeOpen(endNode))
            {
                Vector3 pos = graph.GetNodePosition(endNode);
                EventReporter.ReportEvent(
                    "P",
                    pos.x,
                    pos.z,
                    transform.rotation.eulerAngles.y,
                    "D");
            }
        }

        // Stored after this frame's logic so the next frame can detect entering the stop zone.
        lastShouldStop = bike.stopDistance != -1 && bike.stopDistance < 2;

        // Updated here, so checks running later this frame see lastEdge equal to the current edge.
        lastEdge = bike.currentEdge;

        // Counts the accident warning down by frame time and clamps it at 0 when done.
        if (accedentWarningLeftTime > 0)
        {
            accedentWarningLeftTime -= Time.deltaTime;
            if (!stopWarning.activeSelf)
            {
                stopWarning.SetActive(true && !testMode);
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "SS");
            }
            HideGoodJobNotification();
        }
        else
        {
            accedentWarningLeftTime = 0;
        }
    }

    /// <summary>
    /// Shows the wrong-direction warning once riding against the edge lasts over warningTimeout.
    /// The timer restarts at 0 on the first such frame and grows only on later ones, so a single
    /// frame never counts.
    /// </summary>
    void UpdateOppositeDirection()
    {
        if (bike.IsInOppositeDirection())
        {
            if (!lastOppositeDirection)
            {
                oppositeDirectionTime = 0;
            }
            else
            {
                oppositeDirectionTime += Time.deltaTime;
            }
        }
        else
        {
            oppositeDirectionTime = 0;
        }

        // "P" "T" is logged every frame past the timeout, while "OD" is logged only when the
        // warning switches on.
        if (oppositeDirectionTime > warningTimeout)
        {
            EventReporter.ReportEvent(
                "P",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "T");
        }

        if (oppositeDirectionTime > warningTimeout)
        {
            if (!oppositeDirWarning.activeSelf)
            {
                oppositeDirWarning.SetActive(true && !testMode);
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "OD");
            }

            HideGoodJobNotification();

            // The must-move warning is hidden here because wrong direction takes its place.
            if (mustMoveWarning.activeSelf)
            {
                mustMoveWarning.SetActive(false);
            }
        }
        else
        {
            if (oppositeDirWarning.activeSelf)
            {
                oppositeDirWarning.SetActive(false);
            }
        }
        lastOppositeDirection = bike.IsInOppositeDirection();
    }

    /// <summary>
    /// Counts time with no current edge. After warningTimeout it shows a countdown to 30; past 30
    /// seconds it logs "TO" and goes to the summary.
    /// </summary>
    void UpdateOutOfArea()
    {
        if (bike.currentEdge == -1)
        {
            outOfAreaTime += Time.deltaTime;
        }
        else
        {
            outOfAreaTime = 0;
        }

        if (outOfAreaTime > warningTimeout)
        {
            if (!outOfAreaWarning.activeSelf)
            {
                outOfAreaWarning.SetActive(true && !testMode);
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "OA");
            }

            HideGoodJobNotification();
            // Whole seconds left to 30, cut down: after 12.7 seconds off road it shows 18.
            int time = 30 - (int)outOfAreaTime;
            if (!testMode)
            {
                outOfAreaWarning.GetComponentInChildren<TextMesh>().text = "AUF STRAßE [" + time + "]";
            }
        }
        else
        {
            if (outOfAreaWarning.activeSelf)
            {
                outOfAreaWarning.SetActive(false);
            }
        }

        // Unlike the time-limit path, no event data is sent and no analysis runs before the
        // summary.
        if (outOfAreaTime > 30)
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "TO");
            GoToSummary();
        }
    }

    /// <summary>
    /// Nags a slow bike. Nothing happens in the first 8 seconds after the first call. Later, with
    /// no stop ahead and speed under 1.5, the lifetime grows by frame time; at warningTimeout the
    /// warning shows and logs "MM" and "P" "U" once. It clears only near a stop line or above speed
    /// 1.5.
    /// </summary>
    void UpdateMustMove()
    {
        if (firstPassTime == -1)
        {
            firstPassTime = Time.time;
        }
        if ((Time.time - firstPassTime) < 8)
        {
            return;
        }

        if (bike.stopDistance == -1 && mustMoveWarningLifeTime >= warningTimeout && bike.currentSpeed < 1.5f)
        {
            if (!mustMoveWarning.activeSelf)
            {
                mustMoveWarning.SetActive(true && !testMode);
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "MM");
                EventReporter.ReportEvent(
                    "P",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "U");
            }

            HideGoodJobNotification();

            // Counting down while shown lets the value drop under the threshold, where the
            // slow-bike branch raises it again, so the warning stays up while the bike stays slow.
            mustMoveWarningLifeTime -= Time.deltaTime;
        }
        else if (bike.stopDistance != -1 && bike.stopDistance < 2 || bike.currentSpeed > 1.5f)
        {
            mustMoveWarningLifeTime = 0;
            if (mustMoveWarning.activeSelf)
            {
                mustMoveWarning.SetActive(false);
            }
        }
        else
        {
            mustMoveWarningLifeTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Shows the objective notice while its countdown lasts. This one ignores test mode.
    /// </summary>
    void UpdateObjectiveComplete()
    {
        if (objectiveCompleteNotificationLifeTime > 0)
        {
            if (!objectiveCompletedNotification.activeSelf)
            {
                objectiveCompletedNotification.SetActive(true);
            }
            objectiveCompleteNotificationLifeTime -= Time.deltaTime;
        }
        else
        {
            objectiveCompleteNotificationLifeTime = 0;
            if (objectiveCompletedNotification.activeSelf)
            {
                objectiveCompletedNotification.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Logs "W" each time another warningTimeout passes on a pedestrian-only edge: 5 seconds there
    /// logs it just after 2 and just after 4.
    /// </summary>
    void UpdateSidewalk()
    {
        if (bike.currentEdge != -1 && graph.OnlyPedestrians(bike.currentEdge))
        {
            sidewalkReportTime += Time.deltaTime;
            if (sidewalkReportTime > warningTimeout)
            {
                EventReporter.ReportEvent(
                    "P",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "W");
                sidewalkReportTime = 0;
            }
        }
        else
        {
            sidewalkReportTime = 0;
        }
    }

    /// <summary>
    /// Only switches off the mark opposite to the intended turn, or both when none is intended;
    /// switching marks on does not happen here.
    /// </summary>
    void UpdateHandSignalMarks()
    {
        if (bike.intendedTurn == DirectionLabel.Empty)
        {
            if (rightSignal.activeSelf)
            {
                rightSignal.SetActive(false);
            }
            if (leftSignal.activeSelf)
            {
                leftSignal.SetActive(false);
            }
        }
        else if (bike.intendedTurn == DirectionLabel.Right)
        {
            if (leftSignal.activeSelf)
            {
                leftSignal.SetActive(false);
            }
        }
        else if (bike.intendedTurn == DirectionLabel.Left)
        {
            if (rightSignal.activeSelf)
            {
                rightSignal.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Compares the intended turn with the steering controller. Steering over 2 in the signalled
    /// direction earns turn praise once per edge. Steering over 2 the other way shows the
    /// wrong-signal warning. Off the graph, everything resets.
    /// </summary>
    void UpdateSignalDirectionCheck()
    {
        if (bike.currentEdge == -1)
        {
            if (wrongHandSignal.activeSelf)
            {
                wrongHandSignal.SetActive(false);
            }
            timeOnWrongDirection = 0;
            return;
        }

        // The controller is found once and cached.
        if (controller == null)
        {
            controller = FindObjectOfType<BikingController>();
        }

        bool incorrectSignal = false;
        // && binds tighter than ||: intended Right with steering time -2.5 is wrong, Right with
        // 2.5 is correct, and values between -2 and 2 decide nothing.
        if (bike.intendedTurn == DirectionLabel.Right && controller.GetSteeringTime() < -2 ||
            bike.intendedTurn == DirectionLabel.Left && controller.GetSteeringTime() > 2)
        {
            incorrectSignal = true;
        }

        // Praise is held back while any error warning shows or on sidewalk-only edges. It logs "P"
        // "H" and "S" "GT".
        if (Mathf.Abs(controller.GetSteeringTime()) > 2 &&
            incorrectSignal == false && bike.intendedTurn != DirectionLabel.Empty && !takenGoodJobEdges.Contains(bike.currentEdge) 
            && !stopWarning.activeSelf
            && !wrongHandSignal.activeSelf 
            && !mustMoveWarning.activeSelf 
            && !graph.OnlyPedestrians(bike.currentEdge))
        {
            takenGoodJobEdges.Add(bike.currentEdge);
            if (!goodJobNitification.activeSelf)
            {
                goodJobNitification.SetActive(true && !testMode);
                AudioSource.PlayClipAtPoint(correctSound, transform.position);

                if (!testMode)
                {
                    goodJobNitification.GetComponentInChildren<TextMesh>().text = IRMainMenu.language == "DE" ? "ABGEBOGEN" : "TURNED";
                }

                EventReporter.ReportEvent(
                    "P",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "H");
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "GT");
            }
            if (!IsInvoking("HideGoodJobNotification"))
            {
                Invoke("HideGoodJobNotification", 2.5f);
            }
        }

        // A pending praise hide holds off the wrong-signal warning for up to 2.5 seconds.
        // Otherwise the time check passes on the first frame with positive frame time, so the
        // warning shows at once.
        if (incorrectSignal && !IsInvoking("HideGoodJobNotification"))
        {
            timeOnWrongDirection += Time.deltaTime;
            if (timeOnWrongDirection > 0)
            {
                if (!wrongHandSignal.activeSelf)
                {
                    wrongHandSignal.SetActive(true && !testMode);
                    EventReporter.ReportEvent(
                        "S",
                        transform.position.x,
                        transform.position.z,
                        transform.rotation.eulerAngles.y,
                        "WH");
                }

                HideGoodJobNotification();

                if (objectiveCompletedNotification.activeSelf)
                {
                    objectiveCompletedNotification.SetActive(false);
                }
            }
        }
        else
        {
            if (wrongHandSignal.activeSelf)
            {
                wrongHandSignal.SetActive(false);
            }
            timeOnWrongDirection = 0;
        }
    }

    /// <summary>
    /// Counts the time limit down every frame. The display appears when the value crosses 30; at 60
    /// seconds that is 30 seconds into play.
    /// </summary>
    void UpdateRemainingTime()
    {
        float oldTime = remainingTime;
        remainingTime -= Time.deltaTime;
        if (oldTime > 30 && remainingTime <= 30)
        {
            timerDisplay.SetActive(true);
        }
        if (remainingTime <= 30)
        {
            // The cast cuts toward zero, so 12.8 shows "12".
            timer.text = ((int)remainingTime).ToString();
            // At zero the run ends like Escape, with "TO" logged first.
            if (remainingTime <= 0)
            {
                EventReporter.ReportEvent(
                    "S",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "TO");
                GameObject.FindObjectOfType<DataAccess>().SendEventData();
                AnalyzeEvents();

                PlayerPrefs.SetInt("AutoLoadNextMap", -1);
                GoToSummary();
            }
        }
    }

    /// <summary>
    /// Escape sends and analyses the events, marks the next map as not auto-loading and opens the
    /// summary. Every other key or mouse button logs a code on press and the same code with "-" on
    /// release.
    /// </summary>
    void UpdateInputState()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GameObject.FindObjectOfType<DataAccess>().SendEventData();
            AnalyzeEvents();

            PlayerPrefs.SetInt("AutoLoadNextMap", -1);
            GoToSummary();
        }

        // Because of else-if, a press and a release in the same frame log only the press.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KP");
        }
        else if (Input.GetKeyUp(KeyCode.Space))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KP-");
        }

        if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KW");
        }
        else if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.UpArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KW-");
        }

        if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KA");
        }
        else if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.LeftArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KA-");
        }

        if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KS");
        }
        else if (Input.GetKeyUp(KeyCode.S) || Input.GetKeyUp(KeyCode.DownArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KS-");
        }

        if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KD");
        }
        else if (Input.GetKeyUp(KeyCode.D) || Input.GetKeyUp(KeyCode.RightArrow))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "KD-");
        }

        if (Input.GetMouseButtonDown(0))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "ML");
        }
        else if (Input.GetMouseButtonUp(0))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "ML-");
        }

        if (Input.GetMouseButtonDown(1))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "MR");
        }
        else if (Input.GetMouseButtonUp(1))
        {
            EventReporter.ReportEvent(
                "S",
                transform.position.x,
                transform.position.z,
                transform.rotation.eulerAngles.y,
                "MR-");
        }
    }

    /// <summary>
    /// Logs "C" when lastEdge has an intersection group and the current edge is off the graph or
    /// has none.
    /// </summary>
    void UpdateCrossingMovement()
    {
        if (lastEdge >= 0 && !String.IsNullOrEmpty(graph.GetIntersectionGroup(lastEdge)))
        {
            if (bike.currentEdge == -1 || String.IsNullOrEmpty(graph.GetIntersectionGroup(bike.currentEdge)))
            {
                EventReporter.ReportEvent(
                    "P",
                    transform.position.x,
                    transform.position.z,
                    transform.rotation.eulerAngles.y,
                    "C");
            }
        }
    }
    
    /// <summary>
    /// Also called by name through Invoke and IsInvoking, so a rename must update those strings
    /// too.
    /// </summary>
    void HideGoodJobNotification()
    {
        if (goodJobNitification.activeSelf)
        {
            goodJobNitification.SetActive(false);
        }
    }
}
