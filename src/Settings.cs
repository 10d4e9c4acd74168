using System.Numerics;
using System.Reflection;

namespace TorleLix.Common;

/// <summary>
/// The settings of one account: the Acc.ini section named by the block. Each property is stored
/// under the key of its [Setting] attribute; a setter writes the ini and requests a save. Features
/// are off unless a setting switches them on.
/// </summary>
public class Settings : SettingBase
{
    /// <summary>The block of Settings.Default (a special block, no account).</summary>
    public const string DEFAULT_BLOCK = "DEFAULT";

    /// <summary>
    /// Built on first access only, and the only instance made with createBlock false. Every account
    /// instance goes through the public constructor, which passes true.
    /// </summary>
    private static readonly Lazy<Settings> _default = new(() => new Settings(DEFAULT_BLOCK, false));

    public Settings(string block) : this(block, true)
    {
    }

    /// <summary>
    /// The property list given to the base comes from reflection over all public instance
    /// properties of Settings. Any property declared in this class is therefore part of that list.
    /// </summary>
    private Settings(string block, bool createBlock)
        : base(block, createBlock, typeof(Settings).GetProperties(BindingFlags.Instance | BindingFlags.Public))
    {
    }

    /// <summary>Values kept for the whole program rather than one account (LastUserAgent).</summary>
    public static Settings Default => _default.Value;

    /// <summary>Writes the ini soon.</summary>
    public void Save() => IniFile.Instance.RequestSave();

    /// <summary>Removes the account's block from the ini.</summary>
    public void delete()
    {
        // After this, the object still holds the block name.
        IniFile.Instance.RemoveSection(_blockname);
        // As in Save, RequestSave has the removal written out.
        IniFile.Instance.RequestSave();
    }

    #region Account and login

    /// <summary>The game server's address (URL) of the account.</summary>
    [Setting("ADDRESS")] public string Address { get => Get(""); set => Set(value); }
    [Setting("USERNAME"), SensitiveUserData] public string Username { get => Get(""); set => Set(value); }
    [Setting("PASSWORD"), SensitiveUserData] public string Password { get => Get(""); set => Set(value); }
    /// <summary>SFSSO: the character logs in through an SSO account (SSO: blocks).</summary>
    [Setting("LOGINTYPE")] public LoginType LoginType { get => Get(LoginType.InWorld); set => Set(value); }
    [Setting("AUTOLOGIN")] public bool Autologin { get => Get(false); set => Set(value); }
    /// <summary>Include this account's log in the e-mail digest.</summary>
    [Setting("NOTIFY")] public bool Notify { get => Get(false); set => Set(value); }
    [Setting("LOGINCOUNT")] public int LoginCount { get => Get(0); set => Set(value); }
    [Setting("TEMPCRYPTOID"), SensitiveUserData] public string tempCryptoID { get => Get(""); set => Set(value); }
    [Setting("TEMPCRYPTOKEY"), SensitiveUserData] public string tempCryptoKey { get => Get(""); set => Set(value); }
    /// <summary>The user agent that the maker's status last announced (used through Settings.Default).</summary>
    [Setting("LASTUSERAGENT")] public string LastUserAgent { get => Get(""); set => Set(value); }

    #endregion

    #region Tavern and expeditions

    [Setting("TAVERN")] public bool Tavern { get => Get(false); set => Set(value); }
    /// <summary>Time of day from which quests are started.</summary>
    [Setting("TAVERNQUESTSTART")] public TimeSpan TavernQuestStart { get => Get(TimeSpan.Zero); set => Set(value); }
    /// <summary>
    /// QuestXPSecondary defaults to Gold, while the other quest modes here default to XP.
    /// </summary>
    [Setting("TAVERNMODE")] public TavernMode TavernMode { get => Get(TavernMode.XP); set => Set(value); }
    [Setting("QUESTGOLDSECONDARY")] public TavernMode QuestGoldSecondary { get => Get(TavernMode.XP); set => Set(value); }
    [Setting("QUESTXPSECONDARY")] public TavernMode QuestXPSecondary { get => Get(TavernMode.Gold); set => Set(value); }
    [Setting("QUESTTIMESECONDARY")] public TavernMode QuestTimeSecondary { get => Get(TavernMode.XP); set => Set(value); }

