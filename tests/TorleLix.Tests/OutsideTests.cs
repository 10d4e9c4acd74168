using System.Net;
using System.Net.Sockets;
using System.Text;
using TorleLix.Common;
using TorleLix.Updater;
using TorleLix.Utilities;
using Xunit;

namespace TorleLix.Tests;

[Collection("App")]
public class OutsideTests
{
    [Fact]
    public async Task StartFetchesStatusAndResourcesAndFallsBackToTheLocalCopy()
    {
        Assert.False(await TorleLixUpdater.Instance.UpdateStatus(false)); // the same version: no update
        Assert.True(File.Exists(Path.Combine("resources", "status.json")));
        // the dungeons of the stand-in's data are the ones the dungeon job sees
        Assert.Equal(10, DungeonCollection.DungeonGlobalInfos.Value[DungeonType.Desecrated_Catacombs].MaximumLevel);
        Assert.True(Env.WaitFor(() => File.Exists(Path.Combine("resources", "guild_portal.json"))));

        var url = GlobalSettings.Settings.UpdateUrl;
        GlobalSettings.Settings.UpdateUrl = "http://127.0.0.1:" + Env.FreePort(); // the server is gone
        try
        {
            var local = await TorleLixUpdater.Instance.updateResource(RemoteResource.GuildPortal, s => s);
            Assert.Equal(File.ReadAllText(Path.Combine(Env.Repo, "stubs", "data", "resources", "guild_portal.json")), local);
        }
        finally
        {
            GlobalSettings.Settings.UpdateUrl = url;
        }
    }

    [Fact]
    public async Task FailedUpdateDownloadIsNotStored()
    {
        var data = Directory.CreateTempSubdirectory("resources").FullName;
        var status = Path.Combine(data, "status.json"); // announces 6.20; the stand-in has no file for it: 404
        File.WriteAllText(status, File.ReadAllText(Path.Combine(Env.Repo, "stubs", "data", "resources", "status.json")).Replace(": 19,", ": 20,"));
        File.SetLastWriteTimeUtc(status, DateTime.UtcNow.AddMinutes(1)); // newer than the cached copy
        var url = GlobalSettings.Settings.UpdateUrl;
        var port = Env.FreePort();
        using var server = TorleLix.Stubs.ResourceServer.Start(port, data, new StringWriter());
        GlobalSettings.Settings.UpdateUrl = "http://127.0.0.1:" + port;
        var dir = Path.GetDirectoryName(Environment.ProcessPath)!; // under dotnet test: beside dotnet itself
        try
        {
            Assert.False(await TorleLixUpdater.Instance.UpdateStatus(false));
            Assert.Empty(Directory.GetFiles(dir, "update20.*"));
        }
        finally
        {
            foreach (var f in Directory.GetFiles(dir, "update20.*"))
                File.Delete(f); // a stored one would run at the next start
            GlobalSettings.Settings.UpdateUrl = url;
            File.Delete(Path.Combine("resources", "status.json")); // the next check fetches the shipped one again
            Directory.Delete(data, true);
        }
    }

    [Fact]
    public void ErrorEntryIsReportedOnce()
    {
        GlobalSettings.Settings.SendErrorMessages = SendErrorMessage.YES;
        try
        {
            var acc = Env.NewAccount("report", "ADDRESS=127.0.0.1:1");
            acc.Log.writeLog("broken", LogWeight.Error, LogSource.Core, new InvalidOperationException("disk on fire"), false);
            string[] Reports() => Directory.Exists(Env.ReportDir)
                ? Directory.GetFiles(Env.ReportDir).Where(f => File.ReadAllText(f).Contains("disk on fire")).ToArray() : [];
            Assert.True(Env.WaitFor(() => Reports().Length == 1));
            Assert.Contains("\"error_text\":\"disk on fire\"", File.ReadAllText(Reports()[0]));
            acc.Log.writeLog("broken", LogWeight.Error, LogSource.Core, new InvalidOperationException("disk on fire"), false);
            Thread.Sleep(200);
            Assert.Single(Reports());
        }
        finally
        {
            GlobalSettings.Settings.SendErrorMessages = SendErrorMessage.NO;
        }
    }

    [Fact]
    public void SsoAccountLogsInItsLinkedCharacter()
    {
        using var game = new Game();
        var acc = Env.NewAccount("sso-char", $"ADDRESS=127.0.0.1:{game.Port}\nUSERNAME=Hero\nLOGINTYPE=SFSSO"); // the character's name, no password
        Assert.True(acc.login(false).Item1);
        Assert.Equal("Hero", acc.Name);
        // the character on server 1 lives elsewhere (the server list), the one on server 2 is taken
        Assert.Matches("^SFAccountCharLogin:7d0c2e4a-6b1f-4f3e-9a58-2c1d5e8f0a11/c-2-2002/.+", Assert.Single(game.Commands));

        // a character no SSO account links: the link error, no login
        var unlinked = Env.NewAccount("sso-unlinked", $"ADDRESS=127.0.0.1:{game.Port}\nUSERNAME=Nobody\nLOGINTYPE=SFSSO");
        Account? linkError = null;
        EventHandler<GenericEventArgs<Account>> onError = (_, e) => linkError = e.Value;
        Bot.CurrentBot.OnSfAccountLinkError += onError;
        Assert.False(unlinked.login(false).Item1);
        Bot.CurrentBot.OnSfAccountLinkError -= onError;
        Assert.Same(unlinked, linkError);
        Assert.Single(game.Commands);
    }

