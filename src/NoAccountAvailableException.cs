/*
 * Plain Exception subtype with only a parameterless constructor and no custom message.
 */
namespace TorleLix.Common;

[Serializable]
public class NoAccountAvailableException : Exception
{
    public NoAccountAvailableException() { }
}
