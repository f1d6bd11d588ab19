/*
 * Lets the user connect a crossing entrance to an exit by dragging between their markers. Pressing
 * an entrance turns it yellow and shows a LineRenderer arrow that Update keeps on the cursor. An
 * exit entered during that drag turns yellow and sets its selected flag. On release, the entrance
 * enables the first disabled CrossingEdge from itself to each selected exit, then resets its
 * colour and hides the arrow.
 */
using UnityEngine;
using System.Linq;

    public class CrossingEdgeDragger : MonoBehaviour
    {
        public Vector3 originalPosition;
        public bool entrance; //an entrance or an exit?
        private LineRenderer lr;
        private Camera main;
        private bool selected;

        void Start()
        {
            lr = GetComponent<LineRenderer>();
            main = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        }

        void Update()
        {
            if (lr.enabled)
            {
                // Input.mousePosition has a z of 0, so the z is overwritten to keep the arrow's
                // end in the marker's plane.
                Vector3 mousePos = main.ScreenToWorldPoint(Input.mousePosition);
                mousePos.z = originalPosition.z;
                lr.SetPosition(1, mousePos);
            }
            else if (entrance)
            {
                selected = false;
            }
        }

        void OnMouseDown()
        {
            //selecting entrances only here
            if (entrance)
            {
                //select entrance
                selected = true;
                GetComponent<Renderer>().material.color = Color.yellow;

                //enable arrow
                lr.enabled = true;

                //set start of arrow at entrance coords
                lr.SetPosition(0, originalPosition);
            }
        }

        void OnMouseUp()
        {
            if (entrance && selected)
            {
                // Every dragger in the scene is scanned, so the exit used is whichever one
                // OnMouseEnter marked and OnMouseExit has not yet cleared.
                CrossingEdgeDragger[] draggers = FindObjectsOfType<CrossingEdgeDragger>();
                //find corresponding exit
                foreach (CrossingEdgeDragger dragger in draggers)
                {
                    if (!dragger.entrance) //target exit
                    {
                        if (dragger.selected) //target exit selected
                        {
                            //flip corresponding exit visibility
                            CrossingEdge[] edges = FindObjectsOfType<CrossingEdge>();
                            foreach (CrossingEdge edge in edges)
                            {
                                // Matching is by exact x and y equality, with z ignored; edge
                                // nodes are stored rounded to one decimal, so marker positions
                                // must carry the same rounded values.
                                if (edge.properties.startNode.x == this.originalPosition.x && edge.properties.startNode.y == this.originalPosition.y
                                && edge.properties.goalNode.x == dragger.originalPosition.x && edge.properties.goalNode.y == dragger.originalPosition.y)
                                {
                                    // Only a disabled edge is switched on, and the break stops
                                    // after the first, so each release enables at most one edge
                                    // per selected exit.
                                    if (!edge.IsEdgeEnabled())
                                    {
                                        edge.EnableEdge();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Yellow marks a selected marker; this code resets entrances to green and exits to
            // red.
            if (GetComponent<Renderer>().material.color == Color.yellow)
            {
                GetComponent<Renderer>().material.color = !entrance ? Color.red : Color.green;
                lr.enabled = false;
                selected = false;
            }
        }
        void OnMouseExit()
        {
            //only allow entrance selection
            if (entrance)
            {
                // Entrances keep their yellow when the cursor leaves them, because the drag
                // continues from them.
                return;
            }
            // Leaving an exit cancels its selection, so only an exit still under the cursor is
            // connected.
            if (GetComponent<Renderer>().material.color == Color.yellow)
            {
                GetComponent<Renderer>().material.color = Color.red;
            }
            selected = false;
        }

        void OnMouseEnter()
        {
            //only allow exit selection when mouse dragging
            if (entrance || !Input.GetMouseButton(0))
            {
                return;
            }
            CrossingEdgeDragger[] draggers = FindObjectsOfType<CrossingEdgeDragger>();
            foreach (CrossingEdgeDragger dragger in draggers)
            {
                if (dragger.entrance && dragger.GetComponent<LineRenderer>().enabled)
                {
                    // cursor has entered the exit marker while dragging from an entrance -> connect?
                    GetComponent<Renderer>().material.color = Color.yellow;
                    selected = true;
                }
            }
        }
    }
