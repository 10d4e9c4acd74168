/*
 * Notification channels, Email, Traytip or Sound, with None as the zero default.
 */
namespace TorleLix.Common;

public enum NotifyType
{
    None,
    Email,
    Traytip,
    Sound
}
