using TorleLix.Common;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace TorleLix.Utilities
{
    /// <summary>
    /// Holds per-account values in memory in front of one shared SqliteDao. Setters write both
    /// memory and the database, while getters read the database only on a miss. Entries never
    /// expire, so once a key is cached, changes made to the database outside this instance are not
    /// seen.
    /// </summary>
    public class CachedSqliteDao : ISqliteDao
    {
        private readonly ConcurrentDictionary<string, string> _runtimeData = new();

        private readonly ConcurrentDictionary<string, int> _gemData = new();

        private readonly ConcurrentDictionary<string, int> _dungeonData = new();

        private readonly ConcurrentDictionary<string, DateTime> _browseDateData = new();

        private readonly ConcurrentDictionary<string, int> _browseGoldData = new();

        private readonly ConcurrentDictionary<string, Tuple<DateTime, System.Numerics.BigInteger>> _idleCycleData = new();

        /// <summary>
        /// Every instance of this class shares this one object, created on first use. Lazy's
        /// default mode builds it only once even when threads race.
        /// </summary>
        private static readonly Lazy<SqliteDao> dao
            = new(() => new SqliteDao());

        private static SqliteDao Dao => dao.Value;

        /// <summary>
        /// Closes the shared database object only; cached values stay in memory and are still
        /// returned afterwards.
        /// </summary>
        public void Close() => Dao.Close();


        public int GetAverageGemLevel(string serverUrl, string accountName)
        {
            // Keys and database calls use the lowercased name, so "Bob" and "BOB" share one entry.
            // For example, server "srv" with account "Bob" gives key "srv-bob".
            accountName = accountName.ToLower();

            string id = serverUrl + "-" + accountName;
            if (_gemData.TryGetValue(id, out var value))
                return value;

            int avg = Dao.GetAverageGemLevel(serverUrl, accountName);
            _gemData[id] = avg;
            return avg;
        }

        public int GetLastEnteredDungeonPos(string serverUrl, string accountName)
        {
            accountName = accountName.ToLower();

            string id = serverUrl + "-" + accountName;
            if (_dungeonData.TryGetValue(id, out var value))
                return value;

            int stored = Dao.GetLastEnteredDungeonPos(serverUrl, accountName);
            _dungeonData[id] = stored;
            return stored;
        }

        /// <summary>
        /// Fetches all stored progress data for the character
        /// </summary>
        public AccountProgress[] GetProgress(string serverUrl, string accountName)
        {
            accountName = accountName.ToLower();

            // there is no real point in not always fetching these as:
            // 1. The ui wants more than just the most recently cached value so it must always
            //    sift through all progress values that exist to find the oldest/new date anyway
            // 2. In some cases the date is the most important thing, but the latest data is cached
            //    only. We also want to return the most recent no matter what specifically for this
            //    when that is the case, so we need the date anyway.
            return Dao.GetProgress(serverUrl, accountName);
        }

        public string GetRuntimeInfo(string name)
        {
            // Names are used as given, not lowercased, so these lookups are case-sensitive.
            if (_runtimeData.TryGetValue(name, out var value))
                return value;

            value = Dao.GetRuntimeInfo(name);
            _runtimeData[name] = value;
            return value;
        }

        public List<GuildMessage> LoadGuildMessages(string serverUrl, string guildName)
        {
            guildName = guildName.ToLower();

            // can't be cached properly due to the amount of data that could be in here
            return Dao.LoadGuildMessages(serverUrl, guildName);
        }

        public void Open() => Dao.Open();

        public void SaveGuildMessages(string serverUrl, string guildName, IEnumerable<GuildMessage> messages)
        {
            guildName = guildName.ToLower();
            Dao.SaveGuildMessages(serverUrl,
                guildName,
                messages
            );
        }

        public void SaveProgress(string serverUrl,
            string guildName,
            string accountName,
            long? XP,
            int? level,
            int? petLevel,
            int? dungeonLevel,
            long? attributes,
            long? honor,
            int? fortressHonor)
        {
            Dao.SaveProgress(serverUrl, guildName, accountName, XP, level, petLevel, dungeonLevel, attributes, honor, fortressHonor);
        }

        public void SetLastEnteredDungeonPos(string serverUrl, string accountName, int dungeon)
        {
            accountName = accountName.ToLower();

            var id = serverUrl + "-" + accountName;
            _dungeonData[id] = dungeon;
            Dao.SetLastEnteredDungeonPos(serverUrl, accountName, dungeon);
        }

        public void SetRuntimeInfo(string name, string info)
        {
            // Memory is updated first, so later reads through this class see the new value at
            // once. The database write runs on its own thread, so this call returns before the
            // value is stored; it queues the newest value under a lock, so a thread that runs
            // late does not store an older one.
            _runtimeData[name] = info;

            new System.Threading.Thread(() =>
            {
                lock (_runtimeData)
                    Dao.SetRuntimeInfo(name, _runtimeData[name]);
            }).Start();
        }

        /// <summary>
        /// Passthru for avearge gem calculation
        /// </summary>
        public int UpdateAverageGemLevel(string serverUrl, Account account, int gemlevel, int gemMineLevel)
        {
            // Replaces the cached average with the value the database returned, under the same key
            // GetAverageGemLevel reads.
            var avg = Dao.UpdateAverageGemLevel(serverUrl, account, gemlevel, gemMineLevel);

            var id = serverUrl + "-" + account.Name.ToLower();
            _gemData[id] = avg;

            return avg;
        }

        /// <summary>
        /// Not cached; only the account name is lowercased before passing through.
        /// </summary>
        public Tuple<DateTime, int> GetDismantledItemCount(string serverUrl, string accountName) => Dao.GetDismantledItemCount(serverUrl, accountName.ToLower());
        public void SetDismantledItemCount(string serverUrl, string accountName, DateTime lastSet, int count) => Dao.SetDismantledItemCount(serverUrl, accountName.ToLower(), lastSet, count);

        public void SetLastBrowsedBottles(string serverUrl, string accountName, DateTime lastSet)
        {
            accountName = accountName.ToLower();

            var id = serverUrl + "-" + accountName;
            _browseDateData[id] = lastSet;
            Dao.SetLastBrowsedBottles(serverUrl, accountName, lastSet);
        }
        public DateTime GetLastBrowsedBottles(string serverUrl, string accountName)
        {
            accountName = accountName.ToLower();

            string id = serverUrl + "-" + accountName;
            if (_browseDateData.TryGetValue(id, out var value))
                return value;

            DateTime stored = Dao.GetLastBrowsedBottles(serverUrl, accountName);
            _browseDateData[id] = stored;
            return stored;
        }



        public void SetBrowsingMoney(string serverUrl, string accountName, int moneyLeft)
        {
            accountName = accountName.ToLower();

            var id = serverUrl + "-" + accountName;
            _browseGoldData[id] = moneyLeft;
            Dao.SetBrowsingMoney(serverUrl, accountName, moneyLeft);
        }
        public int GetBrowsingMoney(string serverUrl, string accountName)
        {
            accountName = accountName.ToLower();

            string id = serverUrl + "-" + accountName;
            if (_browseGoldData.TryGetValue(id, out var value))
            {
                return value;
            }

            int stored = Dao.GetBrowsingMoney(serverUrl, accountName);
            _browseGoldData[id] = stored;
            return stored;
        }

        public void SetIdleCycle(string serverUrl, string accountName, DateTime sacrificeTime, System.Numerics.BigInteger runes)
        {
            accountName = accountName.ToLower();

            _idleCycleData[serverUrl + "-" + accountName] = new(sacrificeTime, runes);
            Dao.SetIdleCycle(serverUrl, accountName, sacrificeTime, runes);
        }
        public Tuple<DateTime, System.Numerics.BigInteger> GetIdleCycle(string serverUrl, string accountName)
        {
            accountName = accountName.ToLower();

            return _idleCycleData.GetOrAdd(serverUrl + "-" + accountName, _ => Dao.GetIdleCycle(serverUrl, accountName));
        }

        /// <summary>
        /// Runs the shared SqliteDao's queued writes. This does not wait for runtime-info writes
        /// still running on their own threads.
        /// </summary>
        public void Flush() => Dao.Flush();
    }
}
