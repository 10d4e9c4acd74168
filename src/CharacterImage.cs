namespace TorleLix.Common;

/// <summary>The look of a character (its portrait codes); nothing fills it yet.</summary>
public class CharacterImage
{
    public List<int> Codes { get; } = new();
}
