/*
 * JSON wrapper whose characters array holds the account's linked characters.
 */
using System.Text.Json.Serialization;

namespace TorleLix.ServerCommunication.SSO;

public class SFAccountLinkedCharacterData
{
    [JsonPropertyName("characters")]
    public List<SFAccountLinkedCharacter> Characters { get; set; } = default!;
}
