/*
 * Drives one row of the stat list. RefreshHUD fills the labels from playerStat and from the
 * current role play's name dictionaries. Editing the base field writes back to playerStat and
 * refreshes the row, and ChangeColor tints the row's three sections. playerStat must be set before
 * either refresh runs.
 */
using Godot;
using System.Linq;
using System;


public partial class StatListScrollItem : Node
{
	[Export]
	public CanvasItem stat;

	[Export]
	public CanvasItem acc;

	[Export]
	public CanvasItem substat;

	[Export]
	public Label statName;

	[Export]
	public Label statStar;

	[Export]
	public LineEdit statBase;

	[Export]
	public Label subStatName;

	[Export]
	public Label subStatBasePerm;

	[Export]
	public Label subStatTalent;

	[Export]
	public Label subStatTotal;

	[Export]
	public Label accBasePerm;

	[Export]
	public Label accTalent;

	[Export]
	public Label accTotal;


	
	public PlayerStats playerStat;

	public void ChangeColor(Color c)
	{
		stat.Modulate = c;
		acc.Modulate = c;
		substat.Modulate = c;

	}
	
	public void RefreshHUD()
	{

		statName.Text = RolePlayManager.currentRolePlay.StatDictionnary[playerStat.Id].Name;
		// A base of zero leaves the field as it is, so an empty entry is not replaced by "0".
		if(playerStat.Base != 0)
		{
			statBase.Text = playerStat.Base.ToString();
		}
		accTotal.Text = playerStat.TotalCheck.ToString();
		StarRefresh();

		subStatName.Text = RolePlayManager.currentRolePlay.SubStatDictionnary[playerStat.playerSubstatHUDLink.Id].Abr;
		subStatTotal.Text = playerStat.playerSubstatHUDLink.Total.ToString();

	}

	public void OnChangeStatBase(string newString)
	{
		int value = 0;

		// This reads the LineEdit's text rather than newString. Empty text, or any non-digit
		// character such as a minus sign, leaves value at 0.
		if(statBase.Text != "")
		{
			if (statBase.Text.Any(c => !char.IsDigit(c)))
			{
				Console.WriteLine("The string contains non-numeric characters.");
			}
			else
			{
				value = Int32.Parse(statBase.Text);
			}
		}

		playerStat.Base = value;
		RefreshHUD();
	}


	public void StarRefresh()
	{
		string starres = "";

		// One star per point of Total: a Total of 3 gives "★★★", and zero or less gives an empty
		// label.
		for(int i = 0; i < playerStat.Total; i++)
		{
			starres += "★";
		}

		statStar.Text = starres;
	}
	
}
