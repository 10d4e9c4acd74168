/*
 * Holds one account's toilet state: aura level, current and needed aura, and a whole-number
 * percent progress read from a player save list. The setters for level, progress and use date each
 * raise the account's property-changed notice under the Toilet name. update sends a poll until
 * updatePlayerSave has recorded the current server date. use and flush write a log line and send
 * the matching command.
 */
using System;
using System.Collections.Generic;
using TorleLix.Properties;

namespace TorleLix.Common;

public class Toilet : GameElement
{
    public int AvailableSacrifices;

    private DateTime LastUpdate;

    private int _auraLevel;
    private int _progress;
    private DateTime _usedDate;

    public Toilet(Account acc) : base(nameof(Toilet), acc, LogSource.Account)
    {
        AuraLevel = 0;
        UsedDate = default;
    }

    public int AuraLevel
    {
        get => _auraLevel;
        set
        {
            _auraLevel = value;
            Account.NotifyPropertyChanged(nameof(Toilet));
        }
    }

    public bool Available => AuraLevel != 0;

    public bool HasSacrificesLeft => AvailableSacrifices != 0;

    public bool Full => AuraNow >= AuratoNextLevel;

    public int Progress
    {
        get => _progress;
        set
        {
            _progress = value;
            Account.NotifyPropertyChanged(nameof(Toilet));
        }
    }

    public double AuraNow { get; private set; }

    public double AuratoNextLevel { get; private set; }

    public DateTime UsedDate
    {
        get => _usedDate;
        set
        {
            _usedDate = value;
            Account.NotifyPropertyChanged(nameof(Toilet));
        }
    }


    public override string ToString()
    {
        // Shows for example "75% (3)", with a check mark added once an available toilet has no
        // sacrifices left.
        return $"{Progress}% ({AuraLevel}){(!HasSacrificesLeft && Available ? " ✓" : "")}";
    }

    public void update()
    {
        var today = Account.Server.CurrentTime.Date;
        // LastUpdate starts at its default value, so the first call polls; after a save is read,
        // the next poll waits until the server date moves past the stored date.
        if (LastUpdate < today)
        {
            Account.Send(new PollCommand());
        }
    }

    public void updatePlayerSave(List<string> data)
    {
        // Save lists with fewer than 516 entries are ignored, because 515 is the highest index
        // read.
        if (data.Count < 516)
        {
            return;
        }

        AuraLevel = int.Parse(data[491]);
        AuraNow = double.Parse(data[492]);
        AuratoNextLevel = double.Parse(data[515]);
        // The percentage is truncated, e.g. 750 of 1000 aura gives 75.
        Progress = (int)(AuraNow / AuratoNextLevel * 100);

        var today = Account.Server.CurrentTime.Date;
        LastUpdate = today;
    }

    public void use(BagPosition item)
    {
        if (UsedDate != default)
        {
            Account.Log.writeLog(
                "Toilet last time used: " + UsedDate.ToShortDateString(), LogWeight.Debug, LogSource.Tavern
                );
        }

        Account.Log.writeLog(string.Format(Resources.wcPut, item), LogWeight.Info, LogSource.Tavern);
        Account.Send(new PutWCCommand(item));
    }

    public void flush()
    {
        Account.Log.writeLog(Resources.wcFlush, LogWeight.Info, LogSource.Tavern);
        Account.Send(new ToiletFlushCommand());
    }
}
