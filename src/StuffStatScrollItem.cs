/*
 * Lets the user enter an equipment bonus for one stat or substat. The typed value is parsed and
 * stored on playerStuffStat as StuffCheck or Stuff, depending on its StatType. Then the
 * StatListScrollItem registered under the same Id in CharacterStatManager.instance gets its total
 * label updated. If that Id is not registered, nothing is stored.
 */
using Godot;
using System.Linq;
using System;


public partial class StuffStatScrollItem : Node
{
	[Export]
	public Label statName;

	[Export]
	public LineEdit statStuffBonus;

	[Export]
	public CanvasItem prefab;

	[Export]
	public Node node;

	public IPlayerStat playerStuffStat;

	public void OnChangeStatStuffBonus(string newString)
	{
		int value = 0;

		// Empty input, or any non-digit character, stores 0. A digit string too large for an int
		// makes Int32.Parse throw.
		if(newString != "")
		{
			if (newString.Any(c => !char.IsDigit(c)))
			{
				Console.WriteLine("The string contains non-numeric characters.");
			}
			else
			{
				value = Int32.Parse(newString);
			}
		}

		if(playerStuffStat.StatType == StatType.Stat)
		{
			if(!CharacterStatManager.instance.characterStats.ContainsKey(((PlayerStats)playerStuffStat).Id))
				return;

			((PlayerStats)playerStuffStat).StuffCheck = value;

			((StatListScrollItem)CharacterStatManager.instance.characterStats[((PlayerStats)playerStuffStat).Id]).accTotal.Text = ((PlayerStats)playerStuffStat).TotalCheck.ToString();
		}

		if(playerStuffStat.StatType == StatType.SubStat)
		{	
			// Prints the Id, whether it is registered, and then every registered substat key to
			// the Godot output.
			GD.Print(((PlayerSubStat)playerStuffStat).Id);
			GD.Print(CharacterStatManager.instance.characterSubStats.ContainsKey(((PlayerSubStat)playerStuffStat).Id));

			foreach (var item in CharacterStatManager.instance.characterSubStats.Keys)
			{
				GD.Print(item);
			}

			if(!CharacterStatManager.instance.characterSubStats.ContainsKey(((PlayerSubStat)playerStuffStat).Id))
				return;
			
			((PlayerSubStat)playerStuffStat).Stuff = value;

			((StatListScrollItem)CharacterStatManager.instance.characterSubStats[((PlayerSubStat)playerStuffStat).Id]).subStatTotal.Text = ((PlayerSubStat)playerStuffStat).Total.ToString();


		}
		
	}
	

	public void ChangeColor(Color c)
	{
		prefab.Modulate = c;

	}

	
}
