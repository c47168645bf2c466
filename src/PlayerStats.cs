/*
 * Tracks one character stat as four additive parts (base, mj, stuff, bonus) whose sum is cached in
 * Total, plus a separate set of check values. Every part setter pushes its delta through Total.
 * Total's setter runs ApplyStatsModifiers while the old cached total is still in place, which
 * carries the change to other stats named in the stat definition's OtherInfo. While
 * CanApplyModifiers is false these pushes are dropped. Turning the flag on recomputes Total from
 * the parts in one step.
 */
using Godot;
using SimpleJSON;
using System.Collections.Generic;

public partial class PlayerStats : IPlayerStat, ISerializable, IDatabase
{
	// Variables
	private int _base = 0;
	private int _mj = 0;
	private int _stuff = 0;
	private int _bonus = 0;
	private int _total = 0;
	/// <summary>
	/// Starts false, so part setters that run before it is enabled leave _total at 0 and fire no
	/// modifiers.
	/// </summary>
	private bool _canApplyModifiers = false;

	// Tools Variables for editor
	public GameCharacterData gameCharacterData; // GameCharacterData

	/// <summary>
	/// Modifiers that other stats' rules have placed on this stat, keyed by rule id. RuleStat reads
	/// the stored ModifierNumber back to undo a modifier before replacing it.
	/// </summary>
	public Dictionary<string, StatModifier> _StatModifierDictionnary = new Dictionary<string, StatModifier>();

	public PlayerSubStat playerSubstatHUDLink;

	// IDatabase
	[Column("statId", DatabaseContextEnum.Save, Prefix = "0S")]
	public string Id { get; set; }

