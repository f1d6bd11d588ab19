using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The state of a map, as the editor levels build it and XmlSerializer stores it.
/// The route elements are written as StreetPart and Crossing elements, the same with or
/// without the overrides that GridStateRepository gives its serializer.
/// </summary>
public class GridState
{
    public GridState()
    {
        RouteElements = new List<RouteElement>();
        CrossingFillers = new List<StreetPart>();
        TrafficSigns = new List<TrafficSign>();
        Edges = new List<EdgeProperties>();
        CrossingEdges = new List<CrossingEdgeProperties>();
        ZebraCrossings = new List<Vector3>();
        TrafficLights = new List<TrafficLightProperties>();
        PlayerObjectives = new List<Vector3>();
        Buildings = new List<BuildingProperties>();
    }

    public GridState(List<RouteElement> routeElements) : this()
    {
        RouteElements = routeElements;
    }

    [XmlElement("StreetPart", typeof(StreetPart))]
    [XmlElement("Crossing", typeof(Crossing))]
    public List<RouteElement> RouteElements { get; set; }

    public List<StreetPart> CrossingFillers { get; set; }

    public string AreaName { get; set; }

    public List<TrafficSign> TrafficSigns { get; set; }

    public List<EdgeProperties> Edges { get; set; }

    public List<CrossingEdgeProperties> CrossingEdges { get; set; }

    public List<Vector3> ZebraCrossings { get; set; }

    public List<TrafficLightProperties> TrafficLights { get; set; }

    /// <summary>
    /// x, y on the editor grid, z the order (1 = start).
    /// </summary>
    public List<Vector3> PlayerObjectives { get; set; }

    public List<BuildingProperties> Buildings { get; set; }
}
