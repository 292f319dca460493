/*
 * Adds one selectable list entry, labelled by id and name, for each newly created pattern.
 */
using Godot;

public partial class PatternList : ItemList
{
    public void _on_new_pattern_created(Pattern pattern) {
        string displayName = pattern.getDisplayName();
        AddItem(displayName, null, true);
    }
    public override void _Process(double delta)
    {

    }
}
