using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TorleLix.Exceptions;

namespace TorleLix.Common;

/// <summary>
/// One game character: its settings, its parts (bag, fortress, tavern, ...), the session on its
/// server (login/Send/logout, wire format in Server.cs) and the work loop that runs its taskers.
/// </summary>
public class Account : GuildPlayer
{
    private readonly object _sendLock = new();
    private readonly object _loopLock = new();
    private Thread? _loop;
    private CancellationTokenSource? _loopCts;
    private long _requests;
    private DateTime _pausedUntil;
    private bool _isLoggedIn;
    private bool _isStarted;
    private double _gold;
    private long _mushrooms;
    private ActionType _currentAction;
    private DateTime _busyUntil;

    public Account(Settings settings) : base(Server.FromAddress(settings.Address))
    {
        Settings = settings;
        Log = new Log(settings.Block, settings.Notify);
        Bag = new Bag(this);
        Fortress = new Fortress(this);
        Underworld = new Underworld(this);
        Tavern = new Tavern(this);
        Toilet = new Toilet(this);
        Blacksmith = new Blacksmith(this);
        DiceGame = new DiceGame(this);
        Mailbox = new MailBox(this);
        Hellevator = new Hellevator(this);
        IdleGame = new IdleGame(this);
        WheelOfFortune = new WheelOfFortune(this);
        Achievements = new Achievements(this);
        Tasks = new Tasks();
        PetCollection = new PetCollection(this);
        DungeonCollection = new DungeonCollection(this);
        Calendar = new Calendar();
        Taskers = new AccountTaskers(this);
        Timers = new AccountTimers(this);
    }

    #region Parts
    public Settings Settings { get; }
    public Log Log { get; }
    public AccountTaskers Taskers { get; }
    public AccountTimers Timers { get; }
    public Bag Bag { get; }
    public Fortress Fortress { get; }
    public Underworld Underworld { get; }
    public Tavern Tavern { get; }
    public Toilet Toilet { get; }
    public Blacksmith Blacksmith { get; }
    public DiceGame DiceGame { get; }
    public MailBox Mailbox { get; }
    public Hellevator Hellevator { get; }
    public IdleGame IdleGame { get; }
    public WheelOfFortune WheelOfFortune { get; }
    public Achievements Achievements { get; }
    public Tasks Tasks { get; }
    public PetCollection PetCollection { get; }
    public DungeonCollection DungeonCollection { get; }
    public Calendar Calendar { get; }
    public CharmStore? CharmStore { get; set; }
    public WeaponStore? WeaponStore { get; set; }
    public Companion? CompanionWarrior { get; set; }
    public Companion? CompanionMage { get; set; }
    public Companion? CompanionScout { get; set; }
    public Equipment? Manequin { get; set; }
    public ISkillTrainer SkillTool => new SimulatorSkillTrainer(this);
    public List<UnlockableFeature> UnlockableFeatures { get; } = new();
    public DailyQuest? DailyQuest { get; set; }
    #endregion

    #region State from the server
    /// <summary>The ini block name of this account.</summary>
    public string Identifier => Settings.Block;
    public string LastPlayerSave { get; set; } = "";
    public int LastPortalAttackDay { get; set; }
    public string? SfHomeId { get; set; }
    public SubEvent SubEvent { get; set; }
    public Event Event { get; set; }
    public double WagesPerHour { get; set; }

    public double Gold
    {
        get => _gold;
        set { if (_gold == value) return; _gold = value; NotifyPropertyChanged(nameof(Gold)); }
    }

    public long Mushrooms
    {
        get => _mushrooms;
        set { if (_mushrooms == value) return; _mushrooms = value; NotifyPropertyChanged(nameof(Mushrooms)); }
    }

    public long QuickSandGlassAmount { get; set; }
    /// <summary>Minutes of adventure thirst left today (100 at day start).</summary>
    public double ALU { get; set; }
    public int UsedBeer { get; set; }
    public double EnchantmentPrice { get; set; }
    public DateTime MountEnd { get; set; }
    public DateTime NextFreeArena { get; set; }
    public DateTime NextFreeDungeon { get; set; }
    public DateTime NextFreePetDungeon { get; set; }
    public DateTime CalendarNextOpenTime { get; set; }
    public long[] NextBattleEnemies { get; set; } = [];

    public ActionType CurrentAction
    {
        get => _currentAction;
        set { if (_currentAction == value) return; _currentAction = value; NotifyPropertyChanged(nameof(CurrentAction)); }
    }

