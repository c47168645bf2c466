/*
 * Holds the labels for one war-field list entry and shows or hides its commander panel.
 */
using Godot;

public partial class WarFieldScrollItem : Node
{
	public WarField warField;
	[Export] public Node WarFieldScrollItemNode;
	[Export] public Label NameZone;
	[Export] public Label rightArmyName;
	[Export] public Label rightArmyPower;
	[Export] public Label leftArmyName;
	[Export] public Label leftArmyPower;
	[Export] public Label pourcent;
	public int life;
	public Node warCharacterRepartition;
	public void WarCharacterRepartitionInfo()
	{
		// The panel must be a CanvasItem for these casts; hiding it also stops its processing and
		// input, and showing it starts them again.
		if (((CanvasItem)warCharacterRepartition).Visible)
		{
			warCharacterRepartition.SetProcess(false);
			warCharacterRepartition.SetProcessInput(false);
			((CanvasItem)warCharacterRepartition).Visible = false;
		}
		else
		{
			warCharacterRepartition.SetProcess(true);
			warCharacterRepartition.SetProcessInput(true);
			((CanvasItem)warCharacterRepartition).Visible = true;
		}
	}
}
