using TorleLix.Common;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace TorleLix.Utilities;

public class SqliteDao : ISqliteDao
{
    /// <summary>
    /// Current SqlDb Version. Remember to add an upgrade step to the upgrade method to be able to upgrade
    /// </summary>
    private const long VERSION = 11;

    /// <summary>
    /// The one connection in use; Open replaces it with a new object whenever it is not open, and
    /// processTransactionsSync can replace it mid-batch after a failed BEGIN, so code that locks on
    /// it must keep the exact object it locked.
    /// </summary>
    private SqliteConnection _connection;

    /// <summary>
    /// Static, so shared by every instance; it is set only while a batch holds the connection lock
    /// and is reset to null in that batch's finally block, so Rollback calls outside a batch may
    /// receive null.
    /// </summary>
    private static SqliteTransaction _transaction = null;
    /// <summary>
    /// Static queue of pending write commands shared by every instance; execute enqueues and
    /// processTransactionsSync dequeues in FIFO order, so commands run in the order they were
    /// queued.
    /// </summary>
    private static readonly ConcurrentQueue<SqliteCommand> _commandList = new();
    /// <summary>
    /// Set once in the constructor; Open builds every new connection string from it.
    /// </summary>
    private readonly string _filename;
    /// <summary>
    /// Passed by ref as the timer's lock flag: it is true only while a timer batch holds the lock,
    /// which lets doWork skip ticks that arrive during that batch.
    /// </summary>
    private bool _timerWorkLockAcquired = false;

    /// <summary>
    /// Only resolves the file path and starts the timer; the connection is opened lazily by the
    /// first select or execute, or by an explicit Open. The timer is not kept in a field.
    /// </summary>
    public SqliteDao()
    {
        Log.GeneralLog.writeLog("opening sqlite", LogWeight.Debug, LogSource.Database);

        _filename = $"{BaseProgram.AppRoot}{Path.DirectorySeparatorChar}bot.dat";
        Log.GeneralLog.writeLog("sqlite path is " + _filename, LogWeight.Debug, LogSource.Database);

        var timer = new Timer();
        timer.Elapsed += doWork;
        timer.Interval = 1000; // 1 sec
        timer.Enabled = true;
    }

    private bool checkColumnExists(string table, string column)
    {
        foreach (var row in select($"PRAGMA table_info({table})"))
        {
            if (row["name"].ToString() == column)
            {
                return true;
            }
        }

        return false;
    }

    private void doWork(Object source, ElapsedEventArgs e)
    {
        // Skips empty ticks and ticks that arrive while an earlier timer batch still holds the
        // lock; each run handles at most 149 commands (see the loop below), so a longer queue
        // drains over several ticks.
        if (_commandList.Count != 0 && !_timerWorkLockAcquired)
            this.processTransactionsSync(ref _timerWorkLockAcquired, 150);
    }

