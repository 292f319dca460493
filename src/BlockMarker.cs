/*
 * A marker that plays back a stored pattern, reading the pattern's index, duration and loop length
 * from comma-separated code.
 */
using System;
using Godot;

public partial class BlockMarker : Marker
{
    int _patternID;
    Pattern _refPattern;
    float _loopDuration;
    float _patternReadPos;

    public BlockMarker(string SMCode, Node patternList) : base(SMCode)
    {
        // Needs at least three fields: an integer pattern index, then duration and loop duration,
        // both passed through _Evaluate.
        string[] splitValues = SMCode.Split(',');
        _patternID = Int32.Parse(splitValues[0]);
        _duration = _Evaluate(splitValues[1]);
        _loopDuration = _Evaluate(splitValues[2]);
        // Pattern rendering is async, so the reference needs to be passed manually.
        _refPattern = patternList.GetChild<Pattern>(_patternID);
    }

    public override void _Ready()
    {

    }

    public override float InterpolateAt(float interpolationPoint, Marker nextMarker)
    {
        // With point 7, duration 5 and loop 2, 7 % 5 = 2 and 2 % 2 = 0, so the pattern is sampled
        // at 0.
        float offset = (interpolationPoint % _duration) % _loopDuration;
        return _refPattern.SampleValue(offset, out _patternReadPos);
    }
}
