/*
 * Plain data for one claimable reward mail, filled by MailBox.updateRewardMails from the server's
 * pending-reward list.
 */
using System;

namespace TorleLix.Common
{
    public class ClaimableMail
    {
        public long MsgId { get; set; }
        public ClaimableMailType Typ { get; set; }
        public ClaimableStatus Status { get; set; }
        public string Name { get; set; } = String.Empty;
        public DateTime Received { get; set; }
        public DateTime ClaimableUntil { get; set; }
    }
}
