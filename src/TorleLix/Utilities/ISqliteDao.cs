/*
 * Declares the data-access contract for values stored per account or guild and keyed by server URL
 * and name, with one shared, lazily created implementation. Instance picks either CachedSqliteDao,
 * which keeps values it has read or written in memory and forwards to SqliteDao, or SqliteDao
 * directly.
 */
using TorleLix.Common;
using System;
using System.Collections.Generic;

namespace TorleLix.Utilities
{
    public interface ISqliteDao
    {
        /// <summary>
        /// GlobalSettings.Settings.UseCaching is read only on the first Instance access, so
        /// changing it later does not switch the implementation.
        /// </summary>
        private static readonly Lazy<ISqliteDao> _instance =
                new(() => GlobalSettings.Settings.UseCaching
                ? new CachedSqliteDao()
                : new SqliteDao()
                );
        static ISqliteDao Instance => _instance.Value;

        void Close();
        int GetAverageGemLevel(string serverUrl, string accountName);
        AccountProgress[] GetProgress(string serverUrl, string accountName);
        string GetRuntimeInfo(string name);
        List<GuildMessage> LoadGuildMessages(string serverUrl, string guildName);
        void Open();
        void SaveGuildMessages(string serverUrl, string guildName, IEnumerable<GuildMessage> messages);
        void SaveProgress(string serverUrl,
            string guildName,
            string accountName,
            long? XP,
            int? level,
            int? petLevel,
            int? dungeonLevel,
            long? attributes,
            long? honor,
            int? fortressHonor);
        void SetRuntimeInfo(string name, string info);
        /// <summary>
        /// Returns the new average. The cached implementation also stores that average, so later
        /// GetAverageGemLevel calls return it without reading the database.
        /// </summary>
        int UpdateAverageGemLevel(string serverUrl, Account account, int gemlevel, int gemMineLevel);

        // dungeon
        int GetLastEnteredDungeonPos(string serverUrl, string accountName);
        void SetLastEnteredDungeonPos(string serverUrl, string accountName, int dungeon);

        public Tuple<DateTime, int> GetDismantledItemCount(string serverUrl, string accountName);
        public void SetDismantledItemCount(string serverUrl, string accountName, DateTime lastSet, int count);


        public void SetLastBrowsedBottles(string serverUrl, string accountName, DateTime lastSet);
        public DateTime GetLastBrowsedBottles(string serverUrl, string accountName);

        public void SetBrowsingMoney(string serverUrl, string accountName, int moneyLeft);
        public int GetBrowsingMoney(string serverUrl, string accountName);

        /// <summary>
        /// The cached implementation keeps the first tuple it fetches for each server and
        /// lowercased account.
        /// </summary>
        public Tuple<DateTime, System.Numerics.BigInteger> GetIdleCycle(string serverUrl, string accountName);
        public void SetIdleCycle(string serverUrl, string accountName, DateTime sacrificeTime, System.Numerics.BigInteger runes);

        void Flush();
    }
}
