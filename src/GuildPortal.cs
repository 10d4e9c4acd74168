using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using TorleLix.Updater;

namespace TorleLix.Common;

/// <summary>
/// represents the guild portal which allows you fight 50 monsters each for a 
/// golden/platinum gem and special equipment
/// </summary>
public class GuildPortal : BaseClass , IOpponentCollectionBase
{

    /// <summary>
    /// creates a new instance
    /// </summary>
    /// <param name="guild">the guild this portal is for</param>
    public GuildPortal(Guild guild) : base("Guildportal")
    {
        Guild = guild;
    }

    /// <summary>
    /// gets the guild this portal is for
    /// </summary>
    public Guild Guild { get; set; }

    /// <summary>
    /// gets a list of monsters
    /// </summary>
    public static ReadOnlyCollection<Monster> Monster => _monster.Value.AsReadOnly();

    /// <summary>
    /// gets it the portal is completed or not
    /// </summary>
    public bool isCompleted => Progress == 50 && LifePercent == 100;

    /// <summary>
    /// gets the life ( in %) of all monsters
    /// </summary>
    public double LifePercent { get; set; }

    /// <summary>
    /// gets the progress of monsters (1-50)
    /// </summary>
    public int Progress { get; set; }

    /// <summary>
    /// Progress counts from 1, so 1 gives the first monster; past the end, or with an empty list,
    /// the result is null.
    /// </summary>
    public IFighter CurrentMonster => Monster.ElementAtOrDefault(Progress - 1);

    /// <summary>
    /// Returns null for empty input, null JSON or any parse error (which is logged); missing fields
    /// fall back to the defaults below.
    /// </summary>
    private static List<Monster> ParseGuildPortal(string rawValue)
    {
        if (string.IsNullOrEmpty(rawValue))
            return null;

        try
        {
            var rawResult = JsonSerializer.Deserialize(rawValue, SFSerializerContext.Default.JsonArray);
            if (rawResult == null)
                return null;

            List<Monster> monsters = new List<Monster>();

            // Only object entries become monsters; other entries are skipped.
            foreach (var node in rawResult.OfType<JsonObject>())
            {
                var monster = new Monster()
                {
                    Armor = node.Get<int>("armor", 0),
                    ClassType = node.Get<ClassType>("class", ClassType.Warrior),
                    Dexterity = node.Get<long>("dexterity", 0),
                    Intelligence = node.Get<long>("intelligence", 0),
                    Level = node.Get<int>("level", 0),
                    Life = node.Get<long>("life", 0),
                    Luck = node.Get<long>("luck", 0),
                    Stamina = node.Get<long>("constitution", 0),
                    MaxDamage = node.Get<long>("maxDamage", 0),
                    MinDamage = node.Get<long>("minDamage", 0),
                    Name = node.Get<string>("name", null),
                    Strength = node.Get<long>("strength", 0),
                };
                monsters.Add(monster);
            }
            return monsters;
        }
        catch (Exception x)
        {
            Log.GeneralLog.writeLog(x);
            return null;
        }
    }

    public override string ToString() { return Properties.Resources.GildenportalName; }


    /// <summary>
    /// attacks a monster of the portal
    /// </summary>
    /// <param name="acc">the account that wants to attack the monster</param>
    /// <returns>the response of the server or null if you cant fight</returns>
    public static Response enter(Account acc)
    {
        // Sends nothing unless the account has not fought yet, is at least level 99 and joined the
        // guild more than a day ago.
        if (acc.PortalFought || acc.Level < 99 || DateTime.Now <= acc.JoinedGuild.AddDays(1))
            return null;
        Response res = acc.Send(new GuildPortalBattleCommand());
        // These two errors mark the account as fought, so later calls return null without sending.
        if (res.ErrorType is ResponseType.ERR_ONLY_ONE_PORTALGUILDFIGHT or ResponseType.ERR_GUILD_PORTAL_FINISHED)
            acc.PortalFought = true;
        return res;
    }

    /// <summary>
    /// Loaded once per process on first access to Monster and shared by all portals; a failed or
    /// null load leaves an empty list that is never retried.
    /// </summary>
    private static readonly Lazy<List<Monster>> _monster = new(() =>
    {
        try
        {
            // .Result blocks the calling thread until the resource is loaded.
            return TorleLixUpdater.Instance.updateResource(RemoteResource.GuildPortal, ParseGuildPortal).Result ?? [];
        }
        catch (Exception ex)
        {
            Log.GeneralLog.writeLog(ex);
            return [];
        }
    });
}
