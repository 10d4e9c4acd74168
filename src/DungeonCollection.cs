using System.Collections.Frozen;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using TorleLix.Updater;

namespace TorleLix.Common;

/// <summary>
/// Shared per-dungeon data parsed once from the remote file: the monster list and the maximum
/// level, reused by every account.
/// </summary>
internal struct DungeonGlobalInfo
{
    public List<Monster> PossibleMonsters { get; set; }
    public int MaximumLevel { get; set; }
}

public class DungeonCollection(Account acc) : GameElement("DungeonCollection", acc, LogSource.Dungeon)
{
    /// <summary>
    /// Built on first access from the shared data. If that data failed to load, this stays an empty
    /// dictionary for the account's lifetime.
    /// </summary>
    private readonly Lazy<ReadOnlyDictionary<DungeonType, Dungeon>> AccountDungeons = new(() => DungeonGlobalInfos.Value.ToDictionary(d => d.Key, d => new Dungeon(acc, d.Key, d.Value.PossibleMonsters, d.Value.MaximumLevel)).AsReadOnly());
    public IReadOnlyDictionary<DungeonType, Dungeon> Dungeons => AccountDungeons.Value;
    
    public Dungeon? this[DungeonType type] => Dungeons.GetValueOrDefault(type);

    /// <summary>
    /// Entry i of the list belongs to game id i + 1. A value of -1 means locked with progress 0; 4
    /// means unlocked with progress 5. Returns true if any unlock flag or progress value changed.
    /// </summary>
    public bool UpdateDungeonProgress(string progressString, DungeonSideType side)
    {
        // Empty only when the shared dungeon data could not be loaded, so there is nothing to
        // update.
        if (Dungeons.Count == 0)
            return false;
        bool change = false;
        foreach ((int index, int val) in SFTools.MakeIntList(progressString).Index())
        {
            DungeonType dungeon = DungeonTypeExtensions.FromGameId(index + 1, side);
            if (dungeon != DungeonType.None && Dungeons.TryGetValue(dungeon, out Dungeon? myDungeon))
            {
                // The left operand is read before the assignment runs, so this compares the old
                // value with the new one.
                change  |= myDungeon.IsUnlocked != (myDungeon.IsUnlocked = val >= 0);
                change  |= myDungeon.Progress != (myDungeon.Progress = val + 1);
            }
        }
        return change;
    }

    private static Monster ParseMonster(JsonNode rawMonster, DungeonType dungeon)
    {
        long maxDmg = rawMonster.Get<long>("max_dmg", 0);
        long minDmg = rawMonster.Get<long>("min_dmg", 0);
        int level = rawMonster.Get<int>("level", 0);
        ClassType classType = rawMonster.Get<ClassType>("class", ClassType.Warrior);
        int armor = rawMonster.Get<int>("armor", 0);
        // Armor 0 means the file leaves it to be derived from level and class. With level 100 and
        // a class value of 50 this gives 5000, or 7500 for the Tower and 2500 for the Doppelganger
        // tavern.
        if (armor == 0)
        {
            int maxArmor = level * classType.MaxDamageReductionVal();
            armor = dungeon switch
            {
                DungeonType.Tower                               => (int)(maxArmor*1.5),
                DungeonType.Tavern_of_the_Dark_Doppelgangers    => maxArmor / 2,
                _                                               => maxArmor
            };
        }
        MonsterRunes? runes = null;
        var runeNode = rawMonster["runes"];
        if (runeNode is not null)
        {
            int runeTyp = runeNode.Get<int>("typ", 0);
            // Rune types 40, 41 and 42 select fire, cold and lightning; any other value falls back
            // to fire.
            Element type = (RuneType)runeTyp switch
            {
                RuneType.FireDamage => Element.Fire,
                RuneType.ColdDamage => Element.Cold,
                RuneType.LightningDamage => Element.Lightning,
                _ => Element.Fire
            };
            int damage = runeNode.Get<int>("damage", 0);
            JsonArray? resistencesArray = runeNode.Get<JsonArray?>("res", null);
            EnumMap<Element, int> resistences = new();
            if (resistencesArray is not null)
            {
                // Resistances are positional in fire, cold, lightning order, and a null entry
                // counts as 0.
                resistences[Element.Fire] = (int?)resistencesArray[0] ?? default;
                resistences[Element.Cold] = (int?)resistencesArray[1] ?? default;
                resistences[Element.Lightning] = (int?)resistencesArray[2] ?? default;
            }
            runes = new MonsterRunes()
            {
                Resistences = resistences,
                DamageType = type,
                Damage = damage,
            };
        }
        string? localized_name = rawMonster.Get<string?>("name", null);
        // The name field is a resource key. Without a localized string, the key is used with
        // underscores turned into spaces, then a generic name.
        string? name = localized_name is null ? null : Properties.Resources.ResourceManager.GetString(localized_name);
        if (string.IsNullOrEmpty(name))
        {
            name = localized_name?.Replace("_", " ");
        }
        if (string.IsNullOrEmpty(name)) name = "Dungeon Monster";
        return new()
        {
            DungeonLevel = rawMonster.Get<int>("id", 0),
            Level = level,
            ClassType = classType,
            Armor = armor,
            Life = rawMonster.Get<long>("life", 0),
            Dexterity = rawMonster.Get<long>("dexterity", 0),
            Intelligence = rawMonster.Get<long>("intelligence", 0),
            Strength = rawMonster.Get<long>("strength", 0),
            Stamina = rawMonster.Get<long>("constitution", 0),
            Luck = rawMonster.Get<long>("luck", 0),
            MaxDamage = maxDmg,
            MinDamage = minDmg,
            Name = name,
            Runes = runes
        };
    }

