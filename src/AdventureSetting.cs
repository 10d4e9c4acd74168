namespace TorleLix.Common;

/// <summary>The server's tavern choice (usersettings field 4: "a" expeditions, "0"/"b" quests).</summary>
public enum AdventureSetting
{
    Expedition,
    Quest
}
