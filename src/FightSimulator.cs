/*
 * Estimates fight outcomes without rolling dice. Each side's effective life, per-hit damage, crit
 * chance and block chance become the number of rounds it needs to beat the other. Those two round
 * counts are mapped to a win chance, a relative improvement, or, for the Beta type, a
 * normal-distribution win probability built from table deviations and Erf. Item checks run the
 * same duel for three copies of a fighter (without, old and new item) and condense the results
 * with getBonus. Guild and raid fights chain duels over level-ordered FixValuePlayer lists,
 * carrying each winner's lowered Life into its next duel.
 */
using static TorleLix.Common.FightConstants;
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Common;

namespace TorleLix.Common;

public partial class FightSimulator : IFightSimulator
{
    /// <summary>
    /// Default for RageBonus; in getDamageAfterRounds each full round multiplies damage by 1 +
    /// RageBonus, so 0.4 gives factors 1, 1.4, 1.96 and so on.
    /// </summary>
    public const double RAGE_BONUS = 0.4;
    /// <summary>
    /// Default for MaxSimulatedRounds; getFightRounds bounds its search with this constant
    /// directly, returning 151 when no round count fits.
    /// </summary>
    public const int MAX_SIMULATED_ROUNDS = 150;

    public const Double SIMULATION_NOT_POSSIBLE = Double.NaN;

    public enum BlockChance
    {
        None = 0,
        Block = 1,
        Dodge = 2
    }

    public int MaxSimulatedRounds { get; set; }
    public delegate void InformationCallBack(string description, object value);
    public double RageBonus { get; set; }

    private readonly InformationCallBack _informationCallback;

    /// <summary>
    /// Passes an empty anonymous delegate, so the callback invocations in simulateInternal simply
    /// do nothing and need no null check.
    /// </summary>
    public FightSimulator() : this(delegate{}) { }

    public FightSimulator(InformationCallBack informationCallback)
    {
        _informationCallback = informationCallback;
        RageBonus = RAGE_BONUS;
        MaxSimulatedRounds = MAX_SIMULATED_ROUNDS;
    }

    /// <summary>
    /// Returns five values: index 0 is the combined bonus over all foes, and indices 1 to 4 hold
    /// one bonus per foe in simFoes order.
    /// </summary>
    public double[] checkItem(IEquippableFighter pal, (IItem @new, IItem old, IItem without) simItems, IFighter[] simFoes, (DSkillJar, DSkillJar) charBoni, (DSkillJar, DSkillJar) foeBoni, Gem? gem = null, ItemType position = ItemType.None, SimulationType simType = SimulationType.WinChance)
    {
        return checkItemInternal(pal, simItems, simFoes, charBoni, foeBoni, gem, position, simType);
    }

    /// <summary>
    /// A positive result means newAcc scores higher against target under the same boni; for
    /// example, win chances of 0.70 and 0.62 give 0.08.
    /// </summary>
    public double Compare(IFighter oldAcc, IFighter newAcc, IFighter target, (DSkillJar, DSkillJar) accBoni, (DSkillJar, DSkillJar) targetBoni, SimulationType simType = SimulationType.WinChance)
    {
        return simulate(newAcc, target, accBoni, targetBoni, simType) - simulate(oldAcc, target, accBoni, targetBoni, simType);
    }

    public int reverseSimulateWeaponDamage(IFighter pPal, IFighter pFoe, int foeDamage)
    {
        return 0;
    }

    public int reverseSimulateArmor(IFighter pPal, IFighter pFoe, int palDamage)
    {
        return 0;
    }

    /// <summary>
    /// Gives the percentage by which foe's hits on pal are reduced: pal's armor times a class
    /// factor, divided by foe's level, then capped per class. A Mage attacker ignores armor and
    /// gets 0. Example: a Warrior with armor 6000 against level 100 gives 60, capped to 50, while a
    /// Berserker with 3000 gives 3000 * 0.5 / 100 = 15. Classes not listed in the switch throw
    /// ArgumentException.
    /// </summary>
    public double CalculateDamageReduction(IFighter pal, IFighter foe)
    {
        if (foe.GetClass() == ClassType.Mage)
            return 0;

        var classArmorFactor = 1.0;
        if (pal.GetClass() == ClassType.Berserker)
            classArmorFactor = 0.5;
        else if (pal.GetClass() == ClassType.Necromancer)
            classArmorFactor = 2.0;

        var reduction = pal.getArmor() * classArmorFactor / foe.getLevel();
        switch (pal.GetClass())
        {
            case ClassType.Necromancer:
                reduction = reduction > 20.0 ? 20.0 : reduction;
                goto case ClassType.All;
            case ClassType.Paladin:
                reduction = reduction > 45.0 ? 45.0 : reduction;
                goto case ClassType.All;
            case ClassType.Warrior:
            case ClassType.DemonHunter:
                reduction = reduction > 50.0 ? 50.0 : reduction;
                goto case ClassType.All;
            case ClassType.Mage:
                reduction = reduction > 10.0 ? 10.0 : reduction;
                goto case ClassType.All;
            case ClassType.Scout:
            case ClassType.Assassin:
            case ClassType.Berserker:
            case ClassType.Druid:
            case ClassType.Bard:
            case ClassType.PlagueDoctor:
                reduction = reduction > 25.0 ? 25.0 : reduction;
                goto case ClassType.All;
            // The WarMage armor part is capped at 10 and then raised by a flat 40, so for
            // non-negative armor the result lies between 40 and 50.
            case ClassType.WarMage:
                reduction = reduction > 10.0 ? 10.0 : reduction;
                reduction = reduction + 40;
                goto case ClassType.All;
            // Every capped case jumps here to return its value.
            case ClassType.All:
                return reduction;

            default:
                throw new ArgumentException(
                    $"Classtype {pal.GetClass()} is not handled in Fightsimulators CalculateDamageReduction");
        }
    }

