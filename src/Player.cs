/*
 * Models one player character as a set of properties that raise change notices, and feeds that
 * state into the fighter combat math it inherits. The state is filled in one of two ways.
 * updatePlayerSave decodes a flat list of save strings by position and reports whether anything
 * shown changed. Update and UpdateWithOther copy from an OtherPlayer fetched through a server
 * account. Most setters return early when the value is unchanged, so notices fire only on real
 * changes. The damage, stat and life overrides add potion, pet and portal bonuses, and identity
 * rests on name plus server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TorleLix.Common;

/// <summary>
/// Extends EquippableFighter, which supplies Weapon, OffHand, Equipment, Skills, MainStat,
/// DamageFactor and the base stat and life formulas used below.
/// </summary>
public class Player : EquippableFighter {
    private long experience;
    private long experienceNeeded;
    private bool isLoaded;
    private int medalProgress;
    private int medalHeroe;
    private int medalGladiator;
    private int medalAdventure;
    private int medalWork;
    private int medalMerchant;
    private int medalHonor;
    /// <summary>
    /// Backing field for MedalFriendship; the field and the property have different names.
    /// </summary>
    private int medalKindness;
    private int rank;
    private long honor;
    private ClassType @class;
    private int level;
    private Mount? mount;
    private Guild guild;
    private string guildName = "";
    private Potion potion1;
    private Potion potion2;
    private Potion potion3;
    private string description;
    private int portalLifeBonus;
    private int portalDamageBonus;
    private int arenaXP;
    private int armor;

    /// <summary>
    /// Per-pet-class bonus factors that getPetBonus reads, mapping each skill type to a single
    /// PetClass entry.
    /// </summary>
    public EnumMap<PetClass, double> PetBoni { get; set; } = new(0);

    /// <summary>
    /// Builds a player straight from save data. Server is taken from the account, or left null when
    /// the account is null, before the data is parsed.
    /// </summary>
    public Player(List<string> data, Account acc) : base("Player") {
        this.Server = acc?.Server;
        updatePlayerSave(data, acc);
    }

    /// <summary>
    /// Builds an empty player for a server, with zeroed skill jars and costs so later code finds a
    /// non-null Skills.
    /// </summary>
    public Player(Server s) : base("Player") {
        this.Server = s;
        this.Skills = new Skills(default(SkillJar), default(SkillJar), 0, 0, 0, 0, 0);
    }

    #region Attributes

    #region MetaData

    #region Name
    private string name = "";
    public string Name {
        get => name;
        set {
            if (name == value) {
                return;
            }
            name = value;
            NotifyPropertyChanged(nameof(Name));
        }
    }
    #endregion

    #region Experience
    public long Experience {
        get => experience;
        set {
            if (experience == value) {
                return;
            }
            experience = value;
            NotifyPropertyChanged(nameof(Experience));
            NotifyPropertyChanged(nameof(ExperienceStr));
        }
    }
    #endregion

    #region ExperienceForNextLevel
    public long ExperienceForNextLevel {
        get => experienceNeeded;
        set {
            if (experienceNeeded == value) {
                return;
            }
            experienceNeeded = value;
            NotifyPropertyChanged(nameof(ExperienceForNextLevel));
            NotifyPropertyChanged(nameof(ExperienceStr));
        }
    }
    #endregion

    /// <summary>
    /// Experience as a percentage of the next level, with two decimals. For example, 2500 of 10000
    /// gives "25.00 %", using the current culture's decimal separator.
    /// </summary>
    public string ExperienceInPercent => ((float)Experience / ExperienceForNextLevel * 100).ToString("0.00") + " %";

    /// <summary>
    /// Gives an empty string only when both experience values are zero. Otherwise it shows grouped
    /// experience and a whole percentage; 2500 of 10000 gives "2,500 (25%)", and the "0,0" format
    /// pads small values such as 5 to "05".
    /// </summary>
    public string ExperienceStr {
        get {
            if (Experience == 0 && ExperienceForNextLevel == 0) {
                return "";
            }
            return Experience.ToString("0,0") + " (" +
                    (Experience > 0 ? Math.Round((double)Experience / ExperienceForNextLevel * 100, 0) : 0) +
                        "%)";
        }
    }

    /// <summary>
    /// Shows "-" until an album exists, otherwise the album progress rounded to two decimals.
    /// </summary>
    public string AlbumString {
        get {
            if (Album == null) {
                return "-";
            }
            return Math.Round(Album.Progress, 2) + "%";
        }
    }

    public CharacterImage CharacterImage { get; protected set; }

    /// <summary>
    /// Turned true at the end of updatePlayerSave and updatePetSkills. A false value makes the next
    /// save parse report a view update.
    /// </summary>
    public virtual bool IsLoaded {
        get => isLoaded;
        protected set {
            if (isLoaded == value) {
                return;
            }
            isLoaded = value;
            NotifyPropertyChanged(nameof(IsLoaded));
        }
    }
    #endregion

    #region Medals

    #region MedalProgress
    public int MedalProgress {
        get => medalProgress;
        set {
            if (medalProgress == value) {
                return;
            }
            medalProgress = value;
            NotifyPropertyChanged(nameof(MedalProgress));
        }
    }
    #endregion

    #region MedalHeroe
    public int MedalHeroe {
        get => medalHeroe;
        set {
            if (medalHeroe == value) {
                return;
            }
            medalHeroe = value;
            NotifyPropertyChanged(nameof(MedalHeroe));
        }
    }
    #endregion

    #region MedalGladiator
    public int MedalGladiator {
        get => medalGladiator;
        set {
            if (medalGladiator == value) {
                return;
            }
            medalGladiator = value;
            NotifyPropertyChanged(nameof(MedalGladiator));
        }
    }
    #endregion

    #region MedalAdventure
    public int MedalAdventure
    {
        get => medalAdventure;
        set
        {
            if (medalAdventure == value)
            {
                return;
            }
            medalAdventure = value;
            NotifyPropertyChanged(nameof(MedalAdventure));
        }
    }

    #endregion MedalAdventure

    #region MedalWork
    public int MedalWork
    {
        get => medalWork;
        set
        {
            if (medalWork == value)
            {
                return;
            }
            medalWork = value;
            NotifyPropertyChanged(nameof(MedalWork));
        }
    }

    #endregion MedalWork

    #region MedalMerchant
    public int MedalMerchant
    {
        get => medalMerchant;
        set
        {
            if (medalMerchant == value)
            {
                return;
            }
            medalMerchant = value;
            NotifyPropertyChanged(nameof(MedalMerchant));
        }
    }

    #endregion MedalMerchant

    #region MedalHonor
    public int MedalHonor {
        get => medalHonor;
        set {
            if (medalHonor == value) {
                return;
            }
            medalHonor = value;
            NotifyPropertyChanged(nameof(MedalHonor));
        }
    }

    #endregion MedalHonor

    #region MedalKindness

    public int MedalFriendship {
        get => medalKindness;
        set {
            if (medalKindness == value) {
                return;
            }
            medalKindness = value;
            NotifyPropertyChanged(nameof(MedalFriendship));
        }
    }
    #endregion

    #endregion Medals

    #region Mirror
    public static bool HasMirror => true;
    public static int MirrorProgress => 13;
    public string MirrorPiecesString { get; private set; }
    #endregion

    #region MiscValues

    #region Rank
    public int Rank {
        get => rank;
        set {
            if (rank == value) {
                return;
            }
            rank = value;
            NotifyPropertyChanged(nameof(Rank));
        }
    }
    #endregion

    #region Honor
    public long Honor {
        get => honor;
        set {
            if (honor == value) {
                return;
            }
            honor = value;
            NotifyPropertyChanged(nameof(Honor));
        }
    }
    #endregion

    #region Class
    public ClassType Class {
        get => @class;
        set {
            if (@class == value) {
                return;
            }
            @class = value;
            NotifyPropertyChanged(nameof(Class));
        }
    }
    /// <summary>
    /// Localized display text for Class, recomputed on each read.
    /// </summary>
    public string ClassString => Class.ToLocalizedString();
    #endregion

    #region Level
    public int Level {
        get => level;
        set {
            if (level == value) {
                return;
            }
            level = value;
            NotifyPropertyChanged(nameof(Level));
        }
    }
    #endregion

    #region Mount
    /// <summary>
    /// Null when the save value does not match a defined Mount member; see updatePlayerSave.
    /// </summary>
    public Mount? Mount {
        get => mount;
        set {
            if (mount == value) {
                return;
            }
            mount = value;
            NotifyPropertyChanged(nameof(Mount));
        }
    }
    #endregion

    #region Guild

    public Guild? Guild {
        get => guild;
        set {
            if (guild == value) {
                return;
            }
            guild = value;
            NotifyPropertyChanged(nameof(Guild));
        }
    }

    /// <summary>
    /// Derived from the resolved Guild object, while GuildName below is the stored string and can
    /// differ from it.
    /// </summary>
    public string GuildNameComputed => this.Guild?.Name ?? "";

    public string GuildName {
        get => guildName;
        set {
            if (guildName == value) {
                return;
            }
            guildName = value;
            NotifyPropertyChanged(nameof(GuildName));
        }
    }
    #endregion

    #region Potions
    public Potion Potion1 {
        get => potion1;
        set {
            if (Equals(potion1, value)) {
                return;
            }
            potion1 = value;
            NotifyPropertyChanged(nameof(Potion1));
        }
    }
    public Potion Potion2 {
        get => potion2;
        set {
            if (Equals(potion2, value)) {
                return;
            }
            potion2 = value;
            NotifyPropertyChanged(nameof(Potion2));
        }
    }
    public Potion Potion3 {
        get => potion3;
        set {
            if (Equals(potion3, value)) {
                return;
            }
            potion3 = value;
            NotifyPropertyChanged(nameof(Potion3));
        }
    }

    /// <summary>
    /// Builds a new three-slot array on each read; empty slots stay null.
    /// </summary>
    public Potion[] Potions => new[] { Potion1, Potion2, Potion3 };

    #endregion

    #region Album
    public Scrapbook Album { get; set; }
    #endregion

    #region Description

    public string Description {
        get => description;
        set {
            if (description == value) {
                return;
            }
            description = value;
            NotifyPropertyChanged(nameof(Description));
        }
    }

    #endregion

    #region Server

    public Server Server { get; set; }

    #endregion Server

    #region PortalLifeBonus

    public int PortalLifeBonus {
        get => portalLifeBonus;
        set {
            if (portalLifeBonus == value) {
                return;
            }
            portalLifeBonus = value;
            NotifyPropertyChanged(nameof(PortalLifeBonus));
        }
    }

    #endregion PortalLifeBonus

    #region PortalDamageBonus

    /// <summary>
    /// Values above 50 are capped before the equality check. Setting 80 stores 50, and a later set
    /// of 80 raises no notice.
    /// </summary>
    public int PortalDamageBonus {
        get => portalDamageBonus;
        set {
            value = Math.Min(50, value);
            if (portalDamageBonus == value) {
                return;
            }
            portalDamageBonus = value;
            NotifyPropertyChanged(nameof(PortalDamageBonus));
        }
    }

    #endregion PortalDamageBonus

    #region ArenaXP

    public int ArenaXP {
        get => arenaXP;
        set {
            if (arenaXP == value) {
                return;
            }
            arenaXP = value;
            NotifyPropertyChanged(nameof(ArenaXP));
        }
    }

    #endregion ArenaXP

    public RaceType Race { get; set; }

    /// <summary>
    /// Unlike most setters here, this one and MaxDamageBase raise a notice on every set, even when
    /// the value is unchanged. updatePlayerSave compares old and new values itself.
    /// </summary>
    public long MinDamageBase {
        get => minDamageBase;
        set {
            minDamageBase = value;
            NotifyPropertyChanged(nameof(MinDamageBase));
        }
    }

    public long MaxDamageBase {
        get => maxDamageBase;
        set {
            maxDamageBase = value;
            NotifyPropertyChanged(nameof(MaxDamageBase));
        }
    }
    private long minDamageBase;
    private long maxDamageBase;

    public int Armor {
        get => armor;
        set {
            if (armor == value) {
                return;
            }
            armor = value;
            NotifyPropertyChanged(nameof(Armor));
        }
    }
    #endregion MiscValues

    #endregion Attributes

    public override string ToString() {
        return Name;
    }

    #region Damage

    /// <summary>
    /// Uses the main weapon's maximum, or MaxDamageBase when no weapon is equipped, plus the
    /// maximum of an off-hand weapon. The sum is floored at 1, then scaled by DamageFactor and by 1
    /// + MainStat/10, then raised by the portal percent. With max 100, DamageFactor 1, MainStat 200
    /// and portal 10: 100 × 21 = 2100, and 2100 + 210 = 2310.
    /// </summary>
    public override long getMaxDamage() {
        double wep1MaxDamage = this.Weapon != null ? this.Weapon.MaxDmg : MaxDamageBase;
        double weaponMax = wep1MaxDamage + ((OffHand as Weapon)?.MaxDmg ?? 0);

        weaponMax = Math.Max(1, weaponMax);

        weaponMax *= DamageFactor;

        // A main stat of zero counts as 1, so the multiplier never falls to exactly 1.
        long mainstat = this.MainStat == 0 ? 1 : this.MainStat;
        // The cast truncates here, and again for the portal share, so fractions are dropped at
        // each step.
        weaponMax = (long)(weaponMax * (1 + (mainstat / 10.0)));

        weaponMax += (long)(weaponMax * (this.PortalDamageBonus / 100.0));

        return (long)weaponMax;
    }

    /// <summary>
    /// Mirrors getMaxDamage with the minimum values, including the floor of 1, the zero-stat
    /// substitute, truncation and the portal bonus.
    /// </summary>
    public override long getMinDamage() {
        double wep1MinDamage = this.Weapon != null ? this.Weapon.MinDmg : MinDamageBase;
        double weaponMin = wep1MinDamage + ((OffHand as Weapon)?.MinDmg ?? 0);

        weaponMin = Math.Max(1, weaponMin);

        weaponMin *= DamageFactor;

        long mainstat = this.MainStat == 0 ? 1 : this.MainStat;
        weaponMin = (long)(weaponMin * (1 + (mainstat / 10.0)));

        weaponMin += (long)(weaponMin * (this.PortalDamageBonus / 100.0));

        return (long)weaponMin;
    }

    /// <summary>
    /// Unlike the min and max methods, this applies no main-stat multiplier and does not truncate.
    /// Min and max of both weapons are summed and then halved. Main 10–20 with off-hand 6–8 gives
    /// (10+20+6+8)/2 = 22, before DamageFactor and the portal percent.
    /// </summary>
    public override double getAverageWeaponDamage() {
        double averageDamage = 0;
        if (this.Weapon != null)
        {
            averageDamage += this.Weapon.MinDmg;
            averageDamage += this.Weapon.MaxDmg;
        }
        else
        {
            averageDamage += MinDamageBase;
            averageDamage += MaxDamageBase;
        }

        if (OffHand is Weapon secondWeapon)
        {
            averageDamage += secondWeapon.MinDmg;
            averageDamage += secondWeapon.MaxDmg;
        }

        averageDamage /= 2;

        averageDamage = Math.Max(1, averageDamage);

        averageDamage *= DamageFactor;

        var damageDouble = averageDamage;
        damageDouble += damageDouble * (this.PortalDamageBonus / 100.0);

        return damageDouble;
    }

    public override int getPortalDamageModifier() {
        return this.PortalDamageBonus;
    }

    public override int getPortalLifeModifier() {
        return this.PortalLifeBonus;
    }

    #endregion

    /// <summary>
    /// Refreshes this player from the server by name through any available account. It returns
    /// without changes when no account is found, or when the reply is an error or has no player.
    /// </summary>
    public virtual void Update() {
        var acc = this.Server.GetRandomAccount(true);
        var request = new CharacterCommand(Name);
        var resp = acc?.Send(request);
        if (resp?.OtherPlayer == null || resp.IsError) {
            return;
        }
        UpdateWithOther(resp.OtherPlayer);
    }

    /// <summary>
    /// Copies an OtherPlayer snapshot into this player and returns true only when the resolved
    /// guild object changed. A null snapshot returns false and changes nothing.
    /// </summary>
    public bool UpdateWithOther(OtherPlayer resp) {
        if (resp == null) {
            return false;
        }
        bool guildChanged = false;
        // Guild resolution needs a server. Without one, Guild stays as it was and the result is
        // false.
        if (this.Server != null) {
            var guild = Common.Guild.GetOtherGuild(this.Server, resp.GuildName);
            guildChanged = guild != this.Guild;
            this.Guild = guild;
        }
        Name = resp.Name;
        Experience = resp.Experience;
        ExperienceForNextLevel = resp.ExperienceForNextLevel;
        MedalProgress = resp.MedalProgress;
        MedalHeroe = resp.MedalHeroe;
        MedalGladiator = resp.MedalGladiator;
        MedalAdventure = resp.MedalAdventure;
        MedalWork = resp.MedalWork;
        MedalMerchant = resp.MedalMerchant;
        MedalHonor = resp.MedalHonor;
        MedalFriendship = resp.MedalFriendship;
        this.Rank = resp.Rank;
        this.Honor = resp.Honor;
        this.Class = resp.Class;
        this.Level = resp.Level;
        this.Mount = resp.Mount;
        this.GuildName = resp.GuildName;
        this.Potion1 = resp.Potion1;
        this.Potion2 = resp.Potion2;
        this.Potion3 = resp.Potion3;
        // Album, Description and Server are only filled when still null, so values already set are
        // never overwritten by the snapshot.
        this.Album ??= resp.Album;
        this.Description ??= resp.Description;
        this.Server ??= resp.Server;
        this.PortalLifeBonus = resp.PortalLifeBonus;
        this.PortalDamageBonus = resp.PortalDamageBonus;
        this.Race = resp.Race;
        this.MinDamageBase = resp.MinDamageBase;
        this.MaxDamageBase = resp.MaxDamageBase;
        this.Armor = resp.Armor;
        // Equipment and Skills likewise are taken from the snapshot only when missing. Existing
        // ones are kept and not merged.
        if (this.Equipment == null) {
            this.Equipment = resp.Equipment;
        }
        if (this.Skills == null) {
            this.Skills = resp.Skills;
        }

        return guildChanged;
    }

    /// <summary>
    /// Installs pet skill bonuses. It replaces Skills when absent or still null-initialized,
    /// otherwise merges into the existing object, and marks the player loaded either way.
    /// </summary>
    public void updatePetSkills(Skills skillBonus) {
        if (this.Skills == null || this.Skills.NullInitialized) {
            this.Skills = skillBonus;
        }
        else {
            this.Skills.mergePetSkills(skillBonus);
        }

        this.IsLoaded = true;
    }

    /// <summary>
    /// Decodes positional save strings into the player and returns whether any displayed value
    /// changed. Null or empty data returns false with no change. Otherwise entries up to index 498
    /// are read, so a shorter list, or a non-numeric entry, makes the parse calls throw.
    /// </summary>
    public virtual bool updatePlayerSave(List<string> data, Account acc) {
        // Sums six medal properties. MedalProgress and MedalHonor are left out, but they follow
        // Level and Honor, whose own checks already set the flag.
        int MedalCount() {
            return MedalHeroe + MedalGladiator + MedalAdventure + MedalWork + MedalMerchant + MedalFriendship;
        }
        if (data == null || data.Count == 0)
            return false;

        // The non-short-circuit | makes sure the new Album is built and assigned even when the
        // player is not loaded yet. Equals compares the old album with the newly assigned one.
        var needsViewUpdate =
            !this.IsLoaded | !Equals(Album, Album = new(data, acc));

        var originalLevel = this.Level;

        // Level must be set before UpdateMedals, because MedalProgress is derived from it.
        this.Level = SFTools.LowerBits(data[7]);

        needsViewUpdate |=
            !(originalLevel == this.Level);

        var originalHonor = Honor;
        // Honor, like Level, must be updated before UpdateMedals, which tiers MedalHonor from it.
        Honor = Convert.ToInt32(data[10]);
        needsViewUpdate |= !(originalHonor == Honor);

        var originalRank = Rank;
        Rank = Convert.ToInt32(data[11]);
        needsViewUpdate |= !(originalRank == Rank);

        #region Medals

        var originalMedalCount = MedalCount();

        // The medal block starts at entry 466, so slice index 0 is data[466]. UpdateMedals reads
        // slice entries 0 through 5.
        var medalSlice = data.Slice(466, data.Count - 466);
        UpdateMedals(medalSlice);

        needsViewUpdate |= !(originalMedalCount == MedalCount());

        #endregion Medals

        this.Race = (RaceType)SFTools.LowerBits(data[27]);

        this.Class = (ClassType)SFTools.LowerBits(data[29]);

        var originalArmor = Armor;
        Armor = int.Parse(data[447]);
        needsViewUpdate |= !(originalArmor == Armor);

        var mount = (Mount)SFTools.LowerBits(data[286]);

        Mount? newMount;
        // Raw values that are not defined in Mount become null instead of an undefined enum value.
        if (!Enum.IsDefined(mount))
        {
            newMount = null;
        }
        else
        {
            newMount = mount;
        }

        // The left side is read before the assignment, so this compares the old mount with the new
        // one while storing the new one.
        if (!this.Mount.Equals(this.Mount = newMount)) {
            needsViewUpdate = true;
        }

        var originalExperience = Experience;
        this.Experience = long.Parse(data[8]);
        needsViewUpdate |= !(originalExperience == Experience);

        var originalExperienceForLevelup = ExperienceForNextLevel;
        this.ExperienceForNextLevel = long.Parse(data[9]);
        needsViewUpdate |= !(originalExperienceForLevelup == ExperienceForNextLevel);

        // Entries 30–39 form two SkillJars of five values each, and entries 40–44 are indexes into
        // the skill cost table.
        var atts = data.Skip(30).Take(10).Select(d => Convert.ToInt64(d)).ToArray();

        // An index beyond the end of SimulatorSkillTrainer.skill_Cost gives a cost of 1e8 instead
        // of throwing.
        double getPrice(long index) {
            if (SimulatorSkillTrainer.skill_Cost.Length <= index) {
                return 1e8;
            }
            return SimulatorSkillTrainer.skill_Cost[index];
        }

        var rebirth1stats = new SkillJar(atts[0], atts[1], atts[2], atts[3], atts[4]);
        var rebirth2stats = new SkillJar(atts[5], atts[6], atts[7], atts[8], atts[9]);
        var strengthsCost = getPrice(Convert.ToInt64(data[40]));
        var dexCost = getPrice(Convert.ToInt64(data[41]));
        var intCost = getPrice(Convert.ToInt64(data[42]));
        var constitutionCost = getPrice(Convert.ToInt64(data[43]));
        var luckCost = getPrice(Convert.ToInt64(data[44]));

        var newSkills = new Skills(
            rebirth1stats,
            rebirth2stats,
            strengthsCost,
            dexCost,
            intCost,
            constitutionCost,
            luckCost);

        // Compared before the merge below, so the flag reflects the freshly parsed skills against
        // the previous object.
        needsViewUpdate |= !newSkills.Equals(this.Skills);

        if (this.Skills == null || this.Skills.NullInitialized) {
            this.Skills = newSkills;
        }
        else {
            this.Skills.mergeCharacterSkills(newSkills, true, true, true);
        }

        var originalArenaXP = ArenaXP;
        // Entry 7 holds two values. Its lower bits gave Level above, and its upper bits give
        // ArenaXP.
        ArenaXP = SFTools.UpperBits(data[7]);
        needsViewUpdate |= !(originalArenaXP == ArenaXP);

        // Non-short-circuit | so all three slots are reassigned even after the first one differs.
        needsViewUpdate |=
            !Equals(Potion1, Potion1 = ParsePotion(493, 496, data)) |
            !Equals(Potion2, Potion2 = ParsePotion(494, 497, data)) |
            !Equals(Potion3, Potion3 = ParsePotion(495, 498, data));

        var originalMinDamageBase = MinDamageBase;
        MinDamageBase = long.Parse(data[448]);
        needsViewUpdate |= !(originalMinDamageBase == MinDamageBase);

        var originalMaxDamageBase = MaxDamageBase;
        MaxDamageBase = long.Parse(data[449]);
        needsViewUpdate |= !(originalMaxDamageBase == MaxDamageBase);

        #region Portal

        // One value holds both portal bonuses. Bits above the lowest eight become the life bonus,
        // and the low eight bits become the damage bonus, before the 50 cap. For example, 2600
        // splits into 10 and 40.
        var portals = SFTools.UpperBits(data[445]);

        var originalPortalLifeBonus = PortalLifeBonus;
        this.PortalLifeBonus = portals >> 8;
        needsViewUpdate |= !(originalPortalLifeBonus == PortalLifeBonus);

        var originalPortalDamageBonus = PortalDamageBonus;
        this.PortalDamageBonus = portals & 0xFF;
        needsViewUpdate |= !(originalPortalDamageBonus == PortalDamageBonus);

        #endregion Portal

        IsLoaded = true;
        return needsViewUpdate;
    }

    /// <summary>
    /// Reads type and size from one entry and an expiry timestamp from another, then converts the
    /// timestamp with the server's GetLocalTime. An empty slot, with PotionType.None, returns null.
    /// A null Server makes this throw.
    /// </summary>
    protected Potion ParsePotion(int dataIndex, int timeIndex, List<string> data) {
        var potionType = Potion.GetPotionType(data[dataIndex]);
        var potionSize = Potion.GetPotionSize(data[dataIndex]);
        var expiryTimestamp = Convert.ToInt64(data[timeIndex]); var expires = this.Server.GetLocalTime(expiryTimestamp, 0);

        var potion = new Potion(potionType, potionSize, expires);

        if (potion.PotionType == PotionType.None) {
            return null;
        }

        return potion;
    }

    /// <summary>
    /// Turns raw medal counters into tier numbers. Level and Honor must already hold the new
    /// values.
    /// </summary>
    protected void UpdateMedals(List<string> data)
    {
        // Tier from level. For example, level 45 falls in ">= 40" and gives 6, and levels 0–1 give
        // 0.
        var medalProgress = Level switch
        {
            >= 100 => 12,
            >= 90 => 11,
            >= 80 => 10,
            >= 70 => 9,
            >= 60 => 8,
            >= 50 => 7,
            >= 40 => 6,
            >= 30 => 5,
            >= 20 => 4,
            >= 10 => 3,
            >= 5 => 2,
            >= 2 => 1,
            _ => 0
        };

        this.MedalProgress = medalProgress;
        var heroeMedals = int.Parse(data[0]);
        var heroeMedalCount = heroeMedals switch
        {
            >= 100 => 12,
            >= 90 => 11,
            >= 80 => 10,
            >= 70 => 9,
            >= 60 => 8,
            >= 50 => 7,
            >= 40 => 6,
            >= 30 => 5,
            >= 20 => 4,
            >= 10 => 3,
            >= 5 => 2,
            >= 2 => 1,
            _ => 0
        };
        MedalHeroe = heroeMedalCount;
        var gladiatorMedals = int.Parse(data[1]);
        // Gladiator, adventure and work share this eleven-tier ladder. For example, 300 falls in
        // ">= 250" and gives 7.
        var GladiatorMedalCount = gladiatorMedals switch {
            >= 5000 => 11,
            >= 2500 => 10,
            >= 1000 => 9,
            >= 500 => 8,
            >= 250 => 7,
            >= 100 => 6,
            >= 50 => 5,
            >= 25 => 4,
            >= 10 => 3,
            >= 5 => 2,
            >= 1 => 1,
            _ => 0
        };
        MedalGladiator = GladiatorMedalCount;
        var adventureMedals = int.Parse(data[2]);
        var adventureMedalCount = adventureMedals switch {
            >= 5000 => 11,
            >= 2500 => 10,
            >= 1000 => 9,
            >= 500 => 8,
            >= 250 => 7,
            >= 100 => 6,
            >= 50 => 5,
            >= 25 => 4,
            >= 10 => 3,
            >= 5 => 2,
            >= 1 => 1,
            _ => 0
        };
        MedalAdventure = adventureMedalCount;
        var workMedals = int.Parse(data[3]);
        var workMedalCount = workMedals switch {
            >= 5000 => 11,
            >= 2500 => 10,
            >= 1000 => 9,
            >= 500 => 8,
            >= 250 => 7,
            >= 100 => 6,
            >= 50 => 5,
            >= 25 => 4,
            >= 10 => 3,
            >= 5 => 2,
            >= 1 => 1,
            _ => 0
        };
        MedalWork = workMedalCount;
        var merchantMedals = int.Parse(data[4]);
        // Merchant medals use integer division, so 20 gives 3 and 5 gives 0.
        var merchantMedalCount = merchantMedals / 6;
        MedalMerchant = merchantMedalCount;
        var honor = Honor;
        // Tiered from the already updated Honor. For example, 12000 falls in ">= 10000" and gives
        // 5.
        var honorMedalCount = honor switch {
            >= 50000 => 12,
            >= 40000 => 11,
            >= 35000 => 10,
            >= 30000 => 9,
            >= 25000 => 8,
            >= 20000 => 7,
            >= 15000 => 6,
            >= 10000 => 5,
            >= 5000 => 4,
            >= 2500 => 3,
            >= 1500 => 2,
            >= 1000 => 1,
            _ => 0
        };
        MedalHonor = honorMedalCount;
        // The friendship value is stored raw, without a tier table.
        MedalFriendship = int.Parse(data[5]);
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
        // The same reference is always equal. Otherwise both must be Player instances with the
        // same Name and Server.
        if (ReferenceEquals(this, obj))
            return true;
        if (obj == null)
            return false;
        var cmpPlayer = obj as Player;
        if (cmpPlayer == null) {
            return false;
        }
        // A candidate with a null Name or Server never equals another instance, even one with the
        // same null fields.
        if (cmpPlayer.Name == null || cmpPlayer.Server == null) {
            return false;
        }
        var nameCheck = Name == cmpPlayer.Name;
        var serverCheck = this.Server == cmpPlayer.Server;
        return nameCheck && serverCheck;
    }

    public override int GetHashCode() {
        // Only what Equals compares: name and server.
        return (Name + "-" + (this.Server == null ? "-" : this.Server.ToString())).GetHashCode();
    }

    /// <inheritdoc />
    public override long Get64HashCode() {
        // Hashes the same name-server text as GetHashCode, then XORs it with the inherited 64-bit
        // hash.
        var serverHash = this.Server == null ? "-" : this.Server.ToString();
        return HashGen.GetHashCodeInt64(Name + "-" + serverHash) ^ base.Get64HashCode();
    }

    public override int getLevel() {
        return this.Level;
    }

    public override string getName() {
        return this.Name;
    }

    public override ClassType GetClass() {
        return Class;
    }

    /// <inheritdoc />
    public override int getWeaponGemFactor() {
        // Assassins get a weapon gem factor of 1; every other class gets 2.
        if (this.GetClass() == ClassType.Assassin) {
            return 1;
        }
        return 2;
    }

    /// <inheritdoc />
    public override long getDexterity(double? pPotionFactor = null, double? pPetFactor = null) {
        // When a factor is omitted, this player's potion and pet bonuses for the stat are filled
        // in. Explicit arguments override them. The other stat getters below follow the same
        // pattern.
        return base.getDexterity(pPotionFactor ?? getPotionBonus(PotionType.Dexterity), pPetFactor ?? getPetBonus(Skilltype.Dexterity));
    }

    /// <inheritdoc />
    public override long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null) {
        return base.getIntelligence(pPotionFactor ?? getPotionBonus(PotionType.Intelligence), pPetFactor ?? getPetBonus(Skilltype.Intelligence));
    }

    /// <inheritdoc />
    public override long getLuck(double? pPotionFactor = null, double? pPetFactor = null) {
        return base.getLuck(pPotionFactor ?? getPotionBonus(PotionType.Luck), pPetFactor ?? getPetBonus(Skilltype.Luck));
    }

    /// <inheritdoc />
    public override long getStamina(double? pPotionFactor = null, double? pPetFactor = null) {
        return base.getStamina(pPotionFactor ?? getPotionBonus(PotionType.Constitution), pPetFactor ?? getPetBonus(Skilltype.Endurance));
    }

    /// <inheritdoc />
    public override long getStrength(double? pPotionFactor = null, double? pPetFactor = null) {
        return base.getStrength(pPotionFactor ?? getPotionBonus(PotionType.Strength), pPetFactor ?? getPetBonus(Skilltype.Strength));
    }

    /// <summary>
    /// Adds the enum value of every matching potion's size divided by 100. One matching potion
    /// whose size value is 25 adds 0.25, and two matching potions add together.
    /// </summary>
    public double getPotionBonus(PotionType pType) {
        double bonus = 0;
        if (Potion1 != null && Potion1.PotionType == pType) {
            bonus += (int)Potion1.PotionSize / 100.0;
        }
        if (Potion2 != null && Potion2.PotionType == pType) {
            bonus += (int)Potion2.PotionSize / 100.0;
        }
        if (Potion3 != null && Potion3.PotionType == pType) {
            bonus += (int)Potion3.PotionSize / 100.0;
        }
        return bonus;
    }

    /// <summary>
    /// Maps each skill type to one pet class entry. Any other skill type gives 0.
    /// </summary>
    public double getPetBonus(Skilltype pType) {
        switch (pType) {
            case Skilltype.Strength: return PetBoni[PetClass.Water];
            case Skilltype.Intelligence: return PetBoni[PetClass.Earth];
            case Skilltype.Dexterity: return PetBoni[PetClass.Light];
            case Skilltype.Endurance: return PetBoni[PetClass.Shadow];
            case Skilltype.Luck: return PetBoni[PetClass.Fire];
            default: return 0;
        }
    }

    public DSkillJar getPotionBonus() {
        return new DSkillJar(
            getPotionBonus(PotionType.Strength),
            getPotionBonus(PotionType.Dexterity),
            getPotionBonus(PotionType.Intelligence),
            getPotionBonus(PotionType.Constitution),
            getPotionBonus(PotionType.Luck)
        );
    }

    public DSkillJar getPetBonus() {
        return new DSkillJar(
            getPetBonus(Skilltype.Strength),
            getPetBonus(Skilltype.Dexterity),
            getPetBonus(Skilltype.Intelligence),
            getPetBonus(Skilltype.Endurance),
            getPetBonus(Skilltype.Luck)
        );
    }

    /// <summary>
    /// Same two bonus jars as getSkillBoni, in potion-then-pet order, returned as an array.
    /// </summary>
    public DSkillJar[] getBoni() {
        return new[] {
            getPotionBonus(),
            getPetBonus()
        };
    }

    public (DSkillJar potionBonus, DSkillJar petBonus) getSkillBoni() {
        return (getPotionBonus(), getPetBonus());
    }

    /// <inheritdoc />
    public override long getLife() {
        // Any equipped Eternal_Life potion adds a quarter of the constitution-based life. 10000
        // becomes 12500, with fractions truncated by the cast.
        var eternal = new[] { Potion1, Potion2, Potion3 }.Where(p => p != null && p.PotionType == PotionType.Eternal_Life).Any();
        var constitutionLife = base.getLife(getPotionBonus(PotionType.Constitution), getPetBonus(Skilltype.Endurance));
        var eternalLife = 0.0;
        if (eternal) {
            eternalLife += constitutionLife * 0.25;
        }
        return (long)(constitutionLife + eternalLife);
    }

    public (int index, Potion potion) HasPotionEquipped(PotionType cmpPotion) {
        // Returns the first matching slot numbered 1 to 3 and its potion. With no match,
        // FirstOrDefault gives the default tuple, index 0 with a null potion.
        return new[] { Potion1, Potion2, Potion3 }
        .Select((potion, index) => (index: index + 1, potion: potion))  // Add index to each item
        .Where(x => x.potion?.PotionType == cmpPotion)                   // Filter by condition
        .FirstOrDefault();
    }
}
