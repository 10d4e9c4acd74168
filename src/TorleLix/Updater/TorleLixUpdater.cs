/*
 * Keeps the program current and fetches its remote data through one shared HttpClient, held by a
 * lazily created singleton. UpdateStatus pulls the status resource through updateResource, which
 * compares a HEAD timestamp with a cached file under resources and falls back between the remote
 * and local copies. When the channel has a newer version, UpdateStatus downloads it beside the
 * running binary as update{version}.{name}. On the next start HandleUpdateOnStart finds that file
 * and launches it, and the update copy then overwrites the base binary and relaunches it.
 * Resource, changelog and scrapbook requests first check getAPIServerConnected and answer null or
 * an empty collection when it is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TorleLix.Common;
using TorleLix.Properties;

namespace TorleLix.Updater
{
    public class TorleLixUpdater
    {
        /// <summary>
        /// Lazy creates the instance thread-safely by default, so all callers share one instance
        /// and one HttpClient.
        /// </summary>
        private static readonly Lazy<TorleLixUpdater> _instance = new Lazy<TorleLixUpdater>(() => new TorleLixUpdater());

		public static string S3_URL => GlobalSettings.Settings.UpdateUrl;
		public static string API_URL => GlobalSettings.Settings.ApiUrl;

		/// <summary>
		/// Holds news items by key for the life of the singleton, so UpdateStatus raises
		/// OnNewTextMessage only for keys it has not seen before.
		/// </summary>
		private readonly Dictionary<string, string> _textMessages = new Dictionary<string, string>();

        protected HttpClient _httpClient;
        private bool _skipConnects;
        private TorleLixUpdater()
        {
            var handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.All, MaxConnectionsPerServer = int.MaxValue };
            // Passing true makes the client dispose the handler along with itself.
            _httpClient = new HttpClient(handler, true);
            handler.SetProxy();
        }

        public static TorleLixUpdater Instance => _instance.Value;

        /// <summary>
        /// Returns a snapshot copy, so callers do not see later additions.
        /// </summary>
        public ReadOnlyCollection<KeyValuePair<string, string>> TextMessages => _textMessages.ToList().AsReadOnly();

        /// <summary>
        /// Most requests read this gate first. On a system that fails HttpsSupport it logs a
        /// warning and calls disableConnects, then reports the current _skipConnects state.
        /// </summary>
        public bool getAPIServerConnected
        {
            get
            {
                // Without proper TLS support there is no secure connection, so connecting is skipped
                if (!_skipConnects && !HttpsSupport)
                {
                    Console.WriteLine("[WARN] [CORE] Because of an outdated windows version without proper tls implementation: Deactivated torlelix.example connection, HWID, Updates and News won't be read");
                    disableConnects();
                }
                return !_skipConnects;
            }
        }

        public bool FoundNewVersion { get; protected set; }

        /// <summary>
        /// True on any platform other than Windows NT, and on Windows NT from major version 6 up.
        /// </summary>
        public static bool HttpsSupport => Environment.OSVersion.Platform != PlatformID.Win32NT
                                || Environment.OSVersion.Version.Major >= 6;

        #region Event Overhead

        public event EventHandler OnNewVersion;

        /// <summary>
        /// Each subscriber runs on its own thread-pool task and the call returns without waiting,
        /// so handlers may run concurrently, in any order, and after the caller has moved on.
        /// </summary>
        public static void InvokeEvent<T>(EventHandler<T>? handler, object sender, T value)
        {
            if (handler is null)
            {
                return;
            }
            // Invoke each handler on its own task
            foreach (var del in handler.GetInvocationList())
            {
                if (del is EventHandler<T> commandHandler)
                {
                    Task.Run(() => commandHandler(sender, value));

                }
            }
        }

        /// <summary>
        /// Uses the same dispatch for non-generic handlers; delegates of any other type in the list
        /// are skipped.
        /// </summary>
        public static void InvokeEvent(EventHandler? handler, object sender, EventArgs value)
        {
            if (handler is null)
            {
                return;
            }
            // Invoke each handler on its own task
            foreach (var del in handler.GetInvocationList())
            {
                if (del is EventHandler commandHandler)
                {
                    Task.Run(() => commandHandler(sender, value));

                }
            }
        }

        protected void InvokeOnNewVersion(EventArgs args)
        {
            InvokeEvent(OnNewVersion, this, args);
        }

		/// <summary>
		/// Picks the download name for this platform and architecture; UpdateStatus appends it to
		/// the version folder URL. The Windows console branch tests the bitness of the OS, not of
		/// the process, so a 32-bit process on 64-bit Windows gets the x64 console name. macOS
		/// always gets the x64 name. Any unmatched case, such as the Windows GUI on Arm64, throws
		/// NotSupportedException.
		/// </summary>
		public static string originalBinaryName(bool isGui)
		{
			var arch = RuntimeInformation.ProcessArchitecture;
			if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)){
				if (isGui){
					if (arch == Architecture.X64)
					{
						return "TorleLix_x64.exe";
					}
					if (arch == Architecture.X86)
					{
						return "TorleLix_x86.exe";
					}
				} else {
					if (Environment.Is64BitOperatingSystem)
					{
						return "TorleLix_Konsole_x64.exe";
					}
					if (arch == Architecture.X86)
					{
						return "TorleLix_Konsole_x86.exe";
					}
				}
			}
			if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux)){
				if (arch == Architecture.X64)
				{
					return "TorleLix_Konsole_Linux_x64";
				}
				if (arch == Architecture.Arm)
				{
					return "TorleLix_Konsole_Linux_ARM";

				}
				if (Architecture.Arm64 == arch)
				{
					return "TorleLix_Konsole_Linux_ARM64";
				}
			}
			if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX)){
				return "TorleLix_Konsole_OSX_x64";
			}
			throw new NotSupportedException("Running TorleLix on unsupported platform");
		}

		/// <summary>
		/// Strips a leading update prefix and its digits; for example, /opt/bot/update42.Bot.exe
		/// becomes Bot.exe. A name without the prefix comes back unchanged apart from losing its
		/// directory.
		/// </summary>
		public static string baseBinaryName(string path)
		{
			var name = Path.GetFileName(path);
			Regex r = new Regex(@"^update\d*\.");
			return r.Replace(name, "");
		}

		/// <summary>
		/// Runs a two-stage swap at startup. Running as update{n}.{name}, it checks n against the
		/// build version, copies itself over {name}, starts that and exits. Running as the base
		/// binary, it scans its directory for versioned copies of itself, deletes older ones, and
		/// starts the newest copy above its own version before exiting. If nothing newer is found,
		/// it returns and startup continues.
		/// </summary>
		public static void HandleUpdateOnStart()
		{
			// update ourselves
			var binaryPath = System.Environment.ProcessPath;
			var installDir = Path.GetDirectoryName(binaryPath);
			var ourVersion = BaseProgram.PatchVersion;
			// Without a process path there is no directory to scan, so startup continues
			// unchanged.
			if(string.IsNullOrEmpty(installDir) || string.IsNullOrEmpty(binaryPath))
			{
				return;
			}
			var filesInDir = Directory.GetFiles(installDir);
			var ourName = Path.GetFileName(binaryPath);
			if (string.IsNullOrEmpty(ourName))
			{
				return;
			}
			if (ourName.StartsWith("update"))
			{
				var updateVersion = VersionFromFileName(ourName);
				// Refusing a mismatched copy leaves the base binary untouched.
				if(updateVersion != ourVersion)
				{
					throw new Exception("Filename Version" + updateVersion + "does not match build version " + ourVersion);
				}
				var origBinary = Path.Combine(installDir, baseBinaryName(binaryPath));
				// Move our binary to the original binary
				File.Copy(binaryPath, origBinary, true);
				IniFile.Instance.Close();
				// On Unix the binary is passed as $0 to sh -c, so nohup runs it detached with its
				// output discarded and it outlives this process. On Windows it is started
				// directly.
				var processStartInfo = OperatingSystem.IsWindows()
					? new System.Diagnostics.ProcessStartInfo
					{
						FileName = origBinary,
						UseShellExecute = false,
						RedirectStandardOutput = true,
						CreateNoWindow = true,
					}
					: new System.Diagnostics.ProcessStartInfo
					{
						FileName = "/bin/sh",
						ArgumentList = { "-c", "nohup \"$0\" >/dev/null 2>&1 &", origBinary },
						UseShellExecute = false,
						CreateNoWindow = true,
					};
				using (var process = new System.Diagnostics.Process())
				{
					process.StartInfo = processStartInfo;
					process.Start();
					// Exiting right after the start lets the relaunched base binary find this
					// update file in its own scan and delete it.
					Environment.Exit(0);
				}
			}
			// we are running the the base binary, check if there's any updates
			var latest = ourVersion;
			string latestPath = "";
			foreach(var f in filesInDir)
			{
				try{
					// A file without the update prefix gives -1. A prefix followed by a
					// non-numeric part throws, and the empty catch below skips that file.
					var verInName = VersionFromFileName(Path.GetFileName(f));
					// Only copies of this same binary count; update42.Bot.exe, for example,
					// matches only when we run as Bot.exe.
					if(baseBinaryName(f) != ourName)
					{
						continue;
					}
					// Suppose our version is 41 and the files are update40 and update42: update40
					// is deleted and update42 is chosen. A copy lower than one already chosen is
					// deleted too, so the result depends on directory order.
					if (verInName > latest)
					{
						latest = verInName;
						latestPath = f;
					}else if(verInName != -1)
					{
						// clean up old files
						File.Delete(f);
						// On Unix, a copy whose version equals latest ends this process once it
						// has been deleted.
						if (verInName == latest && !OperatingSystem.IsWindows())
						{
							// we just updated.. this was a leftover
							Environment.Exit(0);
						}
					}
				} catch {}
			}
			// We've found a newer binary, swap
			if (latest > ourVersion)
			{
				IniFile.Instance.Close();
				var processStartInfo = OperatingSystem.IsWindows()
					? new System.Diagnostics.ProcessStartInfo
					{
						FileName = latestPath,
						UseShellExecute = false,
						RedirectStandardOutput = true,
						CreateNoWindow = true,
					}
					: new System.Diagnostics.ProcessStartInfo
					{
						FileName = "/bin/sh",
						ArgumentList = { "-c", "nohup \"$0\" >/dev/null 2>&1 &", latestPath },
						UseShellExecute = false,
						CreateNoWindow = true,
					};
				using (var process = new System.Diagnostics.Process())
				{
					process.StartInfo = processStartInfo;
					process.Start();
					// The new instance replaces our binary, so just quit
					if (!OperatingSystem.IsWindows())
					{
						Console.WriteLine($"Installing update 6.{latest}. Please manually restart the bot in ~30 seconds, or once the 'update{latest}.*' file disappears");
					}
					Environment.Exit(0);
				}
			}
		}

		/// <summary>
		/// Parses n from a name like update42.Bot.exe. The first dot-separated part must start with
		/// update, and splitting it on update must leave exactly two pieces. Any other name returns
		/// -1, while an empty or non-numeric remainder, as in update.Bot, makes int.Parse throw.
		/// </summary>
		private static int VersionFromFileName(string name)
		{
			var splitted = name.Split(".");
			if (splitted.Length < 2 || !splitted[0].StartsWith("update"))
			{
				return -1;
			}
			var verPart = splitted[0].Split("update");
			if (verPart.Length != 2)
			{
				return -1;
			}
			return int.Parse(verPart[1]);
		}

		/// <summary>
		/// Sends a HEAD request and blocks on the result. It returns the Last-Modified header as
		/// UTC, or null when disconnected, when the header is missing or unparsable, or when the
		/// request fails.
		/// </summary>
		public DateTime? getResourceUpdateTime(RemoteResource res)
		{
			if (!getAPIServerConnected)
			{
				return null;
			}
            try
            {
				string url= res.FetchUrl();
				using (var request = new HttpRequestMessage(HttpMethod.Head, url))
				using (var response = _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result)
				{
					if (response.Content.Headers.TryGetValues("Last-Modified", out var modifiedSince)
						&& DateTime.TryParse(modifiedSince.FirstOrDefault(), out var modified))
					{
						return modified.ToUniversalTime();
					}
					if (response.Content.Headers.TryGetValues("last-modified", out var modifiedSinceLower)
						&& DateTime.TryParse(modifiedSinceLower.FirstOrDefault(), out var modifiedLower))
					{
						return modifiedLower.ToUniversalTime();
					}
				}
            }
            catch (Exception err)
            {
                Log.GeneralLog.writeLog($"Couldn't head {res} infos..", LogWeight.UnderTrace, LogSource.Core, err);
                disableConnects(err.Message,res);
            }

			return null;
		}

		/// <summary>
		/// Null stands for any failure, including being disconnected, so callers must treat null as
		/// no remote data.
		/// </summary>
		public async Task<string?> GetRemoteResource(RemoteResource res)
		{
			if (!getAPIServerConnected)
			{
				return null;
			}
			try
			{
                return await _httpClient.GetStringAsync(res.FetchUrl());
            }
            catch (Exception err)
			{
                Log.GeneralLog.Warn($"Couldn't get {res} infos..", source: LogSource.Core, ex: err);
				disableConnects(err.Message, res);	
                return null;
            }
		}
		// Updates or sets a resource with the latest available remote version. If it can not get a newer resource, it
		// will default to the last local resource
		public async Task<T> updateResource<T>(RemoteResource resource, Func<string, T?> parseFunc)
		{
			// The path is relative, so the cache lives in a resources folder under the current
			// working directory.
			string localPath = Path.Join("resources", resource.FileName());
			DateTime? latestUpdate = getResourceUpdateTime(resource);
			FileInfo fileInfo = new FileInfo(localPath);
			DateTime? localTimestamp = fileInfo.Exists ? fileInfo.LastWriteTimeUtc : null;
			// we have no indication when the resource was updated last and the resource itself doesn't exist.  
			if (localTimestamp == null && latestUpdate == null)
			{
				return default(T);
			}
			// If the remote timestamp is unknown or the local copy is at least as new as the remote copy, try to use it
			if (latestUpdate == null || (localTimestamp != null && latestUpdate <= localTimestamp))
			{
				// Suppose the local file was written at 10:00 UTC. A remote Last-Modified of 09:00
				// keeps the local copy, while 11:00 skips this block and downloads. A null parse
				// result or an exception here also falls through to the download.
				try
				{
					string localResource = File.ReadAllText(localPath);
					var localValue = parseFunc(localResource);
					if(localValue != null)
					{
						return localValue;
					}
				}
				catch (Exception err)
				{
					Log.GeneralLog.writeLog($"Could not read or parse local {resource}", LogWeight.Error, LogSource.Dungeon, err);
				}
			}
			// Either the remote resource is newer, or the local one didn't work out. Try receiving
			// the remote resource
			string? remoteResourceRaw = await GetRemoteResource(resource);
			// parseFunc receives null when the download failed, so it must tolerate null input, as
			// ParseStatusResponse does.
			T? resourceValue = default(T);
			try
			{
				resourceValue = parseFunc(remoteResourceRaw);
			}
			catch (Exception err)
			{
				Console.WriteLine($"Could not parse remote resource: {err}");
			}
			if(resourceValue == null)
			{
				// fall back to the local copy, if there is one
				try
				{
					// The local copy is parsed again here even if it already failed above, and a
					// null result is returned as is.
					return fileInfo.Exists ? parseFunc(File.ReadAllText(localPath)) : default(T);
				}
				catch (Exception err)
				{
					Log.GeneralLog.writeLog($"Could not read or parse local {resource}", LogWeight.Error, LogSource.Core, err);
					return default(T);
				}
			}
			// The remote resource is valid, try writing it to disk. Regardless if we could save it, return it as we
			// know it exists at this point
			try
			{
				// Writing happens only after a non-null parse, so a broken download never replaces
				// a good cached file.
				File.WriteAllText(localPath, remoteResourceRaw);
			}
			catch (Exception err)
			{
				Log.GeneralLog.writeLog($"Could not write {resource}", LogWeight.Error, LogSource.Dungeon, err);
			}
			return resourceValue;
		}

		private StatusResponse? ParseStatusResponse(string raw)
		{
			// Null or empty input (a failed download included) and malformed JSON both yield null,
			// so updateResource falls back to the local copy.
			if (string.IsNullOrEmpty(raw))
			{
				return null;
			}
			try
			{
				return JsonSerializer.Deserialize(raw, SFSerializerContext.Default.StatusResponse);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Collects the version, OS, process bitness, HWID, and the exception's message and stack
		/// trace, then posts them to the report endpoint without awaiting. The response is
		/// discarded, and serialization errors are swallowed.
		/// </summary>
		public void reportError(LogEntry entry, params string[] additionalData)
        {
			var stackTrace = entry.Exception?.StackTrace ?? "";
			var version = BaseProgram.PatchVersion;
			var additional = String.Join(", ", additionalData);
			var operatingSystem = System.Environment.OSVersion.VersionString;
			var cpuArch = Environment.Is64BitProcess ? "x64" : "x86";
			var errorText = entry.Exception?.Message ?? "";
			try
			{
				var errorReport = JsonSerializer.Serialize(
					new ErrorReport{
						StackTrace= stackTrace,
						Version= version,
						AdditionalInfo=additional,
						OperatingSystem=operatingSystem,
						Arch = cpuArch,
						ErrorText = errorText,
						HWID = GlobalSettings.Settings.HWID,
					},
					SFSerializerContext.Default.ErrorReport);
				var content = new StringContent(errorReport, Encoding.UTF8, "application/json");
				_httpClient.PostAsync($"{API_URL}/report", content).ContinueWith(
					(responseTask) =>
					{
						// the response is ignored
					});
			}
			catch (Exception)
			{
				
			}
		}


		public async Task<bool> UpdateStatus(bool isGui)
		{
			// Going through updateResource lets a cached status.json stand in when the server is
			// unreachable.
			StatusResponse? statusResponse = await updateResource(RemoteResource.BotStatus, ParseStatusResponse);
			Log.GeneralLog.writeLog($"Updating Bot Status", LogWeight.UnderTrace, LogSource.Core);
            if (statusResponse == null)
            {
				return false;
            }
            // The notice shows only when the stored AppVersion differs from the server's value
            // after Math.Max. Because that value is stored below, each new AppVersion shows its
            // notice once.
            if (statusResponse.Notice != null && statusResponse.Notice != "" && GlobalSettings.Settings.AppVersion != Math.Max(statusResponse.AppVersion, 2700000000000L)){
				try{
				    BaseProgram.Instance.ShowMessage(statusResponse.Notice, "Message of Administrator", false);
				}catch (Exception){
					
				}
			}
			GlobalSettings.Settings.AppVersion = Math.Max(statusResponse.AppVersion, 2700000000000L);

			//Check for news.
			foreach (var kvp in statusResponse.News){
			    // Keys already held are ignored, so repeated calls raise the event only for new
			    // news.
			    if (!_textMessages.ContainsKey(kvp.Key)){
				    _textMessages.Add(kvp.Key, kvp.Value);
				    InvokeOnNewTextMessage(new GenericEventArgs<KeyValuePair<string, string>>{ Value = new KeyValuePair<string, string>(kvp.Key, kvp.Value) });
				}
			}
			// Update useragent
			if(statusResponse.UserAgent != null)
			{
				Settings.Default.LastUserAgent = statusResponse.UserAgent;
			}
			Settings.Default.Save();

			//A new version was already downloaded
			if (FoundNewVersion){
				return false;
			}

			try
			{
				// An unknown channel throws, and the catch below turns that into false.
				var channelVersion = (GlobalSettings.Settings.UpdateChannel) switch
				{
					UpdateChannel.Release => statusResponse.LatestVersionRelease,
					UpdateChannel.Beta => statusResponse.LatestVersionBeta,
					UpdateChannel.Alpha => statusResponse.LatestVersionAlpha,
					UpdateChannel.Nightly => statusResponse.LatestVersionNightly,
					_ => throw new ArgumentOutOfRangeException()
				};
            
				// Suppose the channel offers 42 and the build is 41: a Windows x64 GUI then
				// downloads {S3_URL}/version/42/TorleLix_x64.exe.
				if (channelVersion > BaseProgram.PatchVersion)
				{
					var origBinary = originalBinaryName(isGui);
					var url = $"{S3_URL}/version/{channelVersion}/{origBinary}";
					var download = await _httpClient.GetAsync(url);
					if (!download.IsSuccessStatusCode)
					{
						Log.GeneralLog.Warn($"Couldn't download update 6.{channelVersion}: {(int)download.StatusCode}", source: LogSource.Core);
						return false;
					}
					var newBinary = await download.Content.ReadAsByteArrayAsync();
					var binaryPath = System.Environment.ProcessPath;
					if (string.IsNullOrEmpty(binaryPath))
					{
						return false;
					}
					// The update file is named after the running binary, not the download name,
					// because HandleUpdateOnStart matches its base name against the process file
					// name; /opt/bot/bot, for example, gets /opt/bot/update42.bot.
					var baseName = baseBinaryName(binaryPath);
					// beside the binary, where HandleUpdateOnStart looks for it
					var updatePath = Path.Combine(Path.GetDirectoryName(binaryPath)!, $"update{channelVersion}.{baseName}");
					await File.WriteAllBytesAsync(updatePath, newBinary);
					// Execute bits for user, group and others are added so that
					// HandleUpdateOnStart can start the file.
					if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
					{
						var permissions = File.GetUnixFileMode(updatePath);
						File.SetUnixFileMode(updatePath, permissions
							| UnixFileMode.UserExecute
							| UnixFileMode.GroupExecute
							| UnixFileMode.OtherExecute);
					}
					// Set only once the file is on disk, so later calls skip the download.
					FoundNewVersion = true;
					return true;
				}

				return false;
			} catch (Exception)
			{
				// A failure anywhere in choosing, downloading or writing the update ends here with
				// false.
				disableConnects(null, RemoteResource.BotStatus);
				return false;
			}
		}

		protected void InvokeOnNewTextMessage(GenericEventArgs<KeyValuePair<string, string>> args)
		{
			BaseProgram.InvokeEvent(OnNewTextMessage, this, args);
		}

		public event EventHandler<GenericEventArgs<KeyValuePair<string, string>>> OnNewTextMessage;

		/// <summary>
		/// Downloads changelog.json synchronously as a list of string maps and keys the entries by
		/// Version. A missing key, a duplicate Version, or any failure in the ChangelogInfo
		/// constructor lands in the catch and yields an empty dictionary.
		/// </summary>
		public Dictionary<string, ChangelogInfo> getChangelogs(){
			if (!getAPIServerConnected){
				return new Dictionary<string, ChangelogInfo>();
			}
			try{
				var url = $"{S3_URL}/changelog.json";
				var changelogs = JsonSerializer.Deserialize(_httpClient.GetStringAsync(url).Result,SFSerializerContext.Default.ListDictionaryStringString)
                    ?? new List<Dictionary<string,string>>();
				return changelogs.ToDictionary(item => item["Version"], item => new ChangelogInfo(item));
            }
            catch (Exception){
				disableConnects();
                return new Dictionary<string, ChangelogInfo>();
            }
		}

		/// <summary>
		/// Posts the server, scrapbook and attribute cap as JSON and blocks on the reply. Any
		/// failure, including an unparsable or null reply, gives an empty list.
		/// </summary>
		public List<ScrapBookAdvice> getScrapbookAdvice(string server, string scrapbook, long maxAttrs)
		{
			if (!getAPIServerConnected)
			{
				return new List<ScrapBookAdvice>();
			}
			try
			{
				var url = $"{API_URL}/scrapbook_advice";
				var payload = JsonSerializer.Serialize(
					new ScrapBookAdviceArgs{
						Server = server,
						Scrapbook = scrapbook,
						MaxAttrs = maxAttrs
					},
				SFSerializerContext.Default.ScrapBookAdviceArgs);
				var content = new StringContent(payload, Encoding.UTF8, "application/json");
				var response = _httpClient.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
				return JsonSerializer.Deserialize(response, SFSerializerContext.Default.ListScrapBookAdvice)
					?? new List<ScrapBookAdvice>();
			} catch (Exception)
			{
				disableConnects();
				return new List<ScrapBookAdvice>();
			}
		}

		
		protected void disableConnects(string errorMessage = "", RemoteResource? resource = null)
        {
        }
        #endregion
    }

	/// <summary>
	/// Maps each remote resource to its cache file name and download URL. FileName throws for an
	/// unmapped resource, and every resource except SFConfig builds its URL from that name.
	/// </summary>
	public static class RemoteResourceExtensions{
		public static string FileName(this RemoteResource resource){
			return resource switch
			{
				RemoteResource.Dungeons => "dungeons.json",
				RemoteResource.Pets => "pets.json",
				RemoteResource.SFConfig => "servers.json",
				RemoteResource.BotStatus => "status.json",
				RemoteResource.GuildPortal => "guild_portal.json",
				_ => throw new ArgumentOutOfRangeException(nameof(resource))
			};
		}

		public static string FetchUrl(this RemoteResource resource){
			// The server list comes from its own configured URL; the other resources share the
			// update base URL, such as {S3_URL}/pets.json.
			if (resource == RemoteResource.SFConfig){
				return GlobalSettings.Settings.ServerListUrl;
			}
            return $"{TorleLixUpdater.S3_URL}/{resource.FileName()}";
        }
	}
}
