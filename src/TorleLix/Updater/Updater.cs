/*
 * Sends error reports and gameplay advice to remote HTTP services and reads a status document
 * back. Status is built from an instance name and an HttpClient. Each instance method sends one
 * request through that client, while the static ReportException makes its own client so it can
 * also be called from the other methods' catch blocks. The instance methods wrap their work in
 * try/catch and signal failure through the return value (null, false or an error string) after
 * logging or reporting it. Every request sends Const.UserAgent as its User-Agent header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Serilog;
using Serilog.Events;
using TorleLix.Common;
using TorleLix.SSO;
using TorleLix.Utilities;

namespace TorleLix.Updater
{
    /// <summary>
    /// Payload posted to /report. Data is typed object so callers can attach an anonymous object or
    /// a plain string, and Version defaults to Const.VERSION so callers never set it.
    /// </summary>
    public class ErrorReport()
    {
        public string Stacktrace;
        public object Data;
        public long Version = Const.VERSION;
        public string? InstanceName;
        public string? User;
    }

    /// <summary>
    /// instanceName only tags log entries and error reports. The client is shared by every instance
    /// method and is never disposed here.
    /// </summary>
    public class Status(string instanceName, HttpClient client)
    {
        /// <summary>
        /// Builds a report from the exception's full ToString text and posts it. Exceptions from
        /// building or sending it are caught and logged here, so callers can await it inside their
        /// own catch blocks. The reply's status is not checked, so a non-success answer goes
        /// unlogged.
        /// </summary>
        public static async Task ReportException(Exception e, object data, string? instanceName = null, string? user = null)
        {
            var report = new ErrorReport()
            {
                Stacktrace = e.ToString(),
                Data = data,
                InstanceName = instanceName,
                User = user
            };

            try
            {
                // A fresh client, disposed when the method returns, keeps reporting independent of
                // any Status instance's client.
                using var client = new HttpClient();

                client.DefaultRequestHeaders.Add("User-Agent", Const.UserAgent);

                try
                {
                    // ErrorReport holds fields, which the serializer skips unless told to include them.
                    var json = JsonSerializer.Serialize(report, new JsonSerializerOptions { IncludeFields = true });
                    await client.PostAsync($"{Const.DefaultAPIServer}/report", new StringContent(json, Encoding.UTF8, Const.RequestContentType));
                }
                catch (HttpRequestException r)
                {
                    LoggerProxy.Publish(LogEventLevel.Error, "[{instance_name}] Failed to contact TorleLix server to report error! code = {code}",
                        ["Whiski#Update", instanceName, r.StatusCode]);

                    LoggerProxy.Publish(LogEventLevel.Debug, r.ToString());
                }
            }
            catch (Exception ex)
            {
                LoggerProxy.Publish(LogEventLevel.Warning, "[{instance_name}] Unable to send error report! raised = {type}",
                    ["Whiskli#Report", instanceName, ex.GetType()]);
                
                LoggerProxy.Publish(LogEventLevel.Debug, ex.ToString());
            }
        }
        
        /// <summary>
        /// On success it returns (status, null). On failure it returns null with an error text, so
        /// callers check the second item instead of catching.
        /// </summary>
        public async Task<(StatusResponse?, string?)> GetAsync()
        {
            var context = new SFSerializerContext();
            try
            {
                using HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get,
                    $"{Const.StatusServer}/status");

                req.Headers.Add("User-Agent", Const.UserAgent);

                using HttpResponseMessage resp = await client.SendAsync(req);

                if (!resp.IsSuccessStatusCode)
                {
                    // For example, a 503 reply with reason "Service Unavailable" gives "503 :
                    // Service Unavailable".
                    return (null, (int)resp.StatusCode + " : " + resp.ReasonPhrase);
                }
                
                Stream respStream = await resp.Content.ReadAsStreamAsync();
                // Deserializes through the source-generated StatusResponse metadata on
                // SFSerializerContext rather than reflection.
                StatusResponse sr = (await JsonSerializer.DeserializeAsync(respStream, context.StatusResponse))!;

                return (sr, null);

            }
            catch (Exception e)
            {
                // Every failure, including a malformed body that makes deserialization throw, is
                // reported with only the instance name as data.
                await ReportException(e, new { InstanceName = instanceName });
                if (e is HttpRequestException r)
                {
                    // StatusCode is nullable. When no response arrived it is null, and the text
                    // becomes " : " followed by the message.
                    return (null, r.StatusCode + " : " + r.Message);
                }
            
                return (null, e.Message);
            }
        }

        /// <summary>
        /// Posts server, scrapbook and openattrs (as MaxAttrs) to /advice. The pid travels only in
        /// the PID header, not in the body. The result is true only for a success status code.
        /// </summary>
        public async Task<bool> ScrapbookAdviceAsync(string server, string pid, string scrapbook, long openattrs)
        {
            var context = TorleLix.Common.MelvaTo.Wshoppingenjoyersochcake;
            try
            {
                var obj = new ScrapBookAdviceArgs()
                {
                    Server = server,
                    Scrapbook = scrapbook,
                    MaxAttrs = openattrs
                };

                using var req = new HttpRequestMessage(HttpMethod.Post, $"{Const.DefaultAPIServer}/advice")
                {
                    Content = new StringContent(JsonSerializer.Serialize(obj, context.ScrapBookAdviceArgs), Encoding.UTF8, Const.RequestContentType),
                    Headers = 
                    {
                        { "User-Agent", Const.UserAgent },
                        { "PID", pid }
                    } 
                };
                using var resp = await client.SendAsync(req);

                return resp.IsSuccessStatusCode;
            }
            catch (Exception e) when(e is HttpRequestException r)
            {
                await ReportException(e, new { server, scrapbook, openattrs }, instanceName);
                
                LoggerProxy.Publish(LogEventLevel.Error, "[{instance_name}] Failed to contact TorleLix server to send scrapbook advice! code = {code}",
                    ["Whiskey#Advice", instanceName, r.StatusCode]);
                LoggerProxy.Publish(LogEventLevel.Debug, e.ToString());

                return false;
            }
            catch (Exception e)
            {
                await ReportException(e, new { server, scrapbook, openattrs }, instanceName);

                LoggerProxy.Publish(LogEventLevel.Error, "[{instance_name}] Failed to send scrapbook advice! raised = {type} ex_msg = {ex_msg}",
                    ["Whiskey#Advice", instanceName, e.GetType(), e.Message]);
                LoggerProxy.Publish(LogEventLevel.Debug, e.ToString());

                return false;
            }
        }

        /// <summary>
        /// Returns the server's answer as a list of string-to-string maps, or null on a non-success
        /// status or any exception.
        /// </summary>
        public async Task<List<Dictionary<string, string>>?> MarketAdviceAsync(string server, string pid, string json)
        {
            try
            {
                // Parsing first means a malformed json string throws JsonException before any
                // request is made. That exception is caught below and gives null.
                JsonElement elem = JsonDocument.Parse(json).RootElement;

                using var req = new HttpRequestMessage(HttpMethod.Post, $"{Const.DefaultAPIServer}/advice/market")
                {
                    Content = new StringContent(JsonSerializer.Serialize(elem), Encoding.UTF8, Const.RequestContentType),
                    Headers = 
                    {
                        { "User-Agent", Const.UserAgent },
                        { "PID", pid }
                    } 
                };

                using var resp = await client.SendAsync(req);

                if (!resp.IsSuccessStatusCode)
                {
                    return null;
                }
                
                var respStream = await resp.Content.ReadAsStreamAsync();
			    // Every value must be a JSON string for Dictionary<string, string>. A numeric
			    // value throws JsonException here, which also ends in null.
			    var resparr = await JsonSerializer.DeserializeAsync<List<Dictionary<string, string>>>(respStream);
                
                return resparr;
            }
            catch (Exception e)
            {
                // The raw json text itself is sent as the report's Data.
                await ReportException(e, json, instanceName);

                LoggerProxy.Publish(LogEventLevel.Error, "[{instance_name}] Failed to send item advice! raised = {type} ex_msg = {ex_msg}",
                    ["Whiskey#Advice", instanceName, e.GetType(), e.Message]);
                LoggerProxy.Publish(LogEventLevel.Debug, e.ToString());

                return null;
            }
        }

        /// <summary>
        /// Sends the game server as a Game-Server header and the query as the body {"query": ...}.
        /// The result is true only for a success status code.
        /// </summary>
        public async Task<bool> PlayerLookupAdviceAsync(string server, string query)
        {
            try
            {
                using HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post,
                    $"{Const.DefaultAPIServer}/advice/player");

                req.Headers.Add("User-Agent", Const.UserAgent);
                req.Headers.Add("Game-Server", server);
                // Unlike the other advice calls, the PID comes from MelvaTo.PID rather than a
                // parameter.
                req.Headers.Add("PID", TorleLix.Common.MelvaTo.PID);

                JsonObject cnt = new JsonObject
                {
                    { "query", query }
                };

                // JsonObject escapes the query, so quotes or backslashes in it still give valid
                // JSON.
                req.Content = new StringContent(cnt.ToJsonString(), Encoding.UTF8, Const.RequestContentType);

                using HttpResponseMessage resp = await client.SendAsync(req);

                return resp.IsSuccessStatusCode;

            }
            catch (HttpRequestException e)
            {
                LoggerProxy.Publish(LogEventLevel.Error, "[{instance_name}] Failed to send player lookup advice! code = {code}",
                    ["Whiskey#Advice", instanceName, e.StatusCode]);
                LoggerProxy.Publish(LogEventLevel.Debug, e.ToString());

                // On an HTTP failure the query is also written to scrapbook_dump.txt in the
                // working directory. File.Create truncates any earlier dump, so only the latest
                // failed query remains.
                using var stream = File.Create("scrapbook_dump.txt");
                using var writer = new StreamWriter(stream);

                await ReportException(e, new { server, query }, instanceName);
                // The writer is disposed when the method returns, which flushes the text to the
                // file.
                await writer.WriteAsync(query);

                return false;
            }
            catch (Exception e)
            {
                LoggerProxy.Publish(LogEventLevel.Error, "[{instance_name}] Failed to send player lookup advice! raised = {type} ex_msg = {ex_msg}",
                    ["Whiskey#Advice", instanceName, e.GetType(), e.Message]);
                LoggerProxy.Publish(LogEventLevel.Debug, e.ToString());
                
                // Here Data is the bare query string, unlike the anonymous object used by the
                // HTTP-failure handler above.
                await ReportException(e, query, instanceName);
                
                return false;
            }
        }
    }
}
