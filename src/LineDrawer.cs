/*
 * Draws horizontal bars from the node origin at 400 pixels per unit: a thin white progress line,
 * and a thick value bar, coral when positive and sky blue when negative.
 */
using Godot;

public partial class LineDrawer : Node2D
{
	private float _valToDraw = 0;
	private float _timeToDraw = 0;
	
	public void DrawProgressLine(float len)
	{
		len *= 400.0f;
		_timeToDraw = len;
		QueueRedraw();
	}

	public void DrawValueLine(float val)
	{
		val *= 400.0f;
		_valToDraw = val;
		QueueRedraw();
	}
	
	public override void _Draw()
	{
		base._Draw();
		
		if (_timeToDraw != 0)
		{
			DrawLine(Vector2.Zero, new Vector2(_timeToDraw, 0), Colors.White, 2);
			_valToDraw = 0;
		}
		
		if (_valToDraw != 0)
		{
			if (_valToDraw > 0)
			{
				DrawLine(Vector2.Zero, new Vector2(_valToDraw, 0), Colors.Coral, 12);
			}
			else
			{
				DrawLine(Vector2.Zero, new Vector2(-_valToDraw, 0), Colors.SkyBlue, 12);
			}
		}
		
		// Clearing here means each value bar lasts only one redraw.
		_valToDraw = 0;
	}
}
