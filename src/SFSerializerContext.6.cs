using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using TorleLix.Updater;
using TorleLix.Utilities;


namespace TorleLix.Common;

[JsonSerializable(typeof(Dictionary<string, JsonObject>))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(List<Dictionary<string, string>>))]
[JsonSerializable(typeof(Dictionary<string, JsonArray>))]
[JsonSerializable(typeof(StatusResponse))]
[JsonSerializable(typeof(JsonArray))]
[JsonSerializable(typeof(ErrorReport))]
[JsonSerializable(typeof(MailCredentials))]
[JsonSerializable(typeof(TorleLix.SSO.SfAccountLoginResponse))]
[JsonSerializable(typeof(TorleLix.SSO.SfAccountClientCharactersResponse))]
[JsonSerializable(typeof(ScrapBookAdviceArgs))]
[JsonSerializable(typeof(List<ScrapBookAdvice>))]
[JsonSerializable(typeof(TorleLix.SSO.SfAccountCredentials))]
[JsonSerializable(typeof(WebShopRespone))]
internal partial class SFSerializerContext : JsonSerializerContext;
