/*
 * Records a pet dungeon fight on construction: it sets every round's foe to the dungeon's current
 * monster, derives progress before and after, and logs the outcome. It then logs a round-by-round
 * life trace ending with the foe's remaining share. After a win it also sends a store-fight
 * command when the settings ask for saved reports.
 */
using System.Resources;

using System.Text;

using TorleLix.Dungeons;

namespace TorleLix.Common;

public class PetDungeonFightResponse : BaseResponse
{
    public List<FightRound> Rounds { get; private set; }
    public int OldLevel { get; private set; }
    public int NewLevel { get; private set; }
    public BattleReward Reward { get; private set; }
    private static readonly ResourceManager rm = Properties.Resources.ResourceManager;
    public PetDungeonFightResponse(BattleReward reward, FightRound[] fight, Account acc, ICommand cmd) : base(acc, cmd, "")
    {
        Rounds = [.. fight];
        Reward = reward;
        var type = ((PetDungeonFightCommand)Command).HabitatType;
        var dungeonType = type.GetDungeonType();
        // A habitat without a dungeon entry leaves pd null, so the foe stays unknown and the old
        // level falls back to 0.
        PetDungeon? pd = Account.PetCollection.PetDungeons.TryGetValue(dungeonType, out var o) ? o : null;
        var p = pd?.CurrentMonster as Pet;
        OldLevel = pd?.Progress ?? 0;
        foreach (FightRound fr in Rounds)
            fr.Foe = p;
        if (Reward.Won) NewLevel = OldLevel + 1;
        else NewLevel = OldLevel;
        // A win that brings progress to 26 or more logs completion instead of the level step; e.g.
        // progress 25 plus a win gives 26.
        if (Reward.Won && NewLevel >= 26)
        {
            Account.Log.writeLog(string.Format(Properties.Resources.PetDungeonCompleted, rm.GetString(type.ToString())), LogWeight.Info, LogSource.Pet);
        }
        else
        {
            Account.Log.writeLog(string.Format(Reward.Won ? Properties.Resources.PetDungeonErfolg : Properties.Resources.PetDungeonNiederlage, rm.GetString(type.ToString()), OldLevel, NewLevel), LogWeight.Info, LogSource.Pet);
        }

        StringBuilder sb = new();
        var pm = ((PetDungeonFightCommand)Command).Pet;
        // A zero life triggers RefreshInfos before the header line prints the pet's life.
        if (pm.Life == 0) pm.RefreshInfos();
        sb.AppendLine($"{pm.Name} ({pm.getLife()}) <=> {p?.Name} ({p?.getLife()})");
        foreach (FightRound fr in Rounds)
        {
            sb.AppendLine($"{fr.YourNewLife} <=> {fr.FoeNewLife}");
        }
        FightRound x = Rounds.Last();
        // Negative, zero-life or unknown-foe cases skip the percentage, avoiding a division by zero.
        if (x.FoeNewLife < 0 || p is null || p.getLife() == 0) sb.AppendLine(Properties.Resources.Restleben + $": {x.YourNewLife} <=> {x.FoeNewLife}");
        else
        {
            // Foe's remaining life as a percentage of its full life, rounded to two places; e.g.
            // 150 left of 600 gives 25.
            double proz = Math.Round((double)x.FoeNewLife / p.getLife() * 100, 2);
            sb.AppendLine(Properties.Resources.Restleben + $": {x.YourNewLife} <=> {x.FoeNewLife} ({proz}%)");
        }

        Account.Log.writeLog(sb.ToString(), LogWeight.Info, LogSource.Pet);
        if (Reward.Won && Account.Settings.DungeonSaveFightReport)
        {
            Account.Send(new StoreLastFightCommand { });
        }
    }
}
