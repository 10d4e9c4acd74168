/*
 * A single dungeon, holding its type, its ordered monster list, its maximum level, an unlock flag
 * and the progress. Progress is the 1-based number of the next monster, so the current monster is
 * Monsters[Progress - 1], and the dungeon counts as completed once progress passes the maximum
 * level. It picks the entry command by dungeon type, enters manually through the account, and
 * simulates fights against the current monster.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class Dungeon : GameElement, TorleLix.Dungeons.IDungeon, IOpponentCollectionBase {
    #region fields

    private readonly Account acc;
    private readonly int maxLevel;
    public readonly ReadOnlyCollection<Monster> Monsters;

    #endregion

    public Dungeon(Account acc, DungeonType type, List<Monster> monsters, int maxLevel) : base("Dungeon", acc, LogSource.Dungeon) {
        this.acc = acc;
        Type = type;
        Monsters = monsters.AsReadOnly();
        this.maxLevel = maxLevel;
    }

    #region properties

    public bool IsUnlocked { get; set; }

    /// <summary>
    /// The amount of uncompleted dungeons, given the player's progress.
    /// </summary>
    private int LevelsLeft => maxLevel - Progress + 1;

    /// <summary>
    /// Checks if the account has completed the given dungeon
    /// </summary>
    public bool Completed => LevelsLeft <= 0;

    /// <summary>
    /// Out-of-range indices, for example a progress of 0 or beyond the list, give null.
    /// </summary>
    public Monster CurrentMonsterReal => GetMonster(Progress - 1);

    public IFighter PreviousMonster => GetMonster(Progress - 2);

    public DungeonType Type { get; }

    public bool IsOpen => IsUnlocked && !Completed;

    public int Progress { get; set; }

    public IFighter CurrentMonster => GetMonster(Progress - 1);

    /// <summary>
    /// The portal and pet dungeons have their own timers; all other types share the account's free
    /// dungeon time.
    /// </summary>
    public DateTime NextFreeAttempt() {
        if (Type == DungeonType.Portal) {
            return acc.NextPortalAttempt();
        }

        if (Type.IsPetDungeon()) {
            return acc.NextFreePetDungeon;
        }

        return acc.NextFreeDungeon;
    }

    /// <summary>
    /// Pet dungeons throw here; every type except the portal also needs a free bag slot first.
    /// </summary>
    public void enterManual() {
        if (Type.IsPetDungeon()) {
            throw new InvalidOperationException("PetDungeons must be entered through a PetDungeon");
        }

        if (Type != DungeonType.Portal) {
            if (!acc.Bag.MakeFreeSlot().HasValue) {
                Warn(Resources.inventarVollDungeon);
                return;
            }
        }

        acc.Send(new OpenDungeonCommand());
        // The mushroom flag is set when the free attempt is not yet available.
        bool mushroom = NextFreeAttempt() > DateTime.Now;
        Info($"Manually entering Dungeon {Type}");

        ICommand command = GetDungeonEntryCommand(mushroom);
        Response response = acc.Send(command);
        if (response.IsError) {
            Error($"Could not enter dungeon: {response.ErrorString}");
            return;
        }

        // After a successful portal attempt the account is updated and DemonPortal is announced as
        // changed.
        if (Type == DungeonType.Portal && !response.IsError) {
            acc.update();
            acc.NotifyPropertyChanged("DemonPortal");
        }

        acc.Send(new OpenDungeonCommand());
    }

    #endregion

    private Monster GetMonster(int index) {
        if (index < 0 || index >= Monsters.Count) {
            return null;
        }

        return Monsters[index];
    }

    /// <summary>
    /// Returns null when there is no current monster. Mirror monsters are first built from the
    /// account, shadow dungeons are flagged for the battle, and the win rate comes from 10000
    /// simulated fights.
    /// </summary>
    public SimulationResult? Simulate() {
        Monster target = CurrentMonsterReal;
        if (target is null) {
            return null;
        }

        if (target is MirrorMonster m) {
            target = m.initMirrorMonster(acc);
        }

        var battle = new Battle(acc, target, Type.GetSideType() == DungeonSideType.Shadow);

        return battle.CalcWinrate(10000);
    }

    /// <summary>
    /// Portal, Tower and Twister have fixed commands, and Twister uses the light command whatever
    /// its side. For the Tower, a null warrior companion triggers a relog before the command is
    /// built.
    /// </summary>
    public ICommand GetDungeonEntryCommand(bool mush) {
        if (Type == DungeonType.Portal) {
            return new PlayerPortalBattleCommand();
        }
        else if (Type == DungeonType.Tower) {
            if (acc.CompanionWarrior != null) {
                return new EnterTowerCommand(Progress, mush);
            }

            Debug("Sending relog/invalidating session in order to force tower update.");
            acc.login(true);
            return new EnterTowerCommand(Progress, mush);
        }
        else if (Type == DungeonType.Twister) {
            return new EnterLightDungeonCommand(Type, mush);
        }

        // The None side throws NotImplementedException, and any side without an arm makes the
        // switch throw.
        return Type.GetSideType() switch
        {
            DungeonSideType.Light => new EnterLightDungeonCommand(Type, mush),
            DungeonSideType.Shadow => new EnterShadowDungeonCommand(Type, mush),
            DungeonSideType.None => throw new NotImplementedException("Can not enter None dungeon type"),
        };
    }

    public override string ToString()
    {
        // Produces text like "<localized type> (5): <monster name>", or "None" when there is no
        // current monster.
        return $"{GetLocalizedValue(this.Type.ToString())} ({this.Progress}): {this.CurrentMonster?.getName() ?? "None"}";
    }

    /// <summary>
    /// An empty key gives an empty string, and a missing or empty resource falls back to the key
    /// itself.
    /// </summary>
    private static string GetLocalizedValue(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return "";
        }

        var value = Resources.ResourceManager.GetString(key);

        if (string.IsNullOrEmpty(value))
        {
            return key;
        }

        return value;
    }
}
