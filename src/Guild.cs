/*
 * Models a guild on a server and keeps every known guild in two static registries keyed by server
 * URL plus guild name: one for the guilds of the bot's own accounts, filled by InitAccountGuild,
 * and one for other guilds, created on first lookup. UpdateGroupSave parses a raw guild save
 * string into the guild's fields, fills each member from per-member slots in that string, and then
 * reconciles the private member list, swapping in logged-in Account objects. Chat and whispers are
 * merged into a message list that InitGuildMessages creates lazily, and OnNewMessage fires for
 * each message added. Guild actions (fights, raids, skill upgrades, invites) send commands through
 * an Account and turn its response into a result. Property changes are raised through
 * NotifyPropertyChanged, which routes each handler onto a suitable thread.
 */
using TorleLix.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace TorleLix.Common
{
    /// <summary>
    /// Equality and hashing use the guild name and server URL, both compared case-insensitively, so
    /// two instances for the same guild compare equal even when they are different objects.
    /// </summary>
    public class Guild : BaseClass, INotifyPropertyChanged
    {
        /// <summary>
        /// Caches the guild resolved from AttackedGuildID; the getter fills it on first use.
        /// </summary>
        private Guild _attackedGuild;
        private Guild _attackingGuild;
        private int _honor;
        private int _knightHall;
        private string _name;
        private int _rank;
        /// <summary>
        /// Also the lock object for member edits; Member returns a copied snapshot, so any change
        /// to the real list must go through this field.
        /// </summary>
        private readonly List<GuildPlayer> _member = new List<GuildPlayer>();
        /// <summary>
        /// Replaced by GuildRaid.getRaids() when InitAccountGuild first creates an own guild.
        /// </summary>
        private List<GuildRaid> _raids = new List<GuildRaid>();

        /// <summary>
        /// Message lists shared by key (server URL + guild name); InitGuildMessages reuses a list
        /// found here instead of loading one.
        /// </summary>
        private static readonly Dictionary<string, List<GuildMessage>> _data = new Dictionary<string, List<GuildMessage>>();
        /// <summary>
        /// Own guilds; the key is Server.Url and the name joined with no separator, and the lookup
        /// is case-sensitive, unlike Equals.
        /// </summary>
        private static readonly Dictionary<string, Guild> _guilds = new Dictionary<string, Guild>();
        /// <summary>
        /// Guilds that are not the guild of a bot account; GetOtherGuild and GetOrInsertGuild add
        /// to it on a miss.
        /// </summary>
        private static readonly Dictionary<string, Guild> _foreignGuilds = new Dictionary<string, Guild>();

        /// <summary>
        /// Only the static factories call this and they set Server afterwards, so Server is still
        /// null while Portal is built here; with the default "" the Name setter ignores the value
        /// and Name stays null.
        /// </summary>
        private Guild(string guildName = "")
            : base("Guild")
        {
            Portal = new GuildPortal(this);
            NextRaid = GuildRaidType.None;
            Name = guildName;
        }

        public long Id { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // A null or empty value is ignored and the previous name is kept.
                if (!string.IsNullOrEmpty(value))
                {
                    _name = value;
                }
            }
        }

        public int Rank
        {
            get
            {
                return _rank;
            }
            set
            {
                // Raises notifications only on a real change, for both "Guild" and the property
                // itself, so bindings on the whole guild refresh as well.
                if (_rank != value)
                {
                    _rank = value;
                    NotifyPropertyChanged("Guild");
                    NotifyPropertyChanged("Rank");
                }
            }
        }

        public int KnightHall
        {
            get
            {
                return _knightHall;
            }
            set
            {
                if (_knightHall != value)
                {
                    _knightHall = value;
                    NotifyPropertyChanged("Guild");
                    NotifyPropertyChanged("KnightHall");
                }
            }
        }

        public int Honor
        {
            get
            {
                return _honor;
            }
            set
            {
                if (_honor != value)
                {
                    _honor = value;
                    NotifyPropertyChanged("Guild");
                    NotifyPropertyChanged("Honor");
                }
            }
        }

        public int Fortress { get; private set; }

        public int Treasure { get; private set; }

        public double FightPrice { get; set; }

        public int Master { get; private set; }

        public string GuildInfo { get; set; }

        public int GuildPetID { get; private set; }

        public int GuildPetLevel { get; private set; }

        public DateTime GuildPetHydraLastBattle { get; private set; }

        public DateTime GuildPetHydraLastDefeat { get; private set; }

        public long GuildPetHydraCurrentLife { get; private set; }

        public long GuildPetHydraMaxLife { get; private set; }

        public Skills GuildPetHydraSkills { get; private set; }

        public string CoatCode { get; set; }

        public DateTime NextFight { get; private set; }

        /// <summary>
        /// On first get, resolves AttackedGuildID through GetOtherGuild, which returns null for an
        /// id of 0 or less and may send a GuildCommand to the server; a null result is not cached,
        /// so the lookup runs again on the next get.
        /// </summary>
        public Guild AttackedGuild
        {
            get
            {
                if (_attackedGuild == null)
                {
                    _attackedGuild = GetOtherGuild(this.Server, AttackedGuildID);
                }
                return _attackedGuild;
            }
            set
            {
                _attackedGuild = value;
            }
        }

        public int AttackedGuildID { get; private set; }

        public DateTime NextDefense { get; private set; }

        /// <summary>
        /// Same lazy resolution as AttackedGuild, using AttackingGuildID.
        /// </summary>
        public Guild AttackingGuild
        {
            get
            {
                if (_attackingGuild == null)
                {
                    _attackingGuild = GetOtherGuild(this.Server, AttackingGuildID);
                }
                return _attackingGuild;
            }
            set
            {
                _attackingGuild = value;
            }
        }

        public int AttackingGuildID { get; private set; }

        public bool IsRaid { get; private set; }

        /// <summary>
        /// Returns a copy of the own-guild registry only; foreign guilds are not included.
        /// </summary>
        public static ReadOnlyCollection<Guild> Guilds
        {
            get
            {
                return _guilds.Values.ToList().AsReadOnly();
            }
        }

        public int Gold { get; private set; }

        public int Mushrooms { get; private set; }

        /// <summary>
        /// Member donations are capped at 500, then 10 points are added for each raid step up to
        /// 50. Example: donations totaling 620 and a NextRaid value of 13 give min(500, 620) +
        /// min(12, 50) * 10 = 620.
        /// </summary>
        public int TotalMasterGroupSkill
        {
            get
            {
                return Math.Min(500, Member.ToList().Sum((GuildPlayer m) => m.OwnMasterSkill)) + Math.Min((int)NextRaid - 1, 50) * 10;
            }
        }

        /// <summary>
        /// Same formula as TotalMasterGroupSkill, using treasure donations.
        /// </summary>
        public int TotalTreasureGroupSkill
        {
            get
            {
                return Math.Min(500, Member.ToList().Sum((GuildPlayer m) => m.OwnTreasureSkill)) + Math.Min((int)NextRaid - 1, 50) * 10;
            }
        }

        /// <summary>
        /// A new copy on every get, so looping over it does not hold _member, and changes to the
        /// copy do not affect the guild.
        /// </summary>
        public ReadOnlyCollection<GuildPlayer> Member
        {
            get
            {
                return _member.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Wraps the live list and does not copy it, so callers see later changes to the same list.
        /// </summary>
        public ReadOnlyCollection<GuildRaid> Raids
        {
            get
            {
                return _raids.AsReadOnly();
            }
        }

        public Dictionary<GuildBuildingType, (double, int)> GuildSkillPrice { get; set; }

        public GuildRaidType NextRaid { get; private set; }

        public GuildPortal Portal { get; private set; }

        /// <summary>
        /// Null until InitGuildMessages runs, which UpdateGroupSave and UpdateGuildChat trigger.
        /// </summary>
        public List<GuildMessage> Messages { get; private set; }

        public Server Server { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<GenericEventArgs<GuildMessage>> OnNewMessage;

        public event EventHandler OnMessageClear;

        /// <summary>
        /// For each subscriber: a target that implements ISynchronizeInvoke and needs marshaling is
        /// invoked on its own thread; a target that does not implement it (including static
        /// handlers, whose Target is null) is run through BaseProgram.Instance.Invoker; any other
        /// target is called directly. An empty name tells listeners that all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
            foreach (PropertyChangedEventHandler h in handler.GetInvocationList())
            {
                ISynchronizeInvoke target = h.Target as ISynchronizeInvoke;
                if (target != null && target.InvokeRequired)
                {
                    target.Invoke(h, new object[] { this, e });
                }
                else if (target == null)
                {
                    BaseProgram.Instance.Invoker.Invoke(new Action(delegate
                    {
                        h(this, e);
                    }));
                }
                else
                {
                    h(this, e);
                }
            }
        }

        public override string ToString()
        {
            return Name + " (" + this.Server.Url + ")";
        }

        public override bool Equals(object obj)
        {
            Guild guild = obj as Guild;
            return guild != null && Name.Equals(guild.Name, StringComparison.CurrentCultureIgnoreCase) && this.Server.Url.Equals(guild.Server.Url, StringComparison.CurrentCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lowercases both parts to stay consistent with the case-insensitive Equals.
            return (Name.ToLower() + this.Server.Url.ToLower()).GetHashCode();
        }

        /// <summary>
        /// Checks own guilds first, then foreign ones, and creates and registers a foreign guild on
        /// a miss, so a non-empty name never returns null. The two registries are locked one after
        /// the other, not together.
        /// </summary>
        public static Guild GetOtherGuild(Server server, string guildname)
        {
            if (string.IsNullOrEmpty(guildname))
            {
                return null;
            }
            lock (_guilds)
            {
                if (_guilds.TryGetValue(server.Url + guildname, out Guild ownGuild))
                {
                    return ownGuild;
                }
            }
            lock (_foreignGuilds)
            {
                if (_foreignGuilds.TryGetValue(server.Url + guildname, out Guild foreignGuild))
                {
                    return foreignGuild;
                }
                Guild guild = new Guild(guildname)
                {
                    Server = server
                };
                _foreignGuilds.Add(server.Url + guildname, guild);
                return guild;
            }
        }

        /// <summary>
        /// A linear scan over both registries by Id; Id stays 0 until UpdateGroupSave sets it.
        /// </summary>
        private static bool TryGetGuild(long guildId, out Guild guild)
        {
            lock (_guilds)
            {
                guild = _guilds.Values.FirstOrDefault((Guild g) => g.Id == guildId);
                if (guild != null)
                {
                    return true;
                }
            }
            lock (_foreignGuilds)
            {
                guild = _foreignGuilds.Values.FirstOrDefault((Guild g) => g.Id == guildId);
                if (guild != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for an id of 0 or less. On a cache miss it sends a GuildCommand through a
        /// random logged-in server account and then scans again, so it returns a guild only if one
        /// with that Id is in a registry after the send, and null otherwise, including when the
        /// server has no logged-in account.
        /// </summary>
        public static Guild GetOtherGuild(Server server, long guildId)
        {
            if (guildId <= 0L)
            {
                return null;
            }
            if (TryGetGuild(guildId, out Guild guild))
            {
                return guild;
            }
            Account account = server.GetRandomAccount(true);
            if (account == null)
            {
                return null;
            }
            server.Send(account, new GuildCommand(guildId));
            TryGetGuild(guildId, out Guild loadedGuild);
            return loadedGuild;
        }

        /// <summary>
        /// Like GetOtherGuild by name, but it tolerates a null server: the key then is just the
        /// name, and the new foreign guild has a null Server.
        /// </summary>
        public static Guild GetOrInsertGuild(string guildname, Server server)
        {
            Guild guild = null;
            lock (_guilds)
            {
                if (_guilds.TryGetValue(server?.Url + guildname, out Guild ownGuild))
                {
                    guild = ownGuild;
                }
            }
            lock (_foreignGuilds)
            {
                if (guild == null && _foreignGuilds.TryGetValue(server?.Url + guildname, out Guild foreignGuild))
                {
                    guild = foreignGuild;
                }
                if (guild == null)
                {
                    guild = new Guild(guildname)
                    {
                        Server = server
                    };
                    _foreignGuilds.Add(server?.Url + guildname, guild);
                }
            }
            return guild;
        }

        /// <summary>
        /// Returns null when the account has no guild name or the name is "0". The registry is
        /// checked, then checked again under the lock before a guild is created, so only the thread
        /// that adds the guild runs the first UpdateGroupSave and loads the raids; that work runs
        /// outside the lock.
        /// </summary>
        public static Guild InitAccountGuild(Account acc, string groupsave, GuildPlayer[] initMember)
        {
            string key = acc.Server.Url + acc.GuildName;
            if (string.IsNullOrEmpty(acc.GuildName) || acc.GuildName == "0")
            {
                return null;
            }
            Guild guild = null;
            Guild existingGuild;
            lock (_guilds)
                _guilds.TryGetValue(key, out existingGuild);
            if (existingGuild != null)
            {
                guild = existingGuild;
            }
            else
            {
                bool created = false;
                lock (_guilds)
                {
                    if (_guilds.TryGetValue(key, out Guild lockedGuild))
                    {
                        guild = lockedGuild;
                    }
                    else
                    {
                        guild = new Guild(acc.GuildName)
                        {
                            Server = acc.Server
                        };
                        _guilds.Add(key, guild);
                        created = true;
                    }
                }
                if (created)
                {
                    // ownGuild is true, so an empty initMember falls back to Member, which is
                    // still empty for a new guild.
                    guild.UpdateGroupSave(initMember, groupsave, acc.Server, true);
                    guild._raids = GuildRaid.getRaids();
                }
            }
            // If a member has the account's name, its guild fields are first copied onto the
            // account, and then the account takes that member's place in the list.
            lock (guild._member)
            {
                GuildPlayer member = guild.Member.Where((GuildPlayer m) => m.Name == acc.Name).FirstOrDefault();
                if (member != null)
                {
                    acc.AttackStatus = member.AttackStatus;
                    acc.OwnTreasureSkill = member.OwnTreasureSkill;
                    acc.OwnMasterSkill = member.OwnMasterSkill;
                    acc.GuildRank = member.GuildRank;
                    acc.LastOnline = member.LastOnline;
                    acc.PlayerGuildIndex = member.PlayerGuildIndex;
                    acc.PlayerID = member.PlayerID;
                    acc.PortalFought = member.PortalFought;
                    guild._member[guild._member.IndexOf(member)] = acc;
                }
                return guild;
            }
        }

        /// <summary>
        /// Sends the poll through the first logged-in Account member. When there is none, a random
        /// logged-in server account asks for this guild by name and then sends the poll itself;
        /// nothing is sent if the server has no logged-in account.
        /// </summary>
        public void update(Account account = null)
        {
            List<Account> accounts = Member.OfType<Account>().Where((Account a) => a.IsLoggedIn).ToList();
            if (accounts.Count == 0)
            {
                account = this.Server.GetRandomAccount(true);
                account?.Send(new GuildCommand(Name));
            }
            if (account != null)
            {
                accounts.Add(account);
            }
            accounts.FirstOrDefault()?.Send(new GuildPollCommand());
        }

        /// <summary>
        /// Refreshes every non-Account member with a CharacterCommand, sent one after another while
        /// _member stays locked. A not-found response marks the player NotExisting; a success
        /// copies in the returned player; a null response (no account available) leaves the player
        /// unchanged.
        /// </summary>
        public void UpdateGildMember()
        {
            lock (_member)
            {
                foreach (GuildPlayer player in Member)
                {
                    if (!(player is Account))
                    {
                        Response response = GetRandomAccount(false)?.Send(new CharacterCommand(player.Name));
                        if (response?.ErrorType == ResponseType.ERR_LOGIN_FAILED_OR_PLAYERNOTFOUND)
                        {
                            player.NotExisting = true;
                        }
                        else if (response?.IsError == false)
                        {
                            player.UpdateWithOther(response.OtherPlayer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each member field sits in a run of slots starting at a fixed base, indexed by the
        /// member's position, so member 3's level is at 64 + 3 = 67 and its skill at 214 + 3 = 217.
        /// Values that fail to parse are skipped, except LastOnline and the portal time, which use
        /// long.Parse and throw on a non-numeric value.
        /// </summary>
        private static void SetMemberPropertyFromGuildData(Server server, GuildPlayer player, List<string> guildData, int offset)
        {
            // Levels are not written to Account members, so they keep the level they track
            // themselves.
            if (int.TryParse(guildData[64 + offset], out int level) && !(player is Account))
            {
                player.Level = level;
            }
            if (int.TryParse(guildData[445 + offset], out int attackState))
            {
                // Only the last two digits decide the state: 0 None, 1 Defense, 10 Fight, anything
                // else Both. For example 201 gives 1 (Defense) and 111 gives 11 (Both).
                switch (attackState % 100)
                {
                    case 0:
                        player.AttackStatus = GuildPlayer.AttackState.None;
                        break;
                    case 1:
                        player.AttackStatus = GuildPlayer.AttackState.Defense;
                        break;
                    case 10:
                        player.AttackStatus = GuildPlayer.AttackState.Fight;
                        break;
                    default:
                        player.AttackStatus = GuildPlayer.AttackState.Both;
                        break;
                }
            }
            player.LastOnline = server.GetLocalTime(long.Parse(guildData[114 + offset]), 0);
            if (int.TryParse(guildData[214 + offset], out int treasureSkill))
            {
                player.OwnTreasureSkill = treasureSkill;
            }
            if (int.TryParse(guildData[264 + offset], out int masterSkill))
            {
                player.OwnMasterSkill = masterSkill;
            }
            if (int.TryParse(guildData[314 + offset], out int rank))
            {
                switch (rank)
                {
                    case 1:
                        player.GuildRank = GuildRank.Founder;
                        break;
                    case 2:
                        player.GuildRank = GuildRank.Officer;
                        break;
                    case 3:
                        player.GuildRank = GuildRank.Member;
                        break;
                    case 4:
                        player.GuildRank = GuildRank.Invited;
                        break;
                    default:
                        player.GuildRank = GuildRank.None;
                        break;
                }
            }
            long portalTime = long.Parse(guildData[164 + offset]);
            // True only when the portal time, in server-local time, falls on today's local date.
            player.PortalFought = server.GetLocalTime(portalTime, 0).Date == DateTime.Now.Date;
            if (long.TryParse(guildData[14 + offset], out long playerId))
            {
                player.PlayerID = playerId;
            }
            // Records the member's slot index for later use with this data.
            player.PlayerGuildIndex = offset;
            player.GuildPetSkill = SFTools.ConvertToInt64(guildData[390 + offset], 0L, false);
        }

        /// <summary>
        /// With ownGuild and an empty member array, the current members are parsed again in place.
        /// Guild-level fields come from fixed indexes of the parsed list, several of them packed:
        /// the same entries 6 and 7 give Treasure and Master through LowerBits and the portal
        /// values through UpperBits.
        /// </summary>
        public void UpdateGroupSave(GuildPlayer[] member, string raw, Server server, bool ownGuild = false)
        {
            bool changed = false;
            GuildPlayer[] members = ownGuild && member.Length == 0 && Member != null ? Member.ToArray() : member;
            List<string> data = SFTools.MakeList(raw, false);
            if (int.TryParse(data[13], out int honor))
            {
                Honor = honor;
            }
            if (int.TryParse(data[1], out int gold))
            {
                // The raw value is divided by 100 with integer division, so 123456 becomes 1234.
                Gold = gold / 100;
            }
            Id = SFTools.ConvertToInt64(data[0], 0L, false);
            Mushrooms = SFTools.LowerBits(data[2]);
            this.Fortress = SFTools.LowerBits(data[5]);
            Treasure = SFTools.LowerBits(data[6]);
            Master = SFTools.LowerBits(data[7]);
            KnightHall = SFTools.LowerBits(data[370]);
            // A first guess from entry 9; if entry 364 parses, it is replaced by the check for the
            // attacked-guild ID 1000000.
            IsRaid = SFTools.LowerBits(data[9]) != 0;
            if (int.TryParse(data[8], out int nextRaid))
            {
                // Stored one higher than the raw value, which is why the group skill totals
                // subtract 1 again.
                NextRaid = (GuildRaidType)(nextRaid + 1);
            }
            if (int.TryParse(data[364], out int attackedGuildId))
            {
                AttackedGuildID = attackedGuildId;
                IsRaid = AttackedGuildID == 1000000;
            }
            NextFight = server.GetLocalTime(long.Parse(data[365]), 0);
            if (int.TryParse(data[366], out int attackingGuildId))
            {
                AttackingGuildID = attackingGuildId;
            }
            NextDefense = server.GetLocalTime(long.Parse(data[367]), 0);
            GuildPetID = int.Parse(data[377]);
            GuildPetLevel = int.Parse(data[378]);
            GuildPetHydraLastBattle = server.GetLocalTime(long.Parse(data[382]), 0);
            GuildPetHydraLastDefeat = server.GetLocalTime(long.Parse(data[381]), 0);
            GuildPetHydraCurrentLife = long.Parse(data[383]);
            GuildPetHydraMaxLife = long.Parse(data[384]);
            SkillJar hydraSkills = new SkillJar(int.Parse(data[385]), int.Parse(data[386]), int.Parse(data[387]), int.Parse(data[388]), int.Parse(data[389]));
            GuildPetHydraSkills = new Skills(hydraSkills, default(SkillJar), 0d, 0d, 0d, 0d, 0d);
            // A new portal object on each update, which replaces the one from the constructor.
            Portal = new GuildPortal(this)
            {
                LifePercent = SFTools.UpperBits(data[6]),
                Progress = SFTools.UpperBits(data[7])
            };
            for (int n = 0; n < members.Length; n++)
            {
                SetMemberPropertyFromGuildData(server, members[n], data, n);
            }
            Portal.Guild = this;
            List<GuildPlayer> newMembers = new List<GuildPlayer>();
            // An empty member array leaves the member list as it is; only a non-empty array
            // reconciles it.
            if (members.Length != 0)
            {
                lock (_member)
                {
                    for (int q = 0; q < _member.Count; q++)
                    {
                        // Contains uses GuildPlayer equality, so entries absent from the new array
                        // are dropped.
                        if (!members.Contains(_member[q]))
                        {
                            _member.Remove(_member[q]);
                            // Steps back so the element that shifted into the removed slot is also
                            // checked.
                            q--;
                            changed = true;
                        }
                    }
                    for (int r = 0; r < members.Length; r++)
                    {
                        if (!_member.Contains(members[r]))
                        {
                            // Inserts at the member's index in the new array to keep the server's
                            // order.
                            _member.Insert(r, members[r]);
                            newMembers.Add(members[r]);
                            changed = true;
                        }
                    }
                    for (int k = 0; k < _member.Count; k++)
                    {
                        // Replaces an entry with the matching logged-in bot Account, so the list
                        // holds the live account objects.
                        Account loggedInAccount = Bot.CurrentBot.ThreadSafeAccounts.Where((Account account) => account.IsLoggedIn && account.Equals(_member[k])).FirstOrDefault();
                        if (loggedInAccount != null)
                        {
                            _member[k] = loggedInAccount;
                        }
                    }
                    // Copies the freshly parsed values by name onto the list entries, which may be
                    // other objects than those passed in (for example swapped-in accounts).
                    foreach (GuildPlayer source in members)
                    {
                        foreach (GuildPlayer target in _member)
                        {
                            if (target.Name == source.Name)
                            {
                                target.AttackStatus = source.AttackStatus;
                                target.OwnTreasureSkill = source.OwnTreasureSkill;
                                target.OwnMasterSkill = source.OwnMasterSkill;
                                target.GuildRank = source.GuildRank;
                                target.LastOnline = source.LastOnline;
                                target.PlayerGuildIndex = source.PlayerGuildIndex;
                                target.PlayerID = source.PlayerID;
                                target.PortalFought = source.PortalFought;
                                target.Potion1 = source.Potion1;
                                target.Potion2 = source.Potion2;
                                target.Potion3 = source.Potion3;
                            }
                        }
                    }
                }
            }
            // Only members added in this call get the server assigned.
            foreach (GuildPlayer newMember in newMembers)
            {
                newMember.Server = server;
            }
            if (Messages == null)
            {
                InitGuildMessages();
            }
            // Only a change in the member list sends the catch-all notification; the property
            // setters have already reported their own changes.
            if (changed)
            {
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// Locks on a string literal; literals are interned, so this one lock is shared by every
        /// guild in the process. The Messages check repeats inside the lock so only one caller
        /// creates the list, and the database load runs only when StoreGuildMessages is enabled.
        /// </summary>
        private void InitGuildMessages()
        {
            lock ("CreateLocalGuildMessageStorage")
            {
                if (Messages != null)
                {
                    return;
                }
                if (_data.ContainsKey(this.Server.Url + Name) && _data[this.Server.Url + Name] != null)
                {
                    Messages = _data[this.Server.Url + Name];
                    return;
                }
                Messages = new List<GuildMessage>();
                if (!GlobalSettings.Settings.StoreGuildMessages)
                {
                    return;
                }
                lock (Messages)
                {
                    DatabaseManager.LoadGuildMessages(this).ForEach(delegate (GuildMessage m)
                    {
                        Messages.Add(m);
                    });
                }
            }
        }

        /// <summary>
        /// Picks uniformly among Account members (only logged-in ones when asked); with none, it
        /// falls back to a random logged-in account of the server.
        /// </summary>
        public Account GetRandomAccount(bool loggedIn = false)
        {
            Account[] accounts = Member.OfType<Account>().Where((Account p) => !loggedIn || p.IsLoggedIn).ToArray();
            if (accounts.Length != 0)
            {
                return accounts[Random.Shared.Next(accounts.Length)];
            }
            return this.Server.GetRandomAccount(true);
        }

        /// <summary>
        /// Only removes guildlog.dat when it exists.
        /// </summary>
        public static void load()
        {
            if (!File.Exists("guildlog.dat"))
            {
                return;
            }
            File.Delete("guildlog.dat");
        }

        /// <summary>
        /// Walks Guilds, which holds only own guilds, so messages of foreign guilds are not
        /// written.
        /// </summary>
        public static void save()
        {
            foreach (Guild guild in Guilds)
            {
                DatabaseManager.SaveGuildMessages(guild);
            }
        }

        /// <summary>
        /// Splits the raw string on ';' and adds each whisper not already present, raising
        /// OnNewMessage for each one while Messages is locked.
        /// </summary>
        public void UpdateWhispers(string chatwhisper, Account account)
        {
            IEnumerable<WhisperMessage> whispers = chatwhisper.Split(';', StringSplitOptions.None).Select((string s) => new WhisperMessage(s, this, account));
            lock (Messages)
            {
                foreach (WhisperMessage whisperMessage in whispers)
                {
                    if (!Messages.Contains(whisperMessage))
                    {
                        Messages.Add(whisperMessage);
                        BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage>
                        {
                            Value = whisperMessage
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Drops entries of 4 characters or fewer and reverses the parsed order before merging. A
        /// message missing from Messages is still skipped when its neighbors in the new list
        /// already surround a matching entry (by the two-argument Equals with false).
        /// </summary>
        public void UpdateGuildChat(string chathistory)
        {
            GuildMessage[] newMessages = SFTools.MakeList(chathistory, false).Where((string s) => s.Length > 4).Select((string s) => new GuildMessage(s, this)).ToArray();
            Array.Reverse(newMessages);
            if (Messages == null)
            {
                InitGuildMessages();
                if (Messages == null)
                {
                    return;
                }
            }
            lock (Messages)
            {
                for (int i = 0; i < newMessages.Length; i++)
                {
                    GuildMessage guildMessage = newMessages[i];
                    if (!Messages.Contains(guildMessage))
                    {
                        // Indexes of stored messages matching the previous new message, leaving
                        // out the last stored index so n + 1 stays in range.
                        int[] previousPositions = i > 0
                            ? Messages.Select((GuildMessage msg, int n) => new { msg, n })
                                .Where(p => p.msg.Equals(newMessages[i - 1], false) && p.n < Messages.Count - 1)
                                .Select(p => p.n)
                                .ToArray()
                            : null;
                        // Indexes of stored messages matching the next new message, leaving out
                        // index 0 so n - 1 stays in range.
                        int[] nextPositions = i < newMessages.Length - 1
                            ? Messages.Select((GuildMessage msg, int n) => new { msg, n })
                                .Where(p => p.msg.Equals(newMessages[i + 1], false) && p.n > 0 && Messages.Count > p.n)
                                .Select(p => p.n)
                                .ToArray()
                            : null;
                        bool hasPrevious = previousPositions != null && previousPositions.Length != 0;
                        bool hasNext = nextPositions != null && nextPositions.Length != 0;
                        bool followsPrevious = hasPrevious && previousPositions.Any((int n) => Messages[n + 1].Equals(guildMessage, false));
                        bool precedesNext = hasNext && nextPositions.Any((int n) => Messages[n - 1].Equals(guildMessage, false));
                        // Adds when no neighbor was found, or when a found neighbor does not sit
                        // next to a match. Example: new [A, B, C], stored [A, B2, C] where B2
                        // matches B only under Equals(..., false); B has A before it and C after
                        // it, so it is not added.
                        if (!(hasPrevious | hasNext) || (hasPrevious && !followsPrevious || hasNext && !precedesNext))
                        {
                            Messages.Add(guildMessage);
                            BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage>
                            {
                                Value = guildMessage
                            });
                        }
                    }
                }
            }
        }

        public void send(Account acc, string message)
        {
            // "/w name text" and "@name text" become whispers, with the name ending at the first
            // space; a name without text sends nothing.
            if (message.StartsWith("/w ") || message.StartsWith('@'))
            {
                // "@" strips 1 character and "/w " strips 3. For example "@Bob hi there" becomes
                // "Bob hi there", the space is at 3, the target is "Bob" and the text is "hi
                // there".
                int start = message.StartsWith('@') ? 1 : 3;
                message = message.Substring(start);
                int space = message.IndexOf(' ');
                if (space < 0)
                    return;
                Player target = new Player(acc.Server)
                {
                    Name = message.Substring(0, space)
                };
                whisper(acc, message.Substring(space + 1), target);
                return;
            }
            // The command is answered locally: a message authored "TORLELIX" with the account's
            // arena XP is added to Messages and announced, and nothing goes to the server.
            if (message.StartsWith("/arenaxp"))
            {
                GuildMessage guildMessage = new GuildMessage(acc, string.Format(TorleLix.Properties.Resources.ChatArenaXP, acc.ArenaXP))
                {
                    Date = DateTime.Now.ToShortDateString(),
                    Author = "TORLELIX",
                    Time = DateTime.Now.ToShortTimeString()
                };
                lock (Messages)
                {
                    Messages.Add(guildMessage);
                }
                BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage>
                {
                    Value = guildMessage
                });
                return;
            }
            acc.Send(new SendGuildMessageCommand(message));
        }

        /// <summary>
        /// The whisper is sent while Messages is locked; only a response without an error stores it
        /// and raises OnNewMessage.
        /// </summary>
        public void whisper(Account acc, string message, Player target)
        {
            WhisperMessage whisperMessage = new WhisperMessage(acc, target, message);
            lock (Messages)
            {
                SendWhisperMessageCommand command = new SendWhisperMessageCommand(message, target);
                if (acc.Send(command).IsError)
                {
                    return;
                }
                Messages.Add(whisperMessage);
                BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage>
                {
                    Value = whisperMessage
                });
            }
        }

        public static void ChangeGuildInfo(Account acc, string description, string emblemcode)
        {
            acc.Send(new SetGuildInfoCommand(description, emblemcode));
        }

        /// <summary>
        /// Uses the last Founder Account found among the members and returns false when no bot
        /// account is founder.
        /// </summary>
        public bool ChangeGuildInfo(string description, string emblemcode)
        {
            Account founder = null;
            foreach (GuildPlayer player in Member)
            {
                if (player is Account && player.GuildRank == GuildRank.Founder)
                {
                    founder = player as Account;
                }
            }
            if (founder != null)
            {
                ChangeGuildInfo(founder, description, emblemcode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the current emblem by passing CoatCode.
        /// </summary>
        public bool changeGuildInfo(string description)
        {
            return this.ChangeGuildInfo(description, CoatCode);
        }

        /// <summary>
        /// Checks the rank locally before sending, then maps known server errors to results; any
        /// other error is logged and returned as OtherError.
        /// </summary>
        public static StartFightResult StartRaid(Account acc)
        {
            if (acc.GuildRank != GuildRank.Founder && acc.GuildRank != GuildRank.Officer)
            {
                return StartFightResult.ERR_NO_PERMISSION;
            }
            Response response = acc.Send(new StartRaidCommand());
            if (response.ErrorType == ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK || response.ErrorType == ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK_OLD)
            {
                return StartFightResult.ERR_GUILD_ALREADY_UNDER_ATTACK;
            }
            if (response.ErrorType == ResponseType.ERR_GUILD_FIGHT_TOO_EXPENSIVE || response.ErrorType == ResponseType.ERR_TOO_EXPENSIVE_GOLD)
            {
                return StartFightResult.ERR_GUILD_FIGHT_TOO_EXPENSIVE;
            }
            if (response.ErrorType == ResponseType.ERR_GUILD_ATTACK_NOT_FOUND)
            {
                return StartFightResult.ERR_GUILD_NOT_FOUND;
            }
            if (response.ErrorType == ResponseType.ERR_GUILD_ATTACK_3000_POINTS)
            {
                return StartFightResult.ERR_3000_POINTS;
            }
            if (response.IsError)
            {
                acc.Log.writeLog(TorleLix.Properties.Resources.ErrGuildFight + ": " + response.ErrorString, LogWeight.Error, LogSource.Guild, null, false);
                return StartFightResult.OtherError;
            }
            return StartFightResult.Ok;
        }

        /// <summary>
        /// Relies on the GuildRank ordering: any account rank at or above Officer counts.
        /// </summary>
        public bool OfficerAvailable()
        {
            return Member.OfType<Account>().Any((Account p) => p.GuildRank >= GuildRank.Officer);
        }

        public bool FounderAvailable()
        {
            return Member.OfType<Account>().Any((Account p) => p.GuildRank >= GuildRank.Founder);
        }

        /// <summary>
        /// Averages only members ranked above Invited, and the cast truncates, so levels 100 and
        /// 101 give 100. LINQ Average throws when no member qualifies.
        /// </summary>
        public int getLevelAverage()
        {
            return (int)Member.Where((GuildPlayer p) => p.GuildRank > GuildRank.Invited).Average((GuildPlayer p) => p.Level);
        }

        /// <summary>
        /// Same permission check and error mapping as StartRaid, but for an attack on the given
        /// guild.
        /// </summary>
        public static StartFightResult StartGuildFight(Guild target, Account acc)
        {
            StartFightResult LogAndReturnError(Account account, string errorTxt)
            {
                account.Log.writeLog(TorleLix.Properties.Resources.ErrGuildFight + ": " + errorTxt, LogWeight.Error, LogSource.Guild, null, false);
                return StartFightResult.OtherError;
            }

            if (acc.GuildRank != GuildRank.Founder && acc.GuildRank != GuildRank.Officer)
            {
                return StartFightResult.ERR_NO_PERMISSION;
            }
            Response response = acc.Send(new AttackGuildCommand(target));
            switch (response.ErrorType)
            {
                case ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK:
                case ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK_OLD:
                    return StartFightResult.ERR_GUILD_ALREADY_UNDER_ATTACK;
                case ResponseType.ERR_GUILD_FIGHT_TOO_EXPENSIVE:
                case ResponseType.ERR_TOO_EXPENSIVE_GOLD:
                    return StartFightResult.ERR_GUILD_FIGHT_TOO_EXPENSIVE;
                case ResponseType.ERR_GUILD_ATTACK_NOT_FOUND:
                    return StartFightResult.ERR_GUILD_NOT_FOUND;
                case ResponseType.ERR_GUILD_ATTACK_3000_POINTS:
                    return StartFightResult.ERR_3000_POINTS;
            }
            if (response.IsError)
            {
                return LogAndReturnError(acc, response.ErrorString);
            }
            return StartFightResult.Ok;
        }

        /// <summary>
        /// Sends the current skill level with the command and, on success, sets the local value to
        /// that level plus 1 without waiting for a fresh guild update.
        /// </summary>
        public static bool UpgradeTreasureOfGold(Account acc)
        {
            if (acc == null)
            {
                return false;
            }
            int treasureSkill = acc.OwnTreasureSkill;
            IncreaseGuildSkillCommand command = new IncreaseGuildSkillCommand(GuildBuildingType.Treasure, acc.OwnTreasureSkill);
            if (acc.Send(command).IsError)
            {
                return false;
            }
            acc.Log.writeLog(string.Format(TorleLix.Properties.Resources.gildenAktion, acc.Name, TorleLix.Properties.Resources.Goldschatz), LogWeight.Info, LogSource.Guild, null, false);
            acc.OwnTreasureSkill = treasureSkill + 1;
            return true;
        }

        public static bool UpgradeMaster(Account acc)
        {
            if (acc == null)
            {
                return false;
            }
            int masterSkill = acc.OwnMasterSkill;
            IncreaseGuildSkillCommand command = new IncreaseGuildSkillCommand(GuildBuildingType.Instructor, acc.OwnMasterSkill);
            if (acc.Send(command).IsError)
            {
                return false;
            }
            acc.Log.writeLog(string.Format(TorleLix.Properties.Resources.gildenAktion, acc.Name, TorleLix.Properties.Resources.Lehrmeister), LogWeight.Info, LogSource.Guild, null, false);
            acc.OwnMasterSkill = masterSkill + 1;
            return true;
        }

        public static bool UpgradeGuildPet(Account acc)
        {
            if (acc == null)
            {
                return false;
            }
            long petSkill = acc.GuildPetSkill;
            // The long skill value is narrowed to int for the command.
            IncreaseGuildSkillCommand command = new IncreaseGuildSkillCommand(GuildBuildingType.GuildPet, (int)acc.GuildPetSkill);
            if (acc.Send(command).IsError)
            {
                return false;
            }
            acc.Log.writeLog(string.Format(TorleLix.Properties.Resources.gildenAktion, acc.Name, TorleLix.Properties.Resources.upgradedGuildPet), LogWeight.Info, LogSource.Guild, null, false);
            acc.GuildPetSkill = petSkill + 1L;
            return true;
        }

        public static void InviteGuild(Player player, Account acc)
        {
            acc.Send(new InvitePlayerCommand(player));
        }

        /// <summary>
        /// A Member is made officer; an Officer is passed to SetMasterCommand; other ranks send
        /// nothing.
        /// </summary>
        public static void Promote(GuildPlayer player, Account acc)
        {
            if (player.GuildRank == GuildRank.Member)
            {
                acc.Send(new ToggleOfficerCommand(player, acc, true));
                return;
            }
            if (player.GuildRank == GuildRank.Officer)
            {
                acc.Send(new SetMasterCommand(player));
            }
        }

        public static void Kick(GuildPlayer player, Account acc)
        {
            acc.Send(new KickPlayerCommand(player));
        }

        /// <summary>
        /// Runs on a new thread: refreshes non-account members over the network, writes the CSV as
        /// UTF-8 with a byte order mark, then opens it with the shell. Only a failure to open is
        /// caught and logged; a failed write is not.
        /// </summary>
        public void SaveGuildDump(string filename)
        {
            PerformanceHelper.createThread(delegate
            {
                UpdateGildMember();
                string csv = CreateCSVDump();
                byte[] content = Encoding.UTF8.GetBytes(csv);
                byte[] bytes = Encoding.UTF8.GetPreamble().Concat(content).ToArray();
                File.WriteAllBytes(filename, bytes);
                try
                {
                    Process.Start(new ProcessStartInfo(filename)
                    {
                        UseShellExecute = true
                    });
                }
                catch (Exception)
                {
                    Log.GeneralLog.writeLog("Could not open the saved file. Please open it manually (" + filename + ").", LogWeight.Warn, LogSource.Guild, null, false);
                }
            }, "saveGuildDump", false).Start();
        }

        /// <summary>
        /// One header row of localized column names, then one semicolon-joined row per member in
        /// Member order.
        /// </summary>
        private string CreateCSVDump()
        {
            string separator = ";";
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(TorleLix.Properties.Resources.Name + separator + TorleLix.Properties.Resources.Rank + separator + TorleLix.Properties.Resources.Ehre + separator + TorleLix.Properties.Resources.Level + separator + TorleLix.Properties.Resources.Scrapbook + separator + TorleLix.Properties.Resources.Strength + separator + TorleLix.Properties.Resources.Intelligence + separator + TorleLix.Properties.Resources.Dexterity + separator + TorleLix.Properties.Resources.Stamina + separator + TorleLix.Properties.Resources.Luck + separator + TorleLix.Properties.Resources.MedalAdventure + separator + TorleLix.Properties.Resources.MedalFriendship + separator + TorleLix.Properties.Resources.MedalGladiator + separator + TorleLix.Properties.Resources.MedalHeroe + separator + TorleLix.Properties.Resources.MedalHonor + separator + TorleLix.Properties.Resources.MedalMerchant + separator + TorleLix.Properties.Resources.MedalProgress + separator + TorleLix.Properties.Resources.MedalWork + separator + TorleLix.Properties.Resources.Mount + separator + TorleLix.Properties.Resources.Potion1 + separator + TorleLix.Properties.Resources.Potion2 + separator + TorleLix.Properties.Resources.Potion3 + separator + TorleLix.Properties.Resources.Mirror + separator + TorleLix.Properties.Resources.LastOnline + separator + TorleLix.Properties.Resources.DonatedGoldSkill + separator + TorleLix.Properties.Resources.DonatedInstrSkill);
            foreach (GuildPlayer player in Member)
            {
                List<object> values = new List<object>
                {
                    player.Name,
                    player.Rank,
                    player.Honor,
                    player.Level,
                    Math.Round(player.Album.Progress),
                    player.getStrength(null, null),
                    player.getIntelligence(null, null),
                    player.getDexterity(null, null),
                    player.getStamina(null, null),
                    player.getLuck(null, null),
                    player.MedalAdventure,
                    player.MedalFriendship,
                    player.MedalGladiator,
                    player.MedalHeroe,
                    player.MedalHonor,
                    player.MedalMerchant,
                    player.MedalProgress,
                    player.MedalWork,
                    player.Mount?.Speed() ?? 0,
                    player.Potion1,
                    player.Potion2,
                    player.Potion3,
                    Player.MirrorProgress,
                    player.LastOnline,
                    player.OwnTreasureSkill,
                    player.OwnMasterSkill
                };
                builder.AppendLine(string.Join(separator, values.ToArray()));
            }
            return builder.ToString();
        }
    }
}
