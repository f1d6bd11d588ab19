/*
 * Holds one crossing edge's endpoints, intermediate points and signalling data, and rounds every
 * stored position to one decimal so that coordinates can be compared by exact equality.
 */
using UnityEngine;
using System.Collections.Generic;

    [System.Serializable]
    public class CrossingEdgeProperties
    {
        private Vector3 _startNode;
        private Vector3 _goalNode;
        private List<Vector3> inBetween;

        public DirectionLabel signalingDirection;

        public int priority;

        public string intersectionGroup;

        public bool isUTurn;

        public Vector3 startNode
        {
            get { return _startNode; }
            // Rounded on set, e.g. 1.26 becomes 1.3; System.Math.Round defaults to
            // round-half-to-even, so 0.25 becomes 0.2.
            set { _startNode = new Vector3(Round(value.x), Round(value.y), Round(value.z)); }
        }
        public Vector3 goalNode
        {
            get { return _goalNode; }
            set { _goalNode = new Vector3(Round(value.x), Round(value.y), Round(value.z)); }
        }

        //Property für inBetween-Liste
        public List<Vector3> InBetweenPositions
        {
            get
            {
                // Created on first access, so callers never receive null.
                if (inBetween == null)
                {
                    inBetween = new List<Vector3>();
                }
                return inBetween;
            }
        }

        //Methode zum Hinzufügen einer Zwischenposition (gerundet)
        public void AddToInBetween(Vector3 pos)
        {
            InBetweenPositions.Add(new Vector3(Round(pos.x), Round(pos.y), Round(pos.z)));
       }

        // Hilffunction zum prüfen ob Edges die gleichen sind
        public bool IsSameOf(CrossingEdgeProperties other)
        {
            // The edge counts as the same when start and goal are swapped, so direction is
            // ignored.
            return (startNode == other.startNode && goalNode == other.goalNode) || (goalNode == other.startNode && startNode == other.goalNode); // same when start and goal are reversed?
        }

        /// <summary>
        /// Copies only priority, signalling direction and group; nodes, intermediate points and
        /// isUTurn stay unchanged.
        /// </summary>
        public void CopyFrom(CrossingEdgeProperties source)
        {
            priority = source.priority;
            signalingDirection = source.signalingDirection;
            intersectionGroup = source.intersectionGroup;
        }

        private float Round(float x)
        {
            return (float)System.Math.Round(x, 1); //essayPointFix, maybe fixens it ... at least rounds
       }
    }
