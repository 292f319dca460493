/*
 * Plays a pattern against a beat clock, then shows and sends its current value each frame. _Ready
 * finds the child indicators and uses the parent Reader as the clock; without one, an internal
 * clock loops over 4 beats. Each _Process picks a time, samples the pattern or a fallback ramp,
 * updates the lines and sends the value by OSC. SetPattern uses the label and message made in
 * _Ready, so it needs _Ready to have run.
 */
using Godot;

public partial class PatternPlayer : Control
{
	public Pattern pattern;
	public Reader reader;

	private float _playerTime;
	private float _normalisedPlayerTime;
	private float _granularPlayerTime;
	private float _playerValue;
	private bool _reading;

	private bool _useFallbackTiming;
	private bool _useFallbackPattern;

	private Label _nameLabel;
	private LineDrawer _progressIndicator;
	private LineDrawer _progressIndicatorGranular;
	private LineDrawer _valueIndicator;

	private GodOSCMessage _oscMessage;
	
	public PatternPlayer()
	{
		_useFallbackPattern = true;
	}
	
	private bool CheckForReader()
	{
		reader = GetParent() as Reader;
		if (reader == null)
		{
			GD.PushWarning("Warning: PatternPlayer is not the child of a Reader object. Using fallback timing.");
			return false;
		}
		
		return true;
	}

	public void SetPattern(Pattern p)
	{
		pattern = p;
		_useFallbackPattern = false;
		_nameLabel.Text = pattern.getName();
		_oscMessage.oscAddress = "/syncmap/" + pattern.getName();
	}
	
	public override void _Ready()
	{
		_nameLabel = GetNode<Label>("Name");
		_progressIndicator = GetNode<LineDrawer>("ProgressIndicator");
		_progressIndicatorGranular = GetNode<LineDrawer>("GranularProgressIndicator");
		_valueIndicator = GetNode<LineDrawer>("ValueIndicator");
		
		_useFallbackTiming = !CheckForReader();
		
		if (_useFallbackTiming)
			_playerTime = 0.0f;
		else
			_playerTime = reader.beatTime;
		
		if (_useFallbackPattern) 
			_nameLabel.Text = "Fallback pattern";
		else
		{
			pattern.getName();
			_nameLabel.Text = "something";
		}

		// In fallback timing there is no reader and so no client, so the message stays disabled.
		_oscMessage = new GodOSCMessage(reader?.oscClient) { enabled = !_useFallbackTiming };
	}

	public override void _Process(double delta)
	{
		if (_useFallbackTiming)
		{
			// Run an internal clock
			_playerTime += 0.01f;
			// Adds 0.01 per frame regardless of delta, then wraps; e.g. 3.995 becomes 0.005.
			_playerTime %= 4;
		}
		else
		{
			// Reader beat time is wrapped to the pattern length, so sampling always gets a
			// position inside the pattern; the fallback pattern takes it as it is.
			_playerTime = _useFallbackPattern ? reader.beatTime : reader.beatTime%pattern.GetLength();
		}
		
		if (_useFallbackPattern)
		{
			// Ramps from 0 to 1 each beat; e.g. time 2.25 gives 0.25.
			_playerValue = Mathf.Abs(_playerTime % 1);
		}
		else
		{
			string msg = "";
			foreach (float v in pattern.markerLengths)
			{
				msg += v.ToString() + " ";
			}
			
			reader?.DebugMessage(msg);
			
			_playerValue = pattern.SampleValue(_playerTime, out _normalisedPlayerTime);
		}
		
		// With the fallback pattern, _normalisedPlayerTime is never set and stays 0, which
		// LineDrawer skips drawing.
		_progressIndicator.DrawProgressLine(_normalisedPlayerTime);
		_valueIndicator.DrawValueLine(_playerValue);
		_oscMessage.SendFloatMessage(_playerValue);
	}
	
}
