namespace TorleLix.Common;

public enum TaskType
{
    /// <summary>
    /// Unknown is 0, the value of default(TaskType).
    /// </summary>
    Unknown = 0
}
