/*
 * Mail kinds: Message, the zero default, or Combat.
 */
namespace TorleLix.Common;

public enum MailType
{
    Message,
    Combat
}
