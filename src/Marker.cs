using Godot;
using System;
using System.Data;
using System.Globalization;

//Markers are the steps of a pattern. PointMarker and BlockMarker build on this base.
public partial class Marker : Node
{
	private string _smCode;

	protected float _duration;

	public Marker(string SMCode) {
		_smCode = SMCode;
		_duration = 1; //A bare point marker such as "1" lasts one beat.
	}

	// Evaluates the expressions that SMValidator.ValidateFloatExpression accepts, e.g. "1/4" or "2*0.5".
	protected float _Evaluate(string expression) {
		return Convert.ToSingle(new DataTable().Compute(expression, null), CultureInfo.InvariantCulture);
	}

	//A plain marker holds the value its code gives.
	public virtual float GetValue() { return _Evaluate(_smCode); }

	public virtual float InterpolateAt(float interpolationPoint, Marker nextMarker) {
		return GetValue();
	}

	//Getters
	public float GetDuration() { return _duration; }
	public string GetSMCode() { return _smCode; }
}
