/*
 * Represents one directed lane segment in the edge editor as a scene object stretched between
 * properties.start and properties.goal, and keeps its rotation, width, color, texture and speed
 * label in step with its EdgeProperties. Initialize must run after originalParentDirection and the
 * nodes are set: it caches the EdgeEditorManager that selection and hover checks query, applies
 * the base rotation and refreshes the view. Reversal happens in two steps: SwitchDirection flips
 * the data, and the next UpdateEdge turns the object to match.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditorEdge : MonoBehaviour
{
	public EdgeProperties properties;
	/// <summary>
	/// Holds the nodes that define the edge. The first node gives properties.start and the latest
	/// accepted one gives properties.goal.
	/// </summary>
	private List<Transform> containedNodes = new List<Transform>();
	private EdgeEditorManager manager;
	public bool isStatic;
	public Color carsColor, pedestriansColor, bicyclesColor, tramsColor;
	public Texture selected, hover, normal;
	public ContLineControl contLine1;
	public ContLineControl contLine2;
	//current direction after rotations
	private Direction myDirection;
	//original direction of the parent street part
	public Direction originalParentDirection;
	public StreetPart parentPart;
	private bool editable = true;
	private int updateCount;
	private Vector2 texScale;

	public void Initialize()
	{
		manager = FindObjectOfType<EdgeEditorManager>();
		InitializeDirection();
		UpdateEdge();
		UpdateDirection();
		UpdateView();
		// The calls at 0 s and 2 s re-run UpdateEdge, and the call at 4 s cancels the repeat. Data
		// assigned after Initialize, such as the continuation-line links or type flags, still
		// reaches the view this way.
		InvokeRepeating("TimedUpdate", 0f, 2f);
	}

	private void TimedUpdate()
	{
		if (updateCount < 2)
		{
			UpdateEdge();
			updateCount++;
		}
		else
		{
			CancelInvoke("TimedUpdate");
		}
	}


	public void UpdateEdge()
	{
		Vector2 start = new Vector2(properties.start.x, properties.start.y);
		Vector2 goal = new Vector2(properties.goal.x, properties.goal.y);
		Vector2 midPoint = start + (goal - start)/2;

		transform.position = new Vector3(midPoint.x, midPoint.y, -0.5f);
		UpdateDirection();
		UpdateView();
		UpdateContLines(contLine1);
		UpdateContLines(contLine2);
	}

	public void ProcessSelection()
	{
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			if (manager.IsSelected(this))
			{
				manager.RemoveFromSelection(this, true);
			}
			else
			{
				manager.AddToSelection(this, true);
			}
		}
		else
		{
			manager.SetSelected(this);
		}
	}

	private void InitializeDirection()
	{
		myDirection = Direction.Left;
		// Treats zero rotation as Left and turns the object about z by 90° for Up, 180° for Right
		// and 270° for Down. A second call would add the turn again.
		if (originalParentDirection == Direction.Right)
		{
			transform.RotateAround(transform.position, Vector3.forward, 180);
		}
		else if (originalParentDirection == Direction.Down)
		{
			transform.RotateAround(transform.position, Vector3.forward, 270);
		}
		else if (originalParentDirection == Direction.Up)
		{
			transform.RotateAround(transform.position, Vector3.forward, 90);
		}
		myDirection = originalParentDirection;
	}

	private void UpdateDirection()
	{
		// myDirection records whether the 180° turn is already applied, which makes repeated calls
		// idempotent. A reversed edge turns only while it still faces its original way, and
		// clearing the flag turns it back only once.
		if (properties.reverseDirection)
		{
			if (myDirection == originalParentDirection)
			{
				transform.RotateAround(transform.position, Vector3.forward, 180);
			}
			if (originalParentDirection == Direction.Down)
			{
				myDirection = Direction.Up;
			}
			else if (originalParentDirection == Direction.Up)
			{
				myDirection = Direction.Down;
			}
			else if (originalParentDirection == Direction.Right)
			{
				myDirection = Direction.Left;
			}
			else if (originalParentDirection == Direction.Left)
			{
				myDirection = Direction.Right;
			}
		}
		else if (myDirection != originalParentDirection)
		{
			transform.RotateAround(transform.position, Vector3.forward, 180);
			myDirection = originalParentDirection;
		}
	}

	private void UpdateContLines(ContLineControl control)
	{
		Transform grandParent = transform.parent;
		if (control != null)
		{
			int indexSuffix = 0;
			// Lines are shown only where the neighbouring lane runs the opposite way from this
			// one.
			bool status = (control.adjacent.myDirection != myDirection);
			string contLineToChange = string.Format(control.contLineName, indexSuffix);
			Transform contLineTransform = null;
			contLineTransform = grandParent.FindChild(contLineToChange);

			contLineTransform.GetComponent<Renderer>().enabled = status;
			// Walks the suffixes upward until a lookup fails. Only lines found while the counter
			// is still below 3 are updated here, which covers suffixes 0 and 1.
			while ((contLineTransform = grandParent.FindChild(contLineToChange)) != null)
			{
				indexSuffix++;
				contLineToChange = string.Format(control.contLineName, indexSuffix);
				if (indexSuffix < 3)
				{
					contLineTransform.GetComponent<Renderer>().enabled = status;
				}
			}
			for (int i = 0; i < 3; i++)
			{
				indexSuffix--;
				contLineToChange = string.Format(control.contLineName, indexSuffix);
				contLineTransform = grandParent.FindChild(contLineToChange);
				if (contLineTransform != null)
				{
					contLineTransform.GetComponent<Renderer>().enabled = status;
				}
			}
		}
	}

	public Color GetCurrentColor()
	{
		UpdateView();
		return GetComponent<Renderer>().material.color;
	}

	public void UpdateView()
	{
		Transform texture = transform.GetChild(0);
		Color color = GetComponent<Renderer>().material.color;
		// Flags are checked in order: pedestrians, bicycles, cars or large vehicles, then trams.
		// The first match sets the lane width (y scale) and the color. With no flag set, the
		// current material color is kept.
		if (properties.pedestrians)
		{
			transform.localScale = new Vector3(transform.localScale.x, 0.33f, 1f);
			color = pedestriansColor;
			texture.gameObject.SetActive(false);
		}
		else if (properties.bicycles)
		{
			transform.localScale = new Vector3(transform.localScale.x, 0.5f, 1f);
			color = bicyclesColor;
			texture.gameObject.SetActive(false);
		}
		else if (properties.cars || properties.largeVehicles)
		{
			transform.localScale = new Vector3(transform.localScale.x, 1f, 1f);
			color = carsColor;
			// The speed sign appears only on car lanes whose x scale exceeds 2, which means a
			// start-to-goal distance above 4.
			texture.gameObject.SetActive(transform.localScale.x > 2);
			// The inverse of the edge's length scale stops the child sign from stretching. For Up
			// and Down edges the upright sign is turned a quarter relative to the edge, so the
			// inverse goes on y.
			float invScaleX = 1/transform.localScale.x;
			if (myDirection == Direction.Left || myDirection == Direction.Right)
			{
				texture.localScale = new Vector3(invScaleX, 1, 1f);
			}
			else
			{
				texture.localScale = new Vector3(1, invScaleX, 1f);
			}
		}
		else if (properties.trams)
		{
			transform.localScale = new Vector3(transform.localScale.x, 1f, 1f);
			color = tramsColor;
			texture.gameObject.SetActive(false);
		}
		if (texture.gameObject.activeInHierarchy)
		{
			TextMesh speedText = texture.GetComponentInChildren<TextMesh>();
			if (speedText != null)
			{
				speedText.text = properties.maxSpeed.ToString();
			}
		}

		// Static edges never show the selected texture. Unselected edges reset to normal unless
		// they already show normal or hover, so a hover survives a refresh.
		if (!isStatic && manager.IsSelected(this))
		{
			GetComponent<Renderer>().material.mainTexture = selected;
		}
		else
		{
			Texture currentTexture = GetComponent<Renderer>().material.mainTexture;
			if (currentTexture != normal && currentTexture != hover)
			{
				GetComponent<Renderer>().material.mainTexture = normal;
			}
		}

		GetComponent<Renderer>().material.mainTextureScale = texScale;
		GetComponent<Renderer>().material.color = color;
		// Vector2.Angle returns an unsigned angle, so the sign of up.x picks the turn that brings
		// the sign's up back to world up.
		float upright = Vector2.Angle(texture.up, Vector3.up);
		texture.Rotate(0, 0, texture.up.x < 0 ? -upright : upright);
	}

	public void AddToContainedNodes(Transform node)
	{
		if (!NodeExists(node))
		{
			containedNodes.Add(node);
			properties.start = containedNodes[0].position;
			properties.goal = node.position;
			Vector3 localScale = transform.localScale;
			// The x scale is half the start-to-goal distance, and the texture tiling follows it.
			// For example, endpoints 4 apart give scale 2 and tiling 2.
			localScale.x = Vector3.Distance(properties.start, properties.goal) / 2;
			transform.localScale = localScale;
			texScale = GetComponent<Renderer>().material.mainTextureScale =
				new Vector2(localScale.x, GetComponent<Renderer>().material.mainTextureScale.y);
		}
	}

	private bool NodeExists(Transform node)
	{
		foreach (Transform containedNode in containedNodes)
		{
			if (Vector3.Distance(containedNode.position, node.position) < 0.1f)
			{
				return true;
			}
		}
		return false;
	}

	public bool Editable
	{
		get { return editable; }
		set
		{
			editable = value;
			// Non-editable edges lose every child collider and renderer, so they can be neither
			// seen nor clicked.
			foreach (Collider comp in GetComponentsInChildren<Collider>())
			{
				comp.enabled = value;
			}
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
			{
				renderer.enabled = value;
			}
		}
	}

	public void HoverOff()
	{
		if (!manager.IsSelected(this))
		{
			GetComponent<Renderer>().material.mainTexture = normal;
		}
	}

	public void HoverOn()
	{
		if (!manager.IsSelected(this))
		{
			GetComponent<Renderer>().material.mainTexture = hover;
		}
	}

	public EditorEdge FindPrevius(EditorEdge[] searchSpace)
	{
		foreach (EditorEdge other in searchSpace)
		{
			if (Mathf.Abs(other.properties.goal.x - properties.start.x) < 0.11f
				&& Mathf.Abs(other.properties.goal.y - properties.start.y) < 0.11f)
			{
				return other;
			}
		}
		return null;
	}

	public EditorEdge FindNext(EditorEdge[] searchSpace)
	{
		foreach (EditorEdge other in searchSpace)
		{
			if (other.properties.start == properties.goal)
			{
				return other;
			}
		}
		return null;
	}

	public void SwitchDirection()
	{
		// Only the data flips here. The 180° turn follows on the next UpdateEdge, and reversing
		// the node list keeps the first node at the new start.
		Vector3 temp = properties.start;
		properties.start = properties.goal;
		properties.goal = temp;
		properties.reverseDirection = !properties.reverseDirection;
		containedNodes.Reverse();
	}
}

public class ContLineControl
{
	public EditorEdge adjacent;
	public string contLineName;
}
