namespace TorleLix.Common;

/// <summary>
/// One of the three quest offers of the tavern. The numbers come from the own save (see
/// Tavern.updatePlayerSave); the item comes from "questofferitems".
/// </summary>
public class Quest(Account account, int index)
{
    /// <summary>Offer slot, 1 to 3, as StartQuestCommand takes it.</summary>
    public int Index { get; } = index;

    public QuestLocation QuestLocation { get; set; }

    public int MonsterId { get; set; }

    /// <summary>Duration in seconds, which is also the ALU the quest costs.</summary>
    public int AluSec { get; set; }

    public int Duration => AluSec;

    public double Gold { get; set; }

    public long Experience { get; set; }

    public bool RedQuest { get; set; }

    public Item? Item { get; set; }

    /// <summary>Gold per ALU minute.</summary>
    public double GoldRatio => AluSec > 0 ? Gold / (AluSec / 60.0) : 0;

    /// <summary>Experience per ALU minute.</summary>
    public double ExperienceRatio => AluSec > 0 ? Experience / (AluSec / 60.0) : 0;

    /// <summary>True when the quest's monster is already in the album.</summary>
    public bool hasAlbumMonster => account.Album?.HasMonster(MonsterId) == true;

    public string QuestLocationString() => QuestLocation.ToLocalizedString();

    /// <summary>Reads this offer from the own save: the fields of slot i (0-based) sit at base + i.</summary>
    public void Update(List<string> data)
    {
        var i = Index - 1;
        var location = int.Parse(data[235 + i]);
        QuestLocation = Enum.IsDefined(typeof(QuestLocation), location) ? (QuestLocation)location : QuestLocation.None;
        MonsterId = Math.Abs(int.Parse(data[238 + i]));
        AluSec = int.Parse(data[241 + i]);
        RedQuest = data[244 + i] == "1";
        Experience = long.Parse(data[280 + i]);
        // Gold arrives in silver, so 12345 is 123.45 gold.
        Gold = long.Parse(data[283 + i]) / 100.0;
    }
}
