using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class CharacterStatManager : Node
{
    public static CharacterStatManager instance;

    /// <summary>
    /// characterStats and characterSubStats map to the same row script, keyed once by stat id and
    /// once by the linked substat id. A change to either one finds the same HUD row.
    /// </summary>
    public Dictionary<string, Node> characterStats = new Dictionary<string, Node>();
    public Dictionary<string, Node> characterSubStats = new Dictionary<string, Node>();
    /// <summary>
    /// A single map for stats and substats, so a stat and a substat with the same Id collide here.
    /// </summary>
    public Dictionary<string, Node> stuffStats = new Dictionary<string, Node>();

    [Export] private Node scrollViewContentCharacterStat;
    [Export] private Node scrollViewContentStuffStat;

    // Start is called before the first frame update
    public override void _Ready()
    {
        instance = this;
    }

    /// <summary>
    /// Needs currentGameCharacter and RolePlayManager.currentRolePlay already loaded. Calling it a
    /// second time throws ArgumentException, because Dictionary.Add rejects the ids already
    /// present.
    /// </summary>
    public void CreationCharacterStatList()
    {
        GD.Print("creation Character list appeller");
        foreach (var d in ClientUDP.instance.currentGameCharacter.StatDictionnary) //List des Pstats du perso en cours 
        {
            var StatListScrollItemObject = GD.Load<PackedScene>("res://Scenes/GameHUD/CharacterStat/StatListScrollVIew/statList.tscn");//on load la scene qui ressemble à une posk prefab (le fond d'ecran de la stat list )
            var instanceStatListScrollItem = StatListScrollItemObject.Instantiate();//on creer notre posk prefab;

            scrollViewContentCharacterStat.AddChild(instanceStatListScrollItem);//on add notre posk prefab a l'ui en la siuaant dans la liste (qui est mis a jour automatiquement)
            var pstatScript = instanceStatListScrollItem.GetNode("Script");//pour faire des trucs dedans
            characterStats.Add(d.Value.Id, pstatScript);
            characterSubStats.Add(d.Value.playerSubstatHUDLink.Id, pstatScript);
            (pstatScript as StatListScrollItem).playerStat = d.Value; //on attribue le bon id stat a notre posk prefab via le script stat list scroll item
            // Throws KeyNotFoundException if the character has a stat the loaded role play does
            // not define.
            var rpStat = RolePlayManager.currentRolePlay.StatDictionnary[d.Value.Id];
            //defintion var color en macro de teinte + letragiage 
            var color = new Color("#" + rpStat.Color);
            (pstatScript as StatListScrollItem).ChangeColor(color); //on lui passe la couleur pour qu'elle se mette a jour 
            (pstatScript as StatListScrollItem).RefreshHUD();//on fait ched de défaut de syncronisation 
        }
    }

    //début copie du corps de fonction au dessus :

    public void CreationStuffStatList()
    {
        GD.Print("creation Character list appeller");
        foreach (var d in ClientUDP.instance.currentGameCharacter.StatDictionnary)
        {
            var stuffStatScrollItemObject = GD.Load<PackedScene>("res://Scenes/GameHUD/CharacterStat/Stuff/stuffStat.tscn");
            var instanceStuffStatScrollItem = stuffStatScrollItemObject.Instantiate();

            scrollViewContentStuffStat.AddChild(instanceStuffStatScrollItem);
            var pstatScript = instanceStuffStatScrollItem.GetNode("Script");
            addOneStuffStatList(d.Value, pstatScript);

        }

        foreach (var d in ClientUDP.instance.currentGameCharacter.SubStatDictionnary)
        {
            var stuffStatScrollItemObject = GD.Load<PackedScene>("res://Scenes/GameHUD/CharacterStat/Stuff/stuffStat.tscn");
            var instanceStuffStatScrollItem = stuffStatScrollItemObject.Instantiate();

            scrollViewContentStuffStat.AddChild(instanceStuffStatScrollItem);
            var pstatScript = instanceStuffStatScrollItem.GetNode("Script");
            addOneStuffStatList(d.Value, pstatScript);

        }
    }

    /// <summary>
    /// pStat must really be PlayerStats when StatType is Stat and PlayerSubStat when it is SubStat,
    /// or the casts throw. Any other StatType adds nothing.
    /// </summary>
    public void addOneStuffStatList(IPlayerStat pStat, Node inst)
    {
        if (pStat.StatType == StatType.Stat)
        {
            stuffStats.Add(((PlayerStats)pStat).Id, inst);
            var rpStat = RolePlayManager.currentRolePlay.StatDictionnary[((PlayerStats)pStat).Id];
            // rpStat.Color is stored without '#', so one is prepended before the Color constructor
            // parses it as HTML hex.
            var color = new Color("#" + rpStat.Color);    
            (inst as StuffStatScrollItem).ChangeColor(color); //on lui passe la couleur pour qu'elle se mette a jour 
            
            (inst as StuffStatScrollItem).playerStuffStat = (PlayerStats)pStat; //on attribue le bon id stat a notre posk prefab via le script stat list scroll item
            (inst as StuffStatScrollItem).statName.Text = RolePlayManager.currentRolePlay.StatDictionnary[((PlayerStats)pStat).Id].Name;
            (inst as StuffStatScrollItem).statStuffBonus.Text = ((PlayerStats)pStat).StuffCheck.ToString();

        } else if (pStat.StatType == StatType.SubStat)
        {
            stuffStats.Add(((PlayerSubStat)pStat).Id, inst);
            var rpStat = RolePlayManager.currentRolePlay.SubStatDictionnary[((PlayerSubStat)pStat).Id];
            var color = new Color("#" + rpStat.Color);
            (inst as StuffStatScrollItem).ChangeColor(color); //on lui passe la couleur pour qu'elle se mette a jour 

            (inst as StuffStatScrollItem).playerStuffStat = (PlayerSubStat)pStat; //on attribue le bon id stat a notre posk prefab via le script stat list scroll item
            (inst as StuffStatScrollItem).statName.Text = RolePlayManager.currentRolePlay.SubStatDictionnary[((PlayerSubStat)pStat).Id].Name;
            (inst as StuffStatScrollItem).statStuffBonus.Text = ((PlayerSubStat)pStat).Stuff.ToString();
        }
        
        
        
    }

    //fin copie du corps de fonction

    public void OnClickSave()
    {
        // The server checks the character is the sender's and writes its SQL (WriteSQLInsertCharacterStat).
        NetworkManager.instance.SaveYourGameCharacter(((ISerializable)ClientUDP.instance.currentGameCharacter).Serialize());
    }

    /// <summary>
    /// Builds one parameterised statement per value, with '?' placeholders and a matching argument
    /// array; nothing runs here. The caller executes the list in order. Any stat with no
    /// playerSubstatHUDLink makes this throw.
    /// </summary>
    public static List<(string, object[])> WriteSQLInsertCharacterStat(GameCharacterData character)// creer les requetes (valeurs en parametres) que le server lance pour ce personnage
    {
        List<(string, object[])> result = new List<(string, object[])>();
        // Ids carry a two-character prefix that the tables do not store, so "XY123" becomes "123".
        // An id shorter than two characters throws ArgumentOutOfRangeException.
        string characterId = character.Id.Substring(2);
        //Stat
        foreach (var playerStat in character.StatDictionnary.Values) {
           
            result.Add(("UPDATE PlayerStats SET base = ? WHERE gameCharacterId = ? AND statId = ?;", new object[] { playerStat.Base, characterId, playerStat.Id.Substring(2) }));
     
            result.Add(("UPDATE PlayerStats SET baseCheck = ? WHERE gameCharacterId = ? AND statId = ?;", new object[] { playerStat.BaseCheck, characterId, playerStat.Id.Substring(2) }));
            foreach (var statModif in playerStat.StatModifierDictionnary.Values)
            {
                // Keeps the full prefixed id as the target, unlike the UPDATEs. ON DUPLICATE KEY
                // makes a repeated save overwrite the existing modifier row instead of adding a
                // second one.
                result.Add(("Insert into GameCharactersModifier (targetStatIdWithPrefix, gameCharacterId,statModifierName, sourceId, modifierNumber) Values (?,?,?,?,?) ON DUPLICATE KEY UPDATE sourceId=VALUES(sourceId), modifierNumber=VALUES(modifierNumber) ;", new object[] { playerStat.Id, characterId, statModif.Id, statModif.SourceId, statModif.ModifierNumber }));
            }

            //SubStat connection
            result.Add(("UPDATE PlayerSubStat SET base = ? WHERE gameCharacterId = ? AND statId = ?;", new object[] { playerStat.playerSubstatHUDLink.Base, characterId, playerStat.playerSubstatHUDLink.Id.Substring(2) }));
            foreach (var subStatModif in playerStat.playerSubstatHUDLink.SubStatModifierDictionnary.Values)
            {
                result.Add(("Insert into GameCharactersModifier (targetStatIdWithPrefix, gameCharacterId,statModifierName, sourceId, modifierNumber) Values (?,?,?,?,?) ON DUPLICATE KEY UPDATE sourceId=VALUES(sourceId), modifierNumber=VALUES(modifierNumber) ;", new object[] { playerStat.playerSubstatHUDLink.Id, characterId, subStatModif.Id, subStatModif.SourceId, subStatModif.ModifierNumber }));
            }
        }

        //Stuff
        foreach (IPlayerStat sStat in character.StatDictionnary.Values.Concat<IPlayerStat>(character.SubStatDictionnary.Values)) {
            string table = "";
            string column = "";
            int stuffValue = 0;

            if (sStat.StatType == StatType.Stat)
            {
                table = "PlayerStats";
                column = "stuffCheck";
                stuffValue = ((PlayerStats)sStat).StuffCheck;
            } else if (sStat.StatType == StatType.SubStat)
            {
                table = "PlayerSubStat";
                column = "stuff";
                stuffValue = ((PlayerSubStat)sStat).Stuff;
            } else
            {
                GD.Print("no statype listed in the CharacterStatManager fonction WriteSQLInsertCharacterStat");
            }
                

            StringBuilder sb = new StringBuilder();
            // Only the table and column names are formatted into the text, and both come from the
            // fixed literals above. The values still go through placeholders.
            sb.AppendFormat(@"UPDATE {0} SET {1} = ? WHERE gameCharacterId = ? AND statId = ?;", table, column);
                result.Add((sb.ToString(), new object[] { stuffValue, characterId, sStat.Id.Substring(2) }));

        }
        return result;
    }





}
