using System.Collections.ObjectModel;

namespace TorleLix.Common;

using System.Reflection;

internal enum SsoAccountType
{
    Undefined,
    SaF,
}

public class SsoAccountSettings : SettingBase
{
    /// <summary>
    /// Prefix for blocks made by CreateByIdentifier, e.g. "SSO:" + id.
    /// </summary>
    public const string SSO_ACCOUNT_INIPREFIX = "SSO:";
    private static readonly List<SsoAccountSettings> _ssoAccountSettings = [];
    public static ReadOnlyCollection<SsoAccountSettings> AllSsoAccountSettings => _ssoAccountSettings.AsReadOnly();

    public override string this[string key]
    {
        get => GetValue(Block, key);
        set => changeValue(Block, key, value);
    }
    
    /// <summary>
    /// Same list as AllSsoAccountSettings.
    /// </summary>
    public static ReadOnlyCollection<SsoAccountSettings> AllSettings => _ssoAccountSettings.AsReadOnly();

    [Setting("CREDENTIALS")]
    [TypeValidation(typeof(string))]
    [SensitiveUserData]
    public string Credentials
    {
        get => getSetting(_propertyKeyMap[nameof(Credentials)]);
        set => changeValue(_propertyKeyMap[nameof(Credentials)], value);
    }
    
    [Setting("Identifier")]
    [TypeValidation(typeof(string))]
    [SensitiveUserData]
    public string Identifier
    {
        get => getSetting(_propertyKeyMap[nameof(Identifier)]);
        set => changeValue(_propertyKeyMap[nameof(Identifier)], value);
    }

    [Setting("LOGINTYPE")]
    [EnumValidation(typeof(LoginType))]
    public LoginType LoginType
    {
        // Stored as the enum's integer text, e.g. value 1 as "1"; non-numeric text throws
        // FormatException.
        get => (LoginType)Convert.ToInt32(getSetting(_propertyKeyMap[nameof(LoginType)]));
        set => changeValue(_propertyKeyMap[nameof(LoginType)], Convert.ToInt32(value).ToString());
    }

    /// <summary>
    /// Constructor, only meant to be used after loading values from file given the blockName.
    /// </summary>
    /// <param name="blockName">The name of an ini block, which holds the account specific settings of the account that this object is supposed to model.</param>
    public SsoAccountSettings(string blockName) : base(
        blockName.ToUpper(),
        true,
        typeof(SsoAccountSettings).GetProperties(
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
    {
        // Every instance is registered, and nothing shown removes one, so creating the same block
        // twice lists it twice.
        _ssoAccountSettings.Add(this);
    }

    /// <summary>
    /// Factory method meant to be used for new SsoAccounts. Takes a block name which is based on the unique account id.
    /// </summary>
    /// <param name="identifier">Unique account id obtained from a SsoAccountHolder, such as a SaFAccount.</param>
    public static SsoAccountSettings CreateByIdentifier(string identifier)
    {
        return new SsoAccountSettings(SSO_ACCOUNT_INIPREFIX + identifier);
    }

    private string getSetting(string name)
    {
        return GetValue(_blockname, name);
    }

    private void changeValue(string key, string newValue)
    {
        changeValue(_blockname, key, newValue);
    }

    public void InitializeDefaults()
    {
        // Writes each property's current getter value back through its setter so it is stored in
        // the block; properties with index parameters are skipped.
        foreach (PropertyInfo p in typeof(SsoAccountSettings).GetProperties())
        {
            if (p.CanWrite && p.GetGetMethod()!.GetParameters().Length == 0)
                p.GetSetMethod()!.Invoke(this, [p.GetGetMethod()!.Invoke(this, [])]);
        }
    }
}