    public DateTime BusyUntil
    {
        get => _busyUntil;
        set { if (_busyUntil == value) return; _busyUntil = value; NotifyPropertyChanged(nameof(BusyUntil)); }
    }

    public double MinGold => Settings.MinGold;
    /// <summary>Gold that may be spent: the gold above the reserve and above what the money saver holds back.</summary>
    public double EffectiveGold => Gold - Settings.MinGold - Taskers.MoneySaver.SavingsAmount;
    public int SavingsCount => Taskers.MoneySaver.SavingsCount;
    /// <summary>Lucky turns today of the daily cap, e.g. "3/20".</summary>
    public string WheelOfFortuneString => $"{WheelOfFortune.LuckyTurnsToday}/{WheelOfFortune.MaxLuckyTurnsPerDay}";
    public int Aura => Toilet.AuraLevel;
    public bool Initialised => IsLoaded;

    /// <summary>
    /// The portal allows one fight per server day: after a fight today (LastPortalAttackDay is the
    /// server's day of year) the next try is at the next server midnight, otherwise now.
    /// </summary>
    public DateTime NextPortalAttempt()
    {
        var serverNow = Server.CurrentTime;
        if (LastPortalAttackDay != serverNow.DayOfYear)
            return default;
        return serverNow.Date.AddDays(1).Add(Server.TimeDiff);
    }
    #endregion

    /// <summary>Fighter values come from the save and the pets; views refresh on this.</summary>
    public void RecalcFighter()
    {
        NotifyPropertyChanged(nameof(Skills));
    }

    /// <summary>
    /// Reads the own save: the Player part, the toilet, tavern quests and fortress, and the
    /// account fields: 1 player id, 45 action, 47 busy until, 451 mount end, 452 lucky turns today,
    /// 453 next free lucky turn, 456 ALU seconds, 457 beers drunk, 459 next free dungeon,
    /// 460 next free arena, 461 next free pet dungeon,
    /// 462 calendar next open, 463 dice games left today, 464 next free dice game, 475-479 daily quest,
    /// 518 enchantment price (hundredths), 599-601 arena enemy ids.
    /// </summary>
    public bool updatePlayerSave(List<string> data)
    {
        var changed = updatePlayerSave(data, this);
        if (data == null || data.Count == 0)
            return changed;
        long at(int i) => i < data.Count && long.TryParse(data[i], out var v) ? v : 0;
        PlayerID = at(1);
        CurrentAction = (ActionType)at(45);
        BusyUntil = Server.GetLocalTime(at(47));
        MountEnd = Server.GetLocalTime(at(451));
        // 452 and 453: no index for the wheel's turns is known; these free ones are chosen.
        WheelOfFortune.LuckyTurnsToday = (int)at(452);
        WheelOfFortune.LuckyNextFreeTurn = Server.GetLocalTime(at(453));
        // 475-479: no index for the daily quest is known; these free ones are chosen (type, target, date, counter, experience).
        DailyQuest = new DailyQuest((DailyQuestType)at(475), (int)at(476), Server.GetLocalTime(at(477)), (int)at(478), (int)at(479));
        ALU = at(456) / 60.0;
        UsedBeer = (int)at(457);
        NextFreeDungeon = Server.GetLocalTime(at(459));
        NextFreeArena = Server.GetLocalTime(at(460));
        NextFreePetDungeon = Server.GetLocalTime(at(461));
        CalendarNextOpenTime = Server.GetLocalTime(at(462));
        DiceGame.GamesLeft = (int)at(463);
        DiceGame.NextFreeGame = Server.GetLocalTime(at(464));
        EnchantmentPrice = at(518) / 100.0;
        if (data.Count > 601)
            NextBattleEnemies = [at(599), at(600), at(601)];
        Toilet.updatePlayerSave(data);
        Tavern.updatePlayerSave(data);
        Fortress.Update(data);
        return changed;
    }

    /// <summary>
    /// The "resources" key: 0 player id, 1 mushrooms, 2 gold (hundredths), 3 lucky coins,
    /// 4 quicksand glasses, 5 underworld souls.
    /// </summary>
    public void updateResources(string res, ICommand? cmd)
    {
        var vals = res.Split('/').Select(s => long.TryParse(s, out var v) ? v : 0).ToList();
        if (vals.Count < 5)
        {
            Log.writeLog($"Short resource list ({vals.Count} values) after {cmd?.CommandString()}", LogWeight.Debug, LogSource.RequestResponse);
            return;
        }
        Mushrooms = vals[1];
        Gold = vals[2] / 100.0;
        WheelOfFortune.LuckyCoins = (int)vals[3];
        QuickSandGlassAmount = vals[4];
        if (vals.Count > 5)
            Underworld.Resources[UnderworldResourceType.Souls].Saved = vals[5];
    }

