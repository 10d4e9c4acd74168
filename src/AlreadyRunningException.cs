/*
 * Subtype of InvalidOperationException with only a parameterless constructor, so it carries no
 * custom message.
 */
namespace TorleLix.Common;

[Serializable]
public class AlreadyRunningException : InvalidOperationException
{
    public AlreadyRunningException()
    {
    }
}