    /// <summary>Stored as "First,Alternate", e.g. "XP,Gold".</summary>
    [Setting("SMARTTYPE")]
    public SmartType SmartType
    {
        get
        {
            // Falls back to XP, Gold unless exactly two modes come back. One entry, three entries
            // or an unreadable value all give XP, Gold.
            var modes = GetEnums<TavernMode>([TavernMode.XP, TavernMode.Gold]);
            return modes.Count == 2 ? new SmartType(modes[0], modes[1]) : new SmartType(TavernMode.XP, TavernMode.Gold);
        }
        // Written in the order First, Alternate, which is the order the getter reads back.
        set => SetEnums<TavernMode>([value.First, value.Alternate]);
    }

    [Setting("XPAVERAGE")] public double XpAverage { get => Get(0d); set => Set(value); }
    [Setting("GOLDAVERAGE")] public double GoldAverage { get => Get(0d); set => Set(value); }
    [Setting("QUESTCOUNT")] public int QuestCount { get => Get(0); set => Set(value); }

    /// <summary>Quest preferences; the last entry is tried first.</summary>
    [Setting("PREFERPRIORITY")]
    public List<PreferPriorityItem> PreferPriority
    {
        // An unset key gives a single Normal entry. The order is kept as stored, and the last
        // entry is tried first.
        get => GetEnums<PreferMode>([PreferMode.Normal]).Select(m => new PreferPriorityItem(m)).ToList();
        set => SetEnums(value.Select(i => i.PrefMode));
    }

    [Setting("SKIPITEMQUEST")] public bool SkipItemQuest { get => Get(false); set => Set(value); }
    [Setting("SKIPQUESTS")] public bool SkipQuests { get => Get(false); set => Set(value); }
    [Setting("SKIPQUESTSWITHGLASS")] public bool SkipQuestsWithGlass { get => Get(false); set => Set(value); }
    /// <summary>
    /// Defaults to 10 minutes when nothing is stored.
    /// </summary>
    [Setting("SKIPQUESTSWITHGLASSMINUTES")] public int SkipQuestsWithGlassMinutes { get => Get(10); set => Set(value); }
    [Setting("SKIPQUESTSWITHMUSH")] public bool SkipQuestsWithMush { get => Get(false); set => Set(value); }
    [Setting("BUYBEERSEPARATLY")] public bool BuyBeerSeparatly { get => Get(false); set => Set(value); }
    [Setting("TAVERNINVENTORYFULL")] public TavernItemFullHandling TavernInventoryFull { get => Get(TavernItemFullHandling.Wait); set => Set(value); }
    [Setting("TAVERNPREFEREXPEDITION")] public bool TavernPreferExpedition { get => Get(false); set => Set(value); }
    [Setting("USEMANEQUIN")] public bool UseManequin { get => Get(false); set => Set(value); }
    /// <summary>Spend gold on skills when quest gold would pass the server's gold cap.</summary>
    [Setting("SKILLS")] public bool Skills { get => Get(false); set => Set(value); }

    /// <summary>
    /// An unset key gives an empty list, as with the other priority lists here.
    /// </summary>
    [Setting("EXPEDITIONTYPEPRIORITY")]
    public List<ExpeditionTypePriorityItem> ExpeditionTypePriority
    {
        get => GetEnums<ExpeditionThing>([]).Select(t => new ExpeditionTypePriorityItem(t)).ToList();
        set => SetEnums(value.Select(i => i.ExpeditionThing));
    }