    #region Session
    public bool IsLoggedIn
    {
        get => _isLoggedIn;
        private set { if (_isLoggedIn == value) return; _isLoggedIn = value; NotifyPropertyChanged(nameof(IsLoggedIn)); }
    }

    /// <summary>
    /// Logs in with the name and password of the account's ini section. The reply carries the
    /// whole character, which Response hands to this account. relogin: a new session after an
    /// expired one.
    /// </summary>
    public (bool, Response) login(bool relogin)
    {
        lock (_sendLock)
        {
            Settings.tempCryptoID = "";
            ICommand? cmd = Settings.LoginType == LoginType.SFSSO
                ? TorleLix.ServerCommunication.SSO.SfAccount.GetLoginCommand(this)
                : new LoginCommand(Settings.Username, Settings.Password);
            if (cmd == null)
            {
                IsLoggedIn = false; // SfAccount logged why
                return (false, Response.CreateErrorResponse(this, "No SSO login for this character"));
            }
            Response resp;
            try
            {
                resp = Server.Send(this, cmd);
            }
            catch (Exception ex)
            {
                Log.writeLog("Login failed: " + ex.Message, LogWeight.Warn, LogSource.Account, ex);
                IsLoggedIn = false;
                return (false, Response.CreateErrorResponse(this, ex.Message, cmd));
            }
            IsLoggedIn = resp.IsSuccess && !string.IsNullOrEmpty(Settings.tempCryptoID);
            Log.writeLog(IsLoggedIn ? $"{(relogin ? "Logged in again" : "Logged in")} as {Name} (level {Level})" : "Login failed: " + resp.ErrorString,
                IsLoggedIn ? LogWeight.Info : LogWeight.Warn, LogSource.Account);
            return (IsLoggedIn, resp);
        }
    }

    public void logout()
    {
        lock (_sendLock)
        {
            if (IsLoggedIn)
            {
                try { Server.Send(this, new LogoutCommand()); }
                catch (Exception ex) { Log.writeLog("Logout failed: " + ex.Message, LogWeight.Debug, LogSource.Account); }
            }
            IsLoggedIn = false;
            Settings.tempCryptoID = "";
        }
    }

    /// <summary>
    /// Sends one command on the session. An expired session logs in again and sends the command
    /// once more. Throws NotLoggedInException when the account is not logged in.
    /// </summary>
    public Response Send(ICommand cmd)
    {
        lock (_sendLock)
        {
            if (!IsLoggedIn)
                throw new NotLoggedInException("Account " + Identifier + " is not logged in");
            _requests++;
            var resp = Server.Send(this, cmd);
            if (resp.ErrorType == ResponseType.ERR_SESSION_ID_EXPIRED)
            {
                IsLoggedIn = false;
                if (login(true).Item1)
                    resp = Server.Send(this, cmd);
            }
            return resp;
        }
    }

    /// <summary>Polls the server; the reply refreshes the character.</summary>
    public void update()
    {
        Send(new PollCommand());
    }

    /// <summary>The own character is refreshed by a poll, not by looking itself up.</summary>
    public override void Update() => update();
    #endregion

    #region Work loop
    public bool IsStarted
    {
        get => _isStarted;
        private set { if (_isStarted == value) return; _isStarted = value; NotifyPropertyChanged(nameof(IsStarted)); }
    }

    public bool IsPaused => _pausedUntil > DateTime.Now;

    public void start() => start(CancellationToken.None);

    /// <summary>
    /// Logs in if needed and starts the work loop on its own thread; returns at once. The token
    /// (and stop) ends the loop.
    /// </summary>
    public void start(CancellationToken token)
    {
        lock (_loopLock)
        {
            if (IsStarted)
                return;
            if (!IsLoggedIn && !login(false).Item1)
                return;
            _loopCts = CancellationTokenSource.CreateLinkedTokenSource(token);
            var ct = _loopCts.Token;
            IsStarted = true;
            Timers.StartAll();
            _loop = new Thread(() => workLoop(ct)) { IsBackground = true, Name = "Work loop " + Identifier };
            _loop.Start();
            Log.writeLog("Started", LogWeight.Info, LogSource.Account);
        }
    }

