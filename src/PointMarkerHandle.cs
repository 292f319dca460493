/*
 * Draws a diamond handle for a PointMarker, placed at the marker's start offset horizontally and
 * its value vertically. The constructors copy the value, interpolation and marker, and may chain
 * after a previous handle. UpdatePosition moves the node and needs graphController, which _Ready
 * sets. Each frame, hovering thickens the outline, and a left click sends the marker's SM code to
 * the controller's debug output.
 */
using Godot;

public partial class PointMarkerHandle : GraphObject
{
	private float _value;
	private float handleThickness = 6;
	private string _interpolationType = "h";

	public PointMarkerHandle()
	{
		_value = 0;
	}

	public PointMarkerHandle(PointMarker marker) : base(marker.GetDuration())
	{
		_value = marker.GetValue();
		_interpolationType = marker.GetInterpolation();
		_representedMarker = marker;
	
	}
	public PointMarkerHandle(PointMarker marker, PointMarkerHandle previousHandle): base(marker.GetDuration(), previousHandle)
	{
		_value = marker.GetValue();
		_interpolationType = marker.GetInterpolation();
		_representedMarker = marker;

	}

	public float GetYCoordinates()
	{
		// Value 2, zoom Y 10 and offset Y 5 give 25.
		return _value * graphController.ZoomFactor.Y + graphController.Offset.Y;
	}

	public string GetInterpolation()
	{
		return _interpolationType;
	}

	public override void _Process(double delta)
	{		
		// The starting thickness of 6 lasts only until the first frame.
		if(MouseOver())
		{
			handleThickness = 3;
		}
		else 
		{
			handleThickness = 1.5f;
		}
		if(ClickedOn())
		{
			graphController.DebugMessage(_representedMarker.GetSMCode());
		}
		// The handle is redrawn every frame so that thickness changes show.
		QueueRedraw();
	}

	public override void _Draw()
	{
		DrawHandle(5, handleThickness);
		base._Draw();
	}

	public void DrawHandle(float size, float thickness)
	{
		// A size of 5 puts the corners 5 pixels from the node's origin, making a diamond centred
		// on Position.
		Vector2 top = new Vector2(0, -size);
		Vector2 right = new Vector2(size, 0);
		Vector2 lower = new Vector2(0, size);
		Vector2 left = new Vector2(-size, 0);
		DrawLine(top, right, Color.FromHtml("5e868c"), thickness);
		DrawLine(right, lower, Color.FromHtml("5e868c"), thickness);
		DrawLine(left, top, Color.FromHtml("5e868c"), thickness);
		DrawLine(lower, left, Color.FromHtml("5e868c"), thickness);
	}
    public void UpdatePosition()
    {
        Position = new Vector2(GetXCoordinates(), GetYCoordinates());
    }
}
