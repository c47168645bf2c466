using Godot;
using System;
using System.Collections.Generic;
using SimpleJSON;

public partial class WarInformationHUD : Node
{
    public static WarInformationHUD instance;

    public WarField currentWarField; // The WarField

    public bool WarInformationOpen = false;

    /// <summary>
    /// Texture that show the war character image of the first character of each army (players and giants get the same texture symbol)
    /// </summary>
    [Export]
    public TextureRect rightGeneralWarInfo;
    /// <summary>
    /// Texture that show the war character image of the first character of each army (players and giants get the same texture symbol)
    /// </summary>
    [Export]
    public TextureRect leftGeneralWarInfo;


    /// <summary>
    ///  label which hold the name of the first character of the different army
    /// </summary>
    [Export]
    public Label rightGeneralName;
    /// <summary>
    ///  label which hold the name of the first character of the different army
    /// </summary>
    [Export]
    public Label leftGeneralName;
    /// <summary>
    /// label about the power of the general
    /// </summary>
    [Export]
    public Label rightGeneralPowerName;
    /// <summary>
    /// label about the power of the general
    /// </summary>
    [Export]
    public Label leftGeneralPowerName;

    public WarCharacter rightWarCharacter = null; // The WarCharacter on the Right position

    public WarCharacter leftWarCharacter = null; // The WarCharacter on the Left position

    public WarCharacter selectedWarCharacter = null; // The Selected WarCharacter

    public Unit selectedUnit = null; // The Selected Unit

    /// <summary>
    /// The GridContainer of all the Battalion unit top_left, top_right, bot_left, bot_right
    /// </summary>
    [Export]
    public Node ScrollViewBattalionArmy;


    // The Information each time we select something ( General, Lieutenant or Unit)
    /// <summary>
    /// The genal zone
    /// </summary>
    [Export]
    public Node generalZone;
    /// <summary>
    /// The lieutenant zone
    /// </summary>
    [Export]
    public Node lieutenantZone;
    /// <summary>
    /// The unit zone
    /// </summary>
    [Export]
    public Node unitZone;
    // General
    /// <summary>
    /// The selected general button
    /// </summary>
    [Export]
    public Button selectedGeneralButton;
    /// <summary>
    /// The selcteg general of the current fight
    /// </summary>
    [Export]
    public TextureRect selectedGeneralRect;
    /// <summary>
    /// The name of the current warCharacter which is General
    /// </summary>
    [Export]
    public Label selectedGeneralName;
    /// <summary>
    /// The Current action anmd the list of the action of the current warCharacter
    /// </summary>
    [Export]
    public OptionButton selectedCurrentActionGeneral;
    // Lieutenant
    /// <summary>
    /// The current butotn which is the current Lieutenant
    /// </summary>
    [Export]
    public Button selectedLieutenantButton;
    /// <summary>
    /// The texture rect
    /// </summary>
    [Export]
    public TextureRect selectedLieutenantRect;
    /// <summary>
    /// THE name of the lieutenant
    /// </summary>
    [Export]
    public Label selectedLieutenantName;
    /// <summary>
    /// the action of the leieutenant
    /// </summary>
    [Export]
    public OptionButton selectedCurrentActionLieutenant;
    // Unit
    /// <summary>
    /// The current selected armyId
    /// </summary>
    [Export]   
    public Button selectedUnitButton;
    /// <summary>
    /// texture rect of the current unit
    /// </summary>
    [Export]
    public TextureRect selectedUnitRect;
    /// <summary>
    /// the name of the current unit
    /// </summary>
    [Export]
    public LineEdit selectedUnitName;
    /// <summary>
    /// the description of the current unit
    /// </summary>
    [Export]
    public Label selectedUnitDescription;
    /// <summary>
    /// The quantity
    /// </summary>
    [Export]
    public Label selectedUnitQuantity;
    /// <summary>
    /// The life and power
    /// </summary>
    [Export]
    public Label selectedUnitStat;

