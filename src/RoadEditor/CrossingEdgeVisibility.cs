/*
 * Filters which crossing edges under this object are shown, by turning direction (right, left,
 * straight, U-turn) and by traffic participant (bicycles, pedestrians, cars, trams). Each public
 * Switch method flips one flag and then recomputes visibility straight away. An edge stays active
 * only if it passes both the direction test and the mode test. The mode test reads the properties
 * of the edge that feeds into the crossing edge, found through FindIncomingEdge.
 */
using UnityEngine;

    public class CrossingEdgeVisibility : MonoBehaviour
    {

        private bool right;
        private bool left;
        private bool straight;
        private bool uTurn;

        private bool bicycles;
        private bool pedestrians;
        private bool cars;
        private bool trams;

        //performance cheat
        private CrossingEdge[] allEdges;

        void Start()
        {
            //enable all by default
            right = true;
            left = true;
            straight = true;
            uTurn = true;
            bicycles = true;
            pedestrians = true;
            cars = true;
            trams = true;
        }

        public void SwitchLeft()
        {
            left = !left;
            UpdateVisibility();
        }

        public void SwitchRight()
        {
            right = !right;
            UpdateVisibility();
        }

        public void SwitchStraight()
        {
            straight = !straight;
            UpdateVisibility();
        }

        public void SwitchUTurn()
        {
            uTurn = !uTurn;
            UpdateVisibility();
        }

        public void SwitchBicycles()
        {
            bicycles = !bicycles;
            UpdateVisibility();
        }

        public void SwitchPedestrians()
        {
            pedestrians = !pedestrians;
            UpdateVisibility();
        }

        public void SwitchCars()
        {
            cars = !cars;
            UpdateVisibility();
        }

        public void SwitchTrams()
        {
            trams = !trams;
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Each edge is deactivated first and reactivated only when both tests pass.
            foreach (CrossingEdge crossingEdge in GetAllEdges())
            {
                // Reset visibility to false
                crossingEdge.gameObject.SetActive(false);

                // first filter on directions
                EdgeProperties incomingEdgeProperties = crossingEdge.FindIncomingEdge().properties;
                DirectionLabel direction = crossingEdge.properties.signalingDirection;
                bool isUTurn = crossingEdge.properties.isUTurn;

                bool directionVisibility = false;


                // A U-turn edge passes only under the uTurn flag, even when it is labelled Left.
                // For example, with left off and uTurn on, a U-turn labelled Left is still shown.
                if ((right && direction == DirectionLabel.Right) ||
                    (left && direction == DirectionLabel.Left && !isUTurn) ||
                    (straight && direction == DirectionLabel.Straight) ||
                    (uTurn && isUTurn))
                {
                    directionVisibility = true;
                }

                // than on participant modes
                bool trafficModeVisibility = false;

                // The cars flag also covers incoming edges that allow large vehicles.
                if ((bicycles && incomingEdgeProperties.bicycles) ||
                    (pedestrians && incomingEdgeProperties.pedestrians) ||
                    (cars && (incomingEdgeProperties.cars || incomingEdgeProperties.largeVehicles)) ||
                    (trams && incomingEdgeProperties.trams))
                {
                    trafficModeVisibility = true;
                }

                //finally update visibilities of crossing edges
                if (directionVisibility && trafficModeVisibility)
                {
                    crossingEdge.gameObject.SetActive(true);
                }
            }
        }

        private CrossingEdge[] GetAllEdges()
        {
            // The cached array is fetched again when it is empty or its first entry has been
            // destroyed. Inactive children are included because UpdateVisibility deactivates
            // hidden edges, and those edges must still be found when their filter is switched back
            // on.
            if (allEdges == null || allEdges.Length == 0 || allEdges[0] == null)
            {
                allEdges = GetComponentsInChildren<CrossingEdge>(true);
            }
            return allEdges;
        }


    }
