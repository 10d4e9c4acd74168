namespace TorleLix.Common;

public static class CommonConstants
{
    /// <summary>The program's folder in the user's application data, used when ./logs cannot be created.</summary>
    public static readonly string PathAppDataTorleLix =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorleLix");
}
