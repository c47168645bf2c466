/*
 * Builds the panel for one war field that shows each side's general and one lieutenant button per
 * battalion, and passes selections on to the war information HUD. Set warField first, then call
 * LinkWarFieldToArmy to fetch both armies from the current role play, and only then call
 * FillCharacterRepartition, which reads rightArmy and leftArmy. The lieutenant buttons call back
 * into ChooseLieutenant.
 */
using Godot;

public partial class WarCharacterRepartition : Node
{
	/// <summary>
	/// Must be set before LinkWarFieldToArmy, because its two army ids are the keys looked up
	/// there; it is also handed to each lieutenant item.
	/// </summary>
	public WarField warField;
	[Export] public Node scrollViewRight;
	[Export] public Node scrollViewLeft;
	[Export] public TextureRect generalRight;
	[Export] public TextureRect generalLeft;

	public Army rightArmy = null;
	public Army leftArmy = null;
	public System.Collections.Generic.List<Node> LieutenantWarField = new System.Collections.Generic.List<Node>();

	public void LinkWarFieldToArmy()
	{
		rightArmy = RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdRightArmy];
		leftArmy = RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdLeftArmy];
	}
	public void FillCharacterRepartition()
	{
		// Only whether a general exists is checked, and both sides get the same generic portrait;
		// without a general the texture stays as the scene set it.
		if (rightArmy.IdGeneral != null)
		{
			GD.Print("WarCharacterRepartition there is ONE general in RightArmy : " + rightArmy.Id);
			generalRight.Texture = (Texture2D)GD.Load("res://Scenes/GameHUD/WarField/HUD/characterFull.png");
		}
		else
		{
			GD.Print("WarCharacterRepartition there is NO general in RightArmy : " + rightArmy.Id);
		}
		if (leftArmy.IdGeneral != null)
		{
			GD.Print("WarCharacterRepartition there is ONE general in LeftArmy : " + leftArmy.Id);
			generalLeft.Texture = (Texture2D)GD.Load("res://Scenes/GameHUD/WarField/HUD/characterFull.png");
		}
		else
		{
			GD.Print("WarCharacterRepartition there is NO general in LefArmy : " + leftArmy.Id);
		}
		LieutenantGenerator(rightArmy, "right");
		LieutenantGenerator(leftArmy, "left");
	}

	public void LieutenantGenerator(Army army, string position)
	{
		Node scrollView = null;
		if (position == "right")
		{
			scrollView = scrollViewRight;
		}
		if (position == "left")
		{
			scrollView = scrollViewLeft;
		}
		// One button per battalion id, in list order, so an army with no battalions adds nothing
		// to its column.
		foreach (string idBattalion in army.ListOfBattalionPerId)
		{
			PackedScene lieutenantItem = GD.Load<PackedScene>("res://Scenes/GameHUD/WarField/HUD/lieutenant_Button.tscn");
			Node lieutenantNode = lieutenantItem.Instantiate();
			// The item script sits on a child node named Script, which must be a
			// LieutenantWarFieldRepartitionItem for this cast to succeed.
			LieutenantWarFieldRepartitionItem lieutenantPrefab = (LieutenantWarFieldRepartitionItem)lieutenantNode.GetNode("Script");
			lieutenantPrefab.warfield = warField;
			if (position == "right")
			{
				lieutenantPrefab.lieutenantButton.SelfModulate = new Color("#5e8fb4");
			}
			if (position == "left")
			{
				lieutenantPrefab.lieutenantButton.SelfModulate = new Color("#ff0b1e");
			}
			// A battalion without a lieutenant keeps the item's default texture and leaves its
			// lieutenant field unassigned.
			if (RolePlayManager.currentRolePlay.BattalionDictionnary[idBattalion].IdLieutenant != null)
			{
				lieutenantPrefab.lieutenant = RolePlayManager.currentRolePlay.WarCharacterDictionnary[RolePlayManager.currentRolePlay.BattalionDictionnary[idBattalion].IdLieutenant];
				lieutenantPrefab.lieutenantTexture.Texture = (Texture2D)GD.Load("res://Scenes/GameHUD/WarField/HUD/characterFull.png");
			}
			// The lambda captures the item and reads its lieutenant at press time, not when the
			// handler is attached.
			lieutenantPrefab.lieutenantButton.Pressed += () => ChooseLieutenant(position, lieutenantPrefab.lieutenant);
			scrollView.AddChild(lieutenantNode);
		}
	}

	/// <summary>
	/// Both choose methods point the HUD at this field, then clear and regenerate the generals and
	/// battalions for both armies, and only then show the chosen side; they differ only in that
	/// last call.
	/// </summary>
	public void ChooseGeneral(string position)
	{
		WarInformationHUD.instance.currentWarField = warField;
		WarInformationHUD.instance.GeneralGenerator(rightArmy, leftArmy);
		WarInformationHUD.instance.BattalionRemover(-1, "clean");
		WarInformationHUD.instance.BattalionArmyGenerator(rightArmy, leftArmy);
		WarInformationHUD.instance.GeneralInfo(position);
	}
	public void ChooseLieutenant(string position, WarCharacter warCharacter)
	{
		WarInformationHUD.instance.currentWarField = warField;
		WarInformationHUD.instance.GeneralGenerator(rightArmy, leftArmy);
		WarInformationHUD.instance.BattalionRemover(-1, "clean");
		WarInformationHUD.instance.BattalionArmyGenerator(rightArmy, leftArmy);
		WarInformationHUD.instance.LieutenantZone(position, warCharacter);
	}
}
