/*
 * One unit row whose ChooseUnit passes its stored unit and a side to WarInformationHUD.
 */
using Godot;

public partial class UnitWarArmyItem : Node
{
	[Export]
	public Button unitButton;

	[Export]
	public TextureRect unitIcone;

	public Battalion battalion;

	public Unit unit;

	public string position;

	public void ChooseUnit(string position)
	{
		WarInformationHUD.instance.UnitZone(position, unit);
	}
}
