/*
 * Represents one mail or combat-log entry of an account. The constructor derives the MessageType
 * from the raw server type and the fightlog flag, then rewrites Subject and Message with localized
 * text for fight and guild types. The body of a fight or normal mail is fetched later from the
 * server by load. load, delete and reply all reach the server through MailBox.Account, so MailBox
 * must be assigned before any of them runs. MailBox sets it in an object initializer right after
 * construction.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace TorleLix.Common
{
    public class Mail : BaseClass, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only when a normal mail's text has been fetched; fight replays never set it, so each
        /// load call asks the server again.
        /// </summary>
        private bool wasLoaded;
        private bool _isRead;
        private string _message = "";

        /// <summary>
        /// The subject of fight entries must hold an integer string, because fight types 0 and 2
        /// convert it with Convert.ToInt32.
        /// </summary>
        public Mail(Player sender, Player receiver, DateTime date, string subject, string message, int mailType, bool fightlog, long index = 0, bool read = false, bool saved = false) : base("Mail")
        {
            Sender = sender;
            Receiver = receiver;
            Date = date;
            Subject = subject;
            Message = message;
            Index = index;
            IsRead = read;
            Saved = saved;
            // Only combat-log entries whose raw type is 9 can be offered by
            // MailBox.GetPossibleCounterattacks.
            CounterAttackable = fightlog && mailType == 9;
            // For a fight log, raw type 0 becomes LostFight plus the subject number, raw type 2
            // becomes LostGuildFight plus the subject number, and any other value is used as is.
            // For a mail, 0 stays 0 and any other value is offset from GuildBase. Example:
            // fightlog with raw type 0 and subject "1" gives LostFight + 1.
            Type = (MessageType)(fightlog ? mailType == 0 ? (int)MessageType.LostFight + Convert.ToInt32(Subject) : mailType == 2 ? (int)MessageType.LostGuildFight + Convert.ToInt32(Subject) : mailType : mailType == 0 ? mailType : (int)MessageType.GuildBase + mailType);
            switch (Type)
            {
                case MessageType.LostFight:
                case MessageType.WonFight:
                    {
                        var s = Type == MessageType.LostFight ? TorleLix.Properties.Resources.verloren : TorleLix.Properties.Resources.gewonnen;
                        // The numeric subject has served its purpose, so it is replaced by the
                        // localized attack title with "lost" or "won" filled in.
                        Subject = String.Format(TorleLix.Properties.Resources.NachrichtAngriff, s);
                        return;
                    }
                case MessageType.LostGuildFight:
                case MessageType.WonGuildFight:
                    {
                        var s = Type == MessageType.LostGuildFight ? TorleLix.Properties.Resources.verloren : TorleLix.Properties.Resources.gewonnen;
                        Subject = String.Format(TorleLix.Properties.Resources.GildenKampfMail, sender.Name, s);
                        return;
                    }
                case MessageType.GuildInvite:
                    {
                        Subject = TorleLix.Properties.Resources.Gildeneinladung;
                        // An empty body keeps the generic invite subject with no extra text;
                        // otherwise the raw argument is wrapped in the invite template, and the
                        // result passes through the Message setter.
                        if (!String.IsNullOrEmpty(Message))
                        {
                            Message = string.Format(TorleLix.Properties.Resources.GildeneinladungSpez, message);
                        }
                        return;
                    }
                case MessageType.GuildKick:
                    {
                        Subject = TorleLix.Properties.Resources.Gildenrauswurf;
                        if (!String.IsNullOrEmpty(Message))
                        {
                            Message = string.Format(TorleLix.Properties.Resources.GildenrauswurfSpez, message);
                        }
                        return;
                    }
                case MessageType.GuildDeleted:
                    Subject = TorleLix.Properties.Resources.Gildeaufgeloest;
                    if (!String.IsNullOrEmpty(Message))
                    {
                        Message = String.Format(TorleLix.Properties.Resources.Gildeaufgeloestspez, sender, message);
                    }
                    return;
            }
        }

        public string Subject { get; }

        public Player Sender { get; }

        public Player Receiver { get; }

        public DateTime Date { get; }

        public string Message
        {
            get => _message;
            // An empty or null value is ignored and keeps the previous text; for example, mails
            // built with a null message keep "". Any other value is decoded with
            // SFTools.GetSFDecString before it is stored.
            private set => _message = string.IsNullOrEmpty(value) ? _message : SFTools.GetSFDecString(value);
        }

        public bool IsRead
        {
            get => _isRead;
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value again
                // notifies no one.
                if (_isRead == value)
                {
                    return;
                }

                _isRead = value;
                NotifyPropertyChanged(nameof(IsRead));
            }
        }

        public long Index { get; set; }

        public MessageType Type { get; set; }

        public bool Saved { get; private set; }

        public bool CounterAttackable { get; private set; }

        public MailBox MailBox { get; set; }

        /// <summary>
        /// True only for LostGuildFight and WonGuildFight.
        /// </summary>
        public bool IsGuildFightMsg
        {
            get
            {
                switch (Type)
                {
                    case MessageType.LostGuildFight:
                    case MessageType.WonGuildFight:
                        return true;
                }
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<GenericEventArgs<Mail>> OnDeletedMessage;

        protected void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void load()
        {
            if (wasLoaded)
            {
                return;
            }

            switch (Type)
            {
                case MessageType.LostFight:
                case MessageType.WonFight:
                    // Asks the server to replay the fight by Index and builds the body from the
                    // arena template plus the reward summary. If the response is null, Message
                    // stays unchanged.
                    var response = MailBox.Account.Send(new ReliveFightCommand(Index)).FightResponse;
                    if (response != null)
                    {
                        var s = Type == MessageType.LostFight ? TorleLix.Properties.Resources.verloren : TorleLix.Properties.Resources.gewonnen;
                        string msg = string.Format(TorleLix.Properties.Resources.MailArenaattack, Sender.Name, s);
                        msg += "\n";
                        msg += "\n";
                        msg += response.Reward.getStandardRewardLogString(false, true);
                        Message = msg;
                        return;
                    }

                    break;
                case MessageType.LostGuildFight:
                case MessageType.WonGuildFight:
                    // The opposing guild is looked up from the sender's name on the account's
                    // server before the replay command is sent.
                    var guildFightResponse = MailBox.Account.Send(new ReliveGuildFightCommand(Index, Guild.GetOtherGuild(MailBox.Account.Server, Sender.Name))).getResponse<GuildFightResponse>();
                    if (guildFightResponse != null)
                    {
                        Message = guildFightResponse.Text;
                        return;
                    }

                    break;
                default:
                    // For every other type the text comes from a view request; only a non-null
                    // result marks the mail as loaded.
                    var text = MailBox.Account.Send(new ViewMailCommand(Index)).viewMail;
                    if (text != null)
                    {
                        Message = text;
                        wasLoaded = true;
                    }

                    break;
            }
        }

        public void reply(string message)
        {
            MailBox.send(Sender, "RE: " + Subject, message);
        }

        public bool delete()
        {
            // Only the types accepted by IsDeletable are deleted; fight logs return false here
            // without any server call.
            if (!Type.IsDeletable()) 
                return false;
            var me = new GenericEventArgs<Mail>
            {
                Value = this
            };

            // The event is raised before the server command, so listeners hear about the deletion
            // even when the command then reports an error.
            BaseProgram.InvokeEvent(OnDeletedMessage, this, me);
            if (MailBox.Account.Send(new DeleteMailCommand(Index)).IsError)
            {
                return false;
            }

            // Keeps MailCount in step with AllMails before listeners are told the new count.
            MailBox.AllMails.Remove(this);
            MailBox.MailCount = MailBox.AllMails.Count;
            MailBox.invokeMailCountChanged();
            return true;
        }

        public void save(string file, bool append = false)
        {
            // Fills Message from the server first, so the saved text holds the body and not just
            // the subject.
            load();
            // The resource's literal "\n" sequences are turned into real newlines before
            // formatting, and the trailing empty element ends the block with a newline so appended
            // mails stay separated.
            var txt = String.Join(Environment.NewLine,
                "########  ########",
                string.Format(TorleLix.Properties.Resources.Sender, Sender.Name),
                string.Format(TorleLix.Properties.Resources.Betreff, Subject),
                string.Format(TorleLix.Properties.Resources.Nachricht.Replace("\\n", System.Environment.NewLine), Message),
                ""
            );
            if (append)
            {
                System.IO.File.AppendAllText(file, txt);
            }
            else
            {
                System.IO.File.WriteAllText(file, txt);
            }
        }

        public override bool Equals(object obj)
        {
            // Any object whose type is Mail or derives from it is compared field by field; other
            // objects are never equal.
            if (GetType().IsAssignableFrom(obj.GetType()))
            {
                var mail = (Mail)obj;
                return Subject == mail.Subject &&
                       Date == mail.Date &&
                       Sender == mail.Sender &&
                       Receiver == mail.Receiver;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Built from the same fields that Equals compares, joined into one string, with the
            // player names standing in for the players.
            return (Subject + Date + Sender.Name + Receiver.Name).GetHashCode();
        }
    }
}