    /// <summary>
    /// Crit chance in percent is luck * 5 / (enemyLevel * 2), capped at 50; luck 1000 against level
    /// 100 gives 25.
    /// </summary>
    public double CalculateCritChance(long yourLuck, int enemyLevel)
    {
        var result = (yourLuck * 5D / (enemyLevel * 2D));
        return (result > 50.0 ? 50.0 : result);
    }

    /// <summary>
    /// Beta returns simulateInternal's probability directly; other types turn the two round counts
    /// into a score in calculateResult. decreaseLife requires both fighters to be FixValuePlayer,
    /// because their Life is read and lowered.
    /// </summary>
    public double simulate(IFighter pPal, IFighter pFoe, (DSkillJar, DSkillJar) skillBoniPal, (DSkillJar, DSkillJar) skillBoniFoe, SimulationType simType = SimulationType.WinChance, bool decreaseLife = false)
    {
        if (simType == SimulationType.Beta)
            return simulateInternal(pPal, pFoe, skillBoniPal, skillBoniFoe, true, decreaseLife).Item1;

        var result = simulateInternal(pPal, pFoe, skillBoniPal, skillBoniFoe, decreaseLife: decreaseLife);
        var palRounds = result.Item1;
        var foeRounds = result.Item2;
        return calculateResult(palRounds, foeRounds, simType);
	}

    /// <summary>
    /// Both rosters are sorted by ascending level, so the lowest-level members duel first. Each
    /// side's total life is summed once here and becomes the denominator of the fraction
    /// simulateGroupFight returns.
    /// </summary>
    public double simulate(Guild g1, Guild g2, SimulationType simType)
    {
        g1.UpdateGildMember();

        g2.update(null);
        g2.UpdateGildMember();

        var attacker = g1.Member.OrderBy(m => m.getLevel()).Select(m => new FixValuePlayer(m)).ToList();
        var attackerLife = g1.Member.OrderBy(m => m.getLevel()).Sum(m => m.getLife());

        var defender = g2.Member.OrderBy(m => m.getLevel()).Select(m => new FixValuePlayer(m)).ToList();
        var defenderLife = g2.Member.OrderBy(m => m.getLevel()).Sum(m => m.getLife());

        return simulateGroupFight(attacker, attackerLife, defender, defenderLife, simType);
    }

    /// <summary>
    /// The boss is appended after the level-sorted monsters, so it always fights last, and its life
    /// is included in defenderLife.
    /// </summary>
    public double simulate(Guild guild, GuildRaid raid, SimulationType simType)
    {
        guild.update(null);
        guild.UpdateGildMember();

        var attacker = guild.Member.OrderBy(m => m.getLevel()).Select(m => new FixValuePlayer(m)).ToList();
        var attackerLife = guild.Member.OrderBy(m => m.getLevel()).Sum(m => m.getLife());

        var defender = raid.Monster.OrderBy(m => m.getLevel()).Select(m => new FixValuePlayer(m)).ToList();
        defender.Add(new FixValuePlayer(raid.Boss));
        var defenderLife = defender.OrderBy(m => m.getLevel()).Sum(m => m.getLife());

		return simulateGroupFight(attacker, attackerLife, defender, defenderLife, simType);
	}

    public void reset()
    {
    }

