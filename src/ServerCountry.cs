namespace TorleLix.Common;

/// <summary>
/// Country of a game server; the server list names it by the code GetCountryCode gives.
/// </summary>
public enum ServerCountry
{
    /// <summary>
    /// Unknown is 0, so an unset country reads as Unknown.
    /// </summary>
    Unknown,
    International,
    Germany,
    Austria,
    Switzerland,
    /// <summary>
    /// The code for the United Kingdom is "gb", not "uk".
    /// </summary>
    UnitedKingdom,
    UnitedStates,
    France,
    Italy,
    Spain,
    Portugal,
    Netherlands,
    Poland,
    CzechRepublic,
    Slovakia,
    Hungary,
    Romania,
    Greece,
    Turkey,
    Sweden,
    Denmark,
    Finland,
    Norway,
    Russia,
    Brazil,
    Mexico,
    Japan
}

public static class ServerCountryExtensions
{
    /// <summary>
    /// Unknown and values without a case give an empty code. International is "int", the only code
    /// not two letters long.
    /// </summary>
    public static string GetCountryCode(this ServerCountry country) => country switch
    {
        ServerCountry.International => "int",
        ServerCountry.Germany => "de",
        ServerCountry.Austria => "at",
        ServerCountry.Switzerland => "ch",
        ServerCountry.UnitedKingdom => "gb",
        ServerCountry.UnitedStates => "us",
        ServerCountry.France => "fr",
        ServerCountry.Italy => "it",
        ServerCountry.Spain => "es",
        ServerCountry.Portugal => "pt",
        ServerCountry.Netherlands => "nl",
        ServerCountry.Poland => "pl",
        ServerCountry.CzechRepublic => "cz",
        ServerCountry.Slovakia => "sk",
        ServerCountry.Hungary => "hu",
        ServerCountry.Romania => "ro",
        ServerCountry.Greece => "gr",
        ServerCountry.Turkey => "tr",
        ServerCountry.Sweden => "se",
        ServerCountry.Denmark => "dk",
        ServerCountry.Finland => "fi",
        ServerCountry.Norway => "no",
        ServerCountry.Russia => "ru",
        ServerCountry.Brazil => "br",
        ServerCountry.Mexico => "mx",
        ServerCountry.Japan => "jp",
        _ => ""
    };
}
