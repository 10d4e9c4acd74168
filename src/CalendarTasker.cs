namespace TorleLix.Common;

/// <summary>Opens the calendar door once a day (Settings.OpenCalendar); the routine lives in SingleTimeTasker.</summary>
public class CalendarTasker : Tasker
{
    private readonly SingleTimeTasker chores;

    public CalendarTasker(Account acc) : base(acc, LogSource.Mailbox)
    {
        chores = new SingleTimeTasker(acc);
    }

    public void DoCalendar()
    {
        if (Settings.OpenCalendar)
        {
            chores.OpenCalendarDoor();
        }
    }
}
