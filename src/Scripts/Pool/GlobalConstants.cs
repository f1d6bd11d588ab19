/*
 * Shared enums and a game event record covering vehicle types, lanes, turn directions, game
 * states, dialogs, mouse actions and HUD anchors.
 */
using UnityEngine;

public enum VehicleType {
	Pedestrians, Car, LargeVehicle, Bicycle, Tram, Special,
	Pedestrian = Pedestrians
}

public enum Lanes { 
	Sidewalk, Street, BikeLane,
	Cars = Street
}

public enum DirectionLabel
{
	Forward, Right, Left,
	/// <summary>
	/// Straight and Empty are aliases of Forward (0), so all three compare equal.
	/// </summary>
	Straight = Forward,
	Empty = Forward,
	/// <summary>
	/// Left is 2, so none is 3, one past the last real label.
	/// </summary>
	none = Left + 1
}

public enum Direction
{
	Left, Right, Up, Down,
}

public enum GameState {
	MainMenu,
	Playing,
	Paused,
	CutScene,
	TestMap
}

internal enum Dialog
{
	lang,
	login,
	registration,
	name,
	main
}

public enum MouseActionType
{
	MouseClicked,
	MouseDragged,
	MouseDown,
	MouseUp,
	MouseEntered,
	MouseExited,
	MouseStayed,
	None
}

public enum HUDAnchor
{ 
	up, down, left, right, center, floating, upRight, upLeft, downRight, downLeft, upCenter, downCenter
}

public struct GameEvent
{
	public int eventID, sessionID;
	public string owner;
	public float posX, posZ, rotation, time;
	public string data;
}
