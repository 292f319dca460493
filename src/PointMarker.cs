using Godot;
using System;

//Pattern Markers are nodes that define sequences. They are children of a Pattern in the editor.
public partial class PointMarker : Marker
{
	private float _value;

	private string _interpolation = "h"; //Options: [h]old, [l]inear, [s]inusoidal.

	public PointMarker(string SMCode) : base(SMCode) { //base sets _duration.
		string[] localPropertiesArray = SMCode.Split(',');
		_value = _Evaluate(localPropertiesArray[0]);

		// Duration and interpolation are optional fields, so a bare value keeps the base duration
		// and hold easing.
		if (localPropertiesArray.Length > 1) {
			_duration = _Evaluate(localPropertiesArray[1]);
		}
		if (localPropertiesArray.Length > 2) {
			_interpolation = localPropertiesArray[2].ToLower(); //The validator takes the letter in either case.
		}
	}

	//Marker overrides
	public override void _Ready(){
		return;
	}

	public override float InterpolateAt(float interpolationPoint, Marker nextMarker) {
		switch (_interpolation) {
			case "l":
				// The offset is normalised to 0..1 of this marker's duration before easing.
				interpolationPoint /= _duration;
				return Mathf.Lerp(_value, nextMarker.GetValue(), interpolationPoint);
			case "s":
				interpolationPoint /= _duration;
				// A half cosine eases from 0 at the start to 1 at the end, e.g. 0.5 maps to 0.5.
				float abstractValue = (-0.5f * Mathf.Cos(Mathf.Pi * interpolationPoint)) + 0.5f;
				return Mathf.Lerp(_value, nextMarker.GetValue(), abstractValue);
			default: //"h" (nearest-neighbor): hold value
				return _value;
		}
	}

	//Getters
	public override float GetValue() { return _value; }
	public string GetInterpolation() { return _interpolation; }

	[Signal] public delegate void ShowPointMarkerEventHandler();
}