    /// <summary>
    /// Looks up the spread of a round count in the standardDeviation table. The table is indexed by
    /// foe block (40 maps to 2, 25 to 1, anything else to 0), crit chance in steps of 5, crit
    /// modifier divided by 5 (1 gives 0, 5 gives 1), and round index. Neighbouring crit and round
    /// entries are interpolated linearly.
    /// </summary>
    public double getStandardDeviation(double rounds, double pCrits, double pCritModifier, double pFoeBlockCalc)
    {
        // Round indices are zero based, so 1 round maps to index 0.
        rounds -= 1;
        var critIndex = (int)pCritModifier / 5;
        int blockIndex;
        switch (pFoeBlockCalc)
        {
            default:
                blockIndex = 0;
                break;
            case 40:
                blockIndex = 2;
                break;
            case 25:
                blockIndex = 1;
                break;
        }

        // Indices are clamped to 0..149, so any count above 150 rounds reads the last entry.
        var rIndexLow = Math.Clamp((int)Math.Floor(rounds), 0, 149);
        var rIndexHigh = Math.Clamp((int)Math.Ceiling(rounds), 0, 149);

        var pIndex = pCrits / 5;
        double std_low, std_high;
        if (pCrits % 5 == 0)
        {
            var pIndexCast = (int)pIndex;
            std_low = standardDeviation[blockIndex, pIndexCast, critIndex, rIndexLow];
            std_high = standardDeviation[blockIndex, pIndexCast, critIndex, rIndexHigh];
        }
        else
        {
            // Example: pCrits 27 gives pIndex 5.4, so entry 5 gets weight 0.6 and entry 6 gets
            // weight 0.4.
            var pIndexLow = (int)Math.Floor(pIndex);
            var pIndexHigh = (int)Math.Ceiling(pIndex);
            var weightHigh = pIndexHigh - pIndex;
            var weightLow = pIndex - pIndexLow;
            std_low = weightHigh * standardDeviation[blockIndex, pIndexLow, critIndex, rIndexLow] +
                      weightLow * standardDeviation[blockIndex, pIndexHigh, critIndex, rIndexLow];
            std_high = weightHigh * standardDeviation[blockIndex, pIndexLow, critIndex, rIndexHigh] +
                       weightLow * standardDeviation[blockIndex, pIndexHigh, critIndex, rIndexHigh];
        }

        // A whole or clamped round count makes both indices equal, where both weights below would
        // be 0, so the low value is returned directly. Otherwise rounds 11.3, for example, takes
        // 0.7 of index 11 and 0.3 of index 12.
        if (rIndexHigh == rIndexLow)
            return std_low;
        return (rIndexHigh - rounds) * std_low + (rounds - rIndexLow) * std_high;
    }

    /// <summary>
    /// Returns the overlapping area of two normal densities, which is 1 for identical ones; callers
    /// pass the lower mean first. With equal spreads the final formula reduces to 1 - Erf(d), where
    /// d = (hMean - lMean) / (2 * sqrt(2) * dev).
    /// </summary>
    public double getInterSectionPropability(double lMean, double lDev, double hMean, double hDev)
    {
        // Check if distributions can "ever" overlap
        if (lMean + 3 * lDev < hMean - 3 * hDev)
            return 0;

        // With a point mass at lMean, the result is the normal CDF of the higher distribution at
        // lMean, that is, its chance to fall below lMean.
        if (lDev == 0)
            return 0.5 * (1 + Erf((lMean - hMean) / (Math.Sqrt(2) * hDev)));

        // Mirror case: the chance that the lower distribution lies above the point hMean.
        if (hDev == 0)
            return 1 - 0.5 * (1 + Erf((hMean - lMean) / (Math.Sqrt(2) * lDev)));

        // 2 identical normal distributions overlap 100%
        if (lMean == hMean && lDev == hDev)
        {
            return 1;
        }

        var lVar = Math.Pow(lDev, 2);
        var hVar = Math.Pow(hDev, 2);

        // a, b and c are the coefficients of the quadratic whose roots i1 and i2 are the points
        // where the two density curves cross. Equal spreads give a = 0: the curves cross once, at
        // -c / b, and the other root lies at infinity, where its two terms below cancel.
        var a = 1 / hVar - 1 / lVar;
        var b = 2 * (lMean / lVar - hMean / hVar);
        var c = Math.Pow(hMean, 2) / hVar - Math.Pow(lMean, 2) / lVar + Math.Log(hVar / lVar);

        var intersection = Math.Sqrt(Math.Pow(b, 2d) - 4 * a * c);
        var i1 = a == 0 ? double.PositiveInfinity : (-b + intersection) / (2 * a);
        var i2 = a == 0 ? -c / b :                  (-b - intersection) / (2 * a);

        // Evaluates the two normal CDFs, written with Erf, at both crossing points and sums the
        // areas where each density lies under the other, giving the shared area.
        var p = 1 - 0.5 * Erf((i2 - lMean) / (Math.Sqrt(2) * lDev)) + 0.5 * Erf((i2 - hMean) / (Math.Sqrt(2) * hDev)) - 0.5*Erf((i1 - lMean) / (Math.Sqrt(2) * lDev)) + 0.5*Erf((i1 - hMean) / (Math.Sqrt(2) * hDev));
        return p;
    }

