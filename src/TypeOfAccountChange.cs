namespace TorleLix.Common;

public enum TypeOfAccountChange
{
    /// <summary>
    /// The only member, so it is also the default value (0).
    /// </summary>
    DeleteAdd
}
