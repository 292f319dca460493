/*
 * Tracks playback position in beats and starts pattern playback. StartTimer records a start tick
 * and a bpm taken from the project, and while isPlaying is set, each frame turns elapsed
 * milliseconds into beatTime and emits it through the debug signal. The play handlers restart that
 * clock and add one PatternPlayer child per pattern, stacking them down the screen. Stopping or
 * loading a project clears those players.
 */
using Godot;
using System;
using System.Runtime.CompilerServices;
using Godot.Collections;


public partial class Reader : Control
{
	int frameCount;

	[Export]
	private SMProject project;

	[Export]
	private LineEdit patternIDField;

	[Export]
	private Node patternContainer;

	[Export]
	private AudioStreamPlayer audio;

	[Export]
	public GodOSCClient oscClient;

	private PackedScene _playerScene;
	private int _timerStartPoint;
	private int _millisecondsTime;
	private int _playerCount;

	private float _bpm;

	public bool isPlaying;

	private string _audioPath;

	[Export]
	public float beatTime = 0.0f;

	private const float arbitraryLoopPoint = 4f;

	[Signal]
	public delegate void SendDebugMessageEventHandler(string message);

	public override void _Ready()
	{
		if (project == null) {
			GD.PrintErr("Reader error: SMProject is null");
		}
		// StartTimer sets isPlaying to true, so it is reset right after and the clock only runs
		// once a play handler calls StartTimer again.
		StartTimer();
		isPlaying = false;
		_playerScene = GD.Load<PackedScene>("res://PatternPlayer.tscn");
	}

	public override void _Process(double delta)
	{
        frameCount++;

		if (isPlaying) {
			// Converts elapsed time to beats: at 120 bpm, 1500 ms since StartTimer gives beatTime
			// 3.
			_millisecondsTime = (int)Time.GetTicksMsec() - _timerStartPoint;
			beatTime = MillisecondsToBeats(_bpm, _millisecondsTime);
			DebugMessage("Beat time: " + beatTime + "\n");
		}
	}

	public void OnProjectCloseRequested()
	{
		OnStopButtonClicked();
	}

	public void StartTimer()
	{
		if (project == null)
		{
			_bpm = -1f;
		} else {
			_bpm = project.bpm;
		}

		// A missing project or a non-positive bpm becomes 1, so BeatsToMilliseconds never divides
		// by zero.
		if (_bpm <= 0f) {
			_bpm = 1f;
		}

		_timerStartPoint = (int)Time.GetTicksMsec();

		isPlaying = true;
	}

	public void OnPlayButtonClicked()
	{
		StartTimer();

		Pattern pattern;
		if (Int32.TryParse(patternIDField.Text, out int result)) {
			// The entered number is used as a child index into patternContainer.
			pattern = patternContainer.GetChild<Pattern>(result);
		} else {
			GD.Print("No valid pattern ID entered.");
			return;
		}
		PlayPattern(pattern);
	}

	public void OnPlayArrangementButtonClicked()
	{
		audio.Play();
		StartTimer();
		// Every arrangement ID is a child index, and each one gets its own player, all added at
		// once against the same timer.
		Array<int> patternsToPlay = new(project.GetArrangementPatterns());

		foreach (int id in patternsToPlay) {
			Pattern pattern = patternContainer.GetChild<Pattern>(id);
			PlayPattern(pattern);
		}
	}

	public void OnStopButtonClicked()
	{
		audio.Stop();
		ClearPlayers();
		isPlaying = false;
	}

	public void PlayPattern(Pattern pattern)
	{
		PatternPlayer player = _playerScene.Instantiate<PatternPlayer>();
		AddChild(player);
		_playerCount++;

		player.SetPattern(pattern);

		// The offset grows with the count, so the first player sits at y 100 and the second at y
		// 150.
		player.Position = new Vector2(30, 50 + (_playerCount * 50));
	}

	public void OnProjectLoad(float bpm, string audioPath)
	{
		if (audioPath != "") {
			string basePath;
			if (OS.HasFeature("editor")) {
				// Running in Godot editor
				basePath = "res://";
			} else {
				// Running from exported project
				basePath = OS.GetExecutablePath().GetBaseDir();
			}
			_audioPath = basePath + "/" + audioPath;

			GD.Print("Loading audio from path: " + _audioPath);
			audio.Stream = AudioStreamWav.LoadFromFile(_audioPath);
		}
		ClearPlayers();
		GD.Print("Project loaded; players cleared.");
	}

	public void ClearPlayers()
	{
		for (int i = 0; i < GetChildCount(); i++)
		{
			try {
				// Children that are not PatternPlayer throw InvalidCastException and are left in
				// place.
				GetChild<PatternPlayer>(i).QueueFree();
			}
			catch (InvalidCastException) {
				GD.Print("Didn't clear node " + i + ".");
			}
			
		}
		_playerCount = 0;
	}

	public void DebugMessage(string message)
	{
		EmitSignal(SignalName.SendDebugMessage, message);
	}

	public static float MillisecondsToBeats(float bpm, float ms)
	{
		return bpm * ms / 60000; // 1 minute = 60000 ms
	}

	public static float BeatsToMilliseconds(float bpm, float beats)
	{
		return 60000 * beats / bpm; // 1 minute = 60000 ms
	}

}