    /// <summary>
    /// Measures how much a new item improves on the old one relative to an empty or stripped slot,
    /// per foe and overall. If the old item is null it returns all ones instead of simulating.
    /// </summary>
    private double[] checkItemInternal(IEquippableFighter pal, (IItem @new, IItem old, IItem without) simItems, IFighter[] simFoes, (DSkillJar, DSkillJar) charBoni, (DSkillJar, DSkillJar) targetBoni, Gem? gem = null, ItemType position = ItemType.None, SimulationType simType = SimulationType.WinChance)
    {
        // One overall slot plus one per foe, so simFoes may hold at most four fighters.
        var bonus = new double[5]; //bonus[0] index is the OverallBonus

        if (simFoes == null)
            throw new ArgumentNullException(nameof(simFoes), "Fighters are null within ItemCheck");

        // *A workaround for Traveleritems has been added in Itemdata that adds TravelerPotion->Bonus of +1 to every magic Item*
        // This has no affect on general Bonuses as essential Items are all 0, but will display one when comparing another Item against a empty Slot
        // To Fix this this Check has been added to ensure the Item is really replaced instead of added to a empty Slot
        if (simItems.old == null)
            return new double[]{1, 1, 1, 1, 1};
        
        // The copies, not the passed items, receive the gem and enchantment changes from
        // prepareItems.
        var copyOld = simItems.old.Clone();
        var copyNew = simItems.@new.Clone();
        var copyWithout = simItems.without.Clone(true);
        prepareItems(copyOld, copyNew, copyWithout, gem);

        // Three copies made with pal.Copy(true) each equip one candidate in the same slot. That
        // slot is position when given, otherwise the new item's Position for all three.
        IEquippableFighter palWithout = pal.Copy(true);
        IEquippableFighter palNew = pal.Copy(true);
        IEquippableFighter palOld = pal.Copy(true);

        palNew.equipItem(copyNew, position != ItemType.None ? position : simItems.@new.Position);
        
        palOld.equipItem(copyOld, position != ItemType.None ? position : simItems.@new.Position);

        palWithout.equipItem(copyWithout, position != ItemType.None ? position : simItems.@new.Position);

        var overallSimNewBestCaseResult = 0.0;
        var itemSimNew = new double[5] { 0, 0, 0, 0, 0 };
        var itemSimWithout = new double[5] { 0, 0, 0, 0, 0 };
        var itemSimOld = new double[5] { 0, 0, 0, 0, 0 };
        // For each foe, results are taken for palWithout, palNew and palOld, in that order, and
        // passed to getBonus as its Without, New and Old roles. itemSimNew stores the palWithout
        // results and itemSimWithout the palNew results. overallSimNewBestCaseResult tracks the
        // highest palWithout result.
        for (var i = 0; i < simFoes.Length; i++)
        {
            var newItem = simulate(palWithout, simFoes[i], charBoni, targetBoni, simType);
            var withoutItem = simulate(palNew, simFoes[i], charBoni, targetBoni, simType);
            var oldItem = simulate(palOld, simFoes[i], charBoni, targetBoni, simType);

            overallSimNewBestCaseResult = Math.Max(overallSimNewBestCaseResult, newItem);
            bonus[i + 1] = getBonus(newItem, oldItem, withoutItem);
            itemSimNew[i+1] = newItem;
            itemSimWithout[i+1] = withoutItem;
            itemSimOld[i+1] = oldItem;
        }

        // Each foe is rescaled so its palWithout result equals the best one, and the same factor
        // applies to its palNew and palOld results before they are summed into index 0. For
        // example, baselines of 0.8 and 0.4 give the second foe a factor of 2. A baseline of 0 or
        // less keeps factor 1.
        for (var i = 1; i <= simFoes.Length; i++)
        {
            var factor = itemSimNew[i] > 0 ? overallSimNewBestCaseResult / itemSimNew[i] : 1;
            itemSimNew[i] *= factor;
            itemSimWithout[i] *= factor;
            itemSimOld[i] *= factor;

            itemSimNew[0] += itemSimNew[i];
            itemSimWithout[0] += itemSimWithout[i];
            itemSimOld[0] += itemSimOld[i];
        }

        // The overall bonus applies getBonus to the rescaled sums, with the same roles as the
        // per-foe calls.
        bonus[0] = getBonus(itemSimNew[0], itemSimOld[0], itemSimWithout[0]);

        return bonus;
    }

