/*
 * Lets the user validate or reload the project text in this editor, either by input actions polled
 * each frame or by two click handlers that do the same work.
 */
using Godot;

public partial class SMCodeEditor : CodeEdit
{
    [Signal] public delegate void ProjectReloadEventHandler(string newProject);
    [Export] public SMValidator validator;
    public override void _Ready()
    {   
    }
    public override void _Process(double delta)
    {
        if (Input.IsActionJustPressed("validate_project"))
        {
            validator.ResetDebugOutput();
            // The boolean result is dropped, and resetting first means the validator's output
            // holds only this run.
            validator.ValidateSMProject(Text);
        }
        if (Input.IsActionJustPressed("reload_project"))
        {
            EmitSignal(SignalName.ProjectReload, Text);
        }
    }

    public void OnEditValidateClicked()
    {
        validator.ResetDebugOutput();
        validator.ValidateSMProject(Text);
    }
    public void OnEditRefreshClicked()
    {
        EmitSignal(SignalName.ProjectReload, Text);
    }
}
