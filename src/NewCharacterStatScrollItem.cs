/*
 * Pairs a stat label with a number field and keeps the last text given to OnTextChanged.
 */
using Godot;

public partial class NewCharacterStatScrollItem : Node
{
	[Export] public Label statName;
	[Export] public LineEdit statNumber;

	public  string statId;

	public string statNumberText;


	public void OnTextChanged(string newText)
	{
		// Kept as raw text; nothing here parses or checks it as a number.
		statNumberText = newText;
	}
}