    [Fact]
    public void MailDigestHoldsTheNewEntriesOfNotifyingAccounts()
    {
        using var smtp = new SmtpSink();
        var g = GlobalSettings.Settings;
        g.MailCredentials = new MailCredentials { Host = "127.0.0.1", Port = smtp.Port.ToString(), UserTitle = "TorleLix" };
        g.NotifyEmail = "player@example.com";
        g.NotifyType = NotifyType.Email;
        var acc = Env.NewAccount("mail-on", "ADDRESS=127.0.0.1:1\nNOTIFY=1");
        var quiet = Env.NewAccount("mail-off", "ADDRESS=127.0.0.1:1\nNOTIFY=0");
        Bot.CurrentBot.addAccount(acc);
        Bot.CurrentBot.addAccount(quiet);
        try
        {
            acc.Log.writeLog("the dragon escaped", LogWeight.Warn, LogSource.Account, null, true);
            quiet.Log.writeLog("the cow escaped", LogWeight.Warn, LogSource.Account, null, true);
            g.NotifyInterval = TimeSpan.FromMilliseconds(200);
            Assert.True(Env.WaitFor(() => smtp.Mails.Count >= 1));
            Thread.Sleep(500); // later ticks: nothing new, no mail
            acc.Log.writeLog("the troll came back", LogWeight.Warn, LogSource.Account, null, true);
            Assert.True(Env.WaitFor(() => smtp.Mails.Count >= 2));
        }
        finally
        {
            g.NotifyInterval = TimeSpan.Zero;
            g.NotifyType = NotifyType.None;
            Bot.CurrentBot.deleteAccount(acc);
            Bot.CurrentBot.deleteAccount(quiet);
        }
        Assert.Equal(2, smtp.Mails.Count);
        Assert.Contains("mail-on", smtp.Mails[0]);
        Assert.Contains("the dragon escaped", smtp.Mails[0]);
        Assert.DoesNotContain("the cow escaped", smtp.Mails[0]);
        Assert.Contains("the troll came back", smtp.Mails[1]);
        Assert.DoesNotContain("the dragon escaped", smtp.Mails[1]);
        Assert.Contains("RCPT TO:<player@example.com>", smtp.Mails[0]);
    }

    [Fact]
    public void DatabaseKeepsGuildMessagesAndProgressAcrossAReopen()
    {
        const string url = "http://db.test";
        var dao = new SqliteDao();
        dao.SaveGuildMessages(url, null, [new GuildMessage("Merlin", "no name yet", null, "01.01.2026", "11:00")]); // stored under ""
        dao.SaveGuildMessages(url, "Knights", [new GuildMessage("Arthur", "hold the gate", "Knights", "01.01.2026", "12:00")]);
        dao.SaveProgress(url, "Knights", "Hero", 1000, 42, 3, 5, 900, 1200, 7);
        dao.SetRuntimeInfo("TEST_KEY", "kept");
        dao.Flush();
        dao.Close();

        var reopened = new SqliteDao();
        var msg = Assert.Single(reopened.LoadGuildMessages(url, "Knights"));
        Assert.Equal(("Arthur", "hold the gate"), (msg.Author, msg.Message));
        Assert.Equal("kept", reopened.GetRuntimeInfo("TEST_KEY"));
        Assert.NotEmpty(reopened.GetProgress(url, "Hero"));
        Assert.Empty(reopened.LoadGuildMessages(url, "Other guild"));
        Assert.Equal("Merlin", Assert.Single(reopened.LoadGuildMessages(url, "")).Author);
        reopened.Close();
    }

    [Fact]
    public async Task DatabaseKeepsWritesQueuedWhileBatchesRun()
    {
        var dao = ISqliteDao.Instance;
        dao.Open();
        var done = false;
        var batches = Task.Run(() => { while (!Volatile.Read(ref done)) dao.Flush(); }); // as the timer does
        Parallel.For(0, 20000, i => dao.SetRuntimeInfo("QUEUED_" + i, "v" + i));
        Volatile.Write(ref done, true);
        await batches;
        dao.Flush();
        Assert.All(Enumerable.Range(0, 20000), i => Assert.Equal("v" + i, dao.GetRuntimeInfo("QUEUED_" + i)));
    }

