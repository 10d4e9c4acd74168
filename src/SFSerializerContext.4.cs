using System.Text.Json.Serialization;
using TorleLix.Updater;
using TorleLix.Utilities;
using TorleLix.Bot;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using TorleLix.SSO;

namespace TorleLix.Common
{
    [JsonSerializable(typeof(Dictionary<string, JsonObject>))]
    [JsonSerializable(typeof(Dictionary<string, string>))]
    [JsonSerializable(typeof(List<Dictionary<string, string>>))]
    [JsonSerializable(typeof(Dictionary<string, JsonArray>))]
    [JsonSerializable(typeof(StatusResponse))]
    [JsonSerializable(typeof(JsonArray))]
    [JsonSerializable(typeof(ErrorReport))]
    [JsonSerializable(typeof(MailCredentials))]
    [JsonSerializable(typeof(SfAccountLoginResponse))]
    [JsonSerializable(typeof(SfAccountClientCharactersResponse))]
    [JsonSerializable(typeof(ScrapBookAdviceArgs))]
    [JsonSerializable(typeof(List<ScrapBookAdvice>))]
    [JsonSerializable(typeof(SfAccountCredentials))]
    [JsonSerializable(typeof(WebShopRespone))]
    internal partial class SFSerializerContext : JsonSerializerContext;
}
