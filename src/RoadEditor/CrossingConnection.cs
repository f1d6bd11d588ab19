/*
 * Plain data for one crossing connection: its edge, start and goal edges, incoming and outgoing
 * directions, and a straight flag.
 */
using UnityEngine;

    public class CrossingConnection
    {
        public CrossingEdge edge;
        public EditorEdge start;
        public EditorEdge goal;
        public Direction incoming;
        public Direction outgoing;
        public bool straight;

        public bool IsStraight()
        {
            return this.straight;
        }
    }
