/*
 * Describes one street edge: its endpoints, which are rounded to one decimal place when assigned,
 * the kinds of traffic allowed on it, and its speed, priority and grouping data. The comparison
 * methods match two edges either by their endpoints in either direction or by their traffic flags,
 * and CopyFrom copies every field from another edge.
 */
using System;
using UnityEngine;

[Serializable]
public class EdgeProperties
{
	public string streetPartID;
	public int streetID;
	private Vector3 _start;
	private Vector3 _goal;
	public bool pedestrians;
	public bool cars;
	public bool largeVehicles;
	public bool bicycles;
	public bool trams;
	public float maxSpeed; //km per hour
	public string intersectionGroup;
	public int priority;
	public bool reverseDirection;

	public Vector3 start
	{
		get { return _start; }
		// Rounding to one decimal place makes values such as 1.04 and 0.96 both become 1.0, so
		// endpoints that differ only by tiny float noise compare equal in IsSameOf.
		set { _start = new Vector3(Round(value.x), Round(value.y), Round(value.z)); }
	}

	public Vector3 goal
	{
		get { return _goal; }
		set { _goal = new Vector3(Round(value.x), Round(value.y), Round(value.z)); }
	}

	public bool IsSameOf(EdgeProperties other)
	{
		// Direction is ignored here, so an edge from A to B matches an edge from B to A.
		return (start == other.start && goal == other.goal) || (start == other.goal && goal == other.start);
	}

	public bool PedestriansOnly()
	{
		return pedestrians && !(cars || largeVehicles || bicycles || trams);
	}

	public bool BicyclesOnly()
	{
		return bicycles && !(pedestrians || cars || largeVehicles || trams);
	}

	public float GetLength()
	{
		return Vector3.Distance(start, goal);
	}

	public bool HasSameTrafficElements(EdgeProperties other)
	{
		return pedestrians == other.pedestrians && cars == other.cars && largeVehicles == other.largeVehicles &&
			   bicycles == other.bicycles && trams == other.trams;
	}

	public bool HasTrafficElementsInCommon(EdgeProperties other)
	{
		// Each term is true only when that kind of traffic is enabled on both edges. For example,
		// cars allowed on both edges with pedestrians on only one of them still returns true.
		return pedestrians == other.pedestrians && pedestrians ||
			   cars == other.cars && cars ||
			   largeVehicles == other.largeVehicles && largeVehicles ||
			   bicycles == other.bicycles && bicycles ||
			   trams == other.trams && trams;
	}

	public void CopyFrom(EdgeProperties source)
	{
		maxSpeed = source.maxSpeed;
		intersectionGroup = source.intersectionGroup;
		priority = source.priority;

		pedestrians = source.pedestrians;
		cars = source.cars;
		largeVehicles = source.largeVehicles;
		bicycles = source.bicycles;
		trams = source.trams;

		reverseDirection = source.reverseDirection;
		start = source.start;
		goal = source.goal;
		streetPartID = source.streetPartID;
		streetID = source.streetID;
	}

	private float Round(float x)
	{
		return (float) Math.Round(x, 1);
	}
}