    /// <summary>
    /// A gem whose Value is above 0 goes into the new item if it has a socket. It also goes into
    /// the old item if socketed, unless the old item already holds an All-type gem of higher Value.
    /// The without item gets the gem only when the old one did and the new item is socketed. The
    /// old item's enchantment is then copied to the other two, so enchantments are the same in all
    /// three fights.
    /// </summary>
    private void prepareItems(IItem copyOld, IItem copyNew, IItem copyWithout, Gem? gem)
    {
        if (gem != null && gem.Value > 0)
        {
            if (copyNew.HasSocket)
            {
                copyNew.changeGem(gem);
            }

            if (copyOld.HasSocket && !(copyOld.getGem()?.GemType == GemType.All &&
                                       copyOld.getGem()?.Value > gem.Value))
            {
                copyOld.changeGem(gem);
                if (copyNew.HasSocket)
                {
                    copyWithout.changeGem(gem);
                }
            }
        }

        copyNew.Enchantment = copyOld.Enchantment;
        copyWithout.Enchantment = copyOld.Enchantment;
    }

    /// <summary>
    /// Compares New's gain over Without with Old's gain over Without. Example: Without 0.5, Old 0.6
    /// and New 0.65 give 0.15 / 0.10 - 1 = 0.5. When Old gains nothing, a New gain above 0.01
    /// returns the 9.9999 marker, otherwise New / Old - 1. When only Old gains, the result is
    /// -9.9999.
    /// </summary>
    public double getBonus(double Without, double Old, double New)
    {
        double bonusOld = Old - Without;
        double bonusNew = New - Without;

        if (bonusOld == 0 && bonusNew == 0)
            return 0;
        if (bonusOld <= 0)
        {
            if (bonusNew > (0.01))
                return 9.9999;
            else
                return New / Old - 1;
        }

        if (bonusNew <= 0)
            return -9.9999;
        return bonusNew / bonusOld - 1;
    }

    /// <summary>
    /// Sets oMain to the class main attribute of o minus half of e's same attribute, but never
    /// below half of o's own. A Warrior with Strength 1000 gets 700 against 600 and 500 against
    /// 1400. oBlockCalc is o's percent chance to block e's hits: 25 for Warrior, 40 for Scout,
    /// Assassin, DemonHunter and PlagueDoctor, and 0 against the listed magic classes. Other
    /// classes leave the passed value unchanged. Unlisted classes throw.
    /// </summary>
    public void CalculateAttributeReduction(ClassType oClass, ref double oMain, ref double oBlockCalc, DSkillJar oSkill,
        ClassType eClass, DSkillJar eSkill)
    {
        double mainAttr = 0;
        switch (oClass)
        {
            case ClassType.Warrior:
                mainAttr = oSkill.Strength / 2D;
                oMain = oSkill.Strength - eSkill.Strength / 2D;
                oBlockCalc = eClass == ClassType.Mage ? 0 : 25;
                goto case ClassType.All;
            case ClassType.WarMage:
            case ClassType.Berserker:
            case ClassType.Paladin:
                mainAttr = oSkill.Strength / 2D;
                oMain = oSkill.Strength - eSkill.Strength / 2D;
                goto case ClassType.All;
            case ClassType.Mage:
            case ClassType.Druid:
            case ClassType.Bard:
            case ClassType.Necromancer:
                mainAttr = oSkill.Intelligence / 2D;
                oMain = oSkill.Intelligence - eSkill.Intelligence / 2D;
                goto case ClassType.All;
            case ClassType.Scout:
            case ClassType.Assassin:
            case ClassType.DemonHunter:
            case ClassType.PlagueDoctor:
                mainAttr = oSkill.Dexterity / 2D;
                oMain = oSkill.Dexterity - eSkill.Dexterity / 2D;
                oBlockCalc = eClass == ClassType.Mage || eClass == ClassType.Druid ? 0 : 40;
                goto case ClassType.All;
            case ClassType.All:
                oMain = Math.Max(mainAttr, oMain);
                return;

            default:
                throw new ArgumentException(
                    $"Classtype {oClass} is not handled in Fightsimulators CalculateAttributeReduction");
        }
    }

    /// <summary>
    /// Damage multiplier for ownPlayer's hits: 1.5 for a Berserker attacker, which is checked
    /// first; otherwise 2 for a Mage-main-class attacker against a Berserker; otherwise 1.
    /// </summary>
    private double getClassHitBonus(IFighter ownPlayer, IFighter enemyPlayer)
    {
        if (ownPlayer.GetClass() == ClassType.Berserker)
        {
            return 1.5;
        }

        if (enemyPlayer.GetClass() == ClassType.Berserker &&
            ownPlayer.GetClass().MainClassType() == ClassType.Mage)
        {
            //Add 100% bonus to classes with low constitution 
            return 2;
        }

        return 1;
    }

