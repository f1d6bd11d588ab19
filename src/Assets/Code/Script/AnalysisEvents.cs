using System;
using UnityEngine;

/*
 * Class that models the analysis events and its attributes.
 * 
 * These classes are very generic with an actor remembering its posistion
 * continously for a time interval and an event being captured if something out
 * of the ordinary happens.
 */
public class AnalysisEvent
{
    // ID of the event
    public int eventID;
    // ID of the test session this event belongs to
    public int sessID;
    // Name of the actor (bike, cars etc)
    public String owner;
    // x posistion of the object
    public float posX;
    // z position of the object
    public float posZ;
    // rotation of the object
    public float rotation;
    // Posistion in time (elpased seconds) since the start of the tests
    public int time;
    // specific data depending on the event type
    public String eventData;
    // The ID of the user in the DB
    public int userID;
    // graph edge for the object (-1 if for example the object is off the road)
    public int edgeID=-1;
    // node closest to the object (-1 if for example the object is off the road)
    public int nodeID=-1;
    // map the test was running on
    public int mapID;
}
