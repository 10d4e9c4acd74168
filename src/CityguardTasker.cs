namespace TorleLix.Common;

/// <summary>The city guard: started by the typed command "cityguard hours" and by the tavern when the bag is full.</summary>
public class CityguardTasker : Tasker
{
    public CityguardTasker(Account acc) : base(acc, LogSource.Tavern)
    {
    }

    /// <summary>Starts the city guard for that many hours once a finished guard is collected.</summary>
    public void work(int hours)
    {
        if (RefAccount.CurrentAction == ActionType.Work)
        {
            FinishWork();
        }

        if (RefAccount.CurrentAction != ActionType.None)
        {
            Warn("Cannot start the city guard while busy with " + ActionTypeExtensions.ToLocalizedString(RefAccount.CurrentAction));
            return;
        }

        var response = RefAccount.Send(new StartWorkCommand(hours));
        if (response.IsError)
        {
            Error("Could not start the city guard: " + response.ErrorString);
            return;
        }

        Info("City guard started for " + hours + " hour(s)");
    }

    /// <summary>Collects the pay of a city guard whose time is over; true when the account is free again.</summary>
    public bool FinishWork()
    {
        if (RefAccount.CurrentAction != ActionType.Work || RefAccount.BusyUntil > DateTime.Now)
        {
            return RefAccount.CurrentAction != ActionType.Work;
        }

        var response = RefAccount.Send(new FinishWorkCommand());
        if (response.IsError)
        {
            Error("Could not finish the city guard: " + response.ErrorString);
        }

        return RefAccount.CurrentAction != ActionType.Work;
    }
}
