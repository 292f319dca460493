/*
 * Drives the whole application through Session.Run, which builds a fresh main scene for each run
 * and feeds it script lines: call, set, press, hold, release, wait, click and show. Most runs
 * begin with Open, so the project is loaded before any later line acts on it. The checks then read
 * node state, the text printed by show, the debug window, or OSC packets caught on a loopback
 * socket. Runs share nothing but the temporary files they write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Godot;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Three patterns: ramp and steps are point patterns and pattern 2 is a block pattern; the
    /// arrangement lists patterns 0 and 1. Each point marker is value,duration,easing, so ramp
    /// holds 0 for 4 beats and then 1 for 2 beats.
    /// </summary>
    private const string Project = "patterns{0:ramp:0,4,l|1,2,h;1:steps:1|0.5;2:loop:block:0,8,4} arrangements{0,1} bpm{120}";

    /// <summary>
    /// The trailing newline lets further script lines be appended straight after the open call.
    /// </summary>
    private static string Open(string smCode = Project) => "call Application OnFileDialogFileSelected " + Session.ProjectFile(smCode) + "\n";

    private static Reader Reader(Application app) => app.Get<Reader>("Editors/Reader");
    private static string DebugWindow(Application app) => app.Get<Debugger>("Editors/Debugger").Text;
    private static PatternPlayer[] Players(Application app) => Reader(app).GetChildren().OfType<PatternPlayer>().ToArray();
    /// <summary>
    /// The graph's handles, one for each point of the selected pattern.
    /// </summary>
    private static PointMarkerHandle[] Handles(Application app) => app.Get<GraphController>("GraphController").handles.ToArray();

    [Fact]
    public void OpenListsPatternsTempoAndText()
    {
        var (app, output) = Session.Run(Open() + "show");
        // show prints each node with its properties, and the pattern list renders its items as
        // index: name.
        Assert.Contains("PatternList (PatternList) Items: [0: ramp, 1: steps, 2: loop]", output);
        Assert.Equal("Project BPM: 120", app.Get<BpmLabel>("BpmLabel").Text);
        Assert.Equal(Project, app.Get<SMCodeEditor>("Editors/Code").Text);

        (app, _) = Session.Run(Open("patterns{0:a:1}"));
        // A project without a bpm section shows -1.
        Assert.Equal("Project BPM: -1", app.Get<BpmLabel>("BpmLabel").Text);
    }

    [Fact]
    public void SaveAsWritesTheEditorsText()
    {
        string path = Path.GetTempFileName();
        // The editor text is replaced after opening, so the saved file proves that Save As writes
        // the editor's text rather than the loaded file.
        Session.Run(Open() + "set Application/Editors/Code patterns{0:edited:1}\ncall Application OnSaveDialogFileSelected " + path);
        Assert.Equal("patterns{0:edited:1}", File.ReadAllText(path));
    }

    [Fact]
    public void CloseClearsPatternsAndStopsPlayback()
    {
        // The wait lets frames run after the close before show prints, so the removal of players
        // is what gets checked.
        var (app, output) = Session.Run(Open() + "set Application/Editors/Reader/PatternID 0\ncall Application/Editors/Reader OnPlayButtonClicked\ncall Application OnFileCloseClicked\nwait 0.05\nshow");
        Assert.Contains("PatternList (PatternList) Items: []", output);
        Assert.Equal(0, app.GetNode("SMProject/Patterns").GetChildCount());
        Assert.Empty(Players(app));
        Assert.False(Reader(app).isPlaying);
    }

    [Theory]
    [InlineData("call Application/Editors/Code OnEditValidateClicked")]
    [InlineData("press validate_project")]
    public void ValidateReportsInTheDebugWindow(string validate)
    {
        // The button handler and the validate_project action must both report; the wait lets
        // frames pass before the window is read.
        var (app, _) = Session.Run(Open() + validate + "\nwait 0.05");
        Assert.Contains("SMCode is valid!", DebugWindow(app));

        (app, _) = Session.Run(Open("patterns{0:a:1|x}") + validate + "\nwait 0.05");
        Assert.Contains("Invalid float/expression", DebugWindow(app));
    }

    [Fact]
    public void ReloadListsTheEditorsPatterns()
    {
        // reload_project reads the edited editor text, not the file that was opened.
        var (_, output) = Session.Run(Open() + "set Application/Editors/Code patterns{0:new:1;1:other:2}\npress reload_project\nwait 0.05\nshow");
        Assert.Contains("PatternList (PatternList) Items: [0: new, 1: other]", output);
    }

    [Fact]
    public void SelectingAPointPatternDrawsItsHandles()
    {
        // Zoom X is 80 pixels per beat, so ramp's second point sits 4 beats past x 5, at 325;
        // values 0 and 1 map to y 420 and 20.
        var (app, output) = Session.Run(Open() + "call Application/SMProject _on_pattern_list_item_selected 0\nshow");
        Assert.Equal(new[] { new Vector2(5, 420), new Vector2(325, 20) }, Handles(app).Select(h => h.Position));
        Assert.Contains("GraphController (GraphController) Lines: (5, 420)-(325, 20)\n", output);
        Assert.Contains("Debugger (Debugger) Text: \"0:ramp:point:0,4,l|1,2,h\"", output);

        (app, output) = Session.Run(Open() + "call Application/SMProject _on_pattern_list_item_selected 2");
        Assert.Empty(Handles(app));
        Assert.Contains("Graph display requested for unsupported pattern", output);
    }

    [Fact]
    public void ScrollZoomAndResetMoveTheGraph()
    {
        string select = Open() + "call Application/SMProject _on_pattern_list_item_selected 0\n";
        // One scroll_up moves every handle down 45 pixels.
        var (app, _) = Session.Run(select + "press scroll_up");
        Assert.Equal(new[] { 465f, 65f }, Handles(app).Select(h => h.Position.Y));

        (app, _) = Session.Run(select + "hold alt_key\npress scroll_up\nrelease alt_key");
        // With alt held, scrolling zooms X by 1.3 instead: 80 becomes 104.
        Assert.Equal(80 * 1.3f, app.Get<GraphController>("GraphController").ZoomFactor.X);

        (app, _) = Session.Run(select + "press scroll_up\npress reset_offset");
        // reset_offset undoes the scroll and restores y 420 and 20.
        Assert.Equal(new[] { 420f, 20f }, Handles(app).Select(h => h.Position.Y));
    }

    [Fact]
    public void ClickingAHandleShowsItsMarker()
    {
        // 325,20 is the second handle, so its marker code is what the debug window shows.
        var (app, _) = Session.Run(Open() + "call Application/SMProject _on_pattern_list_item_selected 0\nwait 0.05\nclick 325 20");
        Assert.Equal("1,2,h\n", DebugWindow(app));
    }

    [Fact]
    public void QuitEndsTheFrames()
    {
        // Quit ends the run, so the following set line is never applied and the box stays empty.
        var (app, _) = Session.Run("call Application _on_quit_clicked\nset Application/Editors/Reader/PatternID 5");
        Assert.Equal("", app.Get<LineEdit>("Editors/Reader/PatternID").Text);
    }

    [Fact]
    public void PlayingAPatternSendsItsValues()
    {
        UdpClient receiver = null;
        // The receiver is bound in setUp, before the scene enters the tree, so GodOSCClient sends
        // to its port from the first frame; 0.2 seconds yields several packets.
        var (app, _) = Session.Run(Open() + "set Application/Editors/Reader/PatternID 0\ncall Application/Editors/Reader OnPlayButtonClicked\nwait 0.2", a => receiver = Session.Receiver(a));
        PatternPlayer player = Assert.Single(Players(app));
        Assert.Equal("ramp", player.GetNode<Label>("Name").Text);
        var values = new List<float>();
        // Drains every queued packet; each carries /syncmap/ followed by the pattern name and one
        // float.
        using (receiver)
            while (receiver.Available > 0)
            {
                var (address, value) = Session.Receive(receiver);
                Assert.Equal("/syncmap/ramp", address);
                values.Add((float)value);
            }
        Pattern ramp = app.GetNode("SMProject/Patterns").GetChild<Pattern>(0);
        // The last packet must equal the ramp sampled at the Reader's beat, wrapped by the pattern
        // length, and more than one distinct value shows that playback advanced.
        Assert.Equal(ramp.SampleValue(Reader(app).beatTime % ramp.GetLength(), out _), values.Last());
        Assert.True(values.Distinct().Count() > 1);

        // A non-numeric ID is refused before any player is created.
        var (refused, output) = Session.Run(Open() + "set Application/Editors/Reader/PatternID x\ncall Application/Editors/Reader OnPlayButtonClicked");
        Assert.Contains("No valid pattern ID entered.", output);
        Assert.Empty(Players(refused));

        // A player outside a Reader runs on its own clock; one with no pattern yet waits on the fallback ramp.
        PatternPlayer Player() => GD.Load<PackedScene>("res://PatternPlayer.tscn").Instantiate<PatternPlayer>();
        (_, output) = Session.Run("wait 0.1\nshow", a => { a.AddChild(Player()); Reader(a).AddChild(Player()); });
        // One player is added straight under the app and one under the Reader without a pattern;
        // neither may throw, and the value indicator still draws.
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("ValueIndicator (LineDrawer) Lines:", output);
    }

    private static string PlayArrangement()
    {
        // A blank placeholder sound, beside the executable where Reader.OnProjectLoad looks for it.
        File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "beat.wav"), new byte[44]);
        // Appending an audio section makes the loaded project name that file.
        return Open(Project + " audio{beat.wav}") + "call Application/Editors/Reader OnPlayArrangementButtonClicked\n";
    }

    [Fact]
    public void PlayingTheArrangementStartsItsPatternsAndAudio()
    {
        var (app, _) = Session.Run(PlayArrangement() + "wait 0.05");
        // Only arrangement entries 0 and 1 get players, in that order.
        Assert.Equal(new[] { "ramp", "steps" }, Players(app).Select(p => p.GetNode<Label>("Name").Text));
        Assert.True(app.Get<AudioStreamPlayer>("Audio").Playing);
    }

    [Fact]
    public void StopRemovesThePlayersAndStopsTheAudio()
    {
        var (app, _) = Session.Run(PlayArrangement() + "call Application/Editors/Reader OnStopButtonClicked\nwait 0.05");
        Assert.Empty(Players(app));
        Assert.False(app.Get<AudioStreamPlayer>("Audio").Playing);
    }

    [Fact]
    public void OscTesterSendsAFloatOrAString()
    {
        UdpClient receiver = null;
        string send = "call Application/Editors/OscTester SendMessageFromBoxes\n";
        // Box text that reads as a number is sent with a float tag; any other text is sent as a
        // string.
        Session.Run("set Application/Editors/OscTester/Address /test/a\nset Application/Editors/OscTester/Message 0.25\n" + send
            + "set Application/Editors/OscTester/Message hello\n" + send, a => receiver = Session.Receiver(a));
        using (receiver)
        {
            // Packets are read in send order, one argument each.
            Assert.Equal(("/test/a", (object)0.25f), Session.Receive(receiver));
            Assert.Equal(("/test/a", (object)"hello"), Session.Receive(receiver));
        }
    }

    [Theory]
    [InlineData("pattern", "0:a:1|2", "Pattern is valid!")]
    [InlineData("pattern", "0:a:1|x", "Pattern is not valid :(")]
    [InlineData("pointMarker", "1,2,l", "PointMarker is valid!")]
    [InlineData("blockMarker", "0,4,2", "BlockMarker is valid!")]
    [InlineData("smProject", "patterns{0:a:1}", "SMProject is valid!")]
    public void DevToolsValidatesItsTextBox(string type, string text, string result)
    {
        // DevTools is enabled in setUp before the tree runs; the type argument chooses which
        // validator handles the box text.
        var (app, _) = Session.Run("set Application/Editors/DevTools/SMCBox " + text + "\ncall Application/Editors/DevTools Validate " + type + "\nwait 0.05",
            a => a.Get<DevTools>("Editors/DevTools").enabled = true);
        Assert.Contains(result + "\n", DebugWindow(app));
    }
}