    [Setting("EXPEDITIONITEMPRIORITY")]
    public List<ExpeditionItemPriorityItem> ExpeditionItemPriority
    {
        get => GetEnums<RewardType>([]).Select(t => new ExpeditionItemPriorityItem(t)).ToList();
        set => SetEnums(value.Select(i => i.RewardType));
    }

    [Setting("EXPEDITIONPREFEREGG")] public bool ExpeditionPreferEgg { get => Get(false); set => Set(value); }
    [Setting("EXPEDITIONPREFERDAILYTASK")] public bool ExpeditionPreferDailyTask { get => Get(false); set => Set(value); }
    [Setting("EXPEDITIONPREFERENCE")] public ExpeditionPreference ExpeditionPreference { get => Get(ExpeditionPreference.Short); set => Set(value); }
    [Setting("EXPEDITIONSTRATEGY")] public ExpeditionStrategy ExpeditionStrategy { get => Get(ExpeditionStrategy.Heroism); set => Set(value); }

    #endregion

    #region Arena

    [Setting("ARENAMODE")] public ArenaMode ArenaMode { get => Get(ArenaMode.Disabled); set => Set(value); }
    /// <summary>
    /// The string lists default to empty arrays, never null.
    /// </summary>
    [Setting("ARENAFAVORITECHARS")] public string[] ArenaFavoriteChars { get => Get<string[]>([]); set => Set(value); }
    [Setting("ARENAIGNORECHARS")] public string[] ArenaIgnoreChars { get => Get<string[]>([]); set => Set(value); }
    [Setting("ARENAIGNOREGUILDS")] public string[] ArenaIgnoreGuilds { get => Get<string[]>([]); set => Set(value); }
    /// <summary>Classes never attacked.</summary>
    [Setting("ARENAIGNORE")] public ExcludeClass ArenaIgnore { get => Get(ExcludeClass.None); set => Set(value); }
    [Setting("ARENASIMULATEFIGHT")] public bool ArenaSimulateFight { get => Get(false); set => Set(value); }
    [Setting("ARENAXPFIRST")] public bool ArenaXPFirst { get => Get(false); set => Set(value); }
    [Setting("ARENASTOPAFTER10FIGHTS")] public bool ArenaStopAfter10Fights { get => Get(false); set => Set(value); }
    [Setting("ARENASTOPFIGHTSONCITYGUARD")] public bool ArenaStopFightsOnCityGuard { get => Get(false); set => Set(value); }
    [Setting("ARENADELETEFAVOPPONENTS")] public bool ArenaDeleteFavOpponents { get => Get(false); set => Set(value); }
    [Setting("ARENADELETESUGGESTEDONLYAFTERWIN")] public bool ArenaDeleteSuggestedOnlyAfterWin { get => Get(false); set => Set(value); }
    [Setting("ARENADISABLEARENAWHENFAVORITESEMPTY")] public bool ArenaDisableArenaWhenFavoritesEmpty { get => Get(false); set => Set(value); }

    #endregion

    #region Dungeons and portal

    [Setting("DUNGEON")] public bool Dungeon { get => Get(false); set => Set(value); }
    [Setting("PORTAL")] public bool Portal { get => Get(false); set => Set(value); }
    [Setting("PORTALAFTERQUESTS")] public bool PortalAfterQuests { get => Get(false); set => Set(value); }
    [Setting("GUILDPORTAL")] public bool GuildPortal { get => Get(false); set => Set(value); }
    [Setting("PETDUNGEONSENABLE")] public bool PetDungeonsEnable { get => Get(false); set => Set(value); }
    [Setting("DUNGEONSAVEFIGHTREPORT")] public bool DungeonSaveFightReport { get => Get(false); set => Set(value); }
    [Setting("DUNGEONMINLEVELDIFFENABLED")] public bool DungeonMinLevelDiffEnabled { get => Get(false); set => Set(value); }
    [Setting("DUNGEONMINLEVELDIFF")] public int DungeonMinLevelDiff { get => Get(0); set => Set(value); }
    [Setting("DUNGEONMAXLEVELDIFFENABLED")] public bool DungeonMaxLevelDiffEnabled { get => Get(false); set => Set(value); }
    [Setting("DUNGEONMAXLEVELDIFF")] public int DungeonMaxLevelDiff { get => Get(0); set => Set(value); }

