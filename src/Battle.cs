namespace TorleLix.Common;

/// <summary>
/// Round-by-round fight of two BattleFighters, repeated to give a win rate. The fighters take
/// turns (one with the reaction boost starts, otherwise a coin decides); each turn the attacker
/// strikes with its weapon (an Assassin also with its offhand). A strike may be blocked (Warrior
/// 25 %) or evaded (Scout, Assassin, Demon Hunter, Plague Doctor 40 %) unless a Mage (or, against
/// evasion, a Druid) attacks. Damage: weapon roll * class damage factor * (1 + main attribute /
/// 10, the attribute lowered by half the defender's same attribute but never below half its own
/// value) * (1 - armour reduction) * portal bonus * class bonus, plus the elemental rune damage
/// not resisted; crit chance is luck * 5 / (2 * defender level), at most 50 %, and a crit deals
/// double (plus 5 % with the extra crit damage enchantment). Every own hit grows by
/// FightSimulator.RAGE_BONUS. Class effects: a Druid's hit may become a swoop (triple damage,
/// rarer with every swoop); a Bard plays a song of random quality that raises his damage by
/// 10/20/30 % for three turns; a Necromancer keeps a minion for three turns (skeleton strikes for
/// a quarter, hound for half of his hit, golem takes a quarter off the damage he gets); a Demon
/// Hunter rises once with a quarter of his life unless a Mage class struck him down.
/// </summary>
public sealed class Battle
{
    private const int MAX_TURNS = 2 * FightSimulator.MAX_SIMULATED_ROUNDS;

    private readonly BattleFighter player;
    private readonly BattleFighter foe;
    private readonly Random rnd = new();

    public Battle(BattleFighter player, BattleFighter foe)
    {
        this.player = player;
        this.foe = foe;
    }

    /// <summary>
    /// The account against a dungeon monster; shadow tells that the monster is from the shadow
    /// world (its values in the dungeon data are already the shadow ones).
    /// </summary>
    public Battle(Account acc, Monster monster, bool shadow)
        : this(new BattleFighter(new UpgradeableFighter(acc)), new BattleFighter(monster))
    {
        Shadow = shadow;
    }

    public bool Shadow { get; }

    public SimulationResult CalcWinrate(int fights)
    {
        var wins = 0;
        for (var i = 0; i < fights; i++)
        {
            if (Fight())
                wins++;
        }
        player.Reset();
        foe.Reset();
        return new SimulationResult(fights > 0 ? (double)wins / fights : 0, wins, fights);
    }

    /// <summary>
    /// One fight; true when the player wins. A fight that lasts MAX_TURNS counts as lost.
    /// </summary>
    private bool Fight()
    {
        player.Reset();
        foe.Reset();
        var playerFirst = player.Equip.ReactionBoost != foe.Equip.ReactionBoost ? player.Equip.ReactionBoost : rnd.Next(2) == 0;
        var (att, def) = playerFirst ? (player, foe) : (foe, player);
        int attHits = 0, defHits = 0;
        for (var turn = 0; turn < MAX_TURNS; turn++)
        {
            Turn(att, def, attHits++);
            if (def.CurrentHp <= 0 && !Rise(def, att))
                return ReferenceEquals(def, foe);
            (att, def, attHits, defHits) = (def, att, defHits, attHits);
        }
        return false;
    }

    private void Turn(BattleFighter att, BattleFighter def, int hitNr)
    {
        var rage = Math.Pow(1 + FightSimulator.RAGE_BONUS, hitNr);
        var factor = rage * ClassEffectFactor(att);
        var dealt = Strike(att, def, att.Equip.Weapon, factor);
        if (att.Class == ClassType.Assassin && att.Equip.Offhand != null)
            dealt += Strike(att, def, att.Equip.Offhand, factor);
        if (att.ClassEffect is NecromancerClassEffect necro && necro.Remaining-- > 0)
        {
            if (necro.Typ == Minion.Skeleton)
                Hurt(def, dealt * 0.25);
            else if (necro.Typ == Minion.Hound)
                Hurt(def, dealt * 0.5);
        }
    }

    /// <summary>
    /// Starts or renews the class effect of the attacker for this turn and gives its damage factor.
    /// </summary>
    private double ClassEffectFactor(BattleFighter att)
    {
        switch (att.Class)
        {
            case ClassType.Druid:
                var druid = att.ClassEffect as DruidClassEffect ?? new DruidClassEffect();
                att.ClassEffect = druid;
                if (rnd.NextDouble() < Math.Max(0, 0.35 - 0.05 * druid.Swoops))
                {
                    druid.Swoops++;
                    return 3;
                }
                return 1;
            case ClassType.Bard:
                if (att.ClassEffect is not BardClassEffect { Remaining: > 0 })
                    att.ClassEffect = new BardClassEffect { Quality = (HarpQuality)rnd.Next(3), Remaining = 3 };
                var bard = (BardClassEffect)att.ClassEffect;
                bard.Remaining--;
                return 1.1 + 0.1 * (int)bard.Quality;
            case ClassType.Necromancer:
                if (att.ClassEffect is not NecromancerClassEffect { Remaining: > 0 })
                    att.ClassEffect = new NecromancerClassEffect { Typ = (Minion)rnd.Next(3), Remaining = 3 };
                return 1;
            default:
                return 1;
        }
    }

