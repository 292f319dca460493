// The start. It does the host's part: builds the main scene and PatternPlayer.tscn as Godot would
// load them, sets the exported values, connects the signals and runs the SceneTree on the typed
// lines of standard input.
using System;
using Godot;

public static class Program
{
    /// <summary>
    /// Main does not return until a quit line, a call to Quit or the end of standard input, because
    /// every frame and every typed line is handled inside Run.
    /// </summary>
    public static void Main()
    {
        var tree = new SceneTree();
        // Root already belongs to the tree, so this one AddChild enters the whole built subtree
        // and only then runs _Ready; every Set and signal hookup in BuildMainScene is therefore in
        // place before any _Ready sees it.
        tree.Root.AddChild(BuildMainScene());
        tree.Run(Console.In);
    }

    /// <summary>
    /// Paths are resolved by Name, so a typed line such as "call Application/Editors/Reader
    /// &lt;method&gt;" walks root, Application, Editors and Reader by these exact strings; a parent
    /// still outside the tree runs no _Ready here.
    /// </summary>
    private static T Add<T>(Node parent, string name) where T : Node, new()
    {
        var node = new T { Name = name };
        parent.AddChild(node);
        return node;
    }

    /// <summary>The main scene, not yet in a tree, so that a caller may set it up before it enters.</summary>
    public static Application BuildMainScene()
    {
        // This must come before any GD.Load of the path, which otherwise gives null; each
        // Instantiate calls BuildPatternPlayer again for a new subtree, and a second
        // BuildMainScene only replaces the entry.
        PackedScene.Register("res://PatternPlayer.tscn", BuildPatternPlayer);

        var application = new Application { Name = "Application" };
        var validator = Add<SMValidator>(application, "SMValidator");
        var project = Add<SMProject>(application, "SMProject");
        Add<Node>(project, "Patterns");
        Add<PatternList>(project, "PatternList");
        var graph = Add<GraphController>(application, "GraphController");
        var editors = Add<EditorContainer>(application, "Editors");
        var code = Add<SMCodeEditor>(editors, "Code");
        var debugger = Add<Debugger>(editors, "Debugger");
        var reader = Add<Reader>(editors, "Reader");
        var patternID = Add<LineEdit>(reader, "PatternID");
        var devTools = Add<DevTools>(editors, "DevTools");
        Add<CodeEdit>(devTools, "SMCBox");
        var oscTester = Add<OscTester>(editors, "OscTester");
        var address = Add<LineEdit>(oscTester, "Address");
        var message = Add<LineEdit>(oscTester, "Message");
        var bpmLabel = Add<BpmLabel>(application, "BpmLabel");
        var audio = Add<AudioStreamPlayer>(application, "Audio");
        var oscClient = Add<GodOSCClient>(application, "GodOSCClient");
        var openDialog = Add<FileDialog>(application, "OpenDialog");
        var saveDialog = Add<FileDialog>(application, "SaveDialog");

        // Exported values, as the scene file holds them.
        application.Set("openDialog", openDialog);
        // Set matches a field or property by exact name, private ones and base classes included,
        // and converts the value to its type; a misspelled name throws MissingMemberException
        // here.
        application.Set("saveDialog", saveDialog);
        application.Set("smCodeEditor", code);
        application.Set("SMProject", project);
        application.Set("GraphController", graph);
        application.Set("debugWindow", debugger);
        project.Set("application", application);
        code.Set("validator", validator);
        reader.Set("project", project);
        reader.Set("patternIDField", patternID);
        // Patterns was added under project above; if it were missing, GetNode would print an error
        // and the field would be set to null.
        reader.Set("patternContainer", project.GetNode("Patterns"));
        reader.Set("audio", audio);
        reader.Set("oscClient", oscClient);
        oscTester.Set("client", oscClient);
        oscTester.Set("addressEnter", address);
        oscTester.Set("messageEnter", message);

        // Signal connections, as the scene file holds them.
        application.RequestProjectClose += project.OnProjectCloseRequest;
        // Handlers run in the order they were added, so the project handles a close request before
        // the reader does.
        application.RequestProjectClose += reader.OnProjectCloseRequested;
        project.SMCodeDisplay += application.OnSMProjectCodeDisplayUpdate;
        project.SMProjectLoaded += bpmLabel.OnProjectLoad;
        project.SMProjectLoaded += reader.OnProjectLoad;
        project.ClearGraph += graph.OnGraphClearRequest;
        code.ProjectReload += project.OnPatternReset;
        validator.AddToDebugBuffer += debugger.AddToBuffer;
        devTools.AddToDebugBuffer += debugger.AddToBuffer;
        graph.AddToDebugBuffer += debugger.OnGraphControllerAddToDebugBuffer;
        reader.SendDebugMessage += debugger.AddToBuffer;
        return application;
    }

    /// <summary>
    /// GetNode lookups match these child names exactly, so renaming one makes such a lookup print
    /// an error and return null.
    /// </summary>
    private static Node BuildPatternPlayer()
    {
        var player = new PatternPlayer { Name = "PatternPlayer" };
        Add<Label>(player, "Name");
        Add<LineDrawer>(player, "ProgressIndicator");
        Add<LineDrawer>(player, "GranularProgressIndicator");
        Add<LineDrawer>(player, "ValueIndicator");
        return player;
    }
}
