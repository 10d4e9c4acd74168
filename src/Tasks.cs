/*
 * Models daily and event task lists and parses reward chests from a server string of numbers. Each
 * chest is stored as an opened flag, required points and a reward count, then one pair per reward.
 * parseRewards walks these records in sequence.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;

public class Tasks
{
    public DailyTasks Daily { get; set; } = new DailyTasks();
    public EventTasks Events { get; set; } = new EventTasks();

    public static List<RewardChest> parseRewards(string rewards)
    {
        var sInt = SFTools.MakeLongList(rewards);
        var offset = 0;
        var chests = new List<RewardChest>();
        // Reads at most three chests and stops early when fewer than three numbers remain for a
        // header. A record spans 3 + 2 * rewardCount values, so a chest with 2 rewards uses 7 and
        // the next starts at offset 7.
        for (var j = 0; j < 3; j++)
        {
            if (sInt.Count < offset + 3)
                break;
            var chest = new RewardChest(sInt.Slice(offset, sInt.Count - offset));
            var length = 3 + chest.Rewards.Count * 2;
            offset += length;
            chests.Add(chest);
        }

        return chests;
    }
}

public class DailyTasks
{
    public List<GameTask> Tasks { get; set; } = new List<GameTask>();
    public List<RewardChest> Rewards { get; set; } = new List<RewardChest>();
}

public struct GameTask(List<long> data)
{
    /// <summary>
    /// Type codes not defined in TaskType become TaskType.Unknown; data needs at least four
    /// entries.
    /// </summary>
    public TaskType Type { get; set; } = Enum.IsDefined(typeof(TaskType), (int)data[0])
        ? (TaskType)data[0]
        : TaskType.Unknown;

    public long Current { get; set; } = data[1];
    public long Target { get; set; } = data[2];
    public long PointReward { get; set; } = data[3];
}

public readonly struct RewardChest(List<long> data)
{
    public bool Opened { get; } = data[0] != 0;
    public int RequiredPoints { get; } = (int)data[1];
    public List<Reward> Rewards { get; } = ParseRewardArray(data);

    private static List<Reward> ParseRewardArray(List<long> rewardArray)
    {
        var rewardCount = (int)rewardArray[2];
        var rewards = new List<Reward>();
        for (var i = 0; i < rewardCount; i++)
        {
            // Reward pairs start at index 3, so reward i reads indexes 3 + 2i and 4 + 2i.
            rewards.Add(new Reward(rewardArray[3 + i * 2], rewardArray[3 + i * 2 + 1]));
        }

        return rewards;
    }
}

public class EventTasks
{
    public EventTaskTheme Theme;
    public DateTime? Start { get; set; }

    public DateTime? End { get; set; }

    public List<GameTask> Tasks { get; set; } = [];
    public List<RewardChest> Rewards { get; set; } = [];
}