    /// <summary>
    /// PalCalcHits is the number of rounds pal needs to beat the foe, and FoeCalcHits the reverse,
    /// so fewer is better. WinChance: 3 and 9 give 1 - 3/12 = 0.75, with counts floored at 1.
    /// Improvement: (9 - 3) / 3 = 2, with floors of 0.0001 keeping the divisor above zero. Other
    /// types give 0.
    /// </summary>
    private double calculateResult(double PalCalcHits, double FoeCalcHits, SimulationType type)
    {
        switch (type)
        {
            case SimulationType.WinChance:
                PalCalcHits = Math.Max(PalCalcHits, 1);
                FoeCalcHits = Math.Max(FoeCalcHits, 1);
                return (1 - (PalCalcHits / (PalCalcHits + FoeCalcHits)));
            case SimulationType.Improvement:
                PalCalcHits = Math.Max(PalCalcHits, 0.0001);
                FoeCalcHits = Math.Max(FoeCalcHits, 0.0001);
                return ((FoeCalcHits - PalCalcHits) / (PalCalcHits));
            default:
                return 0;
        }
    }

    /// <summary>
    /// Returns (rounds pal needs to defeat foe, rounds foe needs to defeat pal), or (Beta win
    /// probability, 0) when betaSim is set. Each side's hit strength is reduced by the other's
    /// armor reduction, then passed with the other's effective life and block chance into
    /// getFightRounds.
    /// </summary>
    private Tuple<double, double> simulateInternal(IFighter pPal, IFighter pFoe, (DSkillJar, DSkillJar) skillBoniPal,
        (DSkillJar, DSkillJar) skillBoniFoe, bool betaSim = false, bool decreaseLife = false)
    {
        var palLevel = pPal.getLevel();
        var foeLevel = pFoe.getLevel();
        _informationCallback("Your Level", palLevel);
        _informationCallback("Enemy Level", foeLevel);

        var palClass = pPal.GetClass();
        var foeClass = pFoe.GetClass();
        _informationCallback("Your Class", palClass);
        _informationCallback("Enemy Class", foeClass);

        _informationCallback("Your Life", pPal.getLife());
        _informationCallback("Enemy Life", pFoe.getLife());

        var luckPal = pPal.getLuck(skillBoniPal.Item1.Luck, skillBoniPal.Item2.Luck);
        var luckFoe = pFoe.getLuck(skillBoniFoe.Item1.Luck, skillBoniFoe.Item2.Luck);

        #region Effective Attributes

        // Block values start at 0 because CalculateAttributeReduction sets them only for classes
        // that block.
        double mainAttrPal = 0, mainAttrFoe = 0, blockPal = 0, blockFoe = 0;
        var attrReductionPal = CalculateDamageReduction(pPal, pFoe);
        var attrReductionFoe = CalculateDamageReduction(pFoe, pPal);
        CalculateAttributeReduction(palClass, ref mainAttrPal, ref blockPal, pPal.getAllSkills(skillBoniPal.Item1, skillBoniPal.Item2),
            foeClass, pFoe.getAllSkills(skillBoniFoe.Item1, skillBoniFoe.Item2)
            );
        CalculateAttributeReduction(foeClass, ref mainAttrFoe, ref blockFoe, pFoe.getAllSkills(skillBoniFoe.Item1, skillBoniFoe.Item2),
            palClass, pPal.getAllSkills(skillBoniPal.Item1, skillBoniPal.Item2)
            );

        _informationCallback("Your damage reduction", attrReductionPal);
        _informationCallback("Enemy damage reduction", attrReductionFoe);
        _informationCallback("Your main attribute", mainAttrPal);
        _informationCallback("Enemy main attribute", mainAttrFoe);
        _informationCallback("Your block chance", blockPal);
        _informationCallback("Enemy block chance", blockFoe);
        #endregion

        #region Effective Life & Crits

        var effLifePlayerPal = calculateLife(pPal, pFoe, skillBoniPal, decreaseLife);
        var critChancePal = CalculateCritChance(luckPal, foeLevel);
        var effLifePlayerFoe = calculateLife(pFoe, pPal, skillBoniFoe, decreaseLife);
        var critChanceFoe = CalculateCritChance(luckFoe, palLevel);

        // Example: bonus 1, weapon average 200, main attribute 90 (factor 10), foe reduction 25
        // and portal 10 give 200 * 10 * 0.75 * 1.1 = 1650.
        var effHitPalStrength = getClassHitBonus(pPal, pFoe) * pPal.getAverageWeaponDamage() * (1 + mainAttrPal / 10.0) *
                                (1 - attrReductionFoe / 100.0) * (1 + pPal.getPortalDamageModifier() / 100.0);
        var effHitFoeStrength = getClassHitBonus(pFoe, pPal) * pFoe.getAverageWeaponDamage() * (1 + mainAttrFoe / 10.0) *
                                (1 - attrReductionPal / 100.0) * (1 + pFoe.getPortalDamageModifier() / 100.0);

        _informationCallback("Your hit strength", effHitPalStrength);
        _informationCallback("Enemy hit strength", effHitFoeStrength);

        var palCritModifier = 1.0;
        var foeCritModifier = 1.0;
        // SwordOfVengeance raises the crit modifier from 1 to 5. Damage uses (1 + modifier / 100)
        // times the crit chance, so a 50% crit chance adds 52.5% average damage instead of 50.5%.
        var enchantVengeance = ((pPal.GetEnchantments() & Enchantment.SwordOfVengeance) == Enchantment.SwordOfVengeance);
        var enchantFoeVengeance = ((pFoe.GetEnchantments() & Enchantment.SwordOfVengeance) == Enchantment.SwordOfVengeance);
        if (enchantVengeance) palCritModifier = 5;
        if (enchantFoeVengeance) foeCritModifier = 5;
        _informationCallback("Your crit chance", critChancePal);
        _informationCallback("Enemy crit chance", critChanceFoe);

        _informationCallback("Rage bonus", RAGE_BONUS);

        #endregion

        var palCalcHits = getFightRounds(effLifePlayerFoe, effHitPalStrength, critChancePal, palCritModifier, blockFoe);
        var foeCalcHits = getFightRounds(effLifePlayerPal, effHitFoeStrength, critChanceFoe, foeCritModifier, blockPal);

        // ShadowOfTheCowboy on only one side adds one round to the count the other side needs;
        // when both sides have it, it has no effect.
        var palCalcEnchantment = (pPal.GetEnchantments() & Enchantment.ShadowOfTheCowboy) ==
                                 Enchantment.ShadowOfTheCowboy;
        var foeCalcEnchantment = (pFoe.GetEnchantments() & Enchantment.ShadowOfTheCowboy) ==
                                 Enchantment.ShadowOfTheCowboy;

        if (palCalcEnchantment && !foeCalcEnchantment)
            foeCalcHits += 1; //COW ENCHANTMENT ON OWN

        if (foeCalcEnchantment && !palCalcEnchantment)
            palCalcHits += 1; //COW ENCHANTMENT ON FOE

        _informationCallback("Your hit count", palCalcHits);
        _informationCallback("Enemy hit count", foeCalcHits);

        // The side needing more rounds loses. The winner's Life drops by the damage the loser
        // dealt during the rounds the fight lasted. Equal counts lower pPal's Life.
        if (decreaseLife)
        {
            if (palCalcHits > foeCalcHits)
            {
                ((FixValuePlayer)pFoe).Life -= getDamageAfterRounds(foeCalcHits, effHitPalStrength, critChancePal, palCritModifier, blockFoe);
            }
            else
			{
				((FixValuePlayer)pPal).Life -= getDamageAfterRounds(palCalcHits, effHitFoeStrength, critChanceFoe, foeCritModifier, blockPal);
			}
        }

        // The side needing more rounds gets half the overlap of the two round distributions as its
        // win chance. For example, an overlap of 0.2 gives pal 0.1 when it needs more rounds and
        // 0.9 otherwise.
        if (betaSim)
        {
            double stdPal = getStandardDeviation(palCalcHits, critChancePal, palCritModifier, blockFoe);
            double stdFoe = getStandardDeviation(foeCalcHits, critChanceFoe, foeCritModifier, blockPal);

            double aPalWins = palCalcHits > foeCalcHits ? 0.5 * getInterSectionPropability(foeCalcHits, stdFoe, palCalcHits, stdPal) : 1 - 0.5 * getInterSectionPropability(palCalcHits, stdPal, foeCalcHits, stdFoe);
            return new Tuple<double, double>(Math.Round(aPalWins, 4), 0.0);

        }
        return new Tuple<double, double>(palCalcHits, foeCalcHits);
    }

