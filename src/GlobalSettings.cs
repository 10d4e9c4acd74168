using System.Reflection;
using System.Text.Json;
using TorleLix.Updater;
using TorleLix.Utilities;

namespace TorleLix.Common;

/// <summary>
/// The program-wide settings: the special block "GLOBAL" of Acc.ini (see IniFile.isSpecialBlock).
/// Waits are in milliseconds unless a name says otherwise. The host settings (UpdateUrl, ApiUrl,
/// ServerListUrl, SsoUrl, WebShopUrl) default to the public hosts and can point elsewhere.
/// </summary>
public class GlobalSettings : SettingBase
{
    public const string BLOCK = "GLOBAL";

    private GlobalSettings()
        : base(BLOCK, false, typeof(GlobalSettings).GetProperties(BindingFlags.Instance | BindingFlags.Public))
    {
    }

    /// <summary>The one instance.</summary>
    public static GlobalSettings Settings { get; } = new();

    #region Program

    [Setting("HWID"), SensitiveUserData] public string HWID { get => Get(""); set => Set(value); }
    [Setting("APPVERSION")] public long AppVersion { get => Get(0L); set => Set(value); }
    [Setting("UPDATECHANNEL")] public UpdateChannel UpdateChannel { get => Get(UpdateChannel.Release); set => Set(value); }
    [Setting("CHECKHOURLYUPDATES")] public bool CheckHourlyUpdates { get => Get(true); set => Set(value); }
    [Setting("SENDERRORMESSAGES")] public SendErrorMessage SendErrorMessages { get => Get(SendErrorMessage.NO); set => Set(value); }
    [Setting("SENDPROGRESS")] public bool SendProgress { get => Get(false); set => Set(value); }
    [Setting("GLOBALDEBUG")] public bool GLOBALDEBUG { get => Get(false); set => Set(value); }
    [Setting("MAXLOGBYTESCOUNT")] public long MaxLogBytesCount { get => Get(10L * 1024 * 1024); set => Set(value); }
    [Setting("MAXHISTORYLOGFILECOUNT")] public int MaxHistoryLogFileCount { get => Get(10); set => Set(value); }
    [Setting("USECACHING")] public bool UseCaching { get => Get(false); set => Set(value); }
    [Setting("KEEPSTATISTICSDAYS")] public int KeepStatisticsDays { get => Get(30); set => Set(value); }
    [Setting("STOREGUILDMESSAGES")] public bool StoreGuildMessages { get => Get(false); set => Set(value); }
    [Setting("COUNTALLUNREADMESSAGES")] public bool CountAllUnreadMessages { get => Get(false); set => Set(value); }
    /// <summary>One log entry for all idle-game building upgrades of a round instead of one each.</summary>
    [Setting("IDLEGAMEGROUPLOG")] public bool IdleGameGroupLog { get => Get(true); set => Set(value); }

    #endregion

    #region Waits

    [Setting("MINWAITTIME")] public int MinWaitTime { get => Get(1000); set => Set(value); }
    [Setting("MAXWAITTIME")] public int MaxWaitTime { get => Get(3000); set => Set(value); }
    [Setting("LOGINWAITTIME")] public int LoginWaitTime { get => Get(3000); set => Set(value); }
    /// <summary>Minutes between arena fights.</summary>
    [Setting("ARENAMINWAITTIME")] public int ArenaMinWaitTime { get => Get(10); set => Set(value); }
    [Setting("ARENAMAXWAITTIME")] public int ArenaMaxWaitTime { get => Get(15); set => Set(value); }
    /// <summary>Minutes between free-mushroom collections in the web shop.</summary>
    [Setting("COLLECTFREEMUSHROOMMINWAIT")] public int CollectFreeMushroomMinWait { get => Get(30); set => Set(value); }
    [Setting("COLLECTFREEMUSHROOMMAXWAIT")] public int CollectFreeMushroomMaxWait { get => Get(60); set => Set(value); }
    [Setting("SLEEPNIGHTTIME")] public bool SleepNightTime { get => Get(false); set => Set(value); }
    [Setting("SLEEPNIGHTTIMEFROM")] public TimeSpan SleepNightTimeFrom { get => Get(new TimeSpan(23, 0, 0)); set => Set(value); }
    [Setting("SLEEPNIGHTTIMETO")] public TimeSpan SleepNightTimeTo { get => Get(new TimeSpan(6, 0, 0)); set => Set(value); }