    // The least important information
    public string currentZone;
    public string currentPosition;
    public string currentUnitId;
    public WarCharacter currentLieutenant;


    // General List
    public List<Godot.Node> informationZone = new List<Godot.Node>();


     public override void _Ready()
    {
        instance = this; // our instance

        // update all information
        informationZone.Add(generalZone); 
        informationZone.Add(lieutenantZone);
        informationZone.Add(unitZone);
    }

    // Functions

    /// <summary>
    /// Create the two generals wich is shown on the bottom (fot the first and seocnd army)
    /// </summary>
    /// <param name="rightArmy">The first army</param>
    /// <param name="leftArmy">The second army</param>
    public void GeneralGenerator(Army rightArmy, Army leftArmy)
    {

        // A null IdGeneral means the slot is free; the hollow texture and "Empty" label mark it so
        // a player can claim it. A non-null id missing from WarCharacterDictionnary throws.
        if (rightArmy.IdGeneral != null)
        {
            rightGeneralWarInfo.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/characterFull.png");
            rightWarCharacter = RolePlayManager.currentRolePlay.WarCharacterDictionnary[rightArmy.IdGeneral];
            rightGeneralName.Text = rightWarCharacter.Name;
        }
        else
        {
            Godot.GD.Print("WarCharacterRepartition there is NO general in RightArmy : " + rightArmy.Id);
            rightGeneralName.Text = "Empty";
            // The field is reset so GeneralInfo and ChooseBattleActionGeneral see the slot as free
            // after a refresh.
            rightWarCharacter = null;
            rightGeneralWarInfo.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/character.png");


        }

        if (leftArmy.IdGeneral != null)
        {
            leftGeneralWarInfo.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/characterFull.png");

            leftWarCharacter = RolePlayManager.currentRolePlay.WarCharacterDictionnary[leftArmy.IdGeneral];
            leftGeneralName.Text = leftWarCharacter.Name;
        }
        else
        {
            Godot.GD.Print("WarCharacterRepartition there is NO general in LefArmy : " + leftArmy.Id);
            leftWarCharacter = null;

            leftGeneralName.Text = "Empty";
            leftGeneralWarInfo.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/character.png");

        }



    }
    /// <summary>
    /// Create the battalion informationm from the different army and its battalion 
    /// </summary>
    /// <param name="rightArmy">The first army</param>
    /// <param name="leftArmy">The second army</param>
    public void BattalionArmyGenerator(Army rightArmy, Army leftArmy)
    {

        Army armyWithMoreBattalions = null;
        Army armyWithFewerBattalions = null;
        string fewerBattalionsPosition = null;
        int fewerBattalionsCount = 0;

        // The loop runs over the count of the army with more battalions; the rows of the side with
        // fewer battalions get padded. With right 5 and left 3:
        // five rows, left filled for i 0 to 2, rows 3 and 4 show "empty" on the left. On a tie the
        // right army drives the loop and no row is padded.
        if (rightArmy.ListOfBattalionPerId.Count >= leftArmy.ListOfBattalionPerId.Count)
        {
            armyWithMoreBattalions = rightArmy;
            armyWithFewerBattalions = leftArmy;
            fewerBattalionsPosition = "left"; // position which give some space while instancing
            fewerBattalionsCount = leftArmy.ListOfBattalionPerId.Count;

        }
        else
        {
            armyWithMoreBattalions = leftArmy;
            armyWithFewerBattalions = rightArmy;
            fewerBattalionsPosition = "right"; // position which give some space while instancing
            fewerBattalionsCount = rightArmy.ListOfBattalionPerId.Count;


        }

        // One row is instanced per index of the longer army, so every battalion of that army gets
        // a row even when the other side has run out.
        for (int i = 0; i < armyWithMoreBattalions.ListOfBattalionPerId.Count; i++)
        {
            // We Instanciate our Scene from the prefab

            // Instancing and standard information 
            Battalion cteRightBattalion = null;
            Battalion cteLeftBattalion = null;
            // The prefab is loaded on each pass; GD.Load hands back the cached resource after the
            // first load.
            PackedScene ArmyBattalionInstance = GD.Load<PackedScene>("res://Scenes/GameHUD/WarField/HUD/BattalionPrefab/army_battalion.tscn");
            Node armyBattalion = ArmyBattalionInstance.Instantiate();
            // The row must be in the tree before its "Script" child is looked up, so the container
            // can lay it out and the item's exported nodes are ready.
            ScrollViewBattalionArmy.AddChild(armyBattalion); // Add our prefab to the gridthing (for autmoatic Ui stuff)
            ArmyBattalionItem armyBattalionItem = armyBattalion.GetNode<ArmyBattalionItem>("Script");
            // The left name defaults to "empty" so a row is never left blank when the left side
            // has no battalion at this index.
            armyBattalionItem.leftArmyName.Text = "empty";


            // Right is the longer side here, so its battalion always exists at i. A missing id in
            // BattalionDictionnary throws rather than skipping the row.
            if (fewerBattalionsPosition == "left")
            {
                // Unnamed battalions fall back to their index, e.g. the third becomes "Battalion
                // 2".
                string leftName = "Battalion " + i.ToString();
                string rightName = "Battalion " + i.ToString();

                cteRightBattalion = RolePlayManager.currentRolePlay.BattalionDictionnary[rightArmy.ListOfBattalionPerId[i]];
                if (cteRightBattalion.IdLieutenant != null)
                {
                    armyBattalionItem.rightArmyLieutenant.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/characterFull.png");


                }
                if (cteRightBattalion.Name != null)
                {
                    rightName = cteRightBattalion.Name;
                }

                // The shorter side is only read while i is below its count; past that,
                // cteLeftBattalion stays null.
                if (fewerBattalionsCount > i)
                {
                    cteLeftBattalion = RolePlayManager.currentRolePlay.BattalionDictionnary[leftArmy.ListOfBattalionPerId[i]];
                    if (cteLeftBattalion.Name != null)
                    {
                        leftName = cteLeftBattalion.Name;
                    }
                    if (cteLeftBattalion.IdLieutenant != null)
                    {
                        armyBattalionItem.leftArmyLieutenant.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/characterFull.png");

                    }

                    armyBattalionItem.leftArmyName.Text = leftName;

                }

                armyBattalionItem.rightArmyName.Text = rightName;
            }

            // Mirror of the branch above with left as the longer side.
            if (fewerBattalionsPosition == "right")
            {
                string leftName = "Battalion " + i.ToString();
                string rightName = "Battalion " + i.ToString();

                cteLeftBattalion = RolePlayManager.currentRolePlay.BattalionDictionnary[leftArmy.ListOfBattalionPerId[i]];
                if (cteLeftBattalion.Name != null)
                {
                    leftName = cteLeftBattalion.Name;
                }
                if (cteLeftBattalion.IdLieutenant != null)
                {
                    armyBattalionItem.leftArmyLieutenant.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/characterFull.png");

                }

                if (fewerBattalionsCount > i)
                {
                    cteRightBattalion = RolePlayManager.currentRolePlay.BattalionDictionnary[rightArmy.ListOfBattalionPerId[i]];
                    if (cteRightBattalion.Name != null)
                    {
                        rightName = cteRightBattalion.Name;
                    }
                    if (cteRightBattalion.IdLieutenant != null)
                    {
                        armyBattalionItem.rightArmyLieutenant.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/characterFull.png");

                    }
                    armyBattalionItem.rightArmyName.Text = rightName;

                }

                armyBattalionItem.leftArmyName.Text = leftName;


            }

                // Either battalion may be null for padded rows, so ArmyBattalionItem receives null
                // on the shorter side.
                armyBattalionItem.rightBattalion = cteRightBattalion;
                armyBattalionItem.leftBattalion = cteLeftBattalion;
                // The lambdas capture this row's item, so each button acts on its own row.
                // Handlers are attached to fresh instances only, so refreshing does not stack
                // them.
                armyBattalionItem.rightArmyLieutenantButton.Pressed += () => armyBattalionItem.ChooseLieutenant("right");
                armyBattalionItem.leftArmyLieutenantButton.Pressed += () => armyBattalionItem.ChooseLieutenant("left");

                // instancing the units
                armyBattalionItem.CreateUnitListItem(); // afficher les unité




            // For rows past the shorter army's count, the shorter side's name is reset and its
            // lieutenant slot hidden. This runs after CreateUnitListItem and so overrides anything
            // it showed there.
            if (fewerBattalionsCount <= i)
            {
                if (fewerBattalionsPosition == "left")
                {
                    armyBattalionItem.leftArmyName.Text = "empty";
                    armyBattalionItem.HideSpecifiqueLieutenant(armyBattalionItem.leftArmyLieutenant);
                }
                if (fewerBattalionsPosition == "right")
                {
                    armyBattalionItem.rightArmyName.Text = "empty";
                    armyBattalionItem.HideSpecifiqueLieutenant(armyBattalionItem.rightArmyLieutenant);

                }
            }

            }



    }
    /// <summary>
    /// remove battalion information.
    /// (something not null is already in the scene but I didn't found it)
    /// </summary>
    /// <param name="index">The index NOT USED</param>
    /// <param name="specification">Specification to erase all</param>
    public void BattalionRemover(int index,string specification)
    {
        // Only "clean" removes anything; index is ignored. QueueFree frees at the end of the
        // frame, so old rows stay in the container alongside new ones until then.
        if (specification== "clean")
        {
            foreach (var item in ScrollViewBattalionArmy.GetChildren())
            {
                item.QueueFree();
            }
        }
    }
    /// <summary>
    /// change the character
    /// </summary>
    /// <param name="position"></param>
    public void ChooseGeneral(string position)
    {
        // Goes through the static instance, so it acts on the most recently readied HUD rather
        // than necessarily this one.
        instance.GeneralInfo(position);
    }


