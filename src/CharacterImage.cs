namespace TorleLix.Common;

/// <summary>The look of a character; nothing fills it yet.</summary>
public class CharacterImage;