    /// <summary>SleepNightTime is on and the time of day lies in [from, to) (which may span midnight).</summary>
    public bool IsCurrentlySleepNightTime
    {
        get
        {
            if (!SleepNightTime)
                return false;
            var now = DateTime.Now.TimeOfDay;
            var (from, to) = (SleepNightTimeFrom, SleepNightTimeTo);
            return from <= to ? now >= from && now < to : now >= from || now < to;
        }
    }

    #endregion

    #region Fights and tavern

    [Setting("ENABLENEWSIMULATION")] public bool EnableNewSimulation { get => Get(true); set => Set(value); }
    /// <summary>Levels added to fighters in simulations.</summary>
    [Setting("SIMULATIONRELATIVELEVEL")] public int SimulationRelativeLevel { get => Get(0); set => Set(value); }
    /// <summary>Least win chance in percent for a suggested arena opponent.</summary>
    [Setting("MINARENACHANCE")] public int MinArenaChance { get => Get(50); set => Set(value); }
    /// <summary>Factor on the running quest averages of the smart tavern mode.</summary>
    [Setting("SMARTMOD")] public double SmartMod { get => Get(1d); set => Set(value); }

    #endregion

    #region Notification

    [Setting("NOTIFYTYPE")] public NotifyType NotifyType { get => Get(NotifyType.None); set => Set(value); }
    [Setting("NOTIFYINTERVAL")] public TimeSpan NotifyInterval { get => Get(TimeSpan.Zero); set => Set(value); }
    [Setting("NOTIFYEMAIL"), SensitiveUserData] public string NotifyEmail { get => Get(""); set => Set(value); }
    [Setting("NOTIFYLEVEL")] public LogWeight NotifyLevel { get => Get(LogWeight.Info); set => Set(value); }
    [Setting("GLOBALDSKIN")] public string GLOBALDSKIN { get => Get(""); set => Set(value); }

    /// <summary>The SMTP account for mails, stored as JSON.</summary>
    [Setting("MAILCREDENTIALS"), SensitiveUserData]
    public MailCredentials MailCredentials
    {
        get
        {
            var json = Get("");
            try
            {
                return json.Length == 0 ? default : JsonSerializer.Deserialize(json, SFSerializerContext.Default.MailCredentials);
            }
            catch (JsonException)
            {
                return default;
            }
        }
        set => Set(JsonSerializer.Serialize(value, SFSerializerContext.Default.MailCredentials));
    }

    #endregion

    #region Network

    /// <summary>Without a value, the user agent last announced by the maker's status (Settings.Default.LastUserAgent).</summary>
    [Setting("USERAGENT")]
    public string UserAgent
    {
        get => Get("") is { Length: > 0 } agent ? agent : Common.Settings.Default.LastUserAgent;
        set => Set(value);
    }

    [Setting("PROXY")] public string Proxy { get => Get(""); set => Set(value); }
    [Setting("PROXYUSER"), SensitiveUserData] public string ProxyUser { get => Get(""); set => Set(value); }
    [Setting("PROXYPASSWD"), SensitiveUserData] public string ProxyPasswd { get => Get(""); set => Set(value); }
    /// <summary>Salt of the SSO password hash.</summary>
    [Setting("HASHCONST"), SensitiveUserData] public string HashConst { get => Get(""); set => Set(value); }

    /// <summary>The maker's update and resource server.</summary>
    [Setting("UPDATEURL")] public string UpdateUrl { get => Get("https://torlelix.example"); set => Set(value); }
    /// <summary>The maker's API (error reports, scrapbook advice).</summary>
    [Setting("APIURL")] public string ApiUrl { get => Get("https://torlelix-api.example"); set => Set(value); }
    /// <summary>The game's server list (config.json).</summary>
    [Setting("SERVERLISTURL")] public string ServerListUrl { get => Get("https://sfgame.net/config.json"); set => Set(value); }
    [Setting("SSOURL")] public string SsoUrl { get => Get("https://sso.playa-games.com/"); set => Set(value); }
    [Setting("WEBSHOPURL")] public string WebShopUrl { get => Get("https://home.sfgame.net/api/shop/"); set => Set(value); }

    #endregion
}
