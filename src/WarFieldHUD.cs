/*
 * Fills the war-field scroll list from the current game character, adding a name item for each war
 * field followed by its commander panel. Each panel is linked to its armies and filled, then
 * placed directly after its item, and its visibility is toggled once.
 */
using Godot;
using System.Collections.Generic;

public partial class WarFieldHUD : Node
{
	//singleton
	public static WarFieldHUD instance;
	[Export] Node scrollViewContentWarField;

	//Le Scroll contenant la liste des zones de guerre
	public List<Node> warFields = new List<Node>();
	public override void _Ready()
	{
		// instance stays null until this node becomes ready, so CreationWarFieldList must not be
		// reached through it before then.
		instance = this;
	}
	public void CreationWarFieldList()
	{
		GD.Print("creation Character list appeller");
		foreach (KeyValuePair<string, WarField> warFieldEntry in ClientUDP.instance.currentGameCharacter.WarFieldDictionnary)
		{
			//creation du scrollItem de la zone de guerre
			PackedScene warFieldScrollItem = GD.Load<PackedScene>("res://Scenes/GameHUD/WarField/HUD/war_field_item.tscn");
			Node warFieldScrollItemNode = warFieldScrollItem.Instantiate();
			scrollViewContentWarField.AddChild(warFieldScrollItemNode);
			warFields.Add(warFieldScrollItemNode);
			WarFieldScrollItem warFieldPrefab = (WarFieldScrollItem)warFieldScrollItemNode.GetNode("Script");
			warFieldPrefab.warField = warFieldEntry.Value;
			warFieldPrefab.NameZone.Text = warFieldEntry.Value.Name;

			//creation du composant qui contiendra les repartition de soldat , la selection des commandant // un par warField
			PackedScene comp_warCharacterRepartition = GD.Load<PackedScene>("res://Scenes/GameHUD/WarField/HUD/war_character_repartition.tscn");
			Node warCharacterRepartitionNode = comp_warCharacterRepartition.Instantiate();
			WarCharacterRepartition warCharacterRepartitionPrefab = (WarCharacterRepartition)warCharacterRepartitionNode.GetNode("Script");
			scrollViewContentWarField.AddChild(warCharacterRepartitionNode);
			warCharacterRepartitionPrefab.warField = warFieldEntry.Value;
			// The armies must be linked before the fill, because FillCharacterRepartition reads
			// them.
			warCharacterRepartitionPrefab.LinkWarFieldToArmy();
			warCharacterRepartitionPrefab.FillCharacterRepartition();
			
			int index = warFieldScrollItemNode.GetIndex();
			// An item that is not found ends the whole method, so the war fields after it are not
			// listed.
			if (index == -1)
			{
				GD.Print("Le rectangle spécifié n'existe pas dans le conteneur.");
				return;
			}
			// Index + 1 keeps the panel directly beneath its own item; for example, an item at
			// index 4 puts its panel at index 5.
			scrollViewContentWarField.MoveChild(warCharacterRepartitionNode, index + 1);
			warFieldPrefab.warCharacterRepartition = warCharacterRepartitionNode;
			warFieldPrefab.WarCharacterRepartitionInfo();
		}
	}
}
