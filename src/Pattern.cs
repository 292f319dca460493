using System;
using System.Collections.Generic;
using Godot;

public partial class Pattern : Node
{

	private const string defaultPatternType = "point";
	private int _id;
	private string _name;
	private string _type;
	private string _markersCode;
	private float _patternDuration;
	private float _length;

	public List<Marker> markers;
	public List<float> markerLengths;
	
	//A pattern can be created by adding its data and calling _Ready on itself.
	public Pattern() { }

	
	//A pattern can be created with valid Sequence Maker Code.
	public Pattern(string SMCode) {
    	// The code is split on ':' so a name or markers code holding ':' changes the field count
    	// and falls into the error branch.
    	string[] headerArray = SMCode.Split(":");

    	// Three fields mean id:name:markers with the point type assumed; four fields add the type
    	// before the markers.
    	switch (headerArray.Length) {
        	case 3:
            	_id = int.Parse(headerArray[0]);
           		_name = headerArray[1];
            	_type = defaultPatternType;
            	_markersCode = headerArray[2];
            	break;
        	case 4:
            	_id = int.Parse(headerArray[0]);
           		_name = headerArray[1];
           		_type = headerArray[2];
            	_markersCode = headerArray[3];
            	break;
        	default:
            	GD.PrintErr("Error: invalid pattern syntax. " + headerArray.Length + " header(s) given; expected 3 or 4.");
				int i = 0;

				try {
					GD.Print(headerArray[i]);	//An invalid pattern with a header length of 0 will skip any header assignments and this line.
					i += 1;
				} catch(IndexOutOfRangeException) {	//If the header length is 0, exit without assigning values:
					return;
				}

				//Fill the pattern with invalid values:
				_id = -1;
				_name = "error";
				_type = "error";
				_markersCode = "error";
				break;
    	}

	}

	public override void _Ready() {
    	markers = new List<Marker>();
    	markerLengths = new List<float>();

    	// Markers are separated by '|', so "1|2" yields two markers of one parse each.
    	string[] localMarkersArray = _markersCode.Split("|");
    	for (int marker = 0; marker < localMarkersArray.Length; marker += 1) {
        	switch (_type) {
            	case defaultPatternType:
                	PointMarker newPointMarker = new(localMarkersArray[marker]);
                	AddChild(newPointMarker);
                	markers.Add(newPointMarker);
					
					// markerLengths is kept index-aligned with markers so that SampleValue can
					// walk both lists together.
					markerLengths.Add(newPointMarker.GetDuration());
					_patternDuration += newPointMarker.GetDuration();
                	break;
            	case "block":
                	BlockMarker newBlockMarker = new(localMarkersArray[marker], GetParent());
                	AddChild(newBlockMarker);
                	markers.Add(newBlockMarker);

					markerLengths.Add(newBlockMarker.GetDuration());
					_patternDuration += newBlockMarker.GetDuration();
                	break;
            	default:
                	GD.PrintErr("Error: Invalid marker type: " + _type);
                	break; //This marker is skipped if the type given is invalid.
        	}
    	}

		CalculateLength();
		EmitSignal(SignalName.NewPatternCreated, this);
	}

	/// <summary>
	/// readPos is readAt as a fraction of the whole pattern length, e.g. 3 of 6 gives 0.5.
	/// </summary>
	public float SampleValue(float readAt, out float readPos) {
		readPos = readAt / _length;
		
		float rawMarkerSum = 0.0f;
		int index = 0;
		// Durations are summed until the sum reaches readAt, e.g. lengths 2,2,2 at readAt 3 stop
		// at index 2 with a sum of 4.
		while (rawMarkerSum < readAt) {
			if (index >= markerLengths.Count) {
				return 0.0f; //Area not traversed by any markers
			}
			rawMarkerSum += markerLengths[index];
			index += 1;
		}
		index -= 1; //Correct overshoot in index
		// With readAt at 0 or below the loop never runs, so the point is taken from the start of the
		// first marker, whose end is its own length.
		if (index < 0) { index = 0; rawMarkerSum = markerLengths[0]; }

		// Subtracting the current marker's length gives its start, so with 2,2,2 at readAt 3 the
		// offset into marker 1 is 1.
		rawMarkerSum -= markerLengths[index];
		float interpolationPoint = readAt - rawMarkerSum;

		// The last marker needs a successor to interpolate toward, so a zero-valued marker is
		// appended; that marker is never added as a child.
		if (index == markers.Count - 1) {
			markers.Add(new("0"));
		}

		return markers[index].InterpolateAt(interpolationPoint, markers[index + 1]);
	}

	//Getters
	public int getID() { return _id; }
	public string getName() { return _name; }

	public float GetLength() { return _length; }
	private void CalculateLength() {
		float runningDurationSum = 0;

		// The length comes from child markers only, so the appended trailing marker is not
		// counted.
		foreach(Marker i in GetChildren()) {
			runningDurationSum += i.GetDuration();
		}

		_length = runningDurationSum;
	}

	public string getDisplayName() { //Used in list display
		return _id + ": " + _name;
	}

	public string getSMCode() {
		return _id + ":" + _name + ":" + _type + ":" + _markersCode;
	}

	[Signal] public delegate void NewPatternCreatedEventHandler(Pattern pattern);

	[Signal] public delegate void PointMarkerDisplayRequestedEventHandler(int sequencePos, PointMarker marker);
	public void ShowPatternInGraph() {
		if (_type == defaultPatternType) {
			// Every child is cast to PointMarker, so graph display is limited to point patterns.
			foreach (PointMarker marker in GetChildren()) {
				EmitSignal(SignalName.PointMarkerDisplayRequested, marker.GetIndex(), marker);
			}
		} else {
			GD.PrintErr("Error: Graph display requested for unsupported pattern");
		}
	}
}
