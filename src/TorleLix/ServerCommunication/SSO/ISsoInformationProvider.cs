/*
 * Contract for an SSO account backend: log in from a credential dictionary, check the session,
 * round-trip credentials as a string, list linked characters and build their login commands.
 */
using TorleLix.Common;

namespace TorleLix.ServerCommunication.SSO;

public interface ISsoInformationProvider
{
    bool IsLoggedIn { get; }
    Task<bool> Login(Dictionary<string, string>? credentials = null);
    
    string? GetUniqueAccountIdentifier();
    string SerializeAccountCredentials();
    Task<List<SFAccountLinkedCharacter>?> GetSFAccountCharacters();
    Dictionary<string, string> DeserializeAccountCredentials(string serializedCredentials);
    Task<bool?> CheckLoginValid();

    ICommand? GetSsoLoginCommand(SFAccountLinkedCharacter sfAccountLinkedCharacter);
}