    [Fact]
    public void FailedDatabaseUpgradeStepIsNotMarkedDone()
    {
        // a version-9 file with two names that differ only in case: step 10 (names ignore case) fails
        var dir = Directory.CreateTempSubdirectory("db").FullName;
        var file = Path.Combine(dir, "bot.dat");
        using (var c = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + file + ";Pooling=False"))
        {
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "CREATE TABLE ACCOUNT(ACCOUNT_ID INTEGER PRIMARY KEY, SERVER_ID INTEGER, ACCOUNT_NAME TEXT, GUILD_ID INTEGER, GEM_LEVEL INTEGER, GEM_COUNT INTEGER, GEM_MINE_LEVEL INTEGER, DUNGEON_ROTATION INTEGER, DISMANTLE_COUNT INTEGER, DISMANTLE_DATE INTEGER, LAST_BROWSED INTEGER, BROWSING_MONEY_LEFT INTEGER, UNIQUE(SERVER_ID,ACCOUNT_NAME));"
                + "INSERT INTO ACCOUNT(SERVER_ID, ACCOUNT_NAME) VALUES(1, 'Hero'), (1, 'hero'); PRAGMA user_version = 9";
            cmd.ExecuteNonQuery();
        }
        var root = BaseProgram.AppRoot;
        BaseProgram.AppRoot = dir;
        var dao = new SqliteDao();
        BaseProgram.AppRoot = root;
        Assert.ThrowsAny<Exception>(dao.Open);
        dao.Flush(); // as the timer's batches would: the rest of the failed step must not run
        dao.Flush();
        dao.Close();
        using (var check = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + file + ";Pooling=False"))
        {
            check.Open();
            using var version = check.CreateCommand();
            version.CommandText = "PRAGMA user_version";
            Assert.Equal(9L, version.ExecuteScalar()); // the next start tries step 10 again
        }
        Directory.Delete(dir, true);
    }

    [Fact]
    public void DismantleCountStoredAfterLoginIsReadBackBeforeTheNextLogin()
    {
        var acc = Env.NewAccount("dismantle", "ADDRESS=127.0.0.1:1\nUSERNAME=Smith");
        acc.Name = "Smith"; // as the login reply sets it
        DatabaseManager.SetDismantledItemCount(acc, DateTime.Today, 3);
        ISqliteDao.Instance.Flush(); // the writes are queued
        // a restart builds the account anew: its blacksmith reads the count before any login
        Assert.Equal(3, Env.NewAccount("dismantle", "ADDRESS=127.0.0.1:1\nUSERNAME=Smith").Blacksmith.ValueDismantledToday);
    }

    [Fact]
    public void DirectLogWhoseFileCannotBeOpenedStillLogs()
    {
        var taken = Path.Combine("logs", "unopenable.log");
        Directory.CreateDirectory(taken); // a folder holds the log file's name
        try
        {
            var log = new Log("unopenable", false, true);
            Assert.NotNull(log.writeLog("still here", LogWeight.Warn, LogSource.Core, null, true));
            Assert.Contains(log.Entries, e => e.Entry == "still here");
        }
        finally
        {
            Directory.Delete(taken);
        }
    }

    [Fact]
    public void ScrapbookAdviceNamesThePlayerWithTheMostNewEntries()
    {
        var album = new byte[286];
        album[150] = 0xA0; // entries 1200 and 1202 collected
        var advice = TorleLixUpdater.Instance.getScrapbookAdvice("http://127.0.0.1:8080", Convert.ToBase64String(album), 1000);
        Assert.Equal(("Rival", 5), (advice[0].PlayerName, advice[0].NewCount));
        Assert.DoesNotContain(advice, a => a.PlayerName == "Champion"); // more attributes than 1000
    }

    /// <summary>Takes e-mails on loopback (there is no SMTP stand-in): each mail is the whole dialogue text.</summary>
    private sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        public readonly List<string> Mails = [];
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public SmtpSink()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using var client = _listener.AcceptTcpClient();
                        using var stream = client.GetStream();
                        using var reader = new StreamReader(stream, Encoding.ASCII);
                        using var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        var mail = new StringBuilder();
                        writer.WriteLine("220 sink");
                        List<string>? data = null;
                        for (string? line; (line = reader.ReadLine()) != null;)
                        {
                            if (data != null)
                            {
                                if (line != ".") { data.Add(line); continue; }
                                var blank = data.IndexOf("");
                                var body = string.Concat(data.Skip(blank + 1));
                                mail.AppendJoin("\n", data.Take(blank)).AppendLine()
                                    .AppendLine(data.Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : body);
                                data = null;
                                writer.WriteLine("250 ok");
                                continue;
                            }
                            mail.AppendLine(line);
                            if (line.StartsWith("DATA")) { data = []; writer.WriteLine("354 go on"); }
                            else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                            else writer.WriteLine("250 ok");
                        }
                        lock (Mails) Mails.Add(mail.ToString());
                    }
                }
                catch (Exception) { } // stopped
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Stop();
    }
}