    [Setting("DUNGEONIGNORELIST")]
    public List<LocalizedDungeonType> DungeonIgnoreList
    {
        // Casts one way when reading and back when writing, so the stored values are plain
        // DungeonType names.
        get => GetEnums<DungeonType>([]).Select(t => (LocalizedDungeonType)t).ToList();
        set => SetEnums(value.Select(t => (DungeonType)t));
    }

    #endregion

    #region Items, bag and shops

    [Setting("KEEPSLOTSFREE")] public int KeepSlotsFree { get => Get(0); set => Set(value); }
    [Setting("EQUIPCOMPANION")] public bool EquipCompanion { get => Get(false); set => Set(value); }
    [Setting("MINITEMBOOSTINPERCENT")] public int MinItemBoostInPercent { get => Get(0); set => Set(value); }
    [Setting("EQUIPGEMSREPLACEMINDIFFERENCE")] public int EquipGemsReplaceMinDifference { get => Get(0); set => Set(value); }
    [Setting("SELLITEMS")] public bool SellItems { get => Get(false); set => Set(value); }
    [Setting("SELLMOSTEXPENSIVEITEM")] public bool SellMostExpensiveItem { get => Get(false); set => Set(value); }
    /// <summary>
    /// From here to SellIgnoreGems the defaults are true, unlike most switches in this class. A
    /// block with no stored value still has these set.
    /// </summary>
    [Setting("SELLIGNOREBETTER")] public bool SellIgnoreBetter { get => Get(true); set => Set(value); }
    [Setting("SELLIGNOREEPICS")] public bool SellIgnoreEpics { get => Get(true); set => Set(value); }
    [Setting("SELLIGNOREBOTTLES")] public bool SellIgnoreBottles { get => Get(true); set => Set(value); }
    [Setting("SELLIGNOREPETS")] public bool SellIgnorePets { get => Get(true); set => Set(value); }
    [Setting("SELLIGNOREENCHANTED")] public bool SellIgnoreEnchanted { get => Get(true); set => Set(value); }
    [Setting("SELLIGNOREGEMS")] public bool SellIgnoreGems { get => Get(true); set => Set(value); }
    [Setting("SELLIGNOREONLYBLACKGEMS")] public bool SellIgnoreOnlyBlackGems { get => Get(false); set => Set(value); }
    [Setting("SELLIGNOREONLYLEGENDARYGEMS")] public bool SellIgnoreOnlyLegendaryGems { get => Get(false); set => Set(value); }
    [Setting("SELLITEMTOWITCHINSTANTLY")] public bool SellItemToWitchinstantly { get => Get(false); set => Set(value); }
    [Setting("EXCLUDEITEMSFROMENCHANTMENT")] public List<ItemType> ExcludeItemsFromEnchantment { get => GetEnums<ItemType>([]); set => SetEnums(value); }
    [Setting("BUYHOURGLASS")] public bool BuyHourGlass { get => Get(false); set => Set(value); }
    [Setting("BUYSCRAPBOOK")] public bool BuyScrapbook { get => Get(false); set => Set(value); }
    [Setting("BUYMANNEQUIN")] public bool BuyMannequin { get => Get(false); set => Set(value); }
    [Setting("BLACKSMITHDISMANTLE")] public bool BlackSmithDismantle { get => Get(false); set => Set(value); }
    [Setting("BLACKSMITHDISMANTLEMAXVALUEITEMS")] public int BlackSmithDismantleMaxValueItems { get => Get(0); set => Set(value); }
    [Setting("BLACKSMITHDISMANTLEONNONFULLINVENTORY")] public bool BlackSmithDismantleOnNonFullInventory { get => Get(false); set => Set(value); }
    /// <summary>ItemTasker: equip better items from the bag.</summary>
    [Setting("EQUIPBETTERITEMS")] public bool EquipBetterItems { get => Get(false); set => Set(value); }
    /// <summary>ItemTasker: let the witch enchant the equipment.</summary>
    [Setting("ENCHANTITEMS")] public bool EnchantItems { get => Get(false); set => Set(value); }
    /// <summary>Switch of BottleTasker (potions in the bag).</summary>
    [Setting("USEBOTTLES")] public bool UseBottles { get => Get(false); set => Set(value); }

