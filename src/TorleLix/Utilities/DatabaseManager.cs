using System.Numerics;
using TorleLix.Common;

namespace TorleLix.Utilities;

/// <summary>
/// Entry point of the local database for the game objects: looks up server, guild and account
/// names and forwards to ISqliteDao.Instance.
/// </summary>
public static class DatabaseManager
{
    private static ISqliteDao Dao => ISqliteDao.Instance;

    // Blacksmith reads its count while the account is built, before the login sets the character's name.
    private static string Name(Account a) => string.IsNullOrEmpty(a.Name) ? a.Settings.Username : a.Name;

    public static string GetRuntimeInfo(string name) => Dao.GetRuntimeInfo(name);

    public static void SetRuntimeInfo(string name, string info) => Dao.SetRuntimeInfo(name, info);

    public static List<GuildMessage> LoadGuildMessages(Guild guild) => Dao.LoadGuildMessages(guild.Server.Url, guild.Name);

    /// <summary>
    /// Also runs the queued writes, as this is called when the program closes.
    /// </summary>
    public static void SaveGuildMessages(Guild guild)
    {
        if (guild.Messages == null) return;
        lock (guild.Messages)
            Dao.SaveGuildMessages(guild.Server.Url, guild.Name, guild.Messages.ToList());
        Dao.Flush();
    }

    /// <summary>
    /// Stores the values ProgressUtility.GetProgress compares against.
    /// </summary>
    public static void SaveProgress(Account a) => Dao.SaveProgress(a.Server.Url, a.Guild?.Name, Name(a), a.Experience, a.Level,
        a.PetCollection?.Pets.Sum(v => v.Level),
        a.DungeonCollection.Dungeons.Values.Where(v => v.Progress >= 0).Sum(v => v.Progress),
        a.Skills.getSkillList(true).Sum(v => v.Value.BaseValue),
        a.Honor,
        a.Fortress?.Honor);

    public static AccountProgress[] GetProgress(Account a) => Dao.GetProgress(a.Server.Url, Name(a));

    public static Tuple<DateTime, int> GetDismantledItemCount(Account a) => Dao.GetDismantledItemCount(a.Server.Url, Name(a));

    public static void SetDismantledItemCount(Account a, DateTime lastSet, int count) => Dao.SetDismantledItemCount(a.Server.Url, Name(a), lastSet, count);

    public static Tuple<DateTime, BigInteger> GetIdleCycle(Account a) => Dao.GetIdleCycle(a.Server.Url, Name(a));

    public static void SetIdleCycle(Account a, DateTime sacrificeTime, BigInteger runes) => Dao.SetIdleCycle(a.Server.Url, Name(a), sacrificeTime, runes);
}
