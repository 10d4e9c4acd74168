/*
 * Claims a free web-shop article for an account by sending blocking HTTP GET requests through one
 * shared static client. ClaimFreeMushroom first binds the character to its game server with
 * setServer. It then reads the catalog for the article whose Sku is FREE, checks it out and
 * schedules the next attempt from the reported cooldown. Two timers gate attempts: one per
 * account, and one process-wide timer shared by all instances under a lock. Any non-200 response
 * throws out of the request helper and out of ClaimFreeMushroom.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TorleLix.Common;

public class WebShopTasker : Tasker
{
    /// <summary>
    /// Shared by all instances and built once in the static constructor.
    /// </summary>
    private static readonly HttpClient httpClient;

    private static readonly Lock collectSync = new();
    /// <summary>
    /// Process-wide earliest time at which any account may claim, initialised from the configured
    /// minimum and maximum wait.
    /// </summary>
    private static DateTime NextMushroomCollectGlobal = DateTime.Now.AddMinutesRandom(GlobalSettings.Settings.CollectFreeMushroomMinWait, GlobalSettings.Settings.CollectFreeMushroomMaxWait);
    private readonly Account acc;
    /// <summary>
    /// Per-account earliest claim time; it starts as DateTime.MinValue, so the first call is not
    /// held back by it.
    /// </summary>
    private DateTime NextMushroomCollect;

    public WebShopTasker(Account acc) : base(acc, LogSource.Account)
    {
        this.acc = acc;
    }

    static WebShopTasker()
    {
        var handler = new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.All,
            MaxConnectionsPerServer = int.MaxValue
        };

        httpClient = new HttpClient(handler);
        Extensions.SetProxy(handler);
    }

    public void ClaimFreeMushroom()
    {
        if(!Settings.CollectFreeMushroom) return;
        var charId = acc.SfHomeId;
        if (charId is null)
            return; // Not possible without the SfHomeId

        var now = DateTime.Now;
        if(NextMushroomCollect > now) return;
 
        // The check and the set happen under the same lock, so two accounts cannot both pass the
        // global gate at once.
        using (collectSync.EnterScope())
        {
            if (NextMushroomCollectGlobal > now)
                return;
            
            // Blocks other accounts for an hour while this claim runs. If a request throws or
            // setServer answers unexpectedly, the reset at the end is never reached, and this hour
            // stays in force.
            NextMushroomCollectGlobal = now.AddMinutes(60); // Set global limit just in case, but delete it later
        }
        
        // Set before any request, so even a claim that fails or finds nothing waits this interval
        // before this account tries again.
        NextMushroomCollect = now.AddHoursRandom(2, 6);
        
        // The encoded id is reused both in the setServer query and as the cookie value for later
        // requests.
        charId = WebUtility.UrlEncode(charId);
        var url = acc.Server.Url.Trim().Replace("https://", "", StringComparison.OrdinalIgnoreCase)
            .Replace("http://", "", StringComparison.OrdinalIgnoreCase)
            .TrimEnd('/');

        var result = SendWebShopRequest("setServer?server=" + url + "&characterid=" + charId);

        // setServer is expected to answer with an empty JSON array; any other body aborts the
        // claim.
        if(result.Trim() != "[]")
        {
            Warn("Received an unexpected webshop response: " + result);
            return;
        }
        
        var freeArticle = FetchFreeArticle(charId);
        if (freeArticle is not null)
        {
            if(freeArticle.ValidAgainInSeconds is {} validAfterSec)
            {
                // Example: a cooldown of 3600 seconds schedules the next try between 3630 and 3900
                // seconds from now.
                NextMushroomCollect = now.AddSecondsRandom(validAfterSec + 30, validAfterSec + 300);
            }
            else
            {
                // The checkout body is not inspected; success is logged whenever the status is
                // 200.
                SendWebShopRequest($"checkout?identifier={freeArticle.Identifier}&countrycode=en&affiliatecode=", charId);
                
                Info("Collected the free mushroom from the WebShop");

                // The catalog is reread to learn the new cooldown; if none is reported, the
                // interval set before the requests stays.
                if (FetchFreeArticle(charId)?.ValidAgainInSeconds is { } validAfterSecNew)
                {
                    NextMushroomCollect = now.AddSecondsRandom(validAfterSecNew + 30, validAfterSecNew + 300);

                }
            }
        }
        
        using (collectSync.EnterScope())
        {
            // Replaces the one-hour hold with the configured wait, whether or not a free article
            // was found.
            NextMushroomCollectGlobal = now.AddMinutesRandom(GlobalSettings.Settings.CollectFreeMushroomMinWait, GlobalSettings.Settings.CollectFreeMushroomMaxWait);
        }
    }
    
    /// <summary>
    /// Returns null when the body deserialises to null, success is not true, the catalog is absent
    /// or no article has Sku FREE; malformed JSON throws from the deserializer.
    /// </summary>
    private static WebShopResponseArticle? FetchFreeArticle(string charId)
    {
        var result = SendWebShopRequest("catalog", charId);
        var resultData = JsonSerializer.Deserialize(result, SFSerializerContext.Default.WebShopRespone);
        if (resultData?.Success is not true) return null;
        
        return resultData.Catalog?.Articles.FirstOrDefault(article => article.Sku == "FREE");
    }

    /// <summary>
    /// Send a request to the webshop. This will return the UTF-8 decoded response on success
    /// </summary>
    /// <param name="endpoint">the endpoint. E.g. setServer, catalog, checkout</param>
    /// <param name="charIdForCookie">The charId to use to identify the character (we can't send the characterId in the GET request and thus not our accountIdent)</param>
    /// <returns>The response's contents</returns>
    /// <exception cref="Exception">If the request fails</exception>
    private static string SendWebShopRequest(string endpoint, string? charIdForCookie = null)
    {
        var request = new HttpRequestMessage
        {
            Method = HttpMethod.Get
        };
        // The endpoint name is appended directly, so WebShopUrl must already end where the
        // endpoint begins.
        request.RequestUri = new Uri(GlobalSettings.Settings.WebShopUrl + endpoint);

        request.Headers.Add("Accept-Language", "en-GB,en-US;q=0.9,en;q=0.8");
        request.Headers.Add("Referer", request.RequestUri.Authority);
        // An empty UserAgent setting means no User-Agent header is sent.
        if (GlobalSettings.Settings.UserAgent != "")
            request.Headers.Add("User-Agent", GlobalSettings.Settings.UserAgent);

        if (charIdForCookie is not null)
        {
            request.Headers.Add("Cookie", "characterid="+charIdForCookie);
        }
        
        // Blocks the calling thread until the response arrives; the content read below blocks in
        // the same way.
        var responseMessage = httpClient.SendAsync(request).GetAwaiter().GetResult();
        if (responseMessage.StatusCode != HttpStatusCode.OK)
            throw new Exception("Could not send request to the webshop");
        
        return responseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();
    }
}

/// <summary>
/// Shape of the catalog response, read through the source-generated SFSerializerContext.
/// </summary>
public class WebShopRespone
{
    [JsonPropertyName("success")] public bool Success { get; set; }

    [JsonPropertyName("catalog")] public WebShopResponeCatalog? Catalog { get; set; }
}

public class WebShopResponeCatalog
{
    /// <summary>
    /// Because the property is required, a catalog object without articles fails deserialisation.
    /// </summary>
    [JsonPropertyName("articles")] public required List<WebShopResponseArticle> Articles { get; set; }
}

public class WebShopResponseArticle
{
    /// <summary>
    /// The internal name of the article. E.g. "FREE"
    /// </summary>
    [JsonPropertyName("identifier")] public required string Identifier { get; set; }

    /// <summary>
    /// Whatever that means. E.g. "FREE"
    /// </summary>
    [JsonPropertyName("sku")]
    public required string Sku { get; set; }
    
    /// <summary>
    /// Null if usable. Otherwise the time in seconds until it can be used again
    /// </summary>
    [JsonPropertyName("validAgainInSeconds")]
    public int? ValidAgainInSeconds { get; set; }
}
