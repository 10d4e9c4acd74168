using TorleLix.SSO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using TorleLix.Updater;
using TorleLix.Utilities;

namespace TorleLix.Common
{
    internal partial class SFSerializerContext : JsonSerializerContext
    {
        /// <summary>
        /// Constructor parameter metadata for SfAccountCredentials. Position must match the order
        /// of the constructor's parameters, because the deserializer passes the arguments by
        /// position. Each Name is matched against the JSON property names, so renaming a JSON
        /// property without renaming its parameter leaves that argument unbound.
        /// </summary>
        private static JsonParameterInfoValues[] SfAccountCredentialsCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // With HasDefaultValue false and no default supplied, a missing "username" or
                // "password" property leaves that argument at null, unless the options require
                // constructor parameters, in which case deserialization throws.
                Name = "username",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "password",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            }
        };
        public JsonTypeInfo<SfAccountData> SfAccountData
        {
            // Options.GetTypeInfo resolves through this context and ends in Create_SfAccountData.
            // The cast holds because a request for typeof(T) yields a JsonTypeInfo<T>. If two
            // threads race on ??=, both build metadata for the same options and either result
            // works.
            get => _SfAccountData ??= (JsonTypeInfo<SfAccountData>)Options.GetTypeInfo(typeof(SfAccountData));
        }

        private JsonTypeInfo<SfAccountData> Create_SfAccountData(JsonSerializerOptions options)
        {
            // A converter registered on the options for this type at run time takes precedence,
            // and all generated metadata below is skipped. OriginatingResolver is still set
            // afterwards, so the result is tied to this context either way.
            if (!TryGetTypeInfoForRuntimeCustomConverter<SfAccountData>(options, out JsonTypeInfo<SfAccountData> jsonTypeInfo))
            {
                JsonObjectInfoValues<SfAccountData> objectInfo = new JsonObjectInfoValues<SfAccountData>
                {
                    ObjectCreator = static () => new SfAccountData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SfAccountDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(SfAccountData).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, System.Type.EmptyTypes),
                            SerializeHandler = SfAccountDataSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<SfAccountData>(options, objectInfo);
                // Null means the number handling on the options applies, rather than a type-level
                // override.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] SfAccountDataPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of entries filled below. An unfilled slot
            // would be null when the type info is configured.
            var properties = new JsonPropertyInfo[3];

            var info0 = new JsonPropertyInfoValues<SfAccountSessionToken>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountData),
                Converter = null,
                Getter = static (obj) => ((SfAccountData)obj).Token,
                Setter = static (obj, value) => ((SfAccountData)obj).Token = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Token",
                JsonPropertyName = "token",
                AttributeProviderFactory = static () => typeof(SfAccountData).GetProperty("Token", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(TorleLix.SSO.SfAccountSessionToken), System.Type.EmptyTypes, null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<SfAccountSessionToken>(options, info0);
            // These flags are only enforced when the options respect nullable annotations. Then a
            // JSON null read into Token, or a null Token being written, throws instead of passing
            // silently.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<SfAccountAuth>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountData),
                Converter = null,
                Getter = static (obj) => ((SfAccountData)obj).Account,
                Setter = static (obj, value) => ((SfAccountData)obj).Account = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Account",
                JsonPropertyName = "account",
                AttributeProviderFactory = static () => typeof(SfAccountData).GetProperty("Account", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(TorleLix.SSO.SfAccountAuth), System.Type.EmptyTypes, null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<SfAccountAuth>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // Sso is declared as List<object>, so on reading each element becomes a JsonElement by
            // default, or a JsonNode if the options ask for that. It is never a typed record.
            var info2 = new JsonPropertyInfoValues<List<object>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountData),
                Converter = null,
                Getter = static (obj) => ((SfAccountData)obj).Sso,
                Setter = static (obj, value) => ((SfAccountData)obj).Sso = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sso",
                JsonPropertyName = "sso",
                AttributeProviderFactory = static () => typeof(SfAccountData).GetProperty("Sso", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(List<object>), System.Type.EmptyTypes, null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<List<object>>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }
        /// <summary>
        /// Output order is token, account, sso, whatever order the properties are declared in. A
        /// null SfAccountData is written as a JSON null rather than an empty object.
        /// </summary>
        private void SfAccountDataSerializeHandler(Utf8JsonWriter writer, SfAccountData? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The PropName_ fields hold pre-encoded names, so nothing is escaped per call. They
            // must spell the same names as JsonPropertyName in SfAccountDataPropInit.
            writer.WritePropertyName(PropName_token);
            SfAccountSessionTokenSerializeHandler(writer, value.Token);
            writer.WritePropertyName(PropName_account);
            SfAccountAuthSerializeHandler(writer, value.Account);
            writer.WritePropertyName(PropName_sso);
            // Sso goes through the general serializer with the ListObject metadata, because object
            // elements need their run-time type looked up one by one.
            JsonSerializer.Serialize(writer, value.Sso, ListObject);

            writer.WriteEndObject();
        }

        public JsonTypeInfo<SfAccountLinkedCharacter> SfAccountLinkedCharacter
        {
            get => _SfAccountLinkedCharacter ??= (JsonTypeInfo<SfAccountLinkedCharacter>)Options.GetTypeInfo(typeof(SfAccountLinkedCharacter));
        }

        private JsonTypeInfo<SfAccountLinkedCharacter> Create_SfAccountLinkedCharacter(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<SfAccountLinkedCharacter>(options, out JsonTypeInfo<SfAccountLinkedCharacter> jsonTypeInfo))
            {
                JsonObjectInfoValues<SfAccountLinkedCharacter> objectInfo = new JsonObjectInfoValues<SfAccountLinkedCharacter>
                {
                    ObjectCreator = static () => new SfAccountLinkedCharacter(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SfAccountLinkedCharacterPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(SfAccountLinkedCharacter).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, System.Type.EmptyTypes),
                            SerializeHandler = SfAccountLinkedCharacterSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<SfAccountLinkedCharacter>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] SfAccountLinkedCharacterPropInit(JsonSerializerOptions options)
        {
            // Five properties, which must match the five WriteX calls in
            // SfAccountLinkedCharacterSerializeHandler.
            var properties = new JsonPropertyInfo[5];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountLinkedCharacter),
                Converter = null,
                Getter = static (obj) => ((SfAccountLinkedCharacter)obj).Id,
                Setter = static (obj, value) => ((SfAccountLinkedCharacter)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(SfAccountLinkedCharacter).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Type.EmptyTypes, null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountLinkedCharacter),
                Converter = null,
                Getter = static (obj) => ((SfAccountLinkedCharacter)obj).Name,
                Setter = static (obj, value) => ((SfAccountLinkedCharacter)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(SfAccountLinkedCharacter).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Type.EmptyTypes, null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountLinkedCharacter),
                Converter = null,
                Getter = static (obj) => ((SfAccountLinkedCharacter)obj).ServerId,
                Setter = static (obj, value) => ((SfAccountLinkedCharacter)obj).ServerId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ServerId",
                JsonPropertyName = "server_id",
                AttributeProviderFactory = static () => typeof(SfAccountLinkedCharacter).GetProperty("ServerId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), System.Type.EmptyTypes, null)
            };
            // Value-type properties take no nullability flags, since an int can never be null. A
            // JSON null for server_id fails on reading.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<int>(options, info2);

            var info3 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountLinkedCharacter),
                Converter = null,
                Getter = static (obj) => ((SfAccountLinkedCharacter)obj).Order,
                Setter = static (obj, value) => ((SfAccountLinkedCharacter)obj).Order = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Order",
                JsonPropertyName = "order",
                AttributeProviderFactory = static () => typeof(SfAccountLinkedCharacter).GetProperty("Order", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), System.Type.EmptyTypes, null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

            var info4 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountLinkedCharacter),
                Converter = null,
                Getter = static (obj) => ((SfAccountLinkedCharacter)obj).ConnectedSince,
                Setter = static (obj, value) => ((SfAccountLinkedCharacter)obj).ConnectedSince = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ConnectedSince",
                JsonPropertyName = "connected_since",
                AttributeProviderFactory = static () => typeof(SfAccountLinkedCharacter).GetProperty("ConnectedSince", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), System.Type.EmptyTypes, null)
            };
            // ConnectedSince is an int, so the largest value it can hold is 2,147,483,647. A
            // larger JSON number fails to read instead of being truncated.
            properties[4] = JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

            return properties;
        }
        private void SfAccountLinkedCharacterSerializeHandler(Utf8JsonWriter writer, SfAccountLinkedCharacter? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // When Id or Name is null, WriteString writes a JSON null for that property. The
            // property is never omitted.
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            // The three ints are always written as plain JSON numbers. For example, ServerId 12
            // becomes "server_id":12, never a quoted string.
            writer.WriteNumber(PropName_server_id, value.ServerId);
            writer.WriteNumber(PropName_order, value.Order);
            writer.WriteNumber(PropName_connected_since, value.ConnectedSince);

            writer.WriteEndObject();
        }

        public JsonTypeInfo<SfAccountLinkedCharacterData> SfAccountLinkedCharacterData
        {
            get => _SfAccountLinkedCharacterData ??= (JsonTypeInfo<SfAccountLinkedCharacterData>)Options.GetTypeInfo(typeof(SfAccountLinkedCharacterData));
        }

        private JsonTypeInfo<SfAccountLinkedCharacterData> Create_SfAccountLinkedCharacterData(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<SfAccountLinkedCharacterData>(options, out JsonTypeInfo<SfAccountLinkedCharacterData> jsonTypeInfo))
            {
                JsonObjectInfoValues<SfAccountLinkedCharacterData> objectInfo = new JsonObjectInfoValues<SfAccountLinkedCharacterData>
                {
                    ObjectCreator = static () => new SfAccountLinkedCharacterData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SfAccountLinkedCharacterDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(SfAccountLinkedCharacterData).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, System.Type.EmptyTypes),
                            SerializeHandler = SfAccountLinkedCharacterDataSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<SfAccountLinkedCharacterData>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] SfAccountLinkedCharacterDataPropInit(JsonSerializerOptions options)
        {
            // Characters is the only property, and it maps to "characters".
            var properties = new JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<List<SfAccountLinkedCharacter>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SfAccountLinkedCharacterData),
                Converter = null,
                Getter = static (obj) => ((SfAccountLinkedCharacterData)obj).Characters,
                Setter = static (obj, value) => ((SfAccountLinkedCharacterData)obj).Characters = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Characters",
                JsonPropertyName = "characters",
                AttributeProviderFactory = static () => typeof(SfAccountLinkedCharacterData).GetProperty("Characters", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(System.Collections.Generic.List<TorleLix.SSO.SfAccountLinkedCharacter>), System.Type.EmptyTypes, null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<List<SfAccountLinkedCharacter>>(options, info0);
            // When nullable annotations are respected, a JSON null for characters throws on
            // reading. An empty array gives an empty list.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }
        private void SfAccountLinkedCharacterDataSerializeHandler(Utf8JsonWriter writer, SfAccountLinkedCharacterData? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_characters);
            // The list is written by its own generated handler, not through the general
            // serializer, because the element type is known here.
            ListSfAccountLinkedCharacterSerializeHandler(writer, value.Characters);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Resolved and cached in the same way as the other type-info properties.
        /// </summary>
        public JsonTypeInfo<SfAccountLoginError> SfAccountLoginError
        {
            get => _SfAccountLoginError ??= (JsonTypeInfo<SfAccountLoginError>)Options.GetTypeInfo(typeof(SfAccountLoginError));
        }
    }
}