    #endregion

    #region Money and mushrooms

    /// <summary>
    /// Gold is held as a long; the mushroom and coin limits are ints.
    /// </summary>
    [Setting("MINGOLD")] public long MinGold { get => Get(0L); set => Set(value); }
    [Setting("MINMUSHROOMS")] public int MinMushrooms { get => Get(0); set => Set(value); }
    [Setting("SAVEMONEY")] public bool SaveMoney { get => Get(false); set => Set(value); }
    [Setting("COLLECTFREEMUSHROOM")] public bool CollectFreeMushroom { get => Get(false); set => Set(value); }
    [Setting("LUCKYTURN")] public bool LuckyTurn { get => Get(false); set => Set(value); }
    [Setting("LUCKYTURNFORMUSH")] public bool LuckyTurnForMush { get => Get(false); set => Set(value); }
    [Setting("MAXLUCKYTURNSPERDAY")] public int MaxLuckyTurnsPerDay { get => Get(0); set => Set(value); }
    [Setting("MINLUCKYCOINS")] public int MinLuckyCoins { get => Get(0); set => Set(value); }
    /// <summary>
    /// Null is the default when no mount is stored.
    /// </summary>
    [Setting("MOUNT")] public Mount? Mount { get => Get<Mount?>(null); set => Set(value); }
    [Setting("BUYMOUNT")] public bool BuyMount { get => Get(false); set => Set(value); }
    [Setting("BUYLOWERMOUNTWHENMUSHROOMSTOOLOW")] public bool BuyLowerMountWhenMushroomsTooLow { get => Get(false); set => Set(value); }
    [Setting("EXCLUDEMOUNTFROMSAVE")] public bool ExcludeMountFromSave { get => Get(false); set => Set(value); }
    [Setting("EXCLUDEMOUNTFROMSAVEMUSHROOMS")] public bool ExcludeMountFromSaveMushrooms { get => Get(false); set => Set(value); }

    #endregion

    #region Toilet, dice game, hellevator, idle game

    [Setting("TOILET")] public bool Toilet { get => Get(false); set => Set(value); }
    [Setting("TOILETPREFERGEMS")] public bool ToiletPreferGems { get => Get(false); set => Set(value); }
    [Setting("TOILETWAITNONGEMUNTIL23")] public bool ToiletWaitNonGemUntil23 { get => Get(false); set => Set(value); }
    [Setting("TOILETSELLEPICAFTER23")] public bool ToiletSellEpicAfter23 { get => Get(false); set => Set(value); }
    [Setting("TOILETSELL")] public bool ToiletSell { get => Get(false); set => Set(value); }
    [Setting("TOILETFLUSH")] public bool ToiletFlush { get => Get(false); set => Set(value); }
    [Setting("TOILETFLUSHSELL")] public bool ToiletFlushSell { get => Get(false); set => Set(value); }

