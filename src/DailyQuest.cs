/*
 * An immutable snapshot of one daily quest: its type, progress counter, target, experience and
 * date, with derived reward and completion flags and a short check-mark status string.
 */
using System;
using TorleLix.Dungeons;
using TorleLix.Properties;

namespace TorleLix.Common;

public class DailyQuest {
    #region ctor
    public DailyQuest(DailyQuestType type, int target, DateTime date, int counter, int experience) {
        QuestType = type;
        QuestCounter = counter;
        QuestExperience = experience; QuestDate = date;
        QuestTarget = target;
    }
    #endregion

    #region properties
    public DailyQuestType QuestType { get; }
    public long QuestCounter { get; }

    /// <summary>
    /// Ready once the counter exactly equals a nonzero target; a target of 0 never counts as ready.
    /// </summary>
    public bool RewardReady => QuestCounter == QuestTarget && QuestTarget != 0;

    /// <summary>
    /// A zero target combined with some recorded progress marks the quest as done.
    /// </summary>
    public bool QuestDone => QuestCounter > 0 && QuestTarget == 0;

    public long QuestExperience { get; private set; }

    public DateTime QuestDate { get; private set; }
    public int QuestTarget { get; }

    #endregion

    #region methods
    public override string ToString()
    {
        // Shows ✓ when the reward is ready, or when the target is 0 and either the type is not
        // Nothing or the counter is positive. Progress such as " X (2 / 5)" is appended only while
        // a nonzero target is still unmet.
        return $"{((RewardReady || (QuestType != DailyQuestType.Nothing && QuestTarget == 0) || (QuestCounter > 0 && QuestTarget == 0)) ? " ✓" : " X")}" +
            $"{((QuestTarget != 0 && !RewardReady) ? $" ({QuestCounter} / {QuestTarget})" : "")}";
    }
    #endregion
}
