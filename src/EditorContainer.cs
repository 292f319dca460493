using Godot;

public partial class EditorContainer : TabContainer
{
	/// <summary>
	/// Tab indices follow zero-based child order, so reordering children changes which tabs hide.
	/// </summary>
	public override void _Ready()
	{
        //hide editor tabs not being used
		SetTabHidden(3, true);
		SetTabHidden(4, true);
	}
}