    [Setting("DICEGAMEACTIVE")] public bool DiceGameActive { get => Get(false); set => Set(value); }
    [Setting("DICEGAMEMAXHOURGLASSTRY")] public int DiceGameMaxHourGlassTry { get => Get(0); set => Set(value); }
    [Setting("DICEGAMEMAXHOURGLASSTRYEPIC")] public int DiceGameMaxHourGlassTryEpic { get => Get(0); set => Set(value); }
    [Setting("DICEGAMEPRIORITIZESOULSONEPICEVENT")] public bool DiceGamePrioritizeSoulsOnEpicEvent { get => Get(false); set => Set(value); }

    /// <summary>Dice kept first; a None entry ends the list.</summary>
    [Setting("DICEGAMEPRIORITY")]
    public List<LocalizedEnum<DiceType>> DiceGamePriority
    {
        get => GetEnums<DiceType>([]).Select(t => new LocalizedEnum<DiceType>(t)).ToList();
        set => SetEnums(value.Select(t => t.GetEnum()));
    }

    [Setting("HELLEVATORACTIVE")] public bool HellevatorActive { get => Get(false); set => Set(value); }
    /// <summary>
    /// Defaults to 1, not 0.
    /// </summary>
    [Setting("HELLEVATORMINKEYCARDSAMOUNT")] public int HellevatorMinKeyCardsAmount { get => Get(1); set => Set(value); }
    [Setting("HELLEVATORKEEPKEYCARDSAMOUNT")] public int HellevatorKeepKeyCardsAmount { get => Get(0); set => Set(value); }

    [Setting("IDLEGAMEACTIVE")] public bool IdleGameActive { get => Get(false); set => Set(value); }
    [Setting("IDLEGAMESACRIFICEACTIVE")] public bool IdleGameSacrificeActive { get => Get(false); set => Set(value); }
    [Setting("IDLEGAMESACRIFICESTRATEGY")] public IdleGameSacrificeStrategy IdleGameSacrificeStrategy { get => Get(IdleGameSacrificeStrategy.None); set => Set(value); }
    /// <summary>
    /// Defaults to 1 toilet cycle.
    /// </summary>
    [Setting("IDLEGAMESACRIFICETOILETCYCLES")] public int IdleGameSacrificeToiletCycles { get => Get(1); set => Set(value); }
    /// <summary>
    /// BigInteger, so the threshold is not limited to the long range.
    /// </summary>
    [Setting("IDLEGAMESACRIFICESTATIC")] public BigInteger IdleGameSacrificeStatic { get => Get(BigInteger.Zero); set => Set(value); }
    /// <summary>Percent above the current runes.</summary>
    [Setting("IDLEGAMESACRIFICEINCREASING")] public int IdleGameSacrificeIncreasing { get => Get(0); set => Set(value); }
    /// <summary>
    /// BigInteger for the same reason as IdleGameSacrificeStatic. Defaults to zero.
    /// </summary>
    [Setting("IDLEGAMESACRIFICEINCREASINGMIN")] public BigInteger IdleGameSacrificeIncreasingMin { get => Get(BigInteger.Zero); set => Set(value); }
    [Setting("IDLEGAMEDOBUILDINGUPGRADES")] public bool IdleGameDoBuildingUpgrades { get => Get(false); set => Set(value); }
    /// <summary>
    /// Defaults to 10 commands.
    /// </summary>
    [Setting("IDLEGAMEBUILDINGMAXCOMMANDS")] public int IdleGameBuildingMaxCommands { get => Get(10); set => Set(value); }
    /// <summary>Minutes between building checks.</summary>
    [Setting("IDLEGAMEBUILDINGDELAYMIN")] public int IdleGameBuildingDelayMin { get => Get(30); set => Set(value); }
    /// <summary>
    /// Pairs with IdleGameBuildingDelayMin. The defaults give a 30 to 60 minute range.
    /// </summary>
    [Setting("IDLEGAMEBUILDINGDELAYMAX")] public int IdleGameBuildingDelayMax { get => Get(60); set => Set(value); }
    [Setting("IDLEGAMEBUILDSTRATEGY")] public IdleGameStrategyType IdleGameBuildStrategy { get => Get(IdleGameStrategyType.Cheapest); set => Set(value); }