    private double Strike(BattleFighter att, BattleFighter def, SimWeapon? weapon, double factor)
    {
        var mageAttack = att.Class.MainClassType() == ClassType.Mage;
        var avoid = def.Class switch
        {
            ClassType.Warrior when att.Class != ClassType.Mage => 0.25,
            ClassType.Scout or ClassType.Assassin or ClassType.DemonHunter or ClassType.PlagueDoctor
                when att.Class is not (ClassType.Mage or ClassType.Druid) => 0.40,
            _ => 0
        };
        if (rnd.NextDouble() < avoid)
            return 0;

        int min = weapon?.MinDmg ?? 1, max = weapon?.MaxDmg ?? 2;
        double damage = rnd.Next(Math.Min(min, max), Math.Max(min, max) + 1) * DamageFactor(att.Class);

        var main = MainAttribute(att.Class);
        double own = att.Attributes.GetValueOrDefault(main), other = def.Attributes.GetValueOrDefault(main);
        damage *= 1 + Math.Max(own / 2, own - other / 2) / 10;
        damage *= 1 - Reduction(def, att) / 100;
        damage *= att.PortalDmgBonus;
        if (att.Class == ClassType.Berserker)
            damage *= 1.5;
        else if (def.Class == ClassType.Berserker && mageAttack)
            damage *= 2;
        if (weapon?.RuneAtkBonus is { } rune)
            damage *= 1 + rune.Damage / 100.0 * Math.Max(0, 1 - def.Equip.ElementRes[rune.DamageType] / 100.0);

        var critChance = Math.Min(50, att.Attributes.GetValueOrDefault(Skilltype.Luck) * 5.0 / (Math.Max(1, def.Level) * 2)) / 100;
        if (rnd.NextDouble() < critChance)
            damage *= att.Equip.ExtraCritDmg ? 2.05 : 2;

        if (def.ClassEffect is NecromancerClassEffect { Typ: Minion.Golem, Remaining: > 0 })
            damage *= 0.75;
        damage *= factor;
        Hurt(def, damage);
        return damage;
    }

    private static void Hurt(BattleFighter def, double damage) =>
        def.CurrentHp -= (long)Math.Min(damage, 1e18);

    /// <summary>
    /// A Demon Hunter rises once with a quarter of his life, unless a Mage class struck him down.
    /// </summary>
    private static bool Rise(BattleFighter def, BattleFighter att)
    {
        if (def.Class != ClassType.DemonHunter || att.Class.MainClassType() == ClassType.Mage)
            return false;
        var effect = def.ClassEffect as DemonHunterClassEffect ?? new DemonHunterClassEffect();
        def.ClassEffect = effect;
        if (effect.Revived > 0)
            return false;
        effect.Revived++;
        def.CurrentHp = def.MaxHp / 4;
        return true;
    }

    private static Skilltype MainAttribute(ClassType c) => c switch
    {
        ClassType.Mage or ClassType.Druid or ClassType.Bard or ClassType.Necromancer => Skilltype.Intelligence,
        ClassType.Scout or ClassType.Assassin or ClassType.DemonHunter or ClassType.PlagueDoctor => Skilltype.Dexterity,
        _ => Skilltype.Strength
    };

    /// <summary>
    /// Same weapon factors as EquippableFighter.DamageFactor.
    /// </summary>
    private static double DamageFactor(ClassType c) => c switch
    {
        ClassType.Druid => 1 / 3.0,
        ClassType.Assassin => 0.625,
        ClassType.Necromancer => 0.5556,
        _ => 1.0
    };

    /// <summary>
    /// Armour reduction in percent, with FightSimulator.CalculateDamageReduction's class factors and
    /// caps; Mage attackers ignore armour.
    /// </summary>
    private static double Reduction(BattleFighter def, BattleFighter att)
    {
        if (att.Class == ClassType.Mage)
            return 0;
        var factor = def.Class switch { ClassType.Berserker => 0.5, ClassType.Necromancer => 2.0, _ => 1.0 };
        var r = def.Equip.Armor * factor / Math.Max(1, att.Level);
        return def.Class switch
        {
            ClassType.Necromancer => Math.Min(r, 20),
            ClassType.Paladin => Math.Min(r, 45),
            ClassType.Warrior or ClassType.DemonHunter => Math.Min(r, 50),
            ClassType.Mage => Math.Min(r, 10),
            ClassType.WarMage => Math.Min(r, 10) + 40,
            _ => Math.Min(r, 25)
        };
    }
}