    /// <summary>
    /// With decreaseLife, the current Life of a FixValuePlayer is used instead of life from
    /// endurance, so the cast requires that type. DemonHunters gain 25% of full life against
    /// non-Mage main classes: 1000 becomes 1250, and a FixValuePlayer at Life 400 with full life
    /// 1000 gets 650.
    /// </summary>
    private static double calculateLife(IFighter pPal, IFighter pFoe, (DSkillJar, DSkillJar) skillBoniPal, bool decreaseLife)
    {
        var effLifePlayerPal = decreaseLife ? ((FixValuePlayer)pPal).Life : pPal.getLife(skillBoniPal.Item1.Endurance, skillBoniPal.Item2.Endurance);
        if (pPal.GetClass() == ClassType.DemonHunter && pFoe.GetClass().MainClassType() != ClassType.Mage)
        {
            effLifePlayerPal += decreaseLife ? 0.25 * (pPal).getLife(skillBoniPal.Item1.Endurance, skillBoniPal.Item2.Endurance) : effLifePlayerPal * 0.25; //DemonBonus for non Mage classes
        }

        // Life of 1 or less throws FightSimException; in a group fight this exception leaves
        // simulateGroupFight once a survivor is worn down that far.
        if (effLifePlayerPal <= 1)
            throw new FightSimException("Life would be 0 which is invalid");

        return effLifePlayerPal;
    }

