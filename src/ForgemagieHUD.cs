/*
 * Runs a level-cost tally for enchanting an item and keeps it in Godot text fields. Each step
 * rolls a dice cost for the chosen rarity and adds one point for every targeted stat that is still
 * blank or zero. If the new total fits under the maximum level, it is stored and each stat picked
 * in the rarity's option buttons rises by one. If it overshoots, every field is reset to zero.
 * _Ready must build the name-to-field dictionary before ChangeValue runs, because every stat
 * lookup goes through it.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Numerics;

public partial class ForgemagieHUD : Node
{
    #region TextEdit
    /// <summary>
    /// The current and max level fields hold the running cost and its ceiling. They are not in the
    /// dictionary, so ChangeValue resets them on their own.
    /// </summary>
    [Export] public TextEdit TextEditCurrentLevel { get; set; }
    [Export] public TextEdit TextEditMaxLevel { get; set; }
    [Export] public TextEdit TextEditLife { get; set; }
    [Export] public TextEdit TextEditMana { get; set; }
    [Export] public TextEdit TextEditIni { get; set; }
    [Export] public TextEdit TextEditStrenght { get; set; }
    [Export] public TextEdit TextEditAgi { get; set; }
    [Export] public TextEdit TextEditIntel { get; set; }
    [Export] public TextEdit TextEditStamina { get; set; }
    [Export] public TextEdit TextEditSpirit { get; set; }
    [Export] public TextEdit TextEditCharisma { get; set; }
    [Export] public TextEdit TextEditAD { get; set; }
    [Export] public TextEdit TextEditCritStrenght { get; set; }
    [Export] public TextEdit TextEditAP { get; set; }
    [Export] public TextEdit TextEditParry { get; set; }
    [Export] public TextEdit TextEditElemParry { get; set; }
    [Export] public TextEdit TextEditPL { get; set; }
    #endregion TextEdit
    #region OptionButton
    /// <summary>
    /// Each button's selected Text is used directly as a dictionary key, so every item text must
    /// match a key from _Ready exactly, such as "Crit Strenght" or "EP".
    /// </summary>
    [Export] public OptionButton OptionButtonCommunRes { get; set; }
    [Export] public OptionButton OptionButtonUncoSubstat { get; set; }
    [Export] public OptionButton OptionButtonRarePreci { get; set; }
    [Export] public OptionButton OptionButtonEpiquePreci { get; set; }
    [Export] public OptionButton OptionButtonLegendaryPreci { get; set; }
    [Export] public OptionButton OptionButtonLegendarySubstat { get; set; }
    [Export] public OptionButton OptionButtonLegendarySubstat2 { get; set; }
	#endregion OptionButton

	/// <summary>
	/// Maps stat names to their fields, so a name read from an option button can reach the field it
	/// edits.
	/// </summary>
	public Dictionary<string, TextEdit> textEditDictionary;

	public override void _Ready()
	{
        // The editor assigns the exported fields before _Ready, so capturing them here gives the
        // dictionary live references. Any lookup before this runs hits a null dictionary.
        textEditDictionary = new Dictionary<string, TextEdit>(){
            { "Life", TextEditLife },
            { "Mana", TextEditMana },
            { "Ini", TextEditIni },
            { "Strenght", TextEditStrenght },
            { "Agi", TextEditAgi },
            { "Intel", TextEditIntel },
            { "Stamina", TextEditStamina },
            { "Spirit", TextEditSpirit },
            { "Charisma", TextEditCharisma },
            { "AD", TextEditAD },
            { "Crit Strenght", TextEditCritStrenght },
            { "AP", TextEditAP },
            { "Parry", TextEditParry },
            { "EP", TextEditElemParry },
            { "PL", TextEditPL }
		};
	}

	/// <summary>
	/// A name that is not a key throws KeyNotFoundException. Text that is not a whole number makes
	/// int.Parse throw.
	/// </summary>
	public void AddTextEdit(string textEdit, int add)
	{
        var AddStat = 0;
        // Writing "0" back to a blank field lets int.Parse succeed and leaves a visible zero.
        if (string.IsNullOrWhiteSpace(textEditDictionary[textEdit].Text)){ 
            textEditDictionary[textEdit].Text = "0";
        }
        AddStat = int.Parse(textEditDictionary[textEdit].Text);
        textEditDictionary[textEdit].Text = (AddStat + add).ToString(); 
    }

	/// <summary>
	/// Builds the level cost from the zero-stat surcharge plus a dice roll, then either applies it
	/// or wipes the sheet.
	/// </summary>
	public void ChangeValue (string rarity)
	{
        var levelCost = 0;
        
        // The printed call only reads field text, so it returns the same surcharge as the next
        // line.
        GD.Print(AdditionForgemagieCost(rarity));
        levelCost += AdditionForgemagieCost(rarity);
        levelCost += ForgemageDice(rarity);

        // Blank level fields count as zero before parsing, so the first step always starts from
        // 0/0.
        if (string.IsNullOrWhiteSpace(TextEditCurrentLevel.Text))
            TextEditCurrentLevel.Text = "0";
        if (string.IsNullOrWhiteSpace(TextEditMaxLevel.Text))
            TextEditMaxLevel.Text = "0";

        var Current = int.Parse(TextEditCurrentLevel.Text);
        var Max = int.Parse(TextEditMaxLevel.Text);

        GD.Print(Current + " plus " + levelCost + " = " + (Current + levelCost));
        Current += levelCost;
        // With Current 5, Max 10, a Common step on a zero stat and a roll of 3: cost is 1 + 3 = 4,
        // Current becomes 9, and the stat goes from 0 to 1. A roll of 6 or more would overshoot
        // and trigger the reset.
        if (Current <= Max) {
            TextEditCurrentLevel.Text = Current.ToString();
            // Hitting the ceiling exactly raises it by a new, independent roll for the same
            // rarity. With a max of 10 and a Common roll of 2, the new max is 12.
            if (Max == Current) {
                TextEditMaxLevel.Text = (Max + ForgemageDice(rarity)).ToString();
            }

            if (rarity == "Common") {
                AddTextEdit(OptionButtonCommunRes.Text, 1);
            }
            if (rarity == "Unco") {
                AddTextEdit(OptionButtonUncoSubstat.Text, 1);
            }
            if (rarity == "Rare") {
                AddTextEdit(OptionButtonRarePreci.Text, 1);
            }
            // The Epic choice raises its primary stat, then one linked stat: Strenght→AD, Agi→Crit
            // Strenght, Intel→AP, Stamina→Parry, Spirit→EP, Charisma→PL.
            if (rarity == "Epic") {
                AddTextEdit(OptionButtonEpiquePreci.Text, 1);

                if (OptionButtonEpiquePreci.Text == "Strenght") {
                    AddTextEdit("AD", 1);
                }
                if (OptionButtonEpiquePreci.Text == "Agi") {
                    AddTextEdit("Crit Strenght", 1);
                }
                if (OptionButtonEpiquePreci.Text == "Intel") {
                    AddTextEdit("AP", 1);
                }
                if (OptionButtonEpiquePreci.Text == "Stamina") {
                    AddTextEdit("Parry", 1);
                }
                if (OptionButtonEpiquePreci.Text == "Spirit") {
                    AddTextEdit("EP", 1);
                }
                if (OptionButtonEpiquePreci.Text == "Charisma") {
                    AddTextEdit("PL", 1);
                }
            }
			// The three selections are applied one after another. If two buttons name the same
			// stat, that stat rises by two.
			if (rarity == "Legendary") {
				AddTextEdit(OptionButtonLegendaryPreci.Text, 1);
				AddTextEdit(OptionButtonLegendarySubstat.Text, 1);
				AddTextEdit(OptionButtonLegendarySubstat2.Text, 1);
			}
		} else {
            // Overshooting the max clears both level fields and every stat field, so the whole
            // build starts over.
            TextEditCurrentLevel.Text = "0";
            TextEditMaxLevel.Text = "0";
            foreach (var item in textEditDictionary.Values)
            {
                item.Text = "0";
            }
		}
    }

    /// <summary>
    /// Returns one point for each stat the rarity would raise that is still blank or reads exactly
    /// "0". Common, Unco and Rare can add 0–1, Epic 0–2, and Legendary 0–3.
    /// </summary>
    public int AdditionForgemagieCost (string rarity) {
        int baseValue = 0;

        if (rarity == "Common") {
            var currentValue = OptionButtonCommunRes.Text;
            // Only a blank field or the exact text "0" adds a point. Any other text, such as "3",
            // adds nothing.
            if (string.IsNullOrWhiteSpace(textEditDictionary[currentValue].Text)) {
                baseValue++;
            } else if ((textEditDictionary[currentValue].Text) == "0") {
                baseValue++;
            }
        }
        if (rarity == "Unco") {
            var currentValue = OptionButtonUncoSubstat.Text;
            if (string.IsNullOrWhiteSpace(textEditDictionary[currentValue].Text)) {
                baseValue++;
            } else if ((textEditDictionary[currentValue].Text) == "0") {
                baseValue++;
            }
        }
        if (rarity == "Rare") {
            var currentValue = OptionButtonRarePreci.Text;
            if (string.IsNullOrWhiteSpace(textEditDictionary[currentValue].Text)) {
                baseValue++;
            } else if ((textEditDictionary[currentValue].Text) == "0") {
                baseValue++;
            }
        }
        if (rarity == "Epic") {
            var currentValue = OptionButtonEpiquePreci.Text;
            if (string.IsNullOrWhiteSpace(textEditDictionary[currentValue].Text)) {
                baseValue++;
            } else if ((textEditDictionary[currentValue].Text) == "0") {
                baseValue++;
            }
            // For Epic, the linked stat is checked too, using the same pairs ChangeValue raises. A
            // Strenght choice with both Strenght and AD at zero costs 2.
            if (OptionButtonEpiquePreci.Text == "Strenght") {
                if (string.IsNullOrWhiteSpace(TextEditAD.Text)) {
                    baseValue++;
                } else if (TextEditAD.Text == "0") {
                    baseValue++;
                }
            }
            if (OptionButtonEpiquePreci.Text == "Agi") {
                if (string.IsNullOrWhiteSpace(TextEditCritStrenght.Text)) {
                    baseValue++;
                } else if (TextEditCritStrenght.Text == "0") {
                    baseValue++;
                }
            }
            if (OptionButtonEpiquePreci.Text == "Intel") {
                if (string.IsNullOrWhiteSpace(TextEditAP.Text)) {
                    baseValue++;
                } else if (TextEditAP.Text == "0") {
                    baseValue++;
                }
            }
            if (OptionButtonEpiquePreci.Text == "Stamina") {
                if (string.IsNullOrWhiteSpace(TextEditParry.Text)) {
                    baseValue++;
                } else if (TextEditParry.Text == "0") {
                    baseValue++;
                }
            }
            if (OptionButtonEpiquePreci.Text == "Spirit") {
                if (string.IsNullOrWhiteSpace(TextEditElemParry.Text)) {
                    baseValue++;
                } else if (TextEditElemParry.Text == "0") {
                    baseValue++;
                }
            }
            if (OptionButtonEpiquePreci.Text == "Charisma") {
                if (string.IsNullOrWhiteSpace(TextEditPL.Text)) {
                    baseValue++;
                } else if (TextEditPL.Text == "0") {
                    baseValue++;
                }
            }
        }
        if (rarity == "Legendary") {
            var currentValue = OptionButtonLegendaryPreci.Text;
            if (string.IsNullOrWhiteSpace(textEditDictionary[currentValue].Text)) {
                baseValue++;
            } else if ((textEditDictionary[currentValue].Text) == "0") {
                baseValue++;
            }
			// All three Legendary fields are read before any increment. If two buttons name the
			// same zero stat, it adds a point twice.
			currentValue = OptionButtonLegendarySubstat.Text;
			if (string.IsNullOrWhiteSpace(textEditDictionary[currentValue].Text)) {
				baseValue++;
			} else if ((textEditDictionary[currentValue].Text) == "0") {
				baseValue++;
			}
			currentValue = OptionButtonLegendarySubstat2.Text;
			if (string.IsNullOrWhiteSpace(textEditDictionary[currentValue].Text)) {
				baseValue++;
			} else if ((textEditDictionary[currentValue].Text) == "0") {
				baseValue++;
			}
		}

        return baseValue;
    }

    /// <summary>
    /// Returns the random part of the level cost. Unknown rarity text matches no branch and costs
    /// 0.
    /// </summary>
    public int ForgemageDice (string rarity) {
        // A new Random is built on every call, so the roll in ChangeValue and the max-raising roll
        // are separate draws.
        Random randomDice = new Random();
        var cost = 0;

        if (rarity == "Common") {
            // Random.Next excludes its upper bound, so Next(1,5) gives 1–4. Common is 1d4, and
            // Unco's two draws give 2–8.
            cost += randomDice.Next(1,5);
        }
        if (rarity == "Unco") {
            cost += randomDice.Next(1,5);
            cost += randomDice.Next(1,5);
        }
        if (rarity == "Rare") {
            // Next(1,7) is a six-sided die: Rare sums two (2–12), Epic three (3–18).
            cost += randomDice.Next(1, 7);
            cost += randomDice.Next(1, 7);
        }
        if (rarity == "Epic") {
            cost += randomDice.Next(1, 7);
            cost += randomDice.Next(1, 7);
            cost += randomDice.Next(1, 7);
        }
        if (rarity == "Legendary")
        {
            // Next(1,9) gives 1–8, so Legendary's three draws sum to 3–24, the widest range of any
            // rarity.
            cost += randomDice.Next(1, 9);
            cost += randomDice.Next(1, 9);
            cost += randomDice.Next(1, 9);
        }

        return cost;
    }
}
