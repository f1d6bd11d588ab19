using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// What levels 8 and 11 hold for the telemetry, beside the ride's DataAccess, SessionManager and SituationsExtractor:
        /// the traffic's vehicles report where they move (MovementReporter on the generator's prefabs), the bike reports its
        /// moves and looks (PlayerMovementReporter) and asks the theory question of the map or shows the tutorial's hint
        /// signs (TheoriticalQuestionDialog, beside the bike's TrafficVehicle and the TrafficGenerator), with the questions
        /// that DialogDictionary reads from QuestionsCSV.
        /// </summary>
        static void Telemetry(EditorParts e, GameObject bike, TrafficGenerator generator)
        {
            foreach (GameObject prefab in generator.vehiclesPrefabs) prefab.AddComponent<MovementReporter>();
            bike.AddComponent<PlayerMovementReporter>();
            new GameObject("DialogDictionary").AddComponent<DialogDictionary>();

            // the tutorials' hint signs, hidden until a tutorial map shows them
            Transform bar = HudBar("HintBar", e.HudCamera.transform, HUDAnchor.center).transform;
            TheoriticalQuestionDialog dialog = bike.AddComponent<TheoriticalQuestionDialog>();
            dialog.tutorial1Drive = Make.Text("DriveHint", bar, "FAHREN", 0, 1.5f).gameObject;
            dialog.tutorial1Brake = Make.Text("BrakeHint", bar, "BREMSEN", 0, 1.5f).gameObject;
            dialog.tutorial2Left = Make.Text("TurnLeftHint", bar, "ABBIEGEN", -2, 1).gameObject;
            dialog.tutorial2Right = Make.Text("TurnRightHint", bar, "ABBIEGEN", 2, 1).gameObject;
            dialog.leftHandSign = Make.Text("LeftHandSignHint", bar, "Handzeichen", -2, 0.5f).gameObject;
            dialog.rightHandSign = Make.Text("RightHandSignHint", bar, "Handzeichen", 2, 0.5f).gameObject;
            dialog.lookLeftRight = Make.Text("LookAroundHint", bar, "UMSCHAUEN", 0, 1).gameObject;
        }
    }
}
