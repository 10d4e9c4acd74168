/*
 * Keeps an account's mailbox in memory: it parses the server's message list, combat log and
 * pending-reward list into Mail and ClaimableMail objects. Each update replaces one page in
 * _mailPages and rebuilds AllMails from all pages, then refreshes the unread and total counts and
 * raises change notifications. Sending, deleting and marking combat logs go through Account.Send.
 * Bulk deletions end with update(), which waits briefly and then polls the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace TorleLix.Common
{
    public class MailBox : GameElement
    {
        /// <summary>
        /// One list per MailType, so refreshing the combat log does not drop messages and
        /// refreshing messages does not drop combat-log entries.
        /// </summary>
        private readonly Dictionary<MailType, List<Mail>> _mailPages = new Dictionary<MailType, List<Mail>>();
        private int _unreadMessages;

        public List<Mail> AllMails { get; } = new List<Mail>();
        /// <summary>
        /// Replaced wholesale on each updateRewardMails call and not merged into AllMails.
        /// </summary>
        public List<ClaimableMail> AllRewardMails { get; } = new List<ClaimableMail>();

        public MailBox(Account acc) : base("MailBox", acc, LogSource.Account)
        {
        }

        public int MailCount { get; set; }

        public int UnreadMessages
        {
            get => _unreadMessages;
            set
            {
                if (_unreadMessages == value)
                {
                    return;
                }

                _unreadMessages = value;
                // Notifies on the owning account rather than on this object, and only when the
                // value changes.
                Account.NotifyPropertyChanged(nameof(UnreadMessages));
            }
        }

        public event EventHandler<GenericEventArgs<int>> OnMailCountChanged;

        public IEnumerable<Mail> getMails()
        {
            List<Mail> allMails = new List<Mail>();
            // Returns a read-only copy, so callers such as deleteAll can delete mails, which
            // removes them from AllMails, while they iterate.
            allMails.AddRange(from m in AllMails where m.Receiver.Equals(Account) select m);
            return new ReadOnlyCollection<Mail>(allMails);
        }

        public IEnumerable<Mail> getSentMails()
        {
            List<Mail> allMails = new List<Mail>();
            allMails.AddRange(from m in AllMails where m.Sender.Equals(Account) select m);
            return new ReadOnlyCollection<Mail>(allMails);
        }

        public bool send(Player receiver, String subject, String message)
        {
            Account.Log.writeLog(string.Format(TorleLix.Properties.Resources.sendeMail, receiver.Name), LogWeight.Info, LogSource.Mailbox);
            return !Account.Send(new SendMailCommand(receiver, subject, message)).IsError;
        }

        /// <summary>
        /// Sends to every receiver even after a failure and returns false if any single send
        /// reported an error.
        /// </summary>
        public bool send(string subject, string message, params Player[] receiver)
        {
            var sendet = true;
            Account.Log.writeLog(string.Format(TorleLix.Properties.Resources.sendeMail, receiver.ToString(',')), LogWeight.Info, LogSource.Mailbox);
            for (var i = 0; i <= receiver.Length - 1; i++)
            {
                if (Account.Send(new SendMailCommand(receiver[i], subject, message)).IsError)
                {
                    sendet = false;
                }
            }
            return sendet;
        }

        public void delete(params Mail[] mail)
        {
            var count = 0;
            // Deletes in ascending Index order whatever order the caller passed in; the log then
            // reports only the successful deletions.
            mail = (from item in mail orderby item.Index select item).ToArray();
            foreach (Mail m in mail)
            {
                if (m.delete())
                {
                    count++;
                }
            }

            Account.Log.writeLog(string.Format(TorleLix.Properties.Resources.loescheMail, count), LogWeight.Info, LogSource.Mailbox);
            update();
        }

        public void deleteAll(DeleteType type)
        {
            var count = 0;
            switch (type)
            {
                case DeleteType.All:
                    // Mail.delete refuses undeletable types, so only those types add to the count
                    // here.
                    foreach (Mail m in getMails())
                    {
                        if (m.delete())
                        {
                            count++;
                        }
                    }
                    break;
                case DeleteType.AllFights:
                    foreach (Mail m in getMails())
                    {
                        if (m.Type == MessageType.WonFight ||
                        m.Type == MessageType.LostFight)
                        {
                            if (m.delete())
                            {
                                count++;
                            }
                        }
                    }
                    break;
                case DeleteType.WonFights:
                    foreach (Mail m in getMails())
                    {
                        if (m.Type == MessageType.WonFight)
                        {
                            if (m.delete())
                            {
                                count++;
                            }
                        }
                    }
                    break;
                case DeleteType.LostFights:
                    foreach (Mail m in getMails())
                    {
                        if (m.Type == MessageType.LostFight)
                        {
                            if (m.delete())
                            {
                                count++;
                            }
                        }
                    }
                    break;
                case DeleteType.GuildInvites:
                    foreach (Mail m in getMails())
                    {
                        if (m.Type == MessageType.GuildInvite)
                        {
                            if (m.delete())
                            {
                                count++;
                            }
                        }
                    }
                    break;
                case DeleteType.Read:
                    foreach (Mail m in getMails())
                    {
                        if (m.IsRead)
                        {
                            if (m.delete())
                            {
                                count++;
                            }
                        }
                    }
                    break;
                case DeleteType.AllSF:
                    foreach (Mail m in getMails())
                    {
                        // Matches the name that updateMessageList gives to messages from the
                        // "admin" sender.
                        if (m.Sender.Name == "Shakes & Fidget")
                        {
                            if (m.delete())
                            {
                                count++;
                            }
                        }
                    }
                    break;
            }

            Account.Log.writeLog(string.Format(TorleLix.Properties.Resources.loescheMail, count), LogWeight.Info, LogSource.Mailbox);
            update();
        }

        public void updateMessageList(string messagelist)
        {
            List<Mail> mails = new List<Mail>();
            // Entries are separated by ';' and fields by ','. The first field is the index, the
            // second the sender, the third the read flag and the last the timestamp.
            foreach (string m in messagelist.Split(';'))
            {
                var parts = m.Split(',');
                if (parts.Length < 3 || parts[0] == "")
                {
                    // Parsing stops at the first short or empty entry, such as the empty piece
                    // after a trailing ';', and every entry after it is dropped.
                    break;
                }

                var pl = new Player(Account.Server) { Name = parts[1] == "admin" ? "Shakes & Fidget" : parts[1] };
                string fightentry = m;
                // The subject is everything between the third comma and the last comma, so it may
                // itself contain commas. Example: "12,bob,1,abc,99" is cut to "12,bob,1,abc"; the
                // search starts at 2+3+1+2 = 8, finds the comma at 8, and so gives "abc".
                fightentry = fightentry.Substring(0, fightentry.LastIndexOf(','));
                int pos = fightentry.IndexOf(',', parts[0].Length + parts[1].Length + parts[2].Length + 2) + 1;
                fightentry = fightentry.Substring(pos, fightentry.Length - pos);
                int fightType = 0;
                // A subject that parses as an integer becomes the raw mail type; any other subject
                // gives type 0.
                if (int.TryParse(fightentry, out var ft))
                {
                    fightType = ft;
                }

                mails.Add(new Mail(sender: pl, receiver: Account, date: Account.Server.GetLocalTime(Convert.ToInt64(parts.Last()), 0), subject: SFTools.GetSFDecString(fightentry), message: null, mailType: fightType, fightlog: false, index: Convert.ToInt64(parts[0]), read: parts[2] == "1", saved: false) { MailBox = Account.Mailbox });
            }
            update(mails, MailType.Message);
        }

        public void updateRewardMails(string pendingrewards)
        {
            List<string> pendingRewards = SFTools.MakeList(pendingrewards);
            AllRewardMails.Clear();
            // Reads complete groups of six fields: id, status, type, name, received time and
            // claimable-until time. The condition i + 5 < Count ignores a trailing incomplete
            // group; with 13 fields, only two mails are read.
            for (var i = 0; i + 5 < pendingRewards.Count; i += 0 + 6)
            {
                ClaimableStatus status;
                switch (pendingRewards.Slice(i, i + 6 - i)[1])
                {
                    case "0":
                        status = ClaimableStatus.Unread;
                        break;
                    case "1":
                        status = ClaimableStatus.Read;
                        break;
                    case "2":
                        status = ClaimableStatus.Claimed;
                        break;
                    // Any status code other than "0" or "1", including an unknown one, is treated
                    // as Claimed.
                    default:
                        status = ClaimableStatus.Claimed;
                        break;
                }
                ClaimableMailType typ;
                switch (pendingRewards.Slice(i, i + 6 - i)[2])
                {
                    case "10":
                        typ = ClaimableMailType.Coupon;
                        break;
                    case "11":
                        typ = ClaimableMailType.SupermanDelivery;
                        break;
                    case "12":
                        typ = ClaimableMailType.TwitchDrop;
                        break;
                    default:
                        typ = ClaimableMailType.GenericDelivery;
                        break;
                }
                AllRewardMails.Add(new ClaimableMail
                {
                    Typ = typ,
                    MsgId = long.Parse(pendingRewards.Slice(i, i + 6 - i)[0]),
                    Status = status,
                    Name = pendingRewards.Slice(i, i + 6 - i)[3],
                    Received = Account.Server.GetLocalTime(long.Parse(pendingRewards.Slice(i, i + 6 - i)[4])),
                    ClaimableUntil = Account.Server.GetLocalTime(long.Parse(pendingRewards.Slice(i, i + 6 - i)[5])),
                });

            }
        }

        public void updateCombatLog(string combatloglist)
        {
            List<Mail> cLogEntries = new List<Mail>();
            // Splits on both separators into one flat array of six fields per entry: index,
            // sender, subject, raw type, time and saved flag. Length / 6 full entries are read, so
            // 13 fields give two.
            string[] messages = combatloglist.Split(',', ';');
            for (var i = 0; i <= messages.Length / 6 - 1; i++)
            {
                if (messages[i * 6] == "")
                {
                    break;
                }

                var pl = new Player(Account.Server) { Name = messages[i * 6 + 1] };
                // The subject is passed raw; for raw types 0 and 2 the Mail constructor turns it
                // into a number that picks the won or lost variant.
                cLogEntries.Add(new Mail(sender: pl, receiver: Account, date: Account.Server.GetLocalTime(Convert.ToInt64(messages[i * 6 + 4]), 0), subject: messages[i * 6 + 2], message: null, mailType: Convert.ToInt32(messages[i * 6 + 3]), fightlog: true, index: Convert.ToInt64(messages[i * 6]), read: false, saved: messages[i * 6 + 5] == "1") { MailBox = Account.Mailbox });
            }

            update(cLogEntries, MailType.Combat);
        }
        
        private void update(List<Mail> newMail, MailType type)
        {
            // AllMails is rebuilt from every page rather than patched, so it always holds the
            // union of the latest list for each MailType.
            AllMails.Clear();
            _mailPages[type] = newMail;
            foreach (var mails in _mailPages.Values)
            {
                AllMails.AddRange(mails);
            }
            // Counts only unread Normal mails unless the global setting asks for all unread types.
            UnreadMessages = AllMails.Count(m => !m.IsRead && (GlobalSettings.Settings.CountAllUnreadMessages || m.Type == MessageType.Normal));

            // The left side reads the old count before the assignment stores the new one. Going
            // from 5 to 7 compares 5 != 7 and notifies; an unchanged count raises no events.
            if (MailCount != (MailCount = AllMails.Count))
            {
                invokeMailCountChanged();
                Account.NotifyPropertyChanged(nameof(Account.Mailbox));
            }
        }

        public void update()
        {
            // Blocks the calling thread for 300 ms before the poll is sent.
            Thread.Sleep(300);
            Account.Send(new PollCommand());
        }

        public void invokeMailCountChanged()
        {
            // Publishes whatever MailCount holds at call time, which is why Mail.delete sets the
            // count first.
            BaseProgram.InvokeEvent(OnMailCountChanged, this, new GenericEventArgs<int>
            {
                Value = MailCount
            });
        }

        public void archive(String filename)
        {
            if (File.Exists(filename))
            {
                // The file is removed first because every mail below is appended, so only this
                // call's mails end up in it.
                File.Delete(filename);
            }

            foreach (Mail m in getMails())
            {
                // Each save loads its mail, so archiving can send one server request per mail.
                m.save(filename, true);
            }
        }

        public override string ToString()
        {
            // Formats the received mail count with the unread count in brackets, e.g. "12 (3)".
            return $"{getMails().Count()} ({UnreadMessages})";
        }

        public List<Mail> GetPossibleCounterattacks()
        {
            // Without the fortress setting, nothing is marked or unmarked and an empty list is
            // returned.
            if (!Account.Settings.FortressAttackUseCombatlogForReroll)
            {
                return new List<Mail>();
            }
            var numcombatLogMessages = 0;
            for (int i = 0; i < AllMails.Count; i++)
            {
                var mail = AllMails[i];
                if (mail.Saved)
                {
                    // Saved entries of this type are unmarked on the server with a random 1 to 2
                    // second pause after each; every other saved entry adds to the counter.
                    if (mail.Type == MessageType.FortressDefenseNoPossibleAttack)
                    {
                        if (Account.Send(new MarkCombatLogCommand(mail.Index, false)).IsError)
                        {
                            // Setting 100 ends this loop and also stops any marking in the second
                            // loop, which marks only while the counter is below 100.
                            numcombatLogMessages = 100;
                            break;
                        }
                        SFTools.SleepRandomSeconds(1, 2);
                    }
                    else
                    {
                        numcombatLogMessages++;
                    }
                }
            }


            var output = new List<Mail>();
            for (int i = 0; i < AllMails.Count; i++)
            {
                var mail = AllMails[i];
                // Every counter-attackable entry is returned whether or not the mark below
                // succeeds.
                if (mail.CounterAttackable)
                {
                    output.Add(mail);
                    if (!mail.Saved && numcombatLogMessages < 100)
                    {
                        if (Account.Send(new MarkCombatLogCommand(mail.Index, true)).IsError)
                        {
                            // After a failed mark, no further entries are marked, but entries are
                            // still collected.
                            numcombatLogMessages = 100;
                        }
                        else
                        {
                            SFTools.SleepRandomSeconds(1, 2);
                        }
                    }
                }
            }

            return output;
        }
    }
}
