using TorleLix.Common;

namespace TorleLix.ServerCommunication.SSO;

/// <summary>
/// An SSO account from an "SSO:" ini section: its credentials, settings and provider session.
/// </summary>
public class SfAccount(SFAccountCredentials credentials)
{
    public SFAccountCredentials Credentials { get; } = credentials;
    public SsoAccountSettings Settings { get; set; } = default!;
    public SfAccountSsoInformationProvider Provider { get; } = new();
    private static readonly Lock LoginLock = new();

    /// <summary>
    /// Logs the SSO account in and lists its linked characters; null when the login fails.
    /// </summary>
    public List<SFAccountLinkedCharacter>? GetCharacters()
    {
        if (!Provider.Login(Credentials.ToLoginDictionary()).GetAwaiter().GetResult())
            return null;
        return Provider.GetSFAccountCharacters().GetAwaiter().GetResult();
    }

    /// <summary>
    /// The login command for the account's character from the first SSO account that links it
    /// (same name, same server); null when an SSO login fails or none links it (then Bot raises
    /// OnSfAccountLinkError). One login at a time uses the provider, whose session is shared.
    /// </summary>
    public static ICommand? GetLoginCommand(Account acc)
    {
        var loginFailed = false;
        foreach (var sfAccount in Bot.CurrentBot.SfAccounts.ToArray())
        {
            try
            {
                List<SFAccountLinkedCharacter>? characters;
                lock (LoginLock)
                    characters = sfAccount.GetCharacters();
                if (characters == null)
                {
                    loginFailed = true;
                    acc.Log.Warn("SSO login of " + sfAccount.Settings?.Block + " failed", LogSource.Account);
                    continue;
                }
                var character = characters.FirstOrDefault(c =>
                    string.Equals(c.Name, string.IsNullOrEmpty(acc.Name) ? acc.Settings.Username : acc.Name, StringComparison.OrdinalIgnoreCase) && IsOnServer(c, acc));
                if (character != null)
                    return sfAccount.Provider.GetSsoLoginCommand(character);
            }
            catch (Exception ex)
            {
                loginFailed = true;
                acc.Log.Warn("SSO login of " + sfAccount.Settings?.Block + " failed", LogSource.Account, ex);
            }
        }

        if (!loginFailed)
        {
            acc.Log.Warn("Login failed: no SSO account links this character", LogSource.Account);
            Bot.CurrentBot.InvokeSfAccountLinkErrorEvent(acc);
        }
        return null;
    }

    /// <summary>
    /// Without the server list (or an entry for the id) only the name is compared.
    /// </summary>
    private static bool IsOnServer(SFAccountLinkedCharacter c, Account acc)
    {
        var servers = GameServerInformationProvider.ServerInformation;
        return servers == null || !servers.IdToUrl.TryGetValue(c.ServerId, out var domain)
                               || acc.Server.Url.Contains(domain, StringComparison.OrdinalIgnoreCase);
    }
}
