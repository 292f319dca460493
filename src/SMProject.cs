/*
 * Parses a project text, after stripping all whitespace, into Pattern child nodes, an array of
 * arrangement IDs and a bpm, then emits SMProjectLoaded with the bpm and audio path. Close empties
 * the pattern list and frees every child of Patterns, and OnPatternReset runs Close before Load so
 * earlier patterns are removed first. Selecting a list item uses its index directly as the child
 * index under Patterns.
 */
using Godot;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public partial class SMProject : Node
{
	private Node PatternsNode;
	private PatternList PatternListNode;
	private int[] _arrangementIDs;

	[Export]
	public Application application;

	[Signal]
	public delegate void SMCodeDisplayEventHandler(string SMCode);

	[Signal]
	public delegate void SMProjectLoadedEventHandler(float bpm, string audioPath);


	public float bpm = -1;

	// Clears the graph.
	[Signal]
	public delegate void ClearGraphEventHandler();

	public override void _Ready()
	{
		PatternsNode = GetNode<Node>("Patterns");
		PatternListNode = GetNode<PatternList>("PatternList");
	}

	public static void Announce()
	{
		GD.Print("sup, this is the project speaking");
	}

	public void Load(string SMCode)
	{
		// Remove all whitespaces for input
		SMCode = RemoveAllWhitespace(SMCode);

		GD.Print("Loading SMCode (" + SMCode.Length + " long)");

		// Each section is the text between "name{" and the first "}" after it, since the match is
		// non-greedy; a missing section gives an empty string. For example, "patterns{a;b}" yields
		// "a;b".
		var patterns = Regex.Match(SMCode, "patterns\\{(.*?)\\}").Groups[1].Value;
		var arrangements = Regex.Match(SMCode, "arrangements\\{(.*?)\\}").Groups[1].Value;
		if (arrangements != "")
		{
			// With no arrangements section, _arrangementIDs keeps its earlier value; an entry that
			// is not an integer throws.
			_arrangementIDs = arrangements.Split(',').Select(int.Parse).ToArray();
		}

		var audioPath = Regex.Match(SMCode, "audio\\{(.*?)\\}").Groups[1].Value;

		try
		{
			// A missing or non-numeric bpm falls back to -1.
			bpm = float.Parse(Regex.Match(SMCode, "bpm\\{(.*?)\\}").Groups[1].Value);
		}
		catch (FormatException)
		{
			bpm = -1;
		}

		// Each ';'-separated entry becomes one Pattern, added in order, so child indexes follow
		// entry order.
		foreach(var patternsmcode in patterns.Split(';')){

			Pattern pattern = new Pattern(patternsmcode);
			pattern.NewPatternCreated += PatternListNode._on_new_pattern_created;
			pattern.NewPatternCreated += application.OnNewPatternCreated;
			PatternsNode.AddChild(pattern);
		}

		EmitSignal(SignalName.SMProjectLoaded, bpm, audioPath);
	}

	public void OnProjectCloseRequest()
	{
		Close();
	}

	public void Close()
	{
		// Clear pattern list
		PatternListNode.Clear();

		// Clear pattern buttons
		var children = PatternsNode.GetChildren();
		var count = children.Count;

		// Child 0 is taken on every pass because removal shifts the rest down; count is read
		// beforehand because the child count shrinks each pass.
		for (int i = 0; i < count; i++)
		{
			PatternsNode.GetChild(0).QueueFree();
			PatternsNode.RemoveChild(PatternsNode.GetChild(0));

		}

	}

	// Get arrangement
	public int[] GetArrangementPatterns()
	{
		return _arrangementIDs;
	}

	public void _on_pattern_list_item_selected(int id)
	{
		Pattern pattern = (Pattern)PatternsNode.GetChild(id);

		EmitSignal(SignalName.ClearGraph);
		EmitSignal(SignalName.SMCodeDisplay,pattern.getSMCode());

        pattern.ShowPatternInGraph();
    }

	public void OnPatternReset(string newProject){
		GD.Print("Reloading patterns.");
		Close();
		Load(newProject);
	}

	public string RemoveAllWhitespace(string text){

		Regex r = new Regex(@"\s+");

		return r.Replace(text, "");
	}

}
