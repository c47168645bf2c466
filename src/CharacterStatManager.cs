using Godot;
using System;
using System.Collections.Generic;
using System.Text;

public partial class CharacterStatManager : Node
{
    public static CharacterStatManager instance;

    public Dictionary<string, Node> characterStats = new Dictionary<string, Node>();
    public Dictionary<string, Node> characterSubStats = new Dictionary<string, Node>();
    public Dictionary<string, Node> stuffStats = new Dictionary<string, Node>();

    [Export] private Node scrollViewContentCharacterStat;
    [Export] private Node scrollViewContentStuffStat;

    // Start is called before the first frame update
    public override void _Ready()
    {
        instance = this;
    }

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

    public void addOneStuffStatList(IPlayerStat pStat, Node inst)
    {
        if (pStat.StatType == StatType.Stat)
        {
            stuffStats.Add(((PlayerStats)pStat).Id, inst);
            var rpStat = RolePlayManager.currentRolePlay.StatDictionnary[((PlayerStats)pStat).Id];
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
        string request = WriteSQLInsertCharacterStat();
        NetworkManager.instance.SaveYourGameCharacter(((ISerializable)ClientUDP.instance.currentGameCharacter).Serialize());
        NetworkManager.instance.WriteSQL(request); //bizarrement plus un bizroute que ça passe par sql , plus performant mais avoir une task ultra simple posant quelques soucis dans sa realisation 
        //perso - pour avanc mieux vaut rapide qu'optimal 
       
    }

    public string WriteSQLInsertCharacterStat()// creer lse datas à send au server pour l'affecter dans ta table du server 
    {
        string result = "";
        //Stat
        foreach (var stat in characterStats.Values) {
           
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"UPDATE PlayerStats SET base = {0} WHERE gameCharacterId = {1} AND statId = {2};", (stat as StatListScrollItem).playerStat.Base, ClientUDP.instance.currentGameCharacter.Id.Substring(2), (stat as StatListScrollItem).playerStat.Id.Substring(2));
            result += sb.ToString();
     
            StringBuilder sbu = new StringBuilder();
            sbu.AppendFormat(@"UPDATE PlayerStats SET baseCheck = {0} WHERE gameCharacterId = {1} AND statId = {2};", (stat as StatListScrollItem).playerStat.BaseCheck, ClientUDP.instance.currentGameCharacter.Id.Substring(2), (stat as StatListScrollItem).playerStat.Id.Substring(2));
            result += sbu.ToString();
            foreach (var statModif in (stat as StatListScrollItem).playerStat.StatModifierDictionnary.Values)
            {
                StringBuilder sbStatModif = new StringBuilder();
                sbStatModif.AppendFormat(@"Insert into GameCharactersModifier (targetStatIdWithPrefix, gameCharacterId,statModifierName, sourceId, modifierNumber) Values ({0},{1},{2},{3},{4}) ON DUPLICATE KEY UPDATE sourceId={3}, modifierNumber={4} ;", SqlQuote((stat as StatListScrollItem).playerStat.Id), ClientUDP.instance.currentGameCharacter.Id.Substring(2), SqlQuote(statModif.Id), statModif.SourceId, statModif.ModifierNumber);
                result += sbStatModif.ToString();
            }

            //SubStat connection
            StringBuilder sbSub = new StringBuilder();
            sbSub.AppendFormat(@"UPDATE PlayerSubStat SET base = {0} WHERE gameCharacterId = {1} AND statId = {2};", (stat as StatListScrollItem).playerStat.playerSubstatHUDLink.Base, ClientUDP.instance.currentGameCharacter.Id.Substring(2), (stat as StatListScrollItem).playerStat.playerSubstatHUDLink.Id.Substring(2));
            result += sbSub.ToString();
            foreach (var subStatModif in (stat as StatListScrollItem).playerStat.playerSubstatHUDLink.SubStatModifierDictionnary.Values)
            {
                StringBuilder sbStatModif = new StringBuilder();
                sbStatModif.AppendFormat(@"Insert into GameCharactersModifier (targetStatIdWithPrefix, gameCharacterId,statModifierName, sourceId, modifierNumber) Values ({0},{1},{2},{3},{4}) ON DUPLICATE KEY UPDATE sourceId={3}, modifierNumber={4} ;", SqlQuote((stat as StatListScrollItem).playerStat.playerSubstatHUDLink.Id), ClientUDP.instance.currentGameCharacter.Id.Substring(2), SqlQuote(subStatModif.Id), subStatModif.SourceId, subStatModif.ModifierNumber);
                result += sbStatModif.ToString();
            }
        }

        //Stuff
        foreach (var sStat in stuffStats.Values) {
            string table = "";
            string column = "";
            int stuffValue = 0;

            if ((sStat as StuffStatScrollItem).playerStuffStat.StatType == StatType.Stat)
            {
                table = "PlayerStats";
                column = "stuffCheck";
                stuffValue = ((PlayerStats)(sStat as StuffStatScrollItem).playerStuffStat).StuffCheck;
            } else if ((sStat as StuffStatScrollItem).playerStuffStat.StatType == StatType.SubStat)
            {
                table = "PlayerSubStat";
                column = "stuff";
                stuffValue = ((PlayerSubStat)(sStat as StuffStatScrollItem).playerStuffStat).Stuff;
            } else
            {
                GD.Print("no statype listed in the CharacterStatManager fonction WriteSQLInsertCharacterStat");
            }
                

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"UPDATE {0} SET {1} = {2} WHERE gameCharacterId = {3} AND statId = {4};", table, column, stuffValue , ClientUDP.instance.currentGameCharacter.Id.Substring(2), (sStat as StuffStatScrollItem).playerStuffStat.Id.Substring(2));
                result += sb.ToString();

        }
        return result;
    }

    private static string SqlQuote(string value)
    {
        return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }




}