    /// <summary>Stored as "Building:Level,..." (IdleGameBuildingType names); null when none is set.</summary>
    [Setting("IDLEGAMEBUILDCUSTOMORDERLIST")]
    public IEnumerable<IdleGameBuildOrder> IdleGameBuildCustomOrderList
    {
        get
        {
            var text = Get("");
            // An empty value gives null, not an empty list. Callers must tell "no custom order"
            // apart from a list.
            if (text.Length == 0)
                return null;
            var order = new List<IdleGameBuildOrder>();
            foreach (var part in SplitList(text))
            {
                // TrimEntries lets " Name : 5 " read as Name and 5.
                var pair = part.Split(':', StringSplitOptions.TrimEntries);
                // Parts without exactly one colon, unknown building names and non-integer levels
                // are skipped without error. Names match case-insensitively.
                if (pair.Length == 2 && Enum.TryParse<IdleGameBuildingType>(pair[0], true, out var type) && int.TryParse(pair[1], out var level))
                    order.Add(new IdleGameBuildOrder(type, level));
            }
            return order;
        }
        // Both null and an empty sequence store "", and that reads back as null. Names are written
        // with the enum's ToString, which the getter parses back.
        set => Set(value == null ? "" : string.Join(",", value.Select(o => o.BuildingType + ":" + o.Level)));
    }

    #endregion

    #region Fortress, underworld, guild, pets, rewards

    /// <summary>Switch of FortressTasker.</summary>
    [Setting("FORTRESSACTIVE")] public bool FortressActive { get => Get(false); set => Set(value); }
    [Setting("FORTRESSGEMSEARCH")] public bool FortressGemSearch { get => Get(false); set => Set(value); }
    [Setting("FORTRESSUPGRADEUNITS")] public bool FortressUpgradeUnits { get => Get(false); set => Set(value); }
    [Setting("FORTRESSTRAINUNITS")] public bool FortressTrainUnits { get => Get(false); set => Set(value); }
    [Setting("FORTRESSATTACK")] public bool FortressAttack { get => Get(false); set => Set(value); }
    [Setting("GATHERFORTRESSITEMS")] public FortressItemType GatherFortressItems { get => Get(FortressItemType.None); set => Set(value); }
    [Setting("GATHERFORTRESSTIME")] public TimeSpan GatherFortressTime { get => Get(TimeSpan.Zero); set => Set(value); }
    [Setting("FORTRESSATTACKUSECOMBATLOGFORREROLL")] public bool FortressAttackUseCombatlogForReroll { get => Get(false); set => Set(value); }

    /// <summary>Switch of UnderworldTasker.</summary>
    [Setting("UNDERWORLDACTIVE")] public bool UnderworldActive { get => Get(false); set => Set(value); }
    [Setting("UNDERWORLDUPGRADEBUILDINGS")] public bool UnderworldUpgradeBuildings { get => Get(false); set => Set(value); }
    [Setting("UNDERWORLDUPGRADEUNITS")] public bool UnderworldUpgradeUnits { get => Get(false); set => Set(value); }
    /// <summary>Players lured into the underworld, as many as the lures allow.</summary>
    [Setting("UNDERWORLDATTACKPLAYERS")] public string[] UnderworldAttackPlayers { get => Get<string[]>([]); set => Set(value); }
    [Setting("GATHERUNDERWORLDITEMS")] public UnderworldItemType GatherUnderworldItems { get => Get(UnderworldItemType.None); set => Set(value); }
    [Setting("GATHERUNDERWORLDTIME")] public TimeSpan GatherUnderworldTime { get => Get(TimeSpan.Zero); set => Set(value); }
    [Setting("UNDERWORLDBUILDINGORDER")] public BuildingOrder UnderworldBuildingOrder { get => Get(BuildingOrder.Even); set => Set(value); }
    [Setting("IGNOREUNITBUILDINGS")] public bool IgnoreUnitBuildings { get => Get(false); set => Set(value); }

