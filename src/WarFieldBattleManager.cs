/*
 * Resolves a battle between a war field's two armies, changing the role play's shared unit records
 * in place. StartBattle runs a set number of rounds; each round pairs battalions zone by zone,
 * each battalion pair pairs units the same way, and each unit pair trades attacks through
 * AttackTarget, which turns damage into Life and Quantity losses. The side with more members
 * drives the zones, the other wraps to its first member, and members at zero are passed over.
 * Afterwards every unit is serialized and sent to each user, then both armies are logged. Matchup
 * state and Redirect indices live in fields shared by these calls.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class WarFieldBattleManager : Node
{
	/// <summary>
	/// Rounds per battle. Units keep the Life and Quantity lost in earlier rounds, so each round
	/// fights the survivors of the one before.
	/// </summary>
	public int numberOfRound = 2;
	/// <summary>
	/// Reloaded by every StartRoundArmy call and read again by SaveBattle, so SaveBattle relies on
	/// at least one round having run first.
	/// </summary>
	private Army rightArmy = null;
	private Army leftArmy = null;
	/// <summary>
	/// The last battalion pair and unit pair fought, kept after the call; StartRoundBattalion's
	/// parameters shadow the two battalion fields.
	/// </summary>
	private Battalion higherBattalion = null;
	private Battalion smallerBattalion = null;
	private Unit unitOfHigher = null;
	private Unit unitOfSmaller = null;
	/// <summary>
	/// Index into the unit list of the higher or smaller unit battalion of the current pair, naming
	/// the unit that draws the opposing side's attacks; -1 means no redirect.
	/// </summary>
	public int HigherRedirect = -1;
	public int SmallerRedirect = -1;
	
	public static WarFieldBattleManager instance;

	/// <summary>
	/// Recreated empty at the start of each StartBattle.
	/// </summary>
	public List<string> idOfDeadUnit;
	public List<string> idOfDeadBattalion;

	public override void _Ready()
	{
		instance = this;
	}


	// Start a battle.
	public void StartBattle(WarField warField)
	{
		// The rounds change units in RolePlayManager directly; only once all rounds are done is
		// the resulting state sent to users and logged.
		idOfDeadUnit = new List<string>();
		idOfDeadBattalion = new List<string>();
		for (int i = 0; i < numberOfRound; i++)
		{
			Print("###### Round " + i + " ######");
			StartRoundArmy(warField);
		}

        // Every user receives the same payload: a JSON object from unit Id to that unit's
        // serialized form, for every unit of the role play and not only the combatants. Add throws
        // if two units share an Id.
        foreach (User curUser in ServerUDP.instance.UserDictionnary.Values)
        {
            int index = curUser.Id;
            Dictionary<string, string> sendUnitDico = new Dictionary<string, string>();
            foreach(Unit curUnit in RolePlayManager.currentRolePlay.UnitDictionnary.Values)
            {
                sendUnitDico.Add(curUnit.Id, ((ISerializable)curUnit).Serialize(true));
            }

            NetworkManager.instance.SendUnitInfo(index, JsonSerializer.Serialize(sendUnitDico));
        }
        SaveBattle();

	} // void StartBattle(WarField warField)


    // One of the round of battle.
    public void StartRoundArmy(WarField warField)
    {
        // A side whose ArmyPowerCalculator is zero or less loses and the round returns before any
        // fight; the right army is checked first, so it is reported as losing if both are at zero.
        rightArmy = RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdRightArmy];
        leftArmy = RolePlayManager.currentRolePlay.ArmyDictionnary[warField.IdLeftArmy];
        if (rightArmy.ArmyPowerCalculator() <= 0)
        {
            GD.Print("left win");
            return;
        }
        if (leftArmy.ArmyPowerCalculator() <= 0)
        {
            GD.Print("right win");
            return;
        }

        Army higherArmy;
        Army smallerArmy;
        int smallerArmyBattalionCount = 0;
        int higherArmyBattalionCount = 0;
        // The army with more battalions drives the zones, the right one on a tie. Example: right
        // 3, left 2 gives zones 0, 1, 2, and zone 2 sends the left army's battalion 0 back into
        // combat.
        if (rightArmy.ListOfBattalionPerId.Count >= leftArmy.ListOfBattalionPerId.Count)
        {
            higherArmy = rightArmy;
            smallerArmy = leftArmy;
            smallerArmyBattalionCount = leftArmy.ListOfBattalionPerId.Count;
            higherArmyBattalionCount = rightArmy.ListOfBattalionPerId.Count;
        }
        else
        {
            higherArmy = leftArmy;
            smallerArmy = rightArmy;
            smallerArmyBattalionCount = rightArmy.ListOfBattalionPerId.Count;
            higherArmyBattalionCount = leftArmy.ListOfBattalionPerId.Count;
        }


        for (int i = 0; i < higherArmy.ListOfBattalionPerId.Count; i++)
        {
            Print("#### Battalion Zone " + i + " ####");
            int indexHigherArmy = i;
            int indexSmallerArmy = i;
            if (smallerArmyBattalionCount <= i)
            {
                indexSmallerArmy = 0;
            }
            
            // Cyclic search from the zone index for a battalion with positive power, wrapping to
            // 0, so any at zero or less, including those beaten in earlier zones, is passed over.
            // The counter stops it after count + 1 steps when none is left, which ends the whole
            // round, not only this zone.
            int looper = 0;
            while (RolePlayManager.currentRolePlay.BattalionDictionnary[higherArmy.ListOfBattalionPerId[indexHigherArmy]].BattalionPower() <= 0) 
            {
                looper++; // To prevent the game from crashing
                if (indexHigherArmy + 1 < higherArmyBattalionCount)
                {
                    indexHigherArmy++;
                }
                else 
                {
                    indexHigherArmy = 0;
                }

                if(looper > higherArmyBattalionCount)
                {
                    GD.Print("victory of high");
                    return;
                }
            }
            looper = 0;
            // Same search for the smaller army: with 2 battalions both beaten, the third step
            // returns.
            while (RolePlayManager.currentRolePlay.BattalionDictionnary[smallerArmy.ListOfBattalionPerId[indexSmallerArmy]].BattalionPower() <= 0) 
            {
                looper++; //To prevent the game from crashing
                if (indexSmallerArmy + 1 < smallerArmyBattalionCount)
                {
                    indexSmallerArmy++;
                }
                else 
                {
                    indexSmallerArmy = 0;
                }

                if(looper > smallerArmyBattalionCount)
                {
                    GD.Print("victory of small");
                    return;
                }
            }
            // Both lookups use the indexes after the search, which can differ from the zone i.
            higherBattalion = RolePlayManager.currentRolePlay.BattalionDictionnary[higherArmy.ListOfBattalionPerId[indexHigherArmy]];
            smallerBattalion = RolePlayManager.currentRolePlay.BattalionDictionnary[smallerArmy.ListOfBattalionPerId[indexSmallerArmy]];

            StartRoundBattalion(higherBattalion, smallerBattalion);

            // reinit the Redirect for the next Battle
            HigherRedirect = -1;
            // A Redirect unit thus shields its battalion only for the one battalion pair it was
            // found in.
            SmallerRedirect = -1;

        }

    } // void StartRoundArmy(WarField warField)

    // One of the round of round of battle
    public void StartRoundBattalion(Battalion higherBattalion, Battalion smallerBattalion)
    {
        // Mirrors StartRoundArmy one level down: the battalion with more units drives the zones,
        // the first argument on a tie, units with Quantity zero or less are passed over, and an
        // all-dead side returns from this battalion pair only, so the round goes on with the next
        // battalion zone.
        Battalion higherUnitBattalion;
        Battalion smallerUnitBattalion;
        int smallerBattalionUnitCount = 0;
        int higherBattalionUnitCount = 0;
        if (higherBattalion.ListOfUnitsPerId.Count >= smallerBattalion.ListOfUnitsPerId.Count)
        {
            higherUnitBattalion = higherBattalion;
            smallerUnitBattalion = smallerBattalion;
            smallerBattalionUnitCount = smallerBattalion.ListOfUnitsPerId.Count;
            higherBattalionUnitCount = higherBattalion.ListOfUnitsPerId.Count;
        }
        else
        {
            higherUnitBattalion = smallerBattalion;
            smallerUnitBattalion = higherBattalion;
            smallerBattalionUnitCount = higherBattalion.ListOfUnitsPerId.Count;
            higherBattalionUnitCount = smallerBattalion.ListOfUnitsPerId.Count;
        }


        for (int i = 0; i < higherUnitBattalion.ListOfUnitsPerId.Count; i++)
        {
            Print("## Unit Zone " + i + " ##");
            int indexHigherUnit = i;
            int indexSmallerUnit = i;
            if (smallerBattalionUnitCount <= i)
            {
                indexSmallerUnit = 0;
            }
            
            int looper = 0;
            while (RolePlayManager.currentRolePlay.UnitDictionnary[higherUnitBattalion.ListOfUnitsPerId[indexHigherUnit]].Quantity <= 0) 
            {
                looper++; // To prevent the game from crashing
                if (indexHigherUnit + 1 < higherBattalionUnitCount)
                {
                    indexHigherUnit++;
                }
                else 
                {
                    indexHigherUnit = 0;
                }

                if(looper > higherBattalionUnitCount)
                {
                    GD.Print("victory of high");
                    return;
                }
            }
            looper = 0;
            while (RolePlayManager.currentRolePlay.UnitDictionnary[smallerUnitBattalion.ListOfUnitsPerId[indexSmallerUnit]].Quantity <= 0) 
            {
                looper++; //To prevent the game from crashing
                if (indexSmallerUnit + 1 < smallerBattalionUnitCount)
                {
                    indexSmallerUnit++;
                }
                else 
                {
                    indexSmallerUnit = 0;
                }

                if(looper > smallerBattalionUnitCount)
                {
                    GD.Print("victory of small");
                    return;
                }
            }
            unitOfHigher = RolePlayManager.currentRolePlay.UnitDictionnary[higherUnitBattalion.ListOfUnitsPerId[indexHigherUnit]];
            unitOfSmaller = RolePlayManager.currentRolePlay.UnitDictionnary[smallerUnitBattalion.ListOfUnitsPerId[indexSmallerUnit]];

            // i is passed as the zone. A unit with the Redirect keyword stores its own index in its
            // battalion's list, which differs from the zone after a wrap or a skipped dead unit.
            StartUnitBattle(unitOfHigher, unitOfSmaller, higherUnitBattalion, smallerUnitBattalion, i);

            // Power is restored from GetAttaque before the next zone, where either unit may fight
            // again after a wrap or a skip.
            unitOfHigher.Power = unitOfHigher.GetAttaque();
            unitOfSmaller.Power = unitOfSmaller.GetAttaque();
        }

    } // void StartRoundBattalion(Battalion higherBattalion, Battalion smallerBattalion)

    // the battle of 1 unit vs 1 unit
    public void StartUnitBattle(Unit unitOfHigher, Unit unitOfSmaller, Battalion HigherUnitBattalion, Battalion SmallerUnitBattalion, int unitBattleZone)
    {
        // Each unit attacks exactly once: in the initiative phase if its keywords include
        // Initiativ, otherwise in the normal phase. Within a phase the higher side strikes first,
        // and a unit brought to zero Quantity earlier in the same call still makes its strike.
        int quantityOfHigher = unitOfHigher.Quantity;
        int quantityOfSmaller = unitOfSmaller.Quantity;
        float attackOfHigher = unitOfHigher.Power;
        float attackOfSmaller = unitOfSmaller.Power;

        bool HigherInitiativ = false;
        bool SmallerInitiativ = false;
        // Where each unit stands in its battalion's list, as the redirects are kept.
        int higherUnitIndex = HigherUnitBattalion.ListOfUnitsPerId.IndexOf(unitOfHigher.Id);
        int smallerUnitIndex = SmallerUnitBattalion.ListOfUnitsPerId.IndexOf(unitOfSmaller.Id);

        // Keywords are read from a KeyWord array in the referenced UnitData's GeneralInfo; other
        // entries are ignored, and a unit without GeneralInfo or KeyWord gets neither Initiativ
        // nor Redirect.
        UnitData HigherUnitData = RolePlayManager.currentRolePlay.UnitDataDictionnary[unitOfHigher.IdUnitData];
        UnitData SmallerUnitData = RolePlayManager.currentRolePlay.UnitDataDictionnary[unitOfSmaller.IdUnitData];

        if (HigherUnitData.GeneralInfo != null)
        {
            if (HigherUnitData.GeneralInfo.HasKey("KeyWord"))
            {
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> key in HigherUnitData.GeneralInfo["KeyWord"].AsArray)
                {
                    SimpleJSON.JSONNode value = key.Value;
                    if (value == "Initiativ")
                    {
                        HigherInitiativ = true;
                    }
                    // The redirect index is set on the manager, not on the unit, so it stays active
                    // for the later unit zones of the same battalion pair.
                    if (value == "Redirect")
                    {
                        HigherRedirect = higherUnitIndex;
                    }
                }
            }
        }

        if (SmallerUnitData.GeneralInfo != null)
        {
            if (SmallerUnitData.GeneralInfo.HasKey("KeyWord"))
            {
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> key in SmallerUnitData.GeneralInfo["KeyWord"].AsArray)
                {
                    SimpleJSON.JSONNode value = key.Value;
                    if (value == "Initiativ")
                    {
                        SmallerInitiativ = true;
                    }
                    if (value == "Redirect")
                    {
                        SmallerRedirect = smallerUnitIndex;
                    }
                }
            }
        }

        // A redirect unit killed in an earlier zone no longer draws the attacks.
        if (SmallerRedirect != -1 && RolePlayManager.currentRolePlay.UnitDictionnary[SmallerUnitBattalion.ListOfUnitsPerId[SmallerRedirect]].Quantity <= 0)
            SmallerRedirect = -1;
        if (HigherRedirect != -1 && RolePlayManager.currentRolePlay.UnitDictionnary[HigherUnitBattalion.ListOfUnitsPerId[HigherRedirect]].Quantity <= 0)
            HigherRedirect = -1;

        Print("Initiativ");
        // Higher attack first
        if (HigherInitiativ)
        {
            // The strike goes to the opposing Redirect unit only when that is not the current
            // opponent; otherwise the opponent is hit directly. A redirect target killed by the
            // strike is cleared at once, so later strikes go back to their own opponents.
            if (SmallerRedirect != -1 && SmallerRedirect != smallerUnitIndex)
            {
                Unit targetUnit = RolePlayManager.currentRolePlay.UnitDictionnary[SmallerUnitBattalion.ListOfUnitsPerId[SmallerRedirect]];
                Print(targetUnit.Id + " Redirect for " + unitOfSmaller.Id);
                AttackTarget(unitOfHigher.Power, targetUnit);
                if (targetUnit.Quantity <= 0)
                {
                    SmallerRedirect = -1;
                }
            }
            else
            {
                AttackTarget(unitOfHigher.Power, unitOfSmaller);
            }
        }
        // Smaller attack first
        if (SmallerInitiativ)
        {
            if (HigherRedirect != -1 && HigherRedirect != higherUnitIndex)
            {
                Unit targetUnit = RolePlayManager.currentRolePlay.UnitDictionnary[HigherUnitBattalion.ListOfUnitsPerId[HigherRedirect]];
                Print(targetUnit?.ToString() + " Redirect for " + unitOfHigher.Id);
                AttackTarget(unitOfSmaller.Power, targetUnit);
                if (targetUnit.Quantity <= 0)
                {
                    HigherRedirect = -1;
                }
            }
            else
            {
                AttackTarget(unitOfSmaller.Power, unitOfHigher);
            }
        }


        // Recomputed between the phases, so the normal phase attacks with Power taken after the
        // initiative strikes.
        unitOfHigher.Power = unitOfHigher.GetAttaque();
        unitOfSmaller.Power = unitOfSmaller.GetAttaque();


        Print("Normal Battle");
        // Units without initiativ attack in the normal battle.
        if (HigherInitiativ == false)
        {
            // Same targeting as in the initiative phase, with any redirect cleared there or above
            // already gone.
            if (SmallerRedirect != -1 && SmallerRedirect != smallerUnitIndex)
            {
                Unit targetUnit = RolePlayManager.currentRolePlay.UnitDictionnary[SmallerUnitBattalion.ListOfUnitsPerId[SmallerRedirect]];
                Print(targetUnit.Id + " Redirect for " + unitOfSmaller.Id);
                AttackTarget(unitOfHigher.Power, targetUnit);
                if (targetUnit.Quantity <= 0)
                {
                    SmallerRedirect = -1;
                }
            }
            else
            {
                AttackTarget(unitOfHigher.Power, unitOfSmaller);
            }
        }
        if (SmallerInitiativ == false)
        {
            if (HigherRedirect != -1 && HigherRedirect != higherUnitIndex)
            {
                Unit targetUnit = RolePlayManager.currentRolePlay.UnitDictionnary[HigherUnitBattalion.ListOfUnitsPerId[HigherRedirect]];
                Print(targetUnit?.ToString() + " Redirect for " + unitOfHigher.Id);
                AttackTarget(unitOfSmaller.Power, targetUnit);
                if (targetUnit.Quantity <= 0)
                {
                    HigherRedirect = -1;
                }
            }
            else
            {
                AttackTarget(unitOfSmaller.Power, unitOfHigher);
            }
        }
    }// void StartUnitBattle(Unit unitOfHigher, Unit unitOfSmaller)

    /// <summary>
    /// Damage first fills the front unit's current Life, then kills whole units of GetMaxLife each,
    /// and the rest wounds the next. Example: Quantity 5, Life 3, max 10, attack 25.5 give an
    /// overflow of 22; one unit dies, 22 / 10 = 2 more die, Life becomes 10 - 2 = 8 and Quantity
    /// ends at 2. A defender at Quantity 0 is left as is.
    /// </summary>
    public void AttackTarget(float attackerPower, Unit defender)
    {
        int loseQuantity = 0;
        if (defender.Quantity != 0)
        {
            Print(defender.Id + " are more than 0 : " + defender.Quantity + "quantity and have " + defender.Life + " life");
            int maxLife = defender.GetMaxLife();
            // Floored overflow past current Life: attack 5.7 against Life 8 gives floor(-2.3) =
            // -3, so the smaller-attack branch takes Life to 8 - 5 = 3.
            int potentialLife = (int)Math.Floor(-defender.Life + attackerPower);
            // An attack that passes the current Life by a whole point kills the front unit, wounded
            // or not.
            if (potentialLife > 0)
            {
                defender.Life = maxLife;
                defender.Quantity -= 1;
            }
            // Then the overflow kills whole units and wounds the next one. A smaller attack only
            // reduces Life (floored) and no unit is lost.
            if (potentialLife > 0)
            {
                // GetMaxLife is the divisor here, so it must be nonzero once an attack overflows.
                // An exact multiple leaves a fresh unit: overflow 10 with max 10 gives Life 10 and
                // one more loss.
                defender.Life = maxLife - potentialLife % maxLife;
                Print("life of " + defender.Id + " is " + defender.Life);
                loseQuantity = potentialLife / maxLife;
            }
            else
            {
                defender.Life -= (int)Math.Floor(attackerPower);
                Print("life of " + defender.Id + " is " + defender.Life);
            }
        }
        Print(defender.Id + " loose : " + loseQuantity + "unit");
        defender.Quantity -= loseQuantity;

        // Losses beyond the units present clamp to zero: Quantity 2 with 5 lost ends at 0.
        if (defender.Quantity < 0)
        {
            defender.Quantity = 0;
            Print("kill");
        }
        



    } // void AttackTarget(float attackerPower, Unit defender)


    /// <summary>
    /// Writes the Life and Quantity of every unit in both armies' battalions to the log, right army
    /// first; the dictionary indexer throws on a missing Id, so the null test only passes over
    /// stored null entries.
    /// </summary>
    public void SaveBattle()
    {
        foreach(string idOfBattalion in rightArmy.ListOfBattalionPerId)
        {
            Battalion b = RolePlayManager.currentRolePlay.BattalionDictionnary[idOfBattalion];
            foreach(string idOfUnit in b.ListOfUnitsPerId)
            {
                Unit u = RolePlayManager.currentRolePlay.UnitDictionnary[idOfUnit];
                if (u != null)
                {
                    GD.Print(u.Id + " have : " + u.Life + "life and are " + u.Quantity);
                }
            }
        }

        foreach(string idOfBattalion in leftArmy.ListOfBattalionPerId)
        {
            Battalion b = RolePlayManager.currentRolePlay.BattalionDictionnary[idOfBattalion];
            foreach(string idOfUnit in b.ListOfUnitsPerId)
            {
                Unit u = RolePlayManager.currentRolePlay.UnitDictionnary[idOfUnit];
                if (u != null)
                {
                    GD.Print(u.Id + " have : " + u.Life + "life and are " + u.Quantity);
                }
            }
        }
    }

    /// <summary>
    /// Single logging point for the battle trace, passed straight to GD.Print.
    /// </summary>
    public void Print(string s)
    {
        GD.Print(s);
    }


} // public partial class WarFieldBattleManager : Node