    // Use this function !
    /// <summary>
    /// Start the battle (send a Packet to serveur ewhere we switch off mvoement and our game is OFFFICIELLY OPEN) to do a warmachine System
    /// </summary>
    public void ButtonStartBattle()
    {
        // Without an assigned war field no start request is sent.
        if (currentWarField != null)
        {
            NetworkManager.instance.WarfieldBattleStart(currentWarField.Id);
        }
    }
    /// <summary>
    /// Change the zone shown on the left to seen the general zone (see information )
    /// </summary>
    /// <param name="position"></param>
    public void GeneralInfo(string position)
    {
        // Every zone is hidden and stopped first so exactly one panel is visible and processing.
        // This relies on _Ready having filled informationZone, and each zone must derive from
        // CanvasItem or the cast throws.
        WarInformationOpen = true;
        currentZone = "General";
        currentPosition = position;


        // We disable our all children of  informations and we enable the one we need
        foreach (var item in informationZone)
        {
            item.SetProcess(false);
            item.SetProcessInput(false);
            ((CanvasItem)item).Visible = false;

        }
        generalZone.SetProcess(true);
        generalZone.SetProcessInput(true);
        ((CanvasItem)generalZone).Visible = true;

        // Everything in between are Network events to see our hud
        if (position == "right")
        {
            selectedWarCharacter = rightWarCharacter;
            // The portrait copies whatever the bottom general texture currently shows, so
            // GeneralGenerator must run before this to reflect the latest army.
            selectedGeneralRect.Texture = rightGeneralWarInfo.Texture;

            if (rightWarCharacter == null)
            {
                selectedGeneralName.Text = "Empty";
            }
            else
            {
                selectedGeneralName.Text = rightWarCharacter.Name;

            }
            // Right is drawn blue and left red; the same pair is used for lieutenant and unit
            // panels.
            selectedGeneralButton.SelfModulate = new Color("#5e8fb4");
        }
        if (position == "left")
        {
            selectedWarCharacter = leftWarCharacter;
            selectedGeneralRect.Texture = leftGeneralWarInfo.Texture;

            if (leftWarCharacter == null)
            {
                selectedGeneralName.Text = "Empty";
            }
            else
            {
                selectedGeneralName.Text = leftWarCharacter.Name;

            }

            selectedGeneralButton.SelfModulate = new Color("#ff0b1e");
        }

    }
    /// <summary>
    /// A function which register what way the player has choose to play his wrc Character
    /// </summary>
    public void ChooseBattleActionGeneral()
    {

        // Send Des Infomration au serveur pour changer le type de battle
        string actionButtonText = this.selectedCurrentActionGeneral.Text;
        string actionButtonId = "";
        // A request is sent only when the chosen slot is empty and the local character is not
        // already a war character. currentPosition comes from the last GeneralInfo call, and
        // currentWarField must be set.
        if (currentPosition == "right")
        {
            if (rightWarCharacter == null && !ClientUDP.instance.currentGameCharacter.IsWarCharacter)
            {
                NetworkManager.instance.CommandWarCharacterPositionning(ClientUDP.instance.currentGameCharacter.Id, actionButtonText, currentWarField.Id, currentPosition);


            }
            else
            {
                GD.Print("Already Somoene");
            }
        }

        if (currentPosition == "left")
        {


            if (leftWarCharacter == null && !ClientUDP.instance.currentGameCharacter.IsWarCharacter)
            {
                NetworkManager.instance.CommandWarCharacterPositionning(ClientUDP.instance.currentGameCharacter.Id, actionButtonText, currentWarField.Id, currentPosition);

            }
            else
            {
                GD.Print("Already Somoene");
            }
        }
    }
    /// <summary>
    /// change the panel to the Lieutenant
    /// </summary>
    /// <param name="position"></param>
    /// <param name="warCharacter"></param>
    public void LieutenantZone(string position,WarCharacter warCharacter)
    {
        WarInformationOpen = true;
        currentZone = "Lieutenant";
        currentPosition = position;
        // Kept so Refresh can reopen this panel on the same lieutenant; a null lieutenant shows
        // the empty slot.
        currentLieutenant = warCharacter;

        // We disable our all children of  informations and we enable the one we need
        foreach (var item in informationZone)
        {
            item.SetProcess(false);
            item.SetProcessInput(false);
            ((CanvasItem)item).Visible = false;
        }
        lieutenantZone.SetProcess(true);
        lieutenantZone.SetProcessInput(true);
        ((CanvasItem)lieutenantZone).Visible = true;

        selectedWarCharacter = warCharacter;
        if (selectedWarCharacter == null)
        {
            selectedLieutenantName.Text = "Empty";
            selectedLieutenantRect.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/character.png");


        }
        else
        {
            selectedLieutenantName.Text = selectedWarCharacter.Name;
            selectedLieutenantRect.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/characterFull.png");

        }

            if (position =="right")
        {
            selectedLieutenantButton.SelfModulate = new Color("#5e8fb4");
        }
        if (position == "left")
        {
            selectedLieutenantButton.SelfModulate = new Color("#ff0b1e");
        }
    }
    /// <summary>
    /// Channg the panel to the unit panel
    /// </summary>
    /// <param name="position"></param>
    /// <param name="unit"></param>
    public void UnitZone(string position,Unit unit)
    {
        WarInformationOpen = true;
        currentZone = "Unit";
        currentPosition = position;
        // The unit id is stored so Refresh can fetch a fresh Unit from UnitDictionnary instead of
        // reusing this object.
        currentUnitId = unit.Id;

        // We disable our all children of  informations and we enable the one we need
        foreach (var item in informationZone)
        {
            item.SetProcess(false);
            item.SetProcessInput(false);
            ((CanvasItem)item).Visible = false;
        }
        unitZone.SetProcess(true);
        unitZone.SetProcessInput(true);
        ((CanvasItem)unitZone).Visible = true;

        selectedUnit = unit;
        // The picture name comes from the unit's data entry and maps to a png under unitPrefab; an
        // id missing from UnitDataDictionnary throws.
        selectedUnitRect.Texture = GD.Load<Texture2D>("res://Scenes/GameHUD/WarField/HUD/unitPrefab/" +RolePlayManager.currentRolePlay.UnitDataDictionnary[unit.IdUnitData].Picture + ".png");
        if (position == "right")
        {
            // Tints the unit button with the side colour.
            selectedUnitButton.SelfModulate = new Color("#5e8fb4");
        }
        if (position == "left")
        {
            selectedUnitButton.SelfModulate = new Color("#ff0b1e");
        }
        if (selectedUnit == null)
        {
            selectedUnitName.Text = "Empty";

        }
        else
        {
            // A unit without its own name shows its data name.
            if (unit.Name == null)
            {
                selectedUnitName.Text = unit.GetUnitData().Name;
            }
            else
            {
                selectedUnitName.Text = unit.Name;
            }
            selectedUnitQuantity.Text = "x" + unit.Quantity;
            string description = "";
            // Keywords are joined with ", " and the trailing separator removed, e.g.
            // ["Fast","Armored"] gives "Fast, Armored". An empty array leaves the text empty, and
            // the length check skips the cut.
            if (unit.GetUnitData().GeneralInfo != null && unit.GetUnitData().GeneralInfo.HasKey("KeyWord"))
            {
                foreach (KeyValuePair<string, JSONNode> item in unit.GetUnitData().GeneralInfo["KeyWord"].AsArray)
                {

                    description += (string)item.Value + ", ";
                }
                if (description.Length >= 2)
                {
                    description = description.Substring(0, description.Length - 2);
                }
            }

            selectedUnitDescription.Text = description;
            // Stats are floored for display: Power 12.7 and Life 30.2 show as 12 and 30.
            selectedUnitStat.Text = "Power : " + Math.Floor(unit.Power) + " Life : " + Math.Floor(unit.Life);
        }
    }
    public void Refresh()
    {
        // Both army ids must exist in ArmyDictionnary, otherwise the lookup throws before anything
        // is redrawn. Nothing is drawn while currentZone is unset.
        Army rightArmy = RolePlayManager.currentRolePlay.ArmyDictionnary[currentWarField.IdRightArmy];
        Army leftArmy = RolePlayManager.currentRolePlay.ArmyDictionnary[currentWarField.IdLeftArmy];
        if (currentZone == "General")
        {
            GeneralGenerator(rightArmy, leftArmy);
            // Old rows are removed before the new ones are built so each battalion appears once
            // after the deferred free.
            BattalionRemover(-1, "clean");

            BattalionArmyGenerator(rightArmy, leftArmy);
            GeneralInfo(currentPosition);

        }
        if (currentZone == "Lieutenant")
        {
            GeneralGenerator(rightArmy, leftArmy);
            BattalionRemover(-1, "clean");

            BattalionArmyGenerator(rightArmy, leftArmy);
            LieutenantZone(currentPosition,currentLieutenant);
        }
        if (currentZone == "Unit")
        {
            GeneralGenerator(rightArmy, leftArmy);
            BattalionRemover(-1, "clean");

            BattalionArmyGenerator(rightArmy, leftArmy);
            // GeneralInfo sets currentZone to "General", but UnitZone runs last, restoring "Unit"
            // and leaving the unit panel visible. The unit is looked up again so its stats are
            // current.
            GeneralInfo(currentPosition);
            Unit unit = RolePlayManager.currentRolePlay.UnitDictionnary[currentUnitId];
            UnitZone(currentPosition, unit);


        }


    }
}