    /// <summary>
    /// Turns pFoeLife into a fractional round count. Average damage per round includes block and
    /// crit; for example, hit 100, block 25, crits 50 and modifier 1 give 100 * 0.75 * 1.505 =
    /// 112.875.
    /// </summary>
    private double getFightRounds(double pFoeLife, double pHitStrength, double pCrits, double pCritModifier, double pFoeBlockCalc)
    {
        //calculate damage per round
        var damage = pHitStrength * (1 - pFoeBlockCalc / 100)
                                  * (1 + ((1 + pCritModifier / 100) * pCrits) / 100);

        var blows = pFoeLife / damage;
        var partialBlowModifier = 0.0;

        //blows is only the decimal if <150, otherwise it is the decimal plus the integer part
        //Calculate direct damage sum for integer part numerically
        var blowsInteger = 1;
        // Finds the first round count k whose GetRoundDamageFactor exceeds blows and interpolates
        // against the factor for k - 1. A value one third of the way from factor(k - 1) to
        // factor(k) gives k - 2/3.
        for (; blowsInteger <= MAX_SIMULATED_ROUNDS; blowsInteger++)
        {
            var comparator = GetRoundDamageFactor(blowsInteger);
            var before = GetRoundDamageFactor(blowsInteger - 1);
            if (!(blows < comparator)) 
                continue;
            
            partialBlowModifier = (comparator - blows) / (comparator - before);
            break;
        }

        return blowsInteger - partialBlowModifier;
    }

    /// <summary>
    /// Uses the same per-round damage as getFightRounds, with each full round multiplied by a rage
    /// factor that grows by 1 + RageBonus. A trailing fraction of a round counts proportionally,
    /// and each term is truncated to long. Example: damage 100, RageBonus 0.4 and 2.5 rounds give
    /// 100 + 140 + 98 = 338.
    /// </summary>
    private long getDamageAfterRounds(double pRounds, double pHitStrength, double pCrits, double pCritModifier, double pFoeBlockCalc)
    {
        var damage = pHitStrength * (1 - pFoeBlockCalc / 100)
                                  * (1 + ((1 + pCritModifier / 100) * pCrits) / 100);

        double rageMultiplier = 1;
        long loss = 0;
        for (; pRounds > 0; pRounds--)
        {
            if (pRounds < 1)
            {
                loss += (long)(damage * rageMultiplier * pRounds);
                continue;
            }
            loss += (long)(damage * rageMultiplier);
            rageMultiplier *= (1 + RageBonus);
        }

        return loss;
    }

    /// <summary>
    /// The front members of both lists duel and the loser is removed; a result of exactly 0.5
    /// removes both. decreaseLife makes survivors carry their damage into the next duel. When
    /// attackers remain, the result is their remaining life as a fraction of attackerLife;
    /// otherwise it is minus the defenders' fraction. For example, 3000 left of 10000 gives 0.3 or
    /// -0.3, and emptying both sides gives 0.
    /// </summary>
    private double simulateGroupFight(List<FixValuePlayer> attacker, double attackerLife, List<FixValuePlayer> defender, double defenderLife, SimulationType simType)
    {
        while (attacker.Count > 0 && defender.Count > 0)
        {
            var duelResult = simulate(attacker[0], defender[0], (DSkillJar.Empty, DSkillJar.Empty), (DSkillJar.Empty, DSkillJar.Empty), simType, true);
            if (duelResult == 0.5)
            {
                attacker.RemoveAt(0);
                defender.RemoveAt(0);
            }
            else if(duelResult > 0.5)
            {
                defender.RemoveAt(0);
            }
            else 
            {
                attacker.RemoveAt(0);
            }
        }

        if (attacker.Count > 0 && defender.Count > 0)
            return 0;

        return attacker.Count > 0 
            ? attacker.OrderBy(m => m.Level).Sum(m => m.getLife()) / attackerLife
            : -1L * defender.OrderBy(m => m.Level).Sum(m => m.getLife()) / defenderLife;
    }
    
    // https://en.wikipedia.org/wiki/Error_function
    // constants
    private static double Erf(double x)
    {
        double a1 =  0.254829592;
        double a2 = -0.284496736;
        double a3 =  1.421413741;
        double a4 = -1.453152027;
        double a5 =  1.061405429;
        double p  =  0.3275911;

        int sign = 1;
        if (x < 0)
            sign = -1;
        x = Math.Abs(x);

        double t = 1.0/(1.0 + p*x);
        double y = 1.0 - (((((a5*t + a4)*t) + a3)*t + a2)*t + a1)*t*Math.Exp(-x*x);

        return sign*y;
    }
}
