/*
 * Loads the monster lists for every pet dungeon once from a remote resource, then tracks one
 * account's progress in a single dungeon and fights its current monster with a well-suited pet.
 * MonsterGlobalInfos calls ParsePetDungeons through the updater on first use. Monster and
 * CurrentMonster read that shared dictionary using Type and Progress. enterManual picks a pet,
 * sends the fight, refreshes the account and then hands the result to LogFight. LogFight reads
 * Progress as it stands after that refresh.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;

using TorleLix.Common;
using TorleLix.Properties;
using TorleLix.Updater;

namespace TorleLix.Dungeons;

public class PetDungeon : GameElement, IDungeon, IOpponentCollectionBase
{
    /// <summary>
    /// The value is built on first access of MonsterList. Any exception from the download or the
    /// parse is logged and yields an empty dictionary, so later lookups see no monsters.
    /// </summary>
    internal static readonly Lazy<Dictionary<DungeonType, List<Pet>>> MonsterGlobalInfos = new(() =>
    {
        try
        {
            // Result blocks the caller until the resource task finishes.
            var combined = TorleLixUpdater.Instance.updateResource<Dictionary<DungeonType, List<Pet>>>(RemoteResource.Pets, ParsePetDungeons).Result;
            return combined ?? [];
        }
        catch (Exception e)
        {
            Log.GeneralLog.writeLog(e);
            return [];
        }
    });
    private readonly Account account;
    public PetDungeon(Account acc, DungeonType type) : base("Dungeon", acc, LogSource.Pet)
    {
        account = acc;
        Type = type;
    }

    public bool IsUnlocked { set; get; }
    /// <summary>
    /// Completed becomes true once Progress is greater than the number of monsters.
    /// </summary>
    public bool Completed => CurrentMonster == null;

    /// <summary>
    ///     Returns a read-only view of the current monster list.
    /// </summary>
    internal static ReadOnlyDictionary<DungeonType, List<Pet>> MonsterList => MonsterGlobalInfos.Value.AsReadOnly();
    public ReadOnlyCollection<Pet> Monster => MonsterList.GetValueOrDefault(Type, []).AsReadOnly();

    public DungeonType Type { get; }

    public bool IsOpen => IsUnlocked && !Completed;

    public int Progress { set; get; }

    public IFighter CurrentMonster // gives cur Monster object
    {
        get
        {
            // get Monsters and Progress
            var localMons = Monster;
            // Progress is 1-based, and zero or negative maps to the first monster. With 20
            // monsters, Progress 20 gives index 19 and Progress 21 gives null.
            if (Progress > localMons.Count) return null;
            return Progress <= 0 ? localMons[0] : localMons[Progress - 1];
        }
    }

    public DateTime NextFreeAttempt()
    {
        return Account.NextFreePetDungeon;
    }

    public void enterManual()
    {
        if (!Type.IsPetDungeon())
        {
            throw new InvalidOperationException("Normal Dungeons must be entered through a Dungeon");
        }

        var pet = Type.GetPetClass();

        // get monster
        var enemy = CurrentMonster;
        if (enemy == null)
        {
            return;
        }

        // Pairs each of the pets returned by TopThreePets with its win chance against the current
        // monster, best first.
        var mostLikely = Account.PetCollection.TopThreePets(pet).Select(p => (p, winChance: p.GetWinChance(enemy))).OrderByDescending(a => a.winChance).ToList();
        if (mostLikely.IsEmpty())
        {
            Info(Resources.keinpassenderGegner);
            return;
        }

        var topRate = mostLikely.First().winChance;
        // Only pets tied at the best rate are kept, and ordering by a random key picks one of
        // them. For example, rates 0.8, 0.8 and 0.5 give one of the two 0.8 pets.
        var (selected, selectedRate) = mostLikely.TakeWhile(a => a.winChance >= topRate).MinBy(_ => Random.Shared.Next());

        InfoFmt(Resources.PetDungeonEnter, Type.ToLocalizedString(), selected.getName(), Math.Round(selectedRate,2), enemy.getName());
        // actually fight
        Response answer = Account.Send(new PetDungeonFightCommand(Progress, selected));
        if (answer.IsError)
        {
            Debug($"Error in Pet.EnterDungeon:{answer.ErrorString}");
            return;
        }

        // Refreshing here updates Progress, which LogFight relies on to find the monster that was
        // fought.
        Account.update();

        // Without a fight response there is nothing to log or store.
        if (answer.FightResponse is not { } fr)
            return;

        LogFight(fr, selected);

        if (fr.Reward.Won)
        {
            if (Settings.DungeonSaveFightReport)
            {
                if(account.Send(new StoreLastFightCommand()).IsError)
                    Warn("Could not store pet dungeon fight");
            }
        }
    }

    /// <summary>
    /// Returns null for empty input, for JSON that deserializes to null, or when any exception
    /// occurs. Sections whose name is not a PetClass are logged and skipped.
    /// </summary>
    public static Dictionary<DungeonType, List<Pet>>? ParsePetDungeons(string rawValue)
    {
        if (string.IsNullOrEmpty(rawValue))
            return null;
        try
        {
            var metadata = SFSerializerContext.Default.DictionaryStringJsonArray;
            var worlds  = JsonSerializer.Deserialize(rawValue, metadata);
            if (worlds == null)
                return null;
            var monsters = new Dictionary<DungeonType, List<Pet>>();
            // Each section name is a pet element, its value the list of monsters of that world
            foreach (var (world, array) in worlds)
            {
                var petList = new List<Pet>();
                if (world == null || !Enum.TryParse(world, true, out PetClass element))
                {
                    Log.GeneralLog.writeLog($"Could not parse pet file section {world}", LogWeight.Error, LogSource.Pet);
                    continue;
                }

                var dungeonType = element.GetDungeonType();
                var names = new List<string>();
                // We have a bunch of values per monster in there.
                foreach (var obj in array)
                {
                    // A null entry ends the section, so any monsters listed after it are dropped.
                    if (obj == null)
                        break;

                    var type = obj.Get("class", ClassType.Warrior);
                    var name = obj.Get<string>("name");
                    names.Add(name);
                    var encounter = new Pet
                    {
                        DungeonLevel = obj.Get("id", 0),
                        Armor = obj.Get("armor", 0),
                        Level = obj.Get("level", 0),
                        Class = type,
                        Dexterity = obj.Get("dexterity", 0L),
                        Intelligence = obj.Get("intelligence", 0L),
                        Endurance = obj.Get("constitution", 0L),
                        Strength = obj.Get("strength", 0L),
                        Luck = obj.Get("luck", 0L),
                        Name = name,
                        Element = element
                    };

                    // Gives each monster a running number, assuming 20 monsters per element. For
                    // example, element value 2 with id 3 gives (2-1)*20+3+1 = 24.
                    encounter.Index = ((int)element - 1) * 20 + encounter.DungeonLevel + 1;
                    encounter.RecalcProperties(true);
                    petList.Add(encounter);
                }

                // Also replaces the shared name list for this element in Pet.PetNames.
                Pet.PetNames[element] = names;
                // Add throws if two sections map to the same dungeon type. The outer catch then
                // makes the whole parse return null.
                monsters.Add(dungeonType, petList);
            }
            return monsters;
        }
        catch (Exception ex)
        {
            Log.GeneralLog.writeLog("Could not parse pets", LogWeight.Error, LogSource.Dungeon, ex);
        }
        return null;
    }

    public override string ToString()
    {
        return $"{Resources.ResourceManager.GetString(Type.ToString())} ({Progress}): {CurrentMonster?.getName() ?? "None"}";
    }

    public void LogFight(FightResponse fr, Pet pet)
    {
        // view of the last fight
        var prevLevel = fr.Reward.Won ? Progress - 1 : Progress;
        // Progress is read after the fight, so the fought monster is the one at prevLevel.
        if (Monster.ElementAtOrDefault(prevLevel - 1) is not Pet foe)
            return;

        if (fr.Reward.Won && Completed)
        {
            InfoFmt(Resources.PetDungeonCompleted, Type.ToLocalizedString());
        }
        else
        {
            var message = fr.Reward.Won
                ? Resources.PetDungeonErfolg
                : Resources.PetDungeonNiederlage;
            InfoFmt(message, Type.ToLocalizedString(), prevLevel, Progress);
        }

        var sb = new StringBuilder();
        // A life of 0 is treated as stats not yet loaded.
        if (pet.Life == 0) pet.RefreshInfos();
        sb.AppendLine($"{pet.Name} ({pet.getLife()}) <=> {foe.Name} ({foe.getLife()})");
        foreach (var i in fr.Rounds) sb.AppendLine($"{i.YourNewLife} <=> {i.FoeNewLife}");
        var finalStats = fr.Rounds.Last();
        // The percentage is shown only when the foe's life is non-zero and its final life is not
        // negative, which avoids dividing by zero. For example, 300 left of 1200 shows 25%.
        if (finalStats.FoeNewLife < 0 || foe.getLife() == 0)
        {
            sb.AppendLine($"{Resources.Restleben}: {finalStats.YourNewLife} <=> {finalStats.FoeNewLife}");
        }
        else
        {
            var restLeben = Math.Round((double)finalStats.FoeNewLife / foe.getLife() * 100, 2);
            sb.AppendLine($"{Resources.Restleben}: {finalStats.YourNewLife} <=> {finalStats.FoeNewLife} ({restLeben}%)");
        }

        Info(sb.ToString());
    }

}