	[Column("base", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
	public int Base
	{
		get => _base;
		set
		{
			// Reads the old part before overwriting it so the delta is right; for example, Base
			// going from 3 to 5 with Total 10 sets Total to 12.
			Total += value - _base;
			_base = value;
		}
	}

	[Column("mj", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
	public int Mj
	{
		get => _mj;
		set
		{
			Total += value - _mj;
			_mj = value;
		}
	}

	[Column("stuff", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
	public int Stuff
	{
		get => _stuff;
		set
		{
			Total += value - _stuff;
			_stuff = value;
		}
	}

	[Column("bonus", DatabaseContextEnum.Save | DatabaseContextEnum.Nerf)]
	public int Bonus
	{
		get => _bonus;
		set
		{
			Total += value - _bonus;
			_bonus = value;
		}
	}

	public int Total
	{
		get => _total;
		set
		{
			// When disabled, the value is discarded and no modifiers run; the parts still change,
			// and the next enabling of CanApplyModifiers rebuilds Total from them.
			if (!CanApplyModifiers) return;

			// Must run before _total is updated, because ApplyStatsModifiers compares the step
			// increments in the old _total with those in newValue.
			ApplyStatsModifiers(value);
			_total = value;
		}
	}

	[Column("baseCheck", DatabaseContextEnum.Nerf)]
	public int BaseCheck { get; set; } // Used for Check 

	/// <summary>
	/// Has no Column and is not in SerializableAttributes. It is the check part that another stat's
	/// statModifiers entries adjust.
	/// </summary>
	public int ModifiersCheck { get; set; } // Used for Check 

	[Column("mjCheck", DatabaseContextEnum.Nerf | DatabaseContextEnum.Save)]
	public int MjCheck { get; set; } // Used for Check 

	[Column("stuffCheck", DatabaseContextEnum.Nerf | DatabaseContextEnum.Save)]
	public int StuffCheck { get; set; } // Used for Check 

	[Column("bonusCheck", DatabaseContextEnum.Nerf | DatabaseContextEnum.Save)]
	public int BonusCheck { get; set; } // Used for Check 

	public int TotalCheck { get { return BaseCheck + ModifiersCheck + MjCheck + StuffCheck + BonusCheck; } }

	// Get StatType
	public StatType StatType
	{
		get { return StatType.Stat; }
	}

	public bool CanApplyModifiers
	{
		get => _canApplyModifiers;
		set
		{
			_canApplyModifiers = value;
			// Enabling routes the full sum through the Total setter, so modifiers fire once for
			// the jump from the current _total to that sum. Disabling leaves _total as it was.
			if (value) Total = Base + Mj + Stuff + Bonus;
		}
	}

	public int StatValue { get { return Total; } }

	public Dictionary<string, StatModifier> StatModifierDictionnary
	{
		get
		{
			return _StatModifierDictionnary;
		}
		set
		{
			_StatModifierDictionnary = value;
		}
	}

	public List<string> SerializableAttributes
	{
		get =>
			new List<string>
			{
				"Id", "Base", "Mj", "Stuff", "Bonus", "BaseCheck", "MjCheck", "StuffCheck", "BonusCheck",
				"StatModifierDictionnary"
			};
	}


	/// <summary>
	/// Runs three independent passes over the stat definition's OtherInfo. statModifiers shift
	/// other stats by the whole steps crossed, substatLink stores the linked sub stat in
	/// playerSubstatHUDLink, and statRule re-derives rule bonuses from newValue.
	/// </summary>
	public void ApplyStatsModifiers(int newValue)
	{

		if (StatModifierDictionnary is null)
		{
			StatModifierDictionnary = new Dictionary<string, StatModifier>();
		}

		var currRoleplay = RolePlayManager.currentRolePlay;
		// The definition is looked up by this stat's Id in the current roleplay; a missing id
		// throws KeyNotFoundException.
		var currStatData = currRoleplay.StatDictionnary[Id];

		//Changement des bar data en fonction des barres_modifieurs
		if (currStatData.OtherInfo != null && currStatData.OtherInfo.HasKey("statModifiers"))
		{

			foreach (KeyValuePair<string, JSONNode> itemNode in currStatData.OtherInfo["statModifiers"]) // Appliquer les modifications de barre
			{
				//La stat de base a son otherInfo du style {statModifiers : {"HPPLUS", {statId: "0B1", step: 4, value: 1}}  (le 1er HPPLUS est la clé son junk value mais j'ai besoin d'une clé de type string)
				//La on cherche alors des vrais infomation
				var modifier = (JSONObject)itemNode;
				if (!modifier.HasKey("statId") || !modifier.HasKey("step") || !modifier.HasKey("value")) continue;

				var statId = (string)modifier["statId"]; // Id de la barre a modifie
				var step = modifier["step"].AsInt; // Ne jamais mettre un int autre que 4
				var value = modifier["value"].AsInt; // la valeur du modifieur associé a l'int en tant que total
				var statOut = gameCharacterData.FindPlayerStat(statId); // Getting the stat

				if (statOut is null) continue;

				if (statOut.StatType == StatType.Bar)
				{
					// Only whole steps crossed count. With step 4 and value 1, going from total 7
					// to 9 moves from 1 to 2 increments and adds 1, while going from 5 to 7 adds
					// nothing. A step of 0 makes the division throw DivideByZeroException.
					int oldNumberOfIncrement = _total / step;
					int newNumberOfIncrement = newValue / step;
					((PlayerBar)statOut).MaxModifiers += (newNumberOfIncrement - oldNumberOfIncrement) * value;
				}
				else if (statOut.StatType == StatType.Stat)
				{
					int oldNumberOfIncrement = _total / step;
					int newNumberOfIncrement = newValue / step;
					((PlayerStats)statOut).ModifiersCheck += (newNumberOfIncrement - oldNumberOfIncrement) * value;
				}
			}
		}
		if (currStatData.OtherInfo != null && currStatData.OtherInfo.HasKey("substatLink"))
		{
			// The found stat is cast to PlayerSubStat, so a link to any other stat type throws
			// InvalidCastException.
			playerSubstatHUDLink = (PlayerSubStat)gameCharacterData.FindPlayerStat((string)currStatData.OtherInfo["substatLink"]);
		}
		if (currStatData.OtherInfo != null && currStatData.OtherInfo.HasKey("statRule"))
		{
			foreach (KeyValuePair<string, JSONNode> itemNode in currStatData.OtherInfo["statRule"])
			{
				JSONObject upgradeStatListRule = (JSONObject)itemNode;
				// Each statRule entry is applied twice: rule1 with no offset, and rule2 with 8
				// added to its bonus.
				RuleStat(upgradeStatListRule, newValue, "rule1", 0);
				RuleStat(upgradeStatListRule, newValue, "rule2", 8);
			}
		}
	}
	
	/// <summary>
	/// Adds number to the field that carries rule bonuses for each stat type: BaseCheck for stats,
	/// MaxBase for bars, and Base for special and sub stats. For a sub stat, the Base setter also
	/// moves its Total.
	/// </summary>
	public void ApplyModifierToStat(IPlayerStat stat, int number)
	{

		if (stat.StatType == StatType.Stat)
		{
			((PlayerStats)stat).BaseCheck += number;
		}
		if (stat.StatType == StatType.Bar)
		{
			((PlayerBar)stat).MaxBase += number;
		}
		if (stat.StatType == StatType.SpecialStat)
		{
			((PlayerSpecialStat)stat).Base += number;
		}
		if (stat.StatType == StatType.SubStat)
		{
			((PlayerSubStat)stat).Base += number;
		}
	}
	/// <summary>
	/// Replaces the bonus this stat's rule puts on another stat. The modifier stored under ruleName
	/// plus this stat's Id is undone and removed, then a fresh bonus is applied and stored under
	/// the same key, so Add never meets a duplicate. A null result from FindPlayerStat makes the
	/// StatType check throw.
	/// </summary>
	public void RuleStat(JSONObject rule, int newValue, string ruleName, int number)
	{
		//The rule model is "{"rule1": "ST2","rule2": "ST30"}"
		if (rule.HasKey(ruleName))
		{
			int bonus = 0;
			IPlayerStat statOut = gameCharacterData.FindPlayerStat((string)rule[ruleName]);
			// For example, rule1 on stat 0S3 gives the key rule10S3, so the same rule from
			// different source stats stays separate.
			var ruleId = ruleName + Id;
			if (statOut.StatType == StatType.Stat)
			{

				if (((PlayerStats)statOut).StatModifierDictionnary.ContainsKey(ruleId))
				{
					ApplyModifierToStat(statOut, -1 * ((PlayerStats)statOut).StatModifierDictionnary[ruleId].ModifierNumber);
					((PlayerStats)statOut).StatModifierDictionnary.Remove(ruleId);
				}
			}
			if (statOut.StatType == StatType.Bar)
			{

				if (((PlayerBar)statOut).BarModifierDictionnary.ContainsKey(ruleId))
				{
					ApplyModifierToStat(statOut, -1 * ((PlayerBar)statOut).BarModifierDictionnary[ruleId].ModifierNumber);
					((PlayerBar)statOut).BarModifierDictionnary.Remove(ruleId);
				}
			}
			if (statOut.StatType == StatType.SpecialStat)
			{

				if (((PlayerSpecialStat)statOut).SpecialStatModifierDictionnary.ContainsKey(ruleId))
				{
					ApplyModifierToStat(statOut, -1 * ((PlayerSpecialStat)statOut).SpecialStatModifierDictionnary[ruleId].ModifierNumber);
					((PlayerSpecialStat)statOut).SpecialStatModifierDictionnary.Remove(ruleId);
				}
			}
			if (statOut.StatType == StatType.SubStat)
			{

				if (((PlayerSubStat)statOut).SubStatModifierDictionnary.ContainsKey(ruleId))
				{
					ApplyModifierToStat(statOut, -1 * ((PlayerSubStat)statOut).SubStatModifierDictionnary[ruleId].ModifierNumber);
					((PlayerSubStat)statOut).SubStatModifierDictionnary.Remove(ruleId);
				}
			}
			
			// The bonus rises by 4, then 3, then 2, then 1 per point. Values 2, 3, 5, 7 and 8 give
			// 0, 3, 8, 11 and 12 before number is added, and values below 2 go negative, with 0
			// giving -8.
			if (newValue < 3)
			{
				bonus = newValue * 4 - 8 + number;
			}
			else if (newValue < 5)
			{
				bonus = newValue * 3 - 6 + number;
			}
			else if (newValue < 7)
			{
				bonus = newValue * 2 - 2 + number;
			}
			else
			{
				bonus = newValue + 4 + number;
			}
			ApplyModifierToStat(statOut, bonus);
			if (statOut.StatType == StatType.Stat)
			{
				StatModifier statModifier = new StatModifier(ruleId, rule[ruleName].Value, bonus);
				((PlayerStats)statOut).StatModifierDictionnary.Add(ruleId, statModifier);
			}
			if (statOut.StatType == StatType.Bar)
			{
				BarModifier barModifier = new BarModifier(ruleId, rule[ruleName].Value, bonus);
				((PlayerBar)statOut).BarModifierDictionnary.Add(ruleId, barModifier);
			}
			if (statOut.StatType == StatType.SpecialStat)
			{
				SpecialStatModifier specialStatModifier = new SpecialStatModifier(ruleId, rule[ruleName].Value, bonus);
				((PlayerSpecialStat)statOut).SpecialStatModifierDictionnary.Add(ruleId, specialStatModifier);
			}
			if (statOut.StatType == StatType.SubStat)
			{
				SubStatModifier subStatModifier = new SubStatModifier(ruleId, rule[ruleName].Value, bonus);
				((PlayerSubStat)statOut).SubStatModifierDictionnary.Add(ruleId, subStatModifier);
			}   	 
		}
	}

}
