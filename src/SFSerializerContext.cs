using System.Collections.Generic;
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
[JsonSerializable(typeof(TorleLix.ServerCommunication.SSO.SFAccountLoginResponse))]
[JsonSerializable(typeof(TorleLix.ServerCommunication.SSO.SFAccountClientCharactersResponse))]
[JsonSerializable(typeof(TorleLix.Updater.ScrapBookAdviceArgs))]
[JsonSerializable(typeof(List<TorleLix.Updater.ScrapBookAdvice>))]
[JsonSerializable(typeof(TorleLix.ServerCommunication.SSO.SFAccountCredentials))]
[JsonSerializable(typeof(WebShopRespone))]
internal partial class SFSerializerContext : JsonSerializerContext;
