/*
 * Builds a battalion panel with a right side and a left side. CreateUnitListItem walks the unit
 * ids of each battalion that is set, and AddUnitItem turns each id into a row in that side's
 * scroll container. Right rows are tinted blue and left rows red, and each row's button reports
 * its unit to WarInformationHUD. ChooseLieutenant sends that side's lieutenant, or null, to the
 * same HUD. rightBattalion and leftBattalion must be assigned before CreateUnitListItem runs; a
 * null side gets no rows.
 */
using Godot;

public partial class ArmyBattalionItem : Node
{
    [Export]
    public Button rightArmyLieutenantButton;
    [Export]
    public Button leftArmyLieutenantButton;

    [Export]
    public TextureRect rightArmyLieutenant;
    [Export]
    public TextureRect leftArmyLieutenant;

    [Export]
    public Label rightArmyName;
    [Export]
    public Label leftArmyName;

    [Export]
    public Node scrollViewRightArmy;
    [Export]
    public Node scrollViewLeftArmy;

    public Battalion rightBattalion;
    public Battalion leftBattalion;

    /// <summary>
    /// Stops per-frame processing and input handling for the given rect as well as hiding it.
    /// </summary>
    public void HideSpecifiqueLieutenant(TextureRect lieutenant)
    {
        lieutenant.SetProcess(false);
        lieutenant.SetProcessInput(false);
        lieutenant.Visible = false;
    }

    public void CreateUnitListItem()
    {

        if (rightBattalion != null)
        {
            foreach (var item in rightBattalion.ListOfUnitsPerId)
            {
                AddUnitItem(item, scrollViewRightArmy, new Color("#5e8fb4"), "right", rightBattalion);
            }
        }

        if (leftBattalion != null)
        {
            foreach (var item in leftBattalion.ListOfUnitsPerId)
            {
                AddUnitItem(item, scrollViewLeftArmy, new Color("#ff0b1e"), "left", leftBattalion);
            }
        }
    }

    /// <summary>
    /// Add a unit to the list of units.
    /// </summary>
    /// <param name="id">Unique identifier of the unit.</param>
    /// <param name="ScrollView">ScrollView container of the list of units.</param>
    /// <param name="color">Color code.</param>
    /// <param name="position">Either right or left, for defining the position.</param>
    /// <param name="battalion">Battalion the unit belongs to.</param>
    public void AddUnitItem(string id, Node ScrollView, Color color, string position, Battalion battalion)
    {
        // The id is looked up in the current role play's unit table, and the unit's IdUnitData
        // later picks its icon.
        Unit unit = RolePlayManager.currentRolePlay.UnitDictionnary[id];

        PackedScene unitScene = GD.Load<PackedScene>("res://Scenes/GameHUD/WarField/HUD/unitPrefab/unitWarArmy.tscn");
        Node itemUnit = unitScene.Instantiate();

        // Rows only accumulate here; nothing removes rows added by earlier calls.
        ScrollView.AddChild(itemUnit);

        UnitWarArmyItem unitScript = (UnitWarArmyItem)itemUnit.GetNode("Script");

        unitScript.unit = unit;
        unitScript.battalion = battalion;
        unitScript.position = position;

        // The lambda captures position, so the row reports its own side to ChooseUnit.
        unitScript.unitButton.Pressed += () => unitScript.ChooseUnit(position);

        unitScript.unitButton.SelfModulate = color;
        unitScript.unitIcone.Texture = (Texture2D)GD.Load("res://Scenes/GameHUD/WarField/HUD/unitPrefab/" + RolePlayManager.currentRolePlay.UnitDataDictionnary[unit.IdUnitData].Picture + ".png");
    }

    public void ChooseLieutenant(string position)
    {
        // Only "right" and "left" are handled, and any other string sends nothing; a missing
        // battalion or lieutenant id sends null instead of a character.
        if (position == "right")
        {
            if (rightBattalion == null || rightBattalion.IdLieutenant == null)
            {
                WarInformationHUD.instance.LieutenantZone(position, null);

            }
            else
            {

                WarInformationHUD.instance.LieutenantZone(position, RolePlayManager.currentRolePlay.WarCharacterDictionnary[rightBattalion.IdLieutenant]);
            }
        }
        if (position == "left")
        {
            if (leftBattalion == null || leftBattalion.IdLieutenant == null)
            {
                WarInformationHUD.instance.LieutenantZone(position, null);

            }
            else
            {
                WarInformationHUD.instance.LieutenantZone(position, RolePlayManager.currentRolePlay.WarCharacterDictionnary[leftBattalion.IdLieutenant]);
            }
        }
    }
}
