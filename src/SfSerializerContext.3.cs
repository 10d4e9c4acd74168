using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace TorleLix.Common;

internal partial class SFSerializerContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private JsonTypeInfo<global::TorleLix.Updater.ErrorReport> Create_ErrorReport(JsonSerializerOptions options)
    {
        // A converter for ErrorReport registered on the options at runtime takes precedence over
        // the metadata below. In that case no property list or write handler is built, and
        // NumberHandling is left as the converter's metadata has it.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::TorleLix.Updater.ErrorReport>(options, out JsonTypeInfo<global::TorleLix.Updater.ErrorReport> jsonTypeInfo))
        {
            // The property list is built only when first needed. The initializer ignores the
            // context argument and uses the captured options, so the type and its properties
            // always share one options instance.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::TorleLix.Updater.ErrorReport>(options, new JsonObjectInfoValues<global::TorleLix.Updater.ErrorReport>
            {
                ObjectCreator = () => new global::TorleLix.Updater.ErrorReport(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = (JsonSerializerContext _) => ErrorReportPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = ErrorReportSerializeHandler
            });
            // A null value leaves number handling to the options, so Version stays a plain JSON
            // number unless the options say otherwise.
            jsonTypeInfo.NumberHandling = null;
        }

        // This is set on both paths, so the returned metadata always names this context as its
        // source, including when a runtime converter supplied it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ErrorReportPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The length must equal the number of properties filled below, which is seven. The index
        // order is the order in which the metadata lists them.
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] array = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];
        // The attribute lookup in AttributeProviderFactory runs only when attributes are asked
        // for. It matches by property name and exact property type, so renaming a property or
        // changing its type makes the lookup find nothing.
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ErrorReport),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ErrorReport)obj).StackTrace,
            Setter = delegate (object obj, string value)
            {
                // Unsafe.Unbox only accepts value types, so ErrorReport is a struct here. The
                // setter writes through a reference into the boxed instance being filled during
                // reading. A plain cast would change a copy that is then thrown away.
                Unsafe.Unbox<global::TorleLix.Updater.ErrorReport>(obj).StackTrace = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "StackTrace",
            JsonPropertyName = "stacktrace",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetProperty("StackTrace", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        array[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info);
        // Marks StackTrace as non-nullable in both directions. When the options respect nullable
        // annotations, writing a null StackTrace or reading a JSON null for it throws instead of
        // passing null through. The same pair of flags follows every string property below.
        array[0].IsGetNullable = false;
        array[0].IsSetNullable = false;
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ErrorReport),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ErrorReport)obj).Version,
            Setter = delegate (object obj, int value)
            {
                Unsafe.Unbox<global::TorleLix.Updater.ErrorReport>(obj).Version = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Version",
            JsonPropertyName = "version",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetProperty("Version", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
        };
        // Version is an int and can never be null, so no nullability flags are set for it.
        array[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info2);
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ErrorReport),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ErrorReport)obj).AdditionalInfo,
            Setter = delegate (object obj, string value)
            {
                Unsafe.Unbox<global::TorleLix.Updater.ErrorReport>(obj).AdditionalInfo = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "AdditionalInfo",
            JsonPropertyName = "additional_info",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetProperty("AdditionalInfo", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        array[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
        array[2].IsGetNullable = false;
        array[2].IsSetNullable = false;
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ErrorReport),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ErrorReport)obj).OperatingSystem,
            Setter = delegate (object obj, string value)
            {
                Unsafe.Unbox<global::TorleLix.Updater.ErrorReport>(obj).OperatingSystem = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "OperatingSystem",
            JsonPropertyName = "os",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetProperty("OperatingSystem", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        array[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
        array[3].IsGetNullable = false;
        array[3].IsSetNullable = false;
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ErrorReport),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ErrorReport)obj).Arch,
            Setter = delegate (object obj, string value)
            {
                Unsafe.Unbox<global::TorleLix.Updater.ErrorReport>(obj).Arch = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Arch",
            JsonPropertyName = "arch",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetProperty("Arch", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        array[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
        array[4].IsGetNullable = false;
        array[4].IsSetNullable = false;
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ErrorReport),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ErrorReport)obj).ErrorText,
            Setter = delegate (object obj, string value)
            {
                Unsafe.Unbox<global::TorleLix.Updater.ErrorReport>(obj).ErrorText = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ErrorText",
            JsonPropertyName = "error_text",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetProperty("ErrorText", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        array[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
        array[5].IsGetNullable = false;
        array[5].IsSetNullable = false;
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ErrorReport),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ErrorReport)obj).HWID,
            Setter = delegate (object obj, string value)
            {
                Unsafe.Unbox<global::TorleLix.Updater.ErrorReport>(obj).HWID = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "HWID",
            JsonPropertyName = "hwid",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ErrorReport).GetProperty("HWID", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        array[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info7);
        array[6].IsGetNullable = false;
        array[6].IsSetNullable = false;
        return array;
    }
    /// <summary>
    /// This handler writes the object directly and never consults the property list built in
    /// ErrorReportPropInit. Key names, the set of properties and their order must be kept in step
    /// with that list by hand.
    /// </summary>
    private void ErrorReportSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::TorleLix.Updater.ErrorReport value)
    {
        writer.WriteStartObject();
        // The PropName_ fields hold the pre-encoded keys. Each one must match the JsonPropertyName
        // given for the same property, such as "stacktrace" here or "os" for OperatingSystem.
        // Otherwise the metadata path and this path produce different keys.
        writer.WriteString(PropName_stacktrace, value.StackTrace);
        // Version is written as a plain JSON number, e.g. 42 becomes "version":42.
        writer.WriteNumber(PropName_version, value.Version);
        writer.WriteString(PropName_additional_info, value.AdditionalInfo);
        writer.WriteString(PropName_os, value.OperatingSystem);
        writer.WriteString(PropName_arch, value.Arch);
        writer.WriteString(PropName_error_text, value.ErrorText);
        writer.WriteString(PropName_hwid, value.HWID);
        writer.WriteEndObject();
    }
    public JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdvice> ScrapBookAdvice
    {
        get
        {
            // The first access resolves through Options, which calls back into this context's
            // resolver, and the result is then kept in the field. There is no lock, so two threads
            // can both resolve on first use. Reference assignment is atomic, so the field always
            // ends up holding one complete result.
            return _ScrapBookAdvice ?? (_ScrapBookAdvice = (JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdvice>)base.Options.GetTypeInfo(typeof(global::TorleLix.Updater.ScrapBookAdvice)));
        }
    }
    /// <summary>
    /// This builds the ScrapBookAdvice metadata in the same way as Create_ErrorReport. A runtime
    /// converter on the options again takes precedence.
    /// </summary>
    private JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdvice> Create_ScrapBookAdvice(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::TorleLix.Updater.ScrapBookAdvice>(options, out JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdvice> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::TorleLix.Updater.ScrapBookAdvice>(options, new JsonObjectInfoValues<global::TorleLix.Updater.ScrapBookAdvice>
            {
                ObjectCreator = () => new global::TorleLix.Updater.ScrapBookAdvice(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = (JsonSerializerContext _) => ScrapBookAdvicePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::TorleLix.Updater.ScrapBookAdvice).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = ScrapBookAdviceSerializeHandler
            });
            jsonTypeInfo.NumberHandling = null;
        }
        // As with ErrorReport, this context is recorded as the source on both paths.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ScrapBookAdvicePropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // There are two entries: player_name at index 0 and new_count at index 1. The length must
        // change whenever a property is added.
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] array = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ScrapBookAdvice),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ScrapBookAdvice)obj).PlayerName,
            Setter = delegate (object obj, string value)
            {
                // As with the ErrorReport setters, ScrapBookAdvice is a value type. Unboxing by
                // reference makes the assignment land in the box being deserialized rather than in
                // a copy.
                Unsafe.Unbox<global::TorleLix.Updater.ScrapBookAdvice>(obj).PlayerName = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "PlayerName",
            JsonPropertyName = "player_name",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ScrapBookAdvice).GetProperty("PlayerName", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
        };
        array[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info);
        array[0].IsGetNullable = false;
        array[0].IsSetNullable = false;
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::TorleLix.Updater.ScrapBookAdvice),
            Converter = null,
            Getter = (object obj) => ((global::TorleLix.Updater.ScrapBookAdvice)obj).NewCount,
            Setter = delegate (object obj, long value)
            {
                Unsafe.Unbox<global::TorleLix.Updater.ScrapBookAdvice>(obj).NewCount = value;
            },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "NewCount",
            JsonPropertyName = "new_count",
            AttributeProviderFactory = () => typeof(global::TorleLix.Updater.ScrapBookAdvice).GetProperty("NewCount", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null)
        };
        // NewCount is a long and takes no nullability flags. The full 64-bit range is accepted, so
        // for example 9223372036854775807 is written and read back unchanged by this serializer.
        array[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<long>(options, info2);
        return array;
    }
    /// <summary>
    /// PlayerName is written first and new_count second. Utf8JsonWriter.WriteString writes a null
    /// string as JSON null.
    /// </summary>
    private void ScrapBookAdviceSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::TorleLix.Updater.ScrapBookAdvice value)
    {
        writer.WriteStartObject();
        writer.WriteString(PropName_player_name, value.PlayerName);
        writer.WriteNumber(PropName_new_count, value.NewCount);
        writer.WriteEndObject();
    }
    public JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdviceArgs> ScrapBookAdviceArgs
    {
        get
        {
            // This uses the same unlocked lazy caching as ScrapBookAdvice. Concurrent first calls
            // may each resolve, and one result is kept.
            return _ScrapBookAdviceArgs ?? (_ScrapBookAdviceArgs = (JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdviceArgs>)base.Options.GetTypeInfo(typeof(global::TorleLix.Updater.ScrapBookAdviceArgs)));
        }
    }
    /// <summary>
    /// This builds metadata for ScrapBookAdviceArgs in the same shape, with its own property
    /// initializer and write handler.
    /// </summary>
    private JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdviceArgs> Create_ScrapBookAdviceArgs(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::TorleLix.Updater.ScrapBookAdviceArgs>(options, out JsonTypeInfo<global::TorleLix.Updater.ScrapBookAdviceArgs> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::TorleLix.Updater.ScrapBookAdviceArgs>(options, new JsonObjectInfoValues<global::TorleLix.Updater.ScrapBookAdviceArgs>
            {
                ObjectCreator = () => new global::TorleLix.Updater.ScrapBookAdviceArgs(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = (JsonSerializerContext _) => ScrapBookAdviceArgsPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::TorleLix.Updater.ScrapBookAdviceArgs).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = ScrapBookAdviceArgsSerializeHandler
            });
            jsonTypeInfo.NumberHandling = null;
        }
        // Recorded on both paths, so converter-supplied metadata also reports this context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
