/*
 * A Godot Node whose ready and per-frame hooks take no action.
 */
using Godot;

public partial class WarCharacterData : Node
{
public override void _Ready()
{
}

public override void _Process(double delta)
{
}
}