    [Setting("UNDERWORLDORDERPRIORITY")]
    public List<LocalizedUnderworldBuildingType> UnderworldOrderPriority
    {
        get => GetEnums<UnderworldBuildingType>([]).Select(t => (LocalizedUnderworldBuildingType)t).ToList();
        set => SetEnums(value.Select(t => (UnderworldBuildingType)t));
    }

    /// <summary>Switch of GuildTasker.</summary>
    [Setting("GUILDACTIVE")] public bool GuildActive { get => Get(false); set => Set(value); }
    /// <summary>Name of the guild to attack; empty for none.</summary>
    [Setting("GUILDATTACKGUILD")] public string GuildAttackGuild { get => Get(""); set => Set(value); }
    [Setting("GUILDDONATESKILL")] public GuildBuildingType GuildDonateSkill { get => Get(GuildBuildingType.Treasure); set => Set(value); }
    /// <summary>Percent of the spendable gold a donation may cost; 0 donates nothing.</summary>
    [Setting("GUILDDONATEGOLDPERCENT")] public int GuildDonateGoldPercent { get => Get(0); set => Set(value); }
    [Setting("STARTGUILDRAID")] public bool StartGuildRaid { get => Get(false); set => Set(value); }
    /// <summary>
    /// DateTime.MinValue is returned when nothing is stored.
    /// </summary>
    [Setting("STARTGUILDRAIDDATETIME")] public DateTime StartGuildRaidDateTime { get => Get(DateTime.MinValue); set => Set(value); }
    [Setting("STARTREOCCURINGGUILDRAID")] public bool StartReoccuringGuildRaid { get => Get(false); set => Set(value); }
    /// <summary>
    /// Defaults to Sunday.
    /// </summary>
    [Setting("STARTREOCCURINGGUILDRAIDDAY")] public DayOfWeek StartReoccuringGuildRaidDay { get => Get(DayOfWeek.Sunday); set => Set(value); }
    [Setting("STARTREOCCURINGGUILDRAIDTIME")] public TimeSpan StartReoccuringGuildRaidTime { get => Get(TimeSpan.Zero); set => Set(value); }

    /// <summary>Switch of PetTasker.</summary>
    [Setting("PETSACTIVE")] public bool PetsActive { get => Get(false); set => Set(value); }
    [Setting("PETFIGHTS")] public bool PetFights { get => Get(false); set => Set(value); }
    [Setting("PETFEEDMODE")] public PetFeedMode PetFeedMode { get => Get(PetFeedMode.None); set => Set(value); }

    /// <summary>Pet indexes fed first (PetFeedMode.PriorityList).</summary>
    [Setting("PETFEEDPRIORITYLIST")]
    public List<int> PetFeedPriorityList
    {
        // Each entry that is not an integer is dropped on its own, so one bad entry does not empty
        // the whole list.
        get => SplitList(Get("")).Select(i => int.TryParse(i, out var n) ? n : (int?)null).OfType<int>().ToList();
        // A null list is stored as "", and that reads back as an empty list, not null. For
        // example, [2, 0, 4] is stored as "2,0,4".
        set => Set(string.Join(",", value ?? []));
    }

    /// <summary>Switch of CalendarTasker (the calendar door).</summary>
    [Setting("OPENCALENDAR")] public bool OpenCalendar { get => Get(false); set => Set(value); }
    /// <summary>RewardTasker: the daily login reward.</summary>
    [Setting("COLLECTDAILYREWARD")] public bool CollectDailyReward { get => Get(false); set => Set(value); }
    [Setting("OPENREWARDMAIL")] public bool OpenRewardMail { get => Get(false); set => Set(value); }
    [Setting("OPENTASKREWARDS")] public bool OpenTaskRewards { get => Get(false); set => Set(value); }

    #endregion
}
