namespace TorleLix.Common;

/// <summary>
/// The game's command names; the member name is the head of the wire text (see Command).
/// </summary>
public enum CommandTypes
{
    /// <summary>
    /// Member names are sent as they are, so renaming one changes the wire text. A record that uses
    /// the parameterless Command constructor must be renamed with it, e.g. PollCommand for Poll,
    /// since the type is found by name.
    /// </summary>
    AccountLogin, AccountLogout, SFAccountCharLogin, Poll, PlayerLookAt, UserSettingsUpdate, CancelAction,
    PlayerArenaEnemy, PlayerArenaFight, PlayerPollScrapbook,
    PlayerDungeonOpen, PlayerDungeonBattle, PlayerShadowBattle, PlayerTowerBattle, PlayerPortalBattle, StoreLastFight, UnlockFeature,
    PetGetStats, UsePetItem, PetPvpFight, PetDungeonFight, HatchPetItem,
    FortressGather, FortressBuildUnitStart, FortressUpgradeUnit, FortressBuildFinished, FortressGemStoneSearchStart,
    FortressGemStoneSearchFinished, FortressSetCAEnemy, FortressAttack,
    UnderworldGather, UnderworldUpgradeUnit, UnderworldBuildStart, UnderworldBuildFinished, UnderworldAttack,
    GroupLookAt, GroupPoll, GroupChat, PlayerWhisper, GroupSetDescription, GroupRaidDeclare, GroupAttackDeclare,
    GroupIncreaseBuilding, GroupInviteMember, GroupSetOfficer, GroupSetLeader, GroupRemoveMember, GroupPortalBattle,
    GroupPetBattle, GroupReliveFight, ImproveGuild,
    PlayerMessageView, PlayerMessageDelete, PlayerMessageSend, PlayerMessageMark, PlayerMessageReliveFight, ClaimRewardsMail,
    PlayerBeerBuy, PlayerAdventureStart, PlayerAdventureFinished, ExpeditionSkipWait, ExpeditionPickEncounter, ExpeditionStart,
    PlayerWorkStart, PlayerWorkFinished, PlayerMountBuy, ToiletOpen, ToiletDrop, ToiletFlush,
    CollectDailyQuest, CollectDailyQuestReward, CollectEventTaskReward, OpenCalendar,
    HellevatorFight, HellevatorJoin, HellevatorClaimFinal, IdleIncrease, IdlePrestige,
    PlayerItemBuy, PlayerItemSell, BlacksmithDisenchant, PlayerItemEquip, PushToInventory, IncreaseAttribute,
    WitchDropCauldron, WitchEnchant, WitchEnchantCompanion,
    WheelOfFortune, RollDice, UpgradeDruidMask, UpgradeBardInstrument
}
