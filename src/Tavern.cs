using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// The account's tavern: the three quest offers, beer and ALU (minutes of thirst the account
/// has left, 100 at most, 20 per beer), the expeditions and the commands that start, skip and
/// finish adventures.
/// </summary>
public class Tavern : GameElement
{
    public Tavern(Account acc) : base(nameof(Tavern), acc, LogSource.Tavern)
    {
        Quest1 = new Quest(acc, 1);
        Quest2 = new Quest(acc, 2);
        Quest3 = new Quest(acc, 3);
        Expeditions = new ExpeditionsEvent(acc);
    }

    public Quest Quest1 { get; }
    public Quest Quest2 { get; }
    public Quest Quest3 { get; }

    /// <summary>The three offers; a slot is null while it holds no quest (no duration).</summary>
    public Quest?[] Quests => new[] { Quest1, Quest2, Quest3 }.Select(q => q.AluSec > 0 ? q : null).ToArray();

    public ExpeditionsEvent Expeditions { get; }

    /// <summary>Quests or expeditions, as the server's user settings say; null until known.</summary>
    public AdventureSetting? ExpeditionSetting { get; set; }

    /// <summary>Skipping with mushrooms is allowed ("skipallow").</summary>
    public bool IsHappyHour { get; set; }

    public double CurrentALU => Account.ALU;

    public int UsedBeer => Account.UsedBeer;

    /// <summary>Ten beers a day, one more during the beer fest.</summary>
    public int MaxBeer => Account.Event.HasFlag(Event.Beerfest) ? 11 : 10;

    public void updatePlayerSave(List<string> data)
    {
        if (data.Count < 286)
        {
            return;
        }

        foreach (var quest in new[] { Quest1, Quest2, Quest3 })
        {
            quest.Update(data);
        }
    }

    /// <summary>
    /// Beers that can still be bought now: limited by the beers left today, by the room left in the
    /// ALU (100 minutes) and by the mushrooms above MinMushrooms, where a ThirstyWanderer belt gives
    /// the first beer of the day free.
    /// </summary>
    public int MaxBuyableBeer()
    {
        var byAlu = (int)((100 - CurrentALU) / 20);
        var byMushrooms = (int)(Account.Mushrooms - Settings.MinMushrooms);
        var belt = Account.getItem(ItemType.Belt);
        if (belt != null && belt.Enchantment == Enchantment.ThirstyWanderer && UsedBeer == 0 && Account.Mushrooms > 0)
        {
            byMushrooms = Math.Max(byMushrooms, 1);
        }

        return Math.Max(0, Math.Min(MaxBeer - UsedBeer, Math.Min(byAlu, byMushrooms)));
    }

    public bool CanBuyOneBeer() => MaxBuyableBeer() > 0;

    /// <summary>The ALU (minutes) the account has now plus what the buyable beers add.</summary>
    public double MaxObtainableAlu() => CurrentALU + MaxBuyableBeer() * 20;

    /// <summary>The ALU (minutes) the shortest quest offer costs; infinite without offers.</summary>
    public double ShortestQuestAlu() =>
        Quests.OfType<Quest>().Select(q => q.AluSec / 60.0).DefaultIfEmpty(double.PositiveInfinity).Min();

    /// <summary>True when the account is idle and its ALU covers the shortest quest, or the
    /// shortest expedition when the server is set to expeditions.</summary>
    public bool CanStartNewAdventure()
    {
        if (Account.CurrentAction != ActionType.None)
        {
            return false;
        }

        var needed = ExpeditionSetting == AdventureSetting.Expedition
            ? Expeditions.Available.Select(e => e.AluSec / 60.0).DefaultIfEmpty(double.PositiveInfinity).Min()
            : ShortestQuestAlu();
        return CurrentALU >= needed;
    }

    /// <summary>Nothing more to do in the tavern today: no beer, no adventure running or startable.</summary>
    public bool HasFinishedAdventures() =>
        !CanBuyOneBeer() && Expeditions.Active == null && Account.CurrentAction == ActionType.None && !CanStartNewAdventure();

    /// <summary>
    /// False while a quest or the city guard is still running. A quest or guard whose time is over
    /// is collected first, so the account is free again.
    /// </summary>
    public bool CanProgressAdventureRightNow()
    {
        switch (Account.CurrentAction)
        {
            case ActionType.Quest:
                if (Account.BusyUntil > DateTime.Now)
                {
                    return false;
                }

                skipQuest(SkipType.None);
                return Account.CurrentAction != ActionType.Quest;
            case ActionType.Work:
                return Account.Taskers.Cityguard.FinishWork();
            default:
                return true;
        }
    }

    public bool buyBeer()
    {
        var response = Account.Send(new BuyBeerCommand());
        if (response.IsError)
        {
            Warn("Could not buy beer: " + response.ErrorString);
            return false;
        }

        return true;
    }

    public bool StartQuest(Quest quest)
    {
        var response = Account.Send(new StartQuestCommand(quest.Index));
        if (response.IsError)
        {
            Error("Could not start quest: " + response.ErrorString);
            return false;
        }

        Account.NotifyPropertyChanged(nameof(Account.Tavern));
        return true;
    }

    /// <summary>Ends the running quest: free (quest over, skip event), with an hourglass or with a mushroom.</summary>
    public void skipQuest(SkipType skipType)
    {
        var response = Account.Send(new FinishQuestCommand(skipType));
        if (response.IsError)
        {
            Error("Could not finish quest (" + skipType + "): " + response.ErrorString);
        }
    }

    /// <summary>Ends the expedition's travel time early.</summary>
    public void skipExpedition(SkipType skipType)
    {
        var response = Account.Send(new ExpeditionSkipWaitCommand(skipType));
        if (response.IsError)
        {
            Error("Could not skip expedition (" + skipType + "): " + response.ErrorString);
        }

        Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }

    /// <summary>Logs the result of a finished quest (the fight reply of FinishQuestCommand).</summary>
    public void HandleQuestDone(BattleReward reward, FightRound[] rounds)
    {
        Info(Resources.LogQuestDone + " " + reward.LocalizedResultString + Environment.NewLine + reward.getStandardRewardLogString());
        Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }
}