    /// <summary>
    /// Loaded once per process and shared by all accounts, blocking on the update task. Any failure
    /// is logged and yields an empty dictionary rather than an exception.
    /// </summary>
    internal static readonly Lazy<Dictionary<DungeonType, DungeonGlobalInfo>> DungeonGlobalInfos = new(() =>
    {
        try
        {
            var dungeons = TorleLixUpdater.Instance.updateResource(RemoteResource.Dungeons, ParseDungeonList).Result;
            return dungeons ?? new();
        }
        catch (Exception ex)
        {
            Log.GeneralLog.writeLog(ex);
            return new();
        }
    });

    /// <summary>
    /// Returns null for empty or unparseable input. A section whose name is no DungeonType is
    /// logged and skipped while the rest is still parsed.
    /// </summary>
    internal static Dictionary<DungeonType, DungeonGlobalInfo>? ParseDungeonList(string rawValue)
    {
        if (string.IsNullOrEmpty(rawValue))
            return null;
        try
        {
            var rawDungeons = JsonSerializer.Deserialize(rawValue, SFSerializerContext.Default.DictionaryStringJsonObject);
            if (rawDungeons is null)
                return null;
            Dictionary<DungeonType, DungeonGlobalInfo> globalInfos = new();
            foreach ((string? dungeonName, JsonObject info) in rawDungeons)
            {
                if (!Enum.TryParse(dungeonName, ignoreCase: true, out DungeonType dungeonType))
                {
                    Console.WriteLine("Unknown dungeon type: " + dungeonName);
                    Log.GeneralLog.writeLog("Could not parse dungeon file section " + dungeonName, LogWeight.Error, LogSource.Dungeon);
                    continue;
                }
                var monstersArray = info.Get<JsonArray?>("monsters", null);
                // A monster marked with special "mirror" becomes a MirrorMonster and its stats are
                // not read.
                List<Monster> monsters = monstersArray!
                    .OfType<JsonNode>()
                    .Select(raw => raw.Get<string?>("special", null) == "mirror" ? new MirrorMonster() : ParseMonster(raw, dungeonType))
                    .ToList();
                var globalInfo = new DungeonGlobalInfo()
                {
                    PossibleMonsters = monsters,
                    MaximumLevel = info.Get<int>("levels", 0)
                };
                // Two sections mapping to the same type, for example names differing only in case,
                // make Add throw, and the whole file is then rejected as null.
                globalInfos.Add(dungeonType, globalInfo);
            }
            return globalInfos;
        }
        catch (Exception ex)
        {
            Log.GeneralLog.writeLog("Could not parse dungeons", LogWeight.Error, LogSource.Dungeon, ex);
            return null;
        }
    }
}
