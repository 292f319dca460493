using Godot;
using System;
using System.Collections.Generic;

public partial class GraphController : Node2D
{
	[Signal]
	public delegate void AddToDebugBufferEventHandler(string message);

	// Scrolling Values
	public Vector2 ZoomFactor = new Vector2(80, -400);
	/// <summary>
	/// These start values must match the ones in ResetOffset, or resetting will not return to the
	/// opening view.
	/// </summary>
	public Vector2 Offset = new Vector2(5, 420);
	public float ScrollAmount = 45;
	public float ZoomScaleFactor = 1.3f;

	public List<PointMarkerHandle> handles = new List<PointMarkerHandle>();

	public override void _Ready()
	{
		RemoveAllChildren();
	}

	//This function is called when the user clicks on a different pattern in the pattern list
	public void OnPatternListSelectionUpdated(int index)
	{
	}

	//This function is called when the InitializeDisplay signal is received from a new point marker list.
	//It initializes a PointMarkerHandle using the PointMarker data and adds it to the Canvas
	public void OnPointMarkerDisplayRequested(int sequencePos, PointMarker marker)
	{
		PointMarkerHandle newHandle;
		//Check if it is the origin
		if (sequencePos == 0)
		{
			GD.Print("Creating independent handle...");
			newHandle = new PointMarkerHandle(marker);
		}
		else
		{
			GD.Print("Creating chained handle...");
			//Create a chained handle which stores a reference to the previous
			// PointMarkerHandle in the Marker sequence
			newHandle = new PointMarkerHandle(marker, (PointMarkerHandle)GetChild(-1));
		}
		AddChild(newHandle);
		handles.Add(newHandle);
		newHandle.Position = new Vector2(newHandle.GetXCoordinates(), newHandle.GetYCoordinates());
	}

	//This function is called when the user requests the graph area to be cleared in preparation for the next PointMarker list.
	public void OnGraphClearRequest()
	{
		GD.Print("Clearing graph.");
		RemoveAllChildren();
	}

	public override void _Process(double delta)
	{
		// JustReleased is also checked because a wheel step can be pressed and released within a
		// single frame.
		if (Input.IsActionPressed("scroll_up") || Input.IsActionJustReleased("scroll_up"))
		{
			if (Input.IsActionPressed("alt_key"))
			{
				//Zoom
				ZoomFactor.X *= ZoomScaleFactor;

				//OffsetScroll to keep the new zoom centered
				OffsetScroll(ZoomScaleFactor, 0);
			}
			else if (Input.IsActionPressed("shift_key"))
			{
				ZoomFactor.Y *= ZoomScaleFactor;
			}
			else
			{
				Offset.Y += ScrollAmount;
			}
			UpdateHandlePositions();
		}
		else if (Input.IsActionPressed("scroll_down") || Input.IsActionJustReleased("scroll_down"))
		{
			if (Input.IsActionPressed("alt_key"))
			{
				ZoomFactor.X /= ZoomScaleFactor;

				//OffsetScroll to keep the new zoom centered
				OffsetScroll(1 / ZoomScaleFactor, 0);
			}
			else if (Input.IsActionPressed("shift_key"))
			{
				ZoomFactor.Y /= ZoomScaleFactor;
			}
			else
			{
				Offset.Y -= ScrollAmount;
			}
			UpdateHandlePositions();
		}
		else if (Input.IsActionPressed("scroll_left") || Input.IsActionJustReleased("scroll_left"))
		{
			Offset.X += ScrollAmount;
			UpdateHandlePositions();
		}
		else if (Input.IsActionPressed("scroll_right") || Input.IsActionJustReleased("scroll_right"))
		{
			Offset.X -= ScrollAmount;
			UpdateHandlePositions();
		}
		else if (Input.IsActionPressed("reset_offset"))
		{
			ResetOffset();
		}
		// This redraws every frame, so the connecting lines follow handles that have been dragged.
		QueueRedraw();
	}

	//Corrects for the scroll offset behavior caused by zooming the graph.
	//Godot's zooming implementation keeps the origin fixed instead of having the zoom operate from the center of
	//the visible screen.
	private void OffsetScroll(float xMagnitude, float yMagnitude)
	{
		float xDist = GetViewport().GetMousePosition().X - Offset.X;
		// Offset.X is the screen x of the graph origin, so the cursor stays over the same graph
		// point only if that distance scales by the zoom ratio. Example: cursor 100 px right of
		// the origin, ratio 1.3, gives xDelta = 130 - 100 = 30, and the origin moves 30 px left.
		float xDelta = (xDist * xMagnitude) - (xDist);
		Offset.X -= xDelta;
	}

	private void ResetOffset()
	{
		ZoomFactor = new Vector2(80, -400);
		Offset = new Vector2(5, 420);
		UpdateHandlePositions();
	}

	public override void _Draw()
	{
		// Stopping at Count - 1 gives each handle a successor, and each segment takes its style
		// from the earlier handle.
		for (int i = 0; i < handles.Count - 1; i++)
		{
			//If the last handle doesn't have a successor, do not draw lines from it to anywhere
		   DrawInterpolationLine(handles[i], handles[i + 1], handles[i].GetInterpolation(), 2.0f);
		}
	}

	public void DebugMessage(String message)
	{
		EmitSignal(SignalName.AddToDebugBuffer, message + "\n");
	}

	private void DrawInterpolationLine(PointMarkerHandle firstHandle, PointMarkerHandle secondHandle, String interpolationType, float thickness)
	{
		switch (interpolationType)
		{
			case "l":
				DrawLine(firstHandle.Position, secondHandle.Position, Color.FromHtml("323232"), thickness);
				break;
			case "h":
				// The step first runs flat at the earlier handle's height and then vertically to
				// the later handle.
				Vector2 break1 = new Vector2(secondHandle.Position.X, firstHandle.Position.Y);
				DrawLine(firstHandle.Position, break1, Color.FromHtml("323232"), thickness);
				DrawLine(secondHandle.Position, break1, Color.FromHtml("323232"), thickness);
				break;
			default:
				// Any unrecognised interpolation code is drawn in a separate colour so it stands
				// out.
				DrawLine(firstHandle.Position, secondHandle.Position, Color.FromHtml("890000"), thickness);
				break;
		}
	}

	// Free and detach every child node, then forget all handles
	private void RemoveAllChildren()
	{
		foreach (Node child in GetChildren())
		{
			child.QueueFree();
			// Detaching at once keeps a later GetChild(-1) from returning a node that is only
			// queued for freeing.
			RemoveChild(child);
		}
		handles.Clear();
	}

	public void UpdateHandlePositions()
	{
		// Every child is cast to PointMarkerHandle, so any other child type would make this loop
		// throw.
		foreach (PointMarkerHandle child in GetChildren())
		{
			child.UpdatePosition();
		}
	}
}
