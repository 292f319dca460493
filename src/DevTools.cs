/*
 * Runs one of four validator checks on the text of a child code box and reports the verdict
 * through the AddToDebugBuffer signal. Validate stores a verdict line, and _Process re-emits that
 * stored line every frame while enabled, so listeners get it again and again until the next
 * validation replaces it.
 */
using Godot;

public partial class DevTools : Control
{
    public enum ValidationType { pointMarker, blockMarker, pattern, smProject }
    [Signal] public delegate void AddToDebugBufferEventHandler(string message);
    /// <summary>
    /// Holds the last verdict. It is empty until the first Validate, so before then each frame
    /// emits just a newline.
    /// </summary>
    private string _debugText = "";
    private CodeEdit textBox;
    public SMValidator validator;
    /// <summary>
    /// Must be true before _Ready runs, because _Ready is the only place that looks up the textBox
    /// and validator that Validate uses.
    /// </summary>
    public bool enabled = false;

    public override void _Ready()
    {
        if (!enabled) return;
        textBox = GetNode<CodeEdit>("SMCBox");
        validator = GetTree().Root.GetNode<SMValidator>("Application/SMValidator");
    }

    public override void _Process(double delta)
    {
        if (!enabled) return;
        DebugMessage(_debugText);
    }
    public void DebugMessage(string message)
    {
        // Appends a newline so that each emitted message ends a line in the buffer.
        EmitSignal(SignalName.AddToDebugBuffer, message + "\n");
    }
    public void Validate(ValidationType action)
    {
        if (!enabled) return;
        string text = textBox.Text;
        // Clearing first leaves only this run's validator messages, and the shared flag starts true,
        // as ValidateSMProject sets it before its checks.
        validator.ResetDebugOutput();
        validator.isValid = true;
        // Each case maps the validator's boolean result to a fixed verdict string.
        switch (action)
        {
            case ValidationType.pointMarker:
                if (validator.ValidatePointMarker(text)) _debugText = "PointMarker is valid!";
                else _debugText = "PointMarker is not valid :(";
                break;
            case ValidationType.blockMarker:
                if (validator.ValidateBlockMarker(text)) _debugText = "BlockMarker is valid!";
                else _debugText = "BlockMarker is not valid :(";
                break;
            case ValidationType.pattern:
                if (validator.ValidatePattern(text)) _debugText = "Pattern is valid!";
                else _debugText = "Pattern is not valid :(";
                break;
            case ValidationType.smProject:
                if (validator.ValidateSMProject(text)) _debugText = "SMProject is valid!";
                else _debugText = "SMProject is not valid :(";
                break;
            default:
                GD.PrintErr("Error: Unknown validation type.");
                break;
        }
    }
}
