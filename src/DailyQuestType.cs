// STUB: declaration only, to be filled
namespace TorleLix.Common;

public enum DailyQuestType { }
