using System;
using UnityEngine;
/// <summary>
/// This class represents a traffic sign placed in an streeets
/// </summary>
[Serializable]
public class TrafficSign {
	private Direction direction;
	private string signName;
	private Vector2 position;

	public Direction FacingDirection {
		get { return direction; }
		set { direction=value; }
	}

	public string SignName {
		get { return signName; }
		set { signName = value; }
	}

	public Vector2 Position
	{
		get { return position; }
		set { position = new Vector2(Round(value.x), Round(value.y)); }
	}

	private float Round(float x)
	{
		return (float) Math.Round(x, 1);
	}
}