    /// <summary>Stops the loop; force does not wait for the running action to end.</summary>
    public void stop(bool force)
    {
        Thread? loop;
        lock (_loopLock)
        {
            if (!IsStarted)
                return;
            IsStarted = false;
            _loopCts?.Cancel();
            Timers.StopAll();
            loop = _loop;
            _loop = null;
        }
        if (!force && loop != null && loop != Thread.CurrentThread)
            loop.Join();
        Log.writeLog("Stopped", LogWeight.Info, LogSource.Account);
    }

    public void Pause(int minutes)
    {
        _pausedUntil = DateTime.Now.AddMinutes(minutes);
        Timers.PauseTimers(_pausedUntil);
        Log.writeLog($"Paused until {_pausedUntil:t}", LogWeight.Info, LogSource.Account);
    }

    /// <summary>
    /// Cancels what the character is doing on the server (quest, city guard, expedition); a city
    /// guard whose time is over is collected instead, so its pay is kept.
    /// </summary>
    public void cancelCurrentAction()
    {
        if (CurrentAction == ActionType.None)
            return;
        if (CurrentAction == ActionType.Work && BusyUntil <= DateTime.Now)
        {
            Taskers.Cityguard.FinishWork();
            return;
        }
        var resp = Send(new CancelActionCommand(CurrentAction));
        if (resp.IsError)
            Log.writeLog("Could not cancel " + CurrentAction + ": " + resp.ErrorString, LogWeight.Warn, LogSource.Account);
        else
            CurrentAction = ActionType.None;
    }

    private void workLoop(CancellationToken ct)
    {
        // Each tasker checks the settings that switch it on (Settings.Toilet, FortressActive, ArenaMode, ...).
        var steps = new Action[]
        {
            Taskers.WebShop.ClaimFreeMushroom,
            Taskers.MoneySaver.SpendMoney,
            Taskers.Reward.DoRewards,
            Taskers.Calendar.DoCalendar,
            Taskers.Toilet.DoToilet,
            Taskers.Blacksmith.DoDismantling,
            Taskers.Item.DoItems,
            Taskers.Bottle.DoBottles,
            Taskers.Mount.DoMount,
            Taskers.Pet.DoPets,
            Taskers.DiceGame.DoDiceGame,
            Taskers.Fortress.DoFortress,
            Taskers.Underworld.DoUnderworld,
            Taskers.Guild.DoGuild,
            Taskers.Hellevator.DoHellevator,
            Taskers.IdleGame.DoArenaManager,
            () => { if (Settings.Dungeon) Taskers.Dungeon.UnlockDungeons(); },
            Taskers.Dungeon.DoDungeons,
            Taskers.Arena.DoArena,
            Taskers.Tavern.DoTavern,
        };
        while (!ct.IsCancellationRequested)
        {
            if (IsPaused)
            {
                waitAction(ct, _pausedUntil - DateTime.Now);
                continue;
            }
            try
            {
                if (!IsLoggedIn && !login(true).Item1)
                {
                    waitAction(ct, TimeSpan.FromMinutes(5));
                    continue;
                }
                update();
                foreach (var run in steps)
                {
                    if (ct.IsCancellationRequested || IsPaused)
                        break;
                    var sent = _requests;
                    try
                    {
                        run();
                    }
                    catch (NotLoggedInException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Log.writeLog("Work loop: " + ex.Message, LogWeight.Error, LogSource.Account, ex);
                    }
                    // The global wait lies between actions: after a tasker that sent something.
                    if (sent != _requests)
                        waitAction(ct, TimeSpan.FromMilliseconds(Random.Shared.Next(
                        Math.Min(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime),
                        Math.Max(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime) + 1)));
                }
            }
            catch (NotLoggedInException)
            {
                IsLoggedIn = false;
            }
            catch (Exception ex)
            {
                Log.writeLog("Work loop: " + ex.Message, LogWeight.Error, LogSource.Account, ex);
                waitAction(ct, TimeSpan.FromMinutes(1));
            }
            waitAction(ct, TimeSpan.FromSeconds(30));
        }
    }

    /// <summary>Waits, ending early on stop.</summary>
    private static void waitAction(CancellationToken ct, TimeSpan time)
    {
        if (time > TimeSpan.Zero)
            ct.WaitHandle.WaitOne(time);
    }
    #endregion
}
