/*
 * Only Normal, GuildDeleted, GuildKick and GuildInvite mails count as deletable for Mail.delete.
 */
namespace TorleLix.Common
{
    public static class MessageTypeExtension
    {
        public static bool IsDeletable(this MessageType msg)=> msg switch { MessageType.Normal => true, MessageType.GuildDeleted => true, MessageType.GuildKick => true, MessageType.GuildInvite => true, _ => false };
    }
}
