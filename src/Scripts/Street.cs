/*
 * Serializable street data: size, an ID, its scene object and lane layout, with properties
 * wrapping the public fields.
 */
using System;
using UnityEngine;

[Serializable]
public class Street
{
    public int width;
    public int Width { get { return width; } set { width = value; } }

    public int length;
    public int Lenght { get { return length; } set { length = value; } }

    public int streetObjectID;
    public int StreetObjectID { get { return streetObjectID; } set { streetObjectID = value; } }

    public GameObject streetObject;

    public Lanes[] lanes;
}
