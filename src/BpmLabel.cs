/*
 * Shows the project BPM as label text whenever a project load reports it.
 */
using Godot;

public partial class BpmLabel : Label
{
	public override void _Ready()
	{
	}

	public override void _Process(double delta)
	{
	}


	public void OnProjectLoad(float bpm, string audioPath) {
		Text = "Project BPM: " + bpm;
	}

}
