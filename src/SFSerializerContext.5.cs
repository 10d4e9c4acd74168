namespace TorleLix.Common {
    using System;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using global::TorleLix.SSO;
    using global::TorleLix.Updater;
    using global::TorleLix.Utilities;
    using System.Collections.Generic;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.13.2411")]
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
    internal partial class SFSerializerContext : JsonSerializerContext, IJsonTypeInfoResolver {
        /// <summary>
        /// Initializes metadata property objects.
        /// </summary>
        private static JsonPropertyInfo[] MailCredentialsPropInit(JsonSerializerOptions options) {
            JsonPropertyInfo[] jsonMetadataServicesProps = new JsonPropertyInfo[6];
            JsonPropertyInfoValues<bool> propInfo1 = new JsonPropertyInfoValues<bool>();
            propInfo1.IsProperty = true;
            propInfo1.IsPublic = true;
            propInfo1.IsVirtual = false;
            propInfo1.DeclaringType = typeof(MailCredentials);
            propInfo1.Converter = null;
            propInfo1.Getter = static (obj) => ((MailCredentials)obj).Blocked;
            propInfo1.Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<MailCredentials>(obj).Blocked = value;
            propInfo1.IgnoreCondition = null;
            propInfo1.HasJsonInclude = false;
            propInfo1.IsExtensionData = false;
            propInfo1.NumberHandling = null;
            propInfo1.PropertyName = "Blocked";
            propInfo1.JsonPropertyName = "blocked";
            propInfo1.AttributeProviderFactory = static () => typeof(MailCredentials).GetProperty("Blocked", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(bool), parameterTypes: global::System.Array.Empty<global::System.Type>(), modifiers: null);
            jsonMetadataServicesProps[0] = JsonMetadataServices.CreatePropertyInfo<bool>(options, propInfo1);
            // End of Blocked property initialization
            
            JsonPropertyInfoValues<string> propInfo2 = new JsonPropertyInfoValues<string>();
            propInfo2.IsProperty = true;
            propInfo2.IsPublic = true;
            propInfo2.IsVirtual = false;
            propInfo2.DeclaringType = typeof(MailCredentials);
            propInfo2.Converter = null;
            propInfo2.Getter = static (obj) => ((MailCredentials)obj).Host;
            propInfo2.Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<MailCredentials>(obj).Host = value;
            propInfo2.IgnoreCondition = null;
            propInfo2.HasJsonInclude = false;
            propInfo2.IsExtensionData = false;
            propInfo2.NumberHandling = null;
            propInfo2.PropertyName = "Host";
            propInfo2.JsonPropertyName = "host";
            propInfo2.AttributeProviderFactory = static () => typeof(MailCredentials).GetProperty("Host", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), parameterTypes: global::System.Array.Empty<global::System.Type>(), modifiers: null);
            jsonMetadataServicesProps[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInfo2);
            jsonMetadataServicesProps[1].IsGetNullable = false;
            jsonMetadataServicesProps[1].IsSetNullable = false;
            // End of Host property initialization
            
            JsonPropertyInfoValues<string> propInfo3 = new JsonPropertyInfoValues<string>();
            propInfo3.IsProperty = true;
            propInfo3.IsPublic = true;
            propInfo3.IsVirtual = false;
            propInfo3.DeclaringType = typeof(MailCredentials);
            propInfo3.Converter = null;
            propInfo3.Getter = static (obj) => ((MailCredentials)obj).Port;
            propInfo3.Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<MailCredentials>(obj).Port = value;
            propInfo3.IgnoreCondition = null;
            propInfo3.HasJsonInclude = false;
            propInfo3.IsExtensionData = false;
            propInfo3.NumberHandling = null;
            propInfo3.PropertyName = "Port";
            propInfo3.JsonPropertyName = "port";
            propInfo3.AttributeProviderFactory = static () => typeof(MailCredentials).GetProperty("Port", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), parameterTypes: global::System.Array.Empty<global::System.Type>(), modifiers: null);
            jsonMetadataServicesProps[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInfo3);
            jsonMetadataServicesProps[2].IsGetNullable = false;
            jsonMetadataServicesProps[2].IsSetNullable = false;
            // End of Port property initialization
            
            JsonPropertyInfoValues<string> propInfo4 = new JsonPropertyInfoValues<string>();
            propInfo4.IsProperty = true;
            propInfo4.IsPublic = true;
            propInfo4.IsVirtual = false;
            propInfo4.DeclaringType = typeof(MailCredentials);
            propInfo4.Converter = null;
            propInfo4.Getter = static (obj) => ((MailCredentials)obj).User;
            propInfo4.Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<MailCredentials>(obj).User = value;
            propInfo4.IgnoreCondition = null;
            propInfo4.HasJsonInclude = false;
            propInfo4.IsExtensionData = false;
            propInfo4.NumberHandling = null;
            propInfo4.PropertyName = "User";
            propInfo4.JsonPropertyName = "user";
            propInfo4.AttributeProviderFactory = static () => typeof(MailCredentials).GetProperty("User", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), parameterTypes: global::System.Array.Empty<global::System.Type>(), modifiers: null);
            jsonMetadataServicesProps[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInfo4);
            jsonMetadataServicesProps[3].IsGetNullable = false;
            jsonMetadataServicesProps[3].IsSetNullable = false;
            // End of User property initialization
            
            JsonPropertyInfoValues<string> propInfo5 = new JsonPropertyInfoValues<string>();
            propInfo5.IsProperty = true;
            propInfo5.IsPublic = true;
            propInfo5.IsVirtual = false;
            propInfo5.DeclaringType = typeof(MailCredentials);
            propInfo5.Converter = null;
            propInfo5.Getter = static (obj) => ((MailCredentials)obj).Password;
            propInfo5.Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<MailCredentials>(obj).Password = value;
            propInfo5.IgnoreCondition = null;
            propInfo5.HasJsonInclude = false;
            propInfo5.IsExtensionData = false;
            propInfo5.NumberHandling = null;
            propInfo5.PropertyName = "Password";
            propInfo5.JsonPropertyName = "password";
            propInfo5.AttributeProviderFactory = static () => typeof(MailCredentials).GetProperty("Password", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), parameterTypes: global::System.Array.Empty<global::System.Type>(), modifiers: null);
            jsonMetadataServicesProps[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInfo5);
            jsonMetadataServicesProps[4].IsGetNullable = false;
            jsonMetadataServicesProps[4].IsSetNullable = false;
            // End of Password property initialization
            
            JsonPropertyInfoValues<string> propInfo6 = new JsonPropertyInfoValues<string>();
            propInfo6.IsProperty = true;
            propInfo6.IsPublic = true;
            propInfo6.IsVirtual = false;
            propInfo6.DeclaringType = typeof(MailCredentials);
            propInfo6.Converter = null;
            propInfo6.Getter = static (obj) => ((MailCredentials)obj).UserTitle;
            propInfo6.Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<MailCredentials>(obj).UserTitle = value;
            propInfo6.IgnoreCondition = null;
            propInfo6.HasJsonInclude = false;
            propInfo6.IsExtensionData = false;
            propInfo6.NumberHandling = null;
            propInfo6.PropertyName = "UserTitle";
            propInfo6.JsonPropertyName = "usertitle";
            propInfo6.AttributeProviderFactory = static () => typeof(MailCredentials).GetProperty("UserTitle", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), parameterTypes: global::System.Array.Empty<global::System.Type>(), modifiers: null);
            jsonMetadataServicesProps[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, propInfo6);
            jsonMetadataServicesProps[5].IsGetNullable = false;
            jsonMetadataServicesProps[5].IsSetNullable = false;
            // End of UserTitle property initialization
            return jsonMetadataServicesProps;
        }
        /// <summary>
        /// Provides a serialization handler for 'TorleLix.Utilities.MailCredentials'.
        /// </summary>
        private void MailCredentialsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, MailCredentials value) {
            writer.WriteStartObject();
            writer.WriteBoolean(PropName_blocked, value.Blocked);
            writer.WriteString(PropName_host, value.Host);
            writer.WriteString(PropName_port, value.Port);
            writer.WriteString(PropName_user, value.User);
            writer.WriteString(PropName_password, value.Password);
            writer.WriteString(PropName_usertitle, value.UserTitle);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The serialization metadata for Dictionary{string, JsonArray}.
        /// </summary>
        public JsonTypeInfo<Dictionary<string, JsonArray>> DictionaryStringJsonArray {
            get => _DictionaryStringJsonArray ?? (_DictionaryStringJsonArray = (JsonTypeInfo<Dictionary<string, JsonArray>>)Options.GetTypeInfo(typeof(Dictionary<string, JsonArray>)));
        }
        
        private JsonTypeInfo<Dictionary<string, JsonArray>> Create_DictionaryStringJsonArray(JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out JsonTypeInfo<Dictionary<string, JsonArray>> jsonTypeInfo)) {
                JsonCollectionInfoValues<Dictionary<string, JsonArray>> collectionInfo = new JsonCollectionInfoValues<Dictionary<string, JsonArray>>();
                collectionInfo.ObjectCreator = static() => new Dictionary<string, JsonArray>();
                collectionInfo.SerializeHandler = this.DictionaryStringJsonArraySerializeHandler;

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, JsonArray>, string, JsonArray>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Provides a serialization handler for the type 'System.Collections.Generic.Dictionary`2[[System.String, System.Private.CoreLib, Version=10.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Text.Json.Nodes.JsonArray, System.Text.Json, Version=10.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51]]'.
        /// </summary>
        private void DictionaryStringJsonArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<string, JsonArray> value) {
            if (value is null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartObject();
                foreach (global::System.Collections.Generic.KeyValuePair<string, JsonArray?> entry in value)
                {
                    writer.WritePropertyName(entry.Key);
                    JsonSerializer.Serialize(writer, entry.Value, JsonArray);
                }

                writer.WriteEndObject();
            }
        }
        
        /// <summary>
        /// The serialization metadata for Dictionary{string, JsonObject}.
        /// </summary>
        public JsonTypeInfo<Dictionary<string, JsonObject>> DictionaryStringJsonObject {
            get => _DictionaryStringJsonObject ?? (_DictionaryStringJsonObject = (JsonTypeInfo<Dictionary<string, JsonObject>>)Options.GetTypeInfo(typeof(Dictionary<string, JsonObject>)));
        }
        
        private JsonTypeInfo<Dictionary<string, JsonObject>> Create_DictionaryStringJsonObject(JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out JsonTypeInfo<Dictionary<string, JsonObject>> jsonTypeInfo)) {
                JsonCollectionInfoValues<Dictionary<string, JsonObject>> collectionInfo = new JsonCollectionInfoValues<Dictionary<string, JsonObject>>();
                collectionInfo.ObjectCreator = static() => new Dictionary<string, JsonObject>();
                collectionInfo.SerializeHandler = this.DictionaryStringJsonObjectSerializeHandler;

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, JsonObject>, string, JsonObject>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Provides a serialization handler for the type 'System.Collections.Generic.Dictionary`2[[System.String, System.Private.CoreLib, Version=10.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Text.Json.Nodes.JsonObject, System.Text.Json, Version=10.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51]]'.
        /// </summary>
        private void DictionaryStringJsonObjectSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<string, JsonObject> value) {
            if (value is null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartObject();
                foreach (global::System.Collections.Generic.KeyValuePair<string, JsonObject?> entry in value)
                {
                    writer.WritePropertyName(entry.Key);
                    JsonSerializer.Serialize(writer, entry.Value, JsonObject);
                }

                writer.WriteEndObject();
            }
        }
        
        /// <summary>
        /// The serialization metadata for Dictionary{string, string}.
        /// </summary>
        public JsonTypeInfo<Dictionary<string, string>> DictionaryStringString {
            get => _DictionaryStringString ?? (_DictionaryStringString = (JsonTypeInfo<Dictionary<string, string>>)Options.GetTypeInfo(typeof(Dictionary<string, string>)));
        }
        
        private JsonTypeInfo<Dictionary<string, string>> Create_DictionaryStringString(JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out JsonTypeInfo<Dictionary<string, string>> jsonTypeInfo)) {
                JsonCollectionInfoValues<Dictionary<string, string>> collectionInfo = new JsonCollectionInfoValues<Dictionary<string, string>>();
                collectionInfo.ObjectCreator = static() => new Dictionary<string, string>();
                collectionInfo.SerializeHandler = this.DictionaryStringStringSerializeHandler;

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, string>, string, string>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Provides a serialization handler for the type 'System.Collections.Generic.Dictionary`2[[System.String, System.Private.CoreLib, Version=10.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.String, System.Private.CoreLib, Version=10.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]]'.
        /// </summary>
        private void DictionaryStringStringSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<string, string> value) {
            if (value is null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartObject();
                foreach (global::System.Collections.Generic.KeyValuePair<string, string?> entry in value)
                {
                    writer.WriteString(entry.Key, entry.Value);
                }

                writer.WriteEndObject();
            }
        }
        
        /// <summary>
        /// The serialization metadata for List{WebShopResponseArticle}.
        /// </summary>
        public JsonTypeInfo<List<WebShopResponseArticle>> ListWebShopResponseArticle {
            get => _ListWebShopResponseArticle ?? (_ListWebShopResponseArticle = (JsonTypeInfo<List<WebShopResponseArticle>>)Options.GetTypeInfo(typeof(List<WebShopResponseArticle>)));
        }
        
        private JsonTypeInfo<List<WebShopResponseArticle>> Create_ListWebShopResponseArticle(JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out JsonTypeInfo<List<WebShopResponseArticle>> jsonTypeInfo)) {
                JsonCollectionInfoValues<List<WebShopResponseArticle>> collectionInfo = new JsonCollectionInfoValues<List<WebShopResponseArticle>>();
                collectionInfo.ObjectCreator = static() => new List<WebShopResponseArticle>();
                collectionInfo.SerializeHandler = this.ListWebShopResponseArticleSerializeHandler;

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<WebShopResponseArticle>, WebShopResponseArticle>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Provides a serialization handler for the type 'System.Collections.Generic.List`1[[WebShopResponseArticle, Basisbibliothek, Version=6.19.0.0, Culture=neutral, PublicKeyToken=null]]'.
        /// </summary>
        private void ListWebShopResponseArticleSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<WebShopResponseArticle> value) {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                WebShopResponseArticleSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The serialization metadata for List{SfAccountLinkedCharacter}.
        /// </summary>
        public JsonTypeInfo<List<SfAccountLinkedCharacter>> ListSfAccountLinkedCharacter {
            get => _ListSfAccountLinkedCharacter ?? (_ListSfAccountLinkedCharacter = (JsonTypeInfo<List<SfAccountLinkedCharacter>>)Options.GetTypeInfo(typeof(List<SfAccountLinkedCharacter>)));
        }
        
        private JsonTypeInfo<List<SfAccountLinkedCharacter>> Create_ListSfAccountLinkedCharacter(JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out JsonTypeInfo<List<SfAccountLinkedCharacter>> jsonTypeInfo)) {
                JsonCollectionInfoValues<List<SfAccountLinkedCharacter>> collectionInfo = new JsonCollectionInfoValues<List<SfAccountLinkedCharacter>>();
                collectionInfo.ObjectCreator = static() => new List<SfAccountLinkedCharacter>();
                collectionInfo.SerializeHandler = this.ListSfAccountLinkedCharacterSerializeHandler;

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<SfAccountLinkedCharacter>, SfAccountLinkedCharacter>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Provides a serialization handler for the type 'System.Collections.Generic.List`1[[TorleLix.SSO.SfAccountLinkedCharacter, Basisbibliothek, Version=6.19.0.0, Culture=neutral, PublicKeyToken=null]]'.
        /// </summary>
        private void ListSfAccountLinkedCharacterSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<SfAccountLinkedCharacter> value) {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                SfAccountLinkedCharacterSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        
        /// <summary>
        /// The serialization metadata for List{ScrapBookAdvice}.
        /// </summary>
        public JsonTypeInfo<List<ScrapBookAdvice>> ListScrapBookAdvice {
            get => _ListScrapBookAdvice ?? (_ListScrapBookAdvice = (JsonTypeInfo<List<ScrapBookAdvice>>)Options.GetTypeInfo(typeof(List<ScrapBookAdvice>)));
        }
        
        private JsonTypeInfo<List<ScrapBookAdvice>> Create_ListScrapBookAdvice(JsonSerializerOptions options) {
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out JsonTypeInfo<List<ScrapBookAdvice>> jsonTypeInfo)) {
                JsonCollectionInfoValues<List<ScrapBookAdvice>> collectionInfo = new JsonCollectionInfoValues<List<ScrapBookAdvice>>();
                collectionInfo.ObjectCreator = static() => new List<ScrapBookAdvice>();
                collectionInfo.SerializeHandler = this.ListScrapBookAdviceSerializeHandler;

                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<ScrapBookAdvice>, ScrapBookAdvice>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Provides a serialization handler for the type 'System.Collections.Generic.List`1[[TorleLix.Updater.ScrapBookAdvice, Basisbibliothek, Version=6.19.0.0, Culture=neutral, PublicKeyToken=null]]'.
        /// </summary>
        private void ListScrapBookAdviceSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<ScrapBookAdvice> value) {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                ScrapBookAdviceSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        
        /// <summary>
        /// The serialization metadata for List{Dictionary{string, string}}.
        /// </summary>
        public JsonTypeInfo<List<Dictionary<string, string>>> ListDictionaryStringString {
            get => _ListDictionaryStringString ?? (_ListDictionaryStringString = (JsonTypeInfo<List<Dictionary<string, string>>>)Options.GetTypeInfo(typeof(List<Dictionary<string, string>>)));
        }
    }
}
