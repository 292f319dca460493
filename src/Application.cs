/*
 * Connects menu actions and file dialogs to the project. Opening a file reads its whole text,
 * closes the current project, loads the text into it and shows it in the code editor. Saving
 * writes the editor's current text, not the project's. Closing only emits a signal, and new
 * patterns have their marker display requests routed to the graph controller.
 */
using Godot;

public partial class Application : Node
{
    [Export] private FileDialog openDialog;
    [Export] private FileDialog saveDialog;
    [Export] private CodeEdit smCodeEditor;
    [Export] private SMProject SMProject;
    [Export] private GraphController GraphController;
    [Export] private Debugger debugWindow;
    [Signal] public delegate void RequestProjectCloseEventHandler();

    public override void _Ready() { }

    public void OnFileOpenClicked() { openDialog.Popup(); }
    public void OnFileSaveAsClicked() { saveDialog.Popup(); }
    public void OnFileCloseClicked() { EmitSignal(SignalName.RequestProjectClose); }

    public void OnFileDialogFileSelected(string path)
    {
        using var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
        string SMCode = file.GetAsText();
        LoadSMProject(SMCode);
        file.Close();
    }

    public void LoadSMProject(string SMCode)
    {
        SMProject.Close();
        SMProject.Load(SMCode);
        // The editor gets the same code the project loaded, so a later save writes it back
        // unchanged unless edited.
        smCodeEditor.Text = SMCode;
    }

    public void OnNewPatternCreated(Pattern pattern)
    {
        // Each call adds another subscription, so wiring the same pattern twice makes the graph
        // handler run twice per request.
        pattern.PointMarkerDisplayRequested += GraphController.OnPointMarkerDisplayRequested;
    }

    void ValidateSMCode(string SMCode)
    {
        GD.PrintErr("Validation is being called from the wrong place; see SMValidator instead.");
    }

    public void OnSaveDialogFileSelected(string path)
    {
        GD.Print("Saving SMCode to " + path);
        using var file = FileAccess.Open(path, FileAccess.ModeFlags.Write);
        var SMCode = smCodeEditor.Text;
        file.StoreString(SMCode);
        file.Close();
        GD.Print("Done!");
    }

    public void _on_quit_clicked()
    {
        GetTree().Quit();
    }

    public void OnSMProjectCodeDisplayUpdate(string code)
    {
        debugWindow.NewBuffer(code);
    }
}