    /// <summary>
    /// Runs queued commands in one transaction while holding a lock on _connection. TryEnter sets
    /// the caller's flag, and the finally block always resets it. If the lock is not free within 5
    /// seconds, a SqliteException is thrown; a failed batch is rethrown when rethrow is set.
    /// </summary>
    private void processTransactionsSync(ref bool _syncWorkLockAcquired, uint transCnt = 150, bool rethrow = false)
    {
        // The lock object is kept, because a failed begin below replaces _connection.
        var lockedConnection = _connection;
        try
        {
            // TryEnter waits up to 5000 ms and writes the outcome into the caller's flag, so the
            // finally block knows whether Exit is owed.
            System.Threading.Monitor.TryEnter(lockedConnection, 5 * 1000, ref _syncWorkLockAcquired);
            // When the 5 s wait expires, the else branch throws a SqliteException regardless of
            // rethrow, so it propagates out of Flush and doWork as well.
            if (_syncWorkLockAcquired)
            {
                try
                {
                    try
                    {
                        _transaction = this._connection.BeginTransaction();
                    }
                    catch (Microsoft.Data.Sqlite.SqliteException)
                    {
                        // A failed BEGIN is retried once on a fresh connection: Close leaves the
                        // old object closed, so Open builds a new SqliteConnection, verifies it
                        // and checks the schema version. A second failure falls to the outer catch
                        // and rolls back.
                        this.Close();
                        this.Open();
                        _transaction = this._connection.BeginTransaction();
                    }

                    // The pre-increment in the condition caps a batch at transCnt - 1 commands:
                    // with transCnt 150, i takes the values 1 to 149 while the test passes, so at
                    // most 149 commands run; uint.MaxValue from Flush and execute drains any
                    // realistic queue in one transaction.
                    int i = 0;
                    while (_commandList.Count > 0 && ((i = i + 1) < transCnt))
                    {
                        // TryDequeue can come back empty if the queue drained between the Count
                        // check and this call; such a round still uses up one count.
                        if (_commandList.TryDequeue(out var c) && c != null)
                        {
                            // Commands are rebound here because they were created on whatever
                            // connection was current when queued, which a reopen may since have
                            // replaced; each one joins this batch's transaction.
                            c.Connection = _connection;
                            c.Transaction = _transaction;
                            c.ExecuteNonQuery();
                        }
                    }

                    // Commit makes the whole batch visible at once; the checkpoint that follows
                    // copies the WAL contents back into the main database file.
                    _transaction.Commit();
                    using (var cmd = _connection.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA wal_checkpoint";
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // Any failing command rolls back the whole batch, including the commands that
                    // ran before it; commands already dequeued in this batch are not put back,
                    // while those still queued wait for the next batch.
                    Rollback(_transaction);
                    Log.GeneralLog.writeLog("Sqlite commit failed - currently with " + _commandList.Count + " entries", LogWeight.Warn, LogSource.Database, ex);
                    if (rethrow) throw;
                }
            }
            else
                throw new SqliteException("SQLite Lock couldn't be taken!", 0);
        }
        finally
        {
            // Only the batch that holds the lock owns the shared transaction.
            if (_syncWorkLockAcquired)
            {
                _transaction = null;
                System.Threading.Monitor.Exit(lockedConnection);
            }

            // Reset even when the lock was never taken, so the caller's flag, for the timer
            // _timerWorkLockAcquired, is false again after every call.
            _syncWorkLockAcquired = false;
        }
    }

    /// <summary>
    /// Drains the whole queue in one transaction; a failed batch is only logged because rethrow
    /// stays false, while a lock timeout still throws.
    /// </summary>
    public void Flush()
    {
        bool _lockAq = false;
        processTransactionsSync(ref _lockAq, uint.MaxValue);
    }

    private void upgrade(long existingVersion)
    {
        Log.GeneralLog.writeLog("upgrading db from " + existingVersion, LogWeight.Debug, LogSource.Database);
        try
        {
            // initial version 1
            if (existingVersion < 1)
            {
                // The IF NOT EXISTS forms make this step harmless on a file that already has these
                // tables but still reports version 0.
                execute("CREATE TABLE IF NOT EXISTS SERVER(SERVER_ID INTEGER PRIMARY KEY, SERVER_URL TEXT UNIQUE)");
                execute("CREATE TABLE IF NOT EXISTS GUILD(GUILD_ID INTEGER PRIMARY KEY, SERVER_ID INTEGER, GUILD_NAME TEXT, UNIQUE(SERVER_ID,GUILD_NAME))");
                execute("CREATE TABLE IF NOT EXISTS GUILD_MESSAGES(GUILD_MESSAGE_ID INTEGER PRIMARY KEY, GUILD_ID INTEGER, AUTHOR TEXT, DATE TEXT, MESSAGE TEXT, RECEIVER TEXT, TIME TEXT, MESSAGE_TYPE INTEGER)");

                execute("PRAGMA user_version = 1", true);
                Log.GeneralLog.writeLog("upgraded to DB version 1", LogWeight.Debug, LogSource.Database);
            }

            if (existingVersion < 2)
            {
                // upgrade to version 2
                execute("CREATE TABLE IF NOT EXISTS ACCOUNT(ACCOUNT_ID INTEGER PRIMARY KEY, SERVER_ID INTEGER, ACCOUNT_NAME TEXT, GUILD_ID INTEGER, UNIQUE(SERVER_ID,ACCOUNT_NAME))");
                execute("CREATE TABLE IF NOT EXISTS ACCOUNT_HISTORY(ACCOUNT_HISTORY_ID INTEGER PRIMARY KEY, ACCOUNT_ID INTEGER, DATE_FROM TEXT, DATE_TO TEXT, XP INTEGER, LEVEL INTEGER, PET_LEVEL INTEGER, DUNGEON_LEVEL INTEGER, ATTRIBUTES INTEGER, HONOR INTEGER, FORTRESS_HONOR INTEGER, UNIQUE(ACCOUNT_ID,DATE_FROM))");

                execute("PRAGMA user_version = 2", true);
                Log.GeneralLog.writeLog("upgraded to DB version 2", LogWeight.Debug, LogSource.Database);
            }

            if (existingVersion < 3)
            {
                // upgrade to version 3
                execute("CREATE TABLE IF NOT EXISTS RUNTIME_INFO(SETTING_NAME TEXT PRIMARY KEY, SETTING_VALUE TEXT)");

                execute("PRAGMA user_version = 3", true);
                Log.GeneralLog.writeLog("upgraded to DB version 3", LogWeight.Debug, LogSource.Database);
            }

            // The column checks let a step run on a file that already has the column, since
            // SQLite's ALTER TABLE ADD COLUMN fails for an existing name; the follow-up UPDATE
            // sets existing rows to 0, because a newly added column starts as NULL.
            if (existingVersion < 4)
            {
                // upgrade to version 4
                if (!checkColumnExists("ACCOUNT", "GEM_LEVEL"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN GEM_LEVEL INTEGER");
                    execute("update ACCOUNT SET GEM_LEVEL=0");
                }

                if (!checkColumnExists("ACCOUNT", "GEM_COUNT"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN GEM_COUNT INTEGER");
                    execute("update ACCOUNT SET GEM_COUNT=0");
                }

                execute("PRAGMA user_version = 4", true);
                Log.GeneralLog.writeLog("upgraded to DB version 4", LogWeight.Debug, LogSource.Database);
            }

            if (existingVersion < 5)
            {
                // upgrade to version 5
                if (!checkColumnExists("ACCOUNT", "GEM_MINE_LEVEL"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN GEM_MINE_LEVEL INTEGER");
                    execute("update ACCOUNT SET GEM_MINE_LEVEL=0");
                }
                execute("PRAGMA user_version = 5", true);
                Log.GeneralLog.writeLog("upgraded to DB version 5", LogWeight.Debug, LogSource.Database);
            }

            if (existingVersion < 6)
            {
                // upgrade to version 6
                if (!checkColumnExists("ACCOUNT", "DUNGEON_ROTATION"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN DUNGEON_ROTATION INTEGER");
                    execute("update ACCOUNT SET DUNGEON_ROTATION=0");
                }

                execute("PRAGMA user_version = 6", true);
                Log.GeneralLog.writeLog("upgraded to DB version 6", LogWeight.Debug, LogSource.Database);
            }

            // Resets every account's stored gem average and sample count to 0, so averages
            // gathered before this version start over.
            if (existingVersion < 7)
            {
                // upgrade to version 7
                // fixes an incompatibility on database first use
                execute("update ACCOUNT SET GEM_COUNT=0, GEM_LEVEL=0 ");
                execute("PRAGMA user_version = 7", true);
            }

            if (existingVersion < 8)
            {
                // upgrade to version 8
                if (!checkColumnExists("ACCOUNT", "DISMANTLE_COUNT"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN DISMANTLE_COUNT INTEGER");
                    execute("update ACCOUNT SET DISMANTLE_COUNT=0");
                }

                if (!checkColumnExists("ACCOUNT", "DISMANTLE_DATE"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN DISMANTLE_DATE INTEGER");
                    execute("update ACCOUNT SET DISMANTLE_DATE=0");
                }

                execute("PRAGMA user_version = 8", true);
                Log.GeneralLog.writeLog("upgraded to DB version 8", LogWeight.Debug, LogSource.Database);
            }

            if (existingVersion < 9)
            {
                // upgrade to version 9
                if (!checkColumnExists("ACCOUNT", "LAST_BROWSED"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN LAST_BROWSED INTEGER");
                    execute("update ACCOUNT SET LAST_BROWSED=0");
                }

                if (!checkColumnExists("ACCOUNT", "BROWSING_MONEY_LEFT"))
                {
                    execute("ALTER TABLE ACCOUNT ADD COLUMN BROWSING_MONEY_LEFT INTEGER");
                    execute("update ACCOUNT SET BROWSING_MONEY_LEFT=0");
                }

                execute("PRAGMA user_version = 9", true);
                Log.GeneralLog.writeLog("upgraded to DB version 9", LogWeight.Debug, LogSource.Database);
            }

            if (existingVersion < 10)
            {
                // upgrade to version 10
                
                execute("CREATE TABLE tmp_ren_table " +
                         "(ACCOUNT_ID INTEGER, SERVER_ID INTEGER, ACCOUNT_NAME TEXT COLLATE NOCASE, GUILD_ID INTEGER, GEM_LEVEL INTEGER, GEM_COUNT INTEGER, GEM_MINE_LEVEL INTEGER, DUNGEON_ROTATION INTEGER, DISMANTLE_COUNT INTEGER, DISMANTLE_DATE INTEGER, LAST_BROWSED INTEGER, BROWSING_MONEY_LEFT INTEGER, " +
                         "PRIMARY KEY( ACCOUNT_ID ), UNIQUE(SERVER_ID , ACCOUNT_NAME ))");
                execute("INSERT INTO tmp_ren_table SELECT * FROM ACCOUNT");
                execute("DROP TABLE ACCOUNT");
                execute("ALTER TABLE tmp_ren_table RENAME TO ACCOUNT");

                execute("PRAGMA user_version = 10", true);
                Log.GeneralLog.writeLog("upgraded to DB version 10", LogWeight.Debug, LogSource.Database);
            }

            // These columns get no default, so existing and new accounts keep NULL until
            // SetIdleCycle writes them, and GetIdleCycle treats NULL as no stored plan.
            if (existingVersion < 11)
            {
                // upgrade to version 11: the idle game's planned sacrifice (ticks) and the runes at planning
                if (!checkColumnExists("ACCOUNT", "IDLE_CYCLE_DATE"))
                    execute("ALTER TABLE ACCOUNT ADD COLUMN IDLE_CYCLE_DATE INTEGER");
                if (!checkColumnExists("ACCOUNT", "IDLE_CYCLE_RUNES"))
                    execute("ALTER TABLE ACCOUNT ADD COLUMN IDLE_CYCLE_RUNES TEXT");

                execute("PRAGMA user_version = 11", true);
                Log.GeneralLog.writeLog("upgraded to DB version 11", LogWeight.Debug, LogSource.Database);
            }

            // Writes VERSION itself, so the final stored version matches the constant even when it
            // is higher than the last step's number.
            execute("PRAGMA user_version = " + VERSION, true);
            Log.GeneralLog.writeLog("successfully upgraded to DB version " + VERSION, LogWeight.Debug, LogSource.Database);
        }
        catch (Exception exc)
        {
            // Errors are rethrown, so Open fails with them. The failed step's commands after the one
            // that failed are dropped, so they cannot run later (and store its version) without it.
            Rollback(_transaction);
            _commandList.Clear();
            Log.GeneralLog.writeLog("upgrade failed", LogWeight.Error, LogSource.Database, exc);
            throw;
        }
    }

    private void Verify()
    {
        // integrity_check returns a single row holding ok on a sound file and otherwise one row
        // per problem; problems are only logged, so Open goes on using the file.
        var results = select("PRAGMA integrity_check");
        if (results.Count == 1)
        {
            if ("ok" == (string)results[0].First().Value)
            {
                Log.GeneralLog.writeLog("sqlite validation successfull", LogWeight.Debug, LogSource.Database);
                return;
            }
        }

        foreach (var row in results)
            Log.GeneralLog.writeLog("sqlite validation error: " + row.First().Value?.ToString(), LogWeight.Error, LogSource.Database);
    }

    /// <summary>
    /// Returns at once when the connection is already open, so select and execute can call it
    /// before every statement. Otherwise it creates a new connection, verifies the file, upgrades
    /// the schema when user_version is below VERSION, and switches to WAL; an exception from
    /// SqliteConnection.Open or from upgrade propagates to the caller.
    /// </summary>
    public void Open()
    {
        if (_connection != null && _connection.State == System.Data.ConnectionState.Open)
            return;

        // The second pass breaks as soon as the first pass's connection is open, so normally a
        // single connection is made; an Open that throws leaves the loop through the exception.
        for (int i = 0; i < 3; i++)
        {
            if (_connection != null && _connection.State == System.Data.ConnectionState.Open)
                break;

            Log.GeneralLog.writeLog("Opening sqlite database..", LogWeight.Debug, LogSource.Database);

            // After Close the state is Closed, so a closed object is not closed again but simply
            // replaced below.
            if (_connection != null && _connection?.State != System.Data.ConnectionState.Closed)
                Close();

            _connection = new SqliteConnection($@"Data Source={_filename}");
            _connection.Open();
        }
        Verify();
        using (SqliteCommand cmd = _connection.CreateCommand())
        {
            cmd.CommandText = "PRAGMA user_version";
            // user_version is 0 on a new file, so every upgrade step runs there.
            long existingVersion = (long)cmd.ExecuteScalar();
            Log.GeneralLog.writeLog("current DB version is " + existingVersion, LogWeight.Debug, LogSource.Database);

            if (existingVersion < VERSION) upgrade(existingVersion);
        }

        using (var walCmd = _connection.CreateCommand())
        {
            // WAL mode persists in the database file, so running this on each open keeps it set;
            // the checkpoint after every batch works on this WAL file.
            walCmd.CommandText = "PRAGMA journal_mode=WAL;";
            walCmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Keeps the closed object in _connection; the next Open sees that it is not open and creates a
    /// new one.
    /// </summary>
    public void Close()
    {
        if (_connection != null && _connection.State != System.Data.ConnectionState.Closed)
            _connection.Close();
    }

    private List<Dictionary<string, object>> select(string sql)
    {
        return select(sql, new Dictionary<string, object>() { });
    }

    /// <summary>
    /// Runs immediately on the current connection (opened if needed), outside the queue. SQL
    /// NULL arrives as DBNull.Value, not null.
    /// </summary>
    private List<Dictionary<string, object>> select(string sql, Dictionary<string, object> parameters)
    {
        // Opening here means the first read on a new instance may run the integrity check and
        // schema upgrade before its own query.
        Open();
        var ret = new List<Dictionary<string, object>>();
        // Under the batch's lock: beside a running batch a read would join its open transaction on a
        // connection that is not safe for two threads.
        lock (_connection)
        using (SqliteCommand cmd = _connection.CreateCommand())
        {
            cmd.CommandText = sql;
            foreach (var pair in parameters)
            {
                cmd.Parameters.Add(new SqliteParameter(pair.Key, pair.Value));
            }

            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Each row becomes a dictionary keyed by result column name, so a result
                        // that repeats a column name makes Add throw; values come from GetValue,
                        // so SQLite integers arrive as long, which the getters below cast from.
                        data.Add(reader.GetName(i), reader.GetValue(i));
                    }

                    ret.Add(data);
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Queues a statement without parameters; see the overload below for when it runs.
    /// </summary>
    private void execute(string sql, bool doWorkNow = false)
    {
        execute(sql, new Dictionary<string, object>() { }, doWorkNow);
    }

    /// <summary>
    /// Opens if needed, then only enqueues the command. It runs later in a batch unless doWorkNow
    /// flushes at once; a failed flush is then rethrown (an upgrade step must not pass as done).
    /// Subqueries are evaluated when the command runs, so they see rows from commands queued before it.
    /// </summary>
    private void execute(string sql, Dictionary<string, object> parameters, bool doWorkNow = false)
    {
        Open();

        try
        {
            // The command is created on the connection current now, but processTransactionsSync
            // rebinds it to whichever connection is current when it runs.
            SqliteCommand cmd = _connection.CreateCommand();
            cmd.CommandText = sql;
            foreach (var pair in parameters)
            {
                cmd.Parameters.Add(new SqliteParameter(pair.Key, pair.Value));
            }
            _commandList.Enqueue(cmd);
            if (doWorkNow)
            {
                bool lockAq = false;
                // uint.MaxValue takes everything queued, including commands other callers queued
                // earlier, into this one transaction.
                processTransactionsSync(ref lockAq, uint.MaxValue, true);
            }
        }
        catch (Exception exc)
        {
            // Rollback tolerates a null or finished transaction, since it swallows every
            // exception.
            Rollback(_transaction);
            Log.GeneralLog.writeLog("sqlite execution failed", LogWeight.Warn, LogSource.Database, exc);
            if (doWorkNow) throw;
        }
    }

    /// <summary>
    /// Reads straight from the table, so a value queued by SetRuntimeInfo but not yet flushed is
    /// not seen; a missing name and any error both return the empty string, so callers cannot tell
    /// them apart.
    /// </summary>
    public string GetRuntimeInfo(string name)
    {
        try
        {
            var results = select("SELECT SETTING_VALUE FROM RUNTIME_INFO WHERE SETTING_NAME=:name", new Dictionary<string, object>()
            {
                { ":name", name }
            });
            if (results.Count == 0)
                return "";
            return results[0]["SETTING_VALUE"].ToString();
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetRuntimeInfo failed", LogWeight.Error, LogSource.Database, exc);
            return "";
        }
    }

    /// <summary>
    /// INSERT OR REPLACE on the SETTING_NAME primary key makes this an upsert; it is only queued
    /// and reaches the file with the next batch.
    /// </summary>
    public void SetRuntimeInfo(string name, string info)
    {
        execute("INSERT OR REPLACE INTO RUNTIME_INFO(SETTING_NAME, SETTING_VALUE)VALUES(:name,:info)", new Dictionary<string, object>
            {
                { ":name", name },
                { ":info", info },
            });
    }

    /// <summary>
    /// INSERT OR IGNORE against the UNIQUE SERVER_URL makes repeated calls harmless; SERVER_ID is
    /// assigned by SQLite as the INTEGER PRIMARY KEY.
    /// </summary>
    private void createServer(string serverUrl)
    {
        execute("INSERT OR IGNORE INTO SERVER(SERVER_URL)VALUES(:server)", new Dictionary<string, object>
            {
                { ":server", serverUrl }
            });
    }

    private void createGuild(string serverUrl, string guildName)
    {
        // A null name becomes the empty string, the same form SaveGuildMessages and createAccount
        // pass for a missing guild.
        if (guildName == null) guildName = "";

        // The server subquery runs when the batch executes, after the createServer insert queued
        // before it, so the SERVER_ID exists by then.
        execute("INSERT OR IGNORE INTO GUILD(SERVER_ID, GUILD_NAME)VALUES((select SERVER_ID from SERVER where SERVER_URL=:server), :guild)", new Dictionary<string, object>
            {
                { ":server", serverUrl },
                { ":guild", guildName }
            });
    }

    private void createAccount(string serverUrl, string guildName, string accountName)
    {
        if (guildName == null) guildName = "";

        // GUILD_ID comes from a subquery and stays NULL when no guild of that name exists on the
        // server; because of OR IGNORE an existing account keeps its original guild. New rows get
        // GEM_LEVEL and GEM_COUNT 0 while the other added columns stay NULL.
        execute("INSERT OR IGNORE INTO ACCOUNT(SERVER_ID, ACCOUNT_NAME, GUILD_ID, GEM_LEVEL, GEM_COUNT)VALUES((select SERVER_ID from SERVER where SERVER_URL=:server), :account, (SELECT GUILD_ID FROM GUILD WHERE GUILD_NAME=:guild and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)), 0, 0)", new Dictionary<string, object>
            {
                { ":server", serverUrl },
                { ":account", accountName },
                { ":guild", guildName }
            });
    }

    /// <summary>
    /// Rows with MESSAGE_TYPE 0 become plain GuildMessage objects and all others WhisperMessage,
    /// with the real-whisper flag set for type 2, matching the codes SaveGuildMessages writes. Any
    /// error is logged and gives an empty list.
    /// </summary>
    public List<GuildMessage> LoadGuildMessages(string serverUrl, string guildName)
    {
        try
        {
            var results = select("SELECT AUTHOR, DATE, MESSAGE, RECEIVER, TIME, MESSAGE_TYPE FROM GUILD_MESSAGES WHERE GUILD_ID=(SELECT GUILD_ID FROM GUILD WHERE GUILD_NAME=:guild and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server))", new Dictionary<string, object>
            {
                { ":server", serverUrl },
                { ":guild", guildName }
            });

            var ret = new List<GuildMessage>();
            foreach (var m in results)
            {
                if ((long)m["MESSAGE_TYPE"] == 0)
                {
                    ret.Add(new GuildMessage
                    (
                        m["AUTHOR"].ToString()!,
                        m["MESSAGE"].ToString()!,
                        guildName,
                        m["DATE"].ToString()!,
                        m["TIME"].ToString()!
                    ));
                }
                else
                {
                    ret.Add(new WhisperMessage
                    (
                        m["AUTHOR"].ToString()!,
                        m["MESSAGE"].ToString()!,
                        guildName,
                        m["DATE"].ToString()!,
                        m["TIME"].ToString()!,
                        m["RECEIVER"].ToString()!,
                        (m["MESSAGE_TYPE"].ToString() == "2")
                    ));
                }
            }
            // Keeps only the last 25 rows in the order the query returned them: with 40 rows,
            // retcount is 25 and GetRange(15, 25) returns rows 15 to 39; with 10 rows all ten are
            // returned.
            if (ret.Count > 0)
            {
                var retcount = Math.Min(ret.Count, 25); // lets say loading 25 message is enough
                return ret.GetRange(ret.Count - Math.Max(0, retcount), retcount);
            }
            return ret;
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("LoadGuildMessages failed", LogWeight.Warn, LogSource.Database, exc);
        }
        return new List<GuildMessage>();
    }


    /// <summary>
    /// Replaces the guild's stored messages: the delete and the inserts are only queued behind the
    /// server and guild inserts and run in that order in a later batch.
    /// </summary>
    public void SaveGuildMessages(string serverUrl, string guildName, IEnumerable<GuildMessage> messages)
    {
        if (guildName == null) guildName = ""; // as createGuild stores it; a null parameter fails the batch
        createServer(serverUrl);
        createGuild(serverUrl, guildName);

        execute("DELETE FROM GUILD_MESSAGES WHERE GUILD_ID=(SELECT GUILD_ID FROM GUILD WHERE GUILD_NAME=:guild and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server))", new Dictionary<string, object>
        {
            { ":server", serverUrl },
            { ":guild", guildName },
        });

        // Whispers are stored with MESSAGE_TYPE 2 for real whispers and 1 otherwise; other
        // messages get type 0 and a NULL receiver, the codes LoadGuildMessages reads back.
        foreach (var messageObject in messages)
        {
            if (messageObject is WhisperMessage message)
            {
                // Example for the stripped text: a real whisper to receiver xy carries the prefix
                // >>> xy: of 8 characters, so Message[8..] stores only the text after it.
                execute("INSERT OR IGNORE INTO GUILD_MESSAGES(GUILD_ID, AUTHOR, DATE, MESSAGE, RECEIVER, TIME, MESSAGE_TYPE)VALUES((SELECT GUILD_ID FROM GUILD WHERE GUILD_NAME=:guild and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)),:author,:date,:message,:receiver,:time,:type)", new Dictionary<string, object>
                {
                    { ":server", serverUrl },
                    { ":guild", guildName },
                    { ":author", message.Author },
                    { ":date", message.Date },
                    // Message's getter adds ">>> receiver: " to real whispers; the stored text goes without it.
                    { ":message", message.isRealWhisper && message.Receiver != null ? message.Message[(">>> " + message.Receiver + ": ").Length..] : message.Message },
                    { ":receiver", message.Receiver },
                    { ":time", message.Time },
                    { ":type", (message.isRealWhisper ? 2 : 1) }
                });
            }
            else
            {
                execute("INSERT OR IGNORE INTO GUILD_MESSAGES(GUILD_ID, AUTHOR, DATE, MESSAGE, RECEIVER, TIME, MESSAGE_TYPE)VALUES((SELECT GUILD_ID FROM GUILD WHERE GUILD_NAME=:guild and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)),:author,:date,:message,NULL,:time,0)", new Dictionary<string, object>
                {
                    { ":server", serverUrl },
                    { ":guild", guildName },
                    { ":author", messageObject.Author },
                    { ":date", messageObject.Date },
                    { ":message", messageObject.Message },
                    { ":time", messageObject.Time }
                });
            }
        }
    }

    /// <summary>
    /// Rows are mapped with direct casts, so a row whose numbers are NULL makes a cast throw, and
    /// the method then logs and returns an empty array. An open entry with DATE_TO NULL gets
    /// DateTime.Now as its end; the format string matches the text SQLite's datetime() writes in
    /// SaveProgress.
    /// </summary>
    public AccountProgress[] GetProgress(string serverUrl, string accountName)
    {
        try
        {
            var results = select("select * from ACCOUNT_HISTORY WHERE ACCOUNT_ID=(SELECT ACCOUNT_ID FROM ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server))", new Dictionary<string, object>
            {
                { ":server", serverUrl },
                { ":account", accountName }
            });
            var ret = new List<AccountProgress>();
            foreach (var r in results)
            {
                ret.Add(new AccountProgress
                {
                    AccountLevelGained = (int)(long)r["LEVEL"],
                    AttributeLevelBought = (long)r["ATTRIBUTES"],
                    DungeonLevelFinished = (int)(long)r["DUNGEON_LEVEL"],
                    EndTime = r["DATE_TO"] is not DBNull ? DateTime.ParseExact((string)r["DATE_TO"], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : DateTime.Now,
                    FortressHonorGained = (int)(long)r["FORTRESS_HONOR"],
                    HonorGained = (int)(long)r["HONOR"],
                    PetLevelGained = (int)(long)r["PET_LEVEL"],
                    StartTime = r["DATE_FROM"] != null ? DateTime.ParseExact((string)r["DATE_FROM"], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : DateTime.Now,
                    Xp = (long)r["XP"],
                });
            }
            return ret.ToArray();
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetProgress failed", LogWeight.Warn, LogSource.Database, exc);
        }

        return new AccountProgress[0];
    }

    /// <summary>
    /// Queues, in order: the server, guild and account rows, removal of entries whose DATE_FROM is
    /// older than KeepStatisticsDays, closing the open entry by stamping its DATE_TO, and a new
    /// open entry with DATE_TO NULL. So each account has at most one open entry, and each snapshot
    /// spans from its save to the next. Null figures are stored as 0.
    /// </summary>
    public void SaveProgress(string serverUrl, string guildName, string accountName, long? XP, int? level, int? petLevel, int? dungeonLevel, long? attributes, long? honor, int? fortressHonor)
    {
        Log.GeneralLog.writeLog("creating server", LogWeight.Trace, LogSource.Database);
        createServer(serverUrl);
        Log.GeneralLog.writeLog("creating guild", LogWeight.Trace, LogSource.Database);
        createGuild(serverUrl, guildName);
        Log.GeneralLog.writeLog("creating account", LogWeight.Trace, LogSource.Database);
        createAccount(serverUrl, guildName, accountName);
        Log.GeneralLog.writeLog("deleting old progress entries", LogWeight.Trace, LogSource.Database);
        // The day count is concatenated inside SQL: with KeepStatisticsDays 30 the bound becomes
        // datetime('now', '-30 days').
        execute("DELETE FROM ACCOUNT_HISTORY WHERE ACCOUNT_ID=(SELECT ACCOUNT_ID FROM ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server))" +
                " AND DATE_FROM<datetime('now','-' || :days || ' days')", new Dictionary<string, object>
                {
                    { ":server", serverUrl },
                    { ":account", accountName },
                    { ":days", GlobalSettings.Settings.KeepStatisticsDays }
                });
        Log.GeneralLog.writeLog("updating last progress entry", LogWeight.Trace, LogSource.Database);
        execute("UPDATE ACCOUNT_HISTORY SET DATE_TO=datetime('now', 'localtime') WHERE ACCOUNT_ID=(SELECT ACCOUNT_ID FROM ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)) AND DATE_TO ISNULL", new Dictionary<string, object>
                {
                    { ":server", serverUrl },
                    { ":account", accountName }
                });
        Log.GeneralLog.writeLog("insert new entry", LogWeight.Trace, LogSource.Database);
        // UNIQUE(ACCOUNT_ID, DATE_FROM) with OR IGNORE drops a second entry saved within the same
        // second, since its DATE_FROM would be equal.
        execute("INSERT OR IGNORE INTO ACCOUNT_HISTORY(ACCOUNT_ID, DATE_FROM, DATE_TO, XP, LEVEL, PET_LEVEL, DUNGEON_LEVEL, ATTRIBUTES, HONOR, FORTRESS_HONOR)VALUES((SELECT ACCOUNT_ID FROM ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)),datetime('now', 'localtime'), null,:xp,:level,:petlevel,:dungeonlevel,:attributes, :honor, :fortresshonor)", new Dictionary<string, object>
                {
                    { ":server", serverUrl },
                    { ":account", accountName },
                    { ":xp", XP ?? 0},
                    { ":level", level ?? 0},
                    { ":petlevel", petLevel ?? 0},
                    { ":dungeonlevel", dungeonLevel ?? 0},
                    { ":attributes", attributes ?? 0},
                    { ":honor", honor ?? 0},
                    { ":fortresshonor", fortressHonor ?? 0}
                });
    }

    /// <summary>
    /// Returns 0 for an unknown account, a NULL level or any error.
    /// </summary>
    public int GetAverageGemLevel(string serverUrl, string accountName)
    {
        try
        {
            var results = select("select GEM_LEVEL from ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new()
            {
                { ":server", serverUrl },
                { ":account", accountName }
            });
            if (results.Count > 0 && results[0]["GEM_LEVEL"] != null && results[0]["GEM_LEVEL"] is not DBNull)
            {
                return (int)(long)results[0]["GEM_LEVEL"];
            }
            return 0;
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetAverageGemLevel failed", LogWeight.Error, LogSource.Database, exc);
        }

        return 0;
    }

    /// <summary>
    /// Folds gemlevel into the account's running average and returns the stored average, or only
    /// reads it when gemlevel is 0 or less. The update is flushed at once with doWorkNow, so the
    /// select below already sees it, and a failed flush is rethrown to the caller.
    /// </summary>
    public int UpdateAverageGemLevel(string serverUrl, Account account, int gemlevel, int gemMineLevel)
    {
        if (gemlevel > 0) // we saw the character call something to check
        {
            createServer(serverUrl);
            createAccount(serverUrl, "", account.Name);
            // SET expressions read the row's old values, so GEM_LEVEL uses the old count: level 10
            // over 3 samples plus 14 gives count 4 and (10*3+14)/(3+1) = 11 by SQLite integer
            // division. A changed mine level restarts at count 1 with level gemlevel. A new
            // account (0, 0, mine NULL) takes the third branch, as NULL<>x is not true: count 1,
            // level (0*0+g)/1 = g.
            execute("update ACCOUNT SET GEM_COUNT=case when GEM_MINE_LEVEL<>:minelevel then 1 when GEM_COUNT ISNULL then 1 else GEM_COUNT+1 end, GEM_LEVEL=case when GEM_MINE_LEVEL<>:minelevel then :gemlevel when GEM_LEVEL isnull then :gemlevel else (GEM_LEVEL*GEM_COUNT+:gemlevel)/(GEM_COUNT+1) end, GEM_MINE_LEVEL=:minelevel WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new()
            {
                {"gemlevel", gemlevel },
                {"minelevel", gemMineLevel },
                {":server", serverUrl },
                {":account", account.Name }
            }, true);
        }

        var results = select("select GEM_LEVEL, GEM_COUNT from ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new()
        {
            {":server", serverUrl },
            {":account", account.Name }
        });
        if (results.Count > 0)
        {
            // Logs the raw stored values through the NewAverageGemLevel resource; DBNull prints as
            // the empty string.
            account.Log.writeLog(string.Format(Properties.Resources.NewAverageGemLevel, results[0]["GEM_LEVEL"].ToString(), results[0]["GEM_COUNT"].ToString()), LogWeight.Info, LogSource.Database);
            if (results[0]["GEM_LEVEL"] is DBNull)
                return 0;
            return (int)Convert.ToDouble(results[0]["GEM_LEVEL"]);
        }

        return 0;
    }

    /// <summary>
    /// Returns 0 when the account is unknown, the column is NULL or the read fails.
    /// </summary>
    public int GetLastEnteredDungeonPos(string serverUrl, string accountName)
    {
        try
        {
            var results = select("select DUNGEON_ROTATION from ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)"
            , new()
            {
                { ":server", serverUrl },
                { ":account", accountName }
            });
            if (results.Count > 0 && results[0]["DUNGEON_ROTATION"] != null && results[0]["DUNGEON_ROTATION"] is not DBNull)
            {
                return (int)(long)results[0]["DUNGEON_ROTATION"];
            }
            return 0;
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetLastEnteredDungeonPos failed", LogWeight.Error, LogSource.Database, exc);
        }

        return 0;
    }

    /// <summary>
    /// Creates the account if needed with no guild, then queues the update; the value reaches the
    /// file with the next batch, so an immediate GetLastEnteredDungeonPos may still return the old
    /// one.
    /// </summary>
    public void SetLastEnteredDungeonPos(string serverUrl, string accountName, int dungeon)
    {
        createServer(serverUrl);
        createAccount(serverUrl, "", accountName);
        execute("update ACCOUNT SET DUNGEON_ROTATION=:dungeon WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new Dictionary<string, object>()
        {
            {"dungeon", dungeon },
            {":server", serverUrl },
            {":account", accountName }
        });
    }

    /// <summary>
    /// Each part falls back on its own: count 0 and default(DateTime) when its column is NULL, the
    /// account is unknown or the read fails. The date is stored as an integer produced by SFTools
    /// and turned back here through SFTools.TimeReturnUnix2DateUtc.
    /// </summary>
    public Tuple<DateTime, int> GetDismantledItemCount(string serverUrl, string accountName)
    {
        int cnt = 0;
        DateTime dt = new DateTime();
        try
        {
            var results = select("select DISMANTLE_COUNT, DISMANTLE_DATE from ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)"
            , new()
            {
                { ":server", serverUrl },
                { ":account", accountName }
            });

            if (results.Count > 0 && results[0]["DISMANTLE_COUNT"] != null && results[0]["DISMANTLE_COUNT"] is not DBNull)
            {
                cnt = (int)(long)results[0]["DISMANTLE_COUNT"];
            }

            if (results.Count > 0 && results[0]["DISMANTLE_DATE"] != null && results[0]["DISMANTLE_DATE"] is not DBNull)
            {
                dt = SFTools.TimeReturnUnix2DateUtc((int)(long)results[0]["DISMANTLE_DATE"]);
            }
            return new Tuple<DateTime, int>(dt, cnt);
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetDismantledItemCount failed", LogWeight.Error, LogSource.Database, exc);
        }

        return new Tuple<DateTime, int>(dt, cnt);
    }

    /// <summary>
    /// lastSet is stored in the integer form from SFTools.TimeReturnDateUtcToUnix, which
    /// GetDismantledItemCount reads back; the update is only queued.
    /// </summary>
    public void SetDismantledItemCount(string serverUrl, string accountName, DateTime lastSet, int count)
    {
        createServer(serverUrl);
        createAccount(serverUrl, "", accountName);
        execute("update ACCOUNT SET DISMANTLE_COUNT=:count, DISMANTLE_DATE=:date WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new Dictionary<string, object>()
        {
            {"count", count },
            {"date", SFTools.TimeReturnDateUtcToUnix(lastSet) },
            {":server", serverUrl },
            {":account", accountName }
        });
    }

    /// <summary>
    /// Returns default(DateTime) when nothing is stored, the account is unknown or the read fails.
    /// </summary>
    public DateTime GetLastBrowsedBottles(string serverUrl, string accountName)
    {
        DateTime dt = new DateTime();
        try
        {
            var results = select("select LAST_BROWSED from ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)"
            , new()
            {
                { ":server", serverUrl },
                { ":account", accountName }
            });

            if (results.Count > 0 && results[0]["LAST_BROWSED"] != null && results[0]["LAST_BROWSED"] is not DBNull)
            {
                dt = SFTools.TimeReturnUnix2DateUtc((int)(long)results[0]["LAST_BROWSED"]);
                return dt;
            }

            return dt;
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetLastBrowsedBottles failed", LogWeight.Error, LogSource.Database, exc);
            return dt;
        }
    }

    /// <summary>
    /// Stores the date in the same SFTools integer form GetLastBrowsedBottles reads; only queued,
    /// like the other setters.
    /// </summary>
    public void SetLastBrowsedBottles(string serverUrl, string accountName, DateTime lastSet)
    {
        createServer(serverUrl);
        createAccount(serverUrl, "", accountName);
        execute("update ACCOUNT SET LAST_BROWSED=:date WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new Dictionary<string, object>()
        {
            {":date", SFTools.TimeReturnDateUtcToUnix(lastSet) },
            {":server", serverUrl },
            {":account", accountName }
        });
    }

    /// <summary>
    /// Returns 0 when the account is unknown, the column is NULL or the read fails.
    /// </summary>
    public int GetBrowsingMoney(string serverUrl, string accountName)
    {
        try
        {
            var results = select("select BROWSING_MONEY_LEFT from ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)"
            , new()
            {
                { ":server", serverUrl },
                { ":account", accountName }
            });

            if (results.Count > 0 && results[0]["BROWSING_MONEY_LEFT"] != null && results[0]["BROWSING_MONEY_LEFT"] is not DBNull)
            {
                return (int)(long)results[0]["BROWSING_MONEY_LEFT"];
            }
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetBrowsingMoney failed", LogWeight.Error, LogSource.Database, exc);
        }

        return 0;
    }

    /// <summary>
    /// Creates the account if needed, then queues the update of BROWSING_MONEY_LEFT for the next
    /// batch.
    /// </summary>
    public void SetBrowsingMoney(string serverUrl, string accountName, int moneyLeft)
    {
        createServer(serverUrl);
        createAccount(serverUrl, "", accountName);
        execute("update ACCOUNT SET BROWSING_MONEY_LEFT=:money WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new Dictionary<string, object>()
        {
            {":money", moneyLeft },
            {":server", serverUrl },
            {":account", accountName }
        });
    }

    /// <summary>
    /// Returns (DateTime.MinValue, 0) when no plan is stored.
    /// </summary>
    public Tuple<DateTime, System.Numerics.BigInteger> GetIdleCycle(string serverUrl, string accountName)
    {
        try
        {
            var results = select("select IDLE_CYCLE_DATE, IDLE_CYCLE_RUNES from ACCOUNT WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)"
            , new()
            {
                { ":server", serverUrl },
                { ":account", accountName }
            });

            // The type pattern matches only when the date column holds an integer, so NULL arrives
            // as DBNull and falls through to the default; the runes text is parsed back from the
            // decimal string SetIdleCycle wrote, and a parse failure is logged and also gives the
            // default.
            if (results.Count > 0 && results[0]["IDLE_CYCLE_DATE"] is long ticks)
                return new(new DateTime(ticks), System.Numerics.BigInteger.Parse(results[0]["IDLE_CYCLE_RUNES"].ToString()!));
        }
        catch (Exception exc)
        {
            Log.GeneralLog.writeLog("GetIdleCycle failed", LogWeight.Error, LogSource.Database, exc);
        }

        return new(DateTime.MinValue, 0);
    }

    /// <summary>
    /// The time is stored as DateTime.Ticks and the rune count as its decimal string, since a
    /// BigInteger can exceed SQLite's 64-bit INTEGER; Kind is not stored, so GetIdleCycle returns a
    /// DateTime of unspecified kind.
    /// </summary>
    public void SetIdleCycle(string serverUrl, string accountName, DateTime sacrificeTime, System.Numerics.BigInteger runes)
    {
        createServer(serverUrl);
        createAccount(serverUrl, "", accountName);
        execute("update ACCOUNT SET IDLE_CYCLE_DATE=:date, IDLE_CYCLE_RUNES=:runes WHERE ACCOUNT_NAME=:account and SERVER_ID=(select SERVER_ID from SERVER where SERVER_URL=:server)", new Dictionary<string, object>()
        {
            {":date", sacrificeTime.Ticks },
            {":runes", runes.ToString() },
            {":server", serverUrl },
            {":account", accountName }
        });
    }

    /// <summary>
    /// Swallows every exception, so callers can pass a null, committed or already rolled-back
    /// transaction without hiding the error they are handling.
    /// </summary>
    private void Rollback(IDbTransaction tr)
    {
        try
        {
            tr.Rollback();
        }
        catch (Exception) { }
    }
}
