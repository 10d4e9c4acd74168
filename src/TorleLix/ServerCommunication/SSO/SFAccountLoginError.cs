/*
 * Error message and numeric code of a failed SF account login.
 */
namespace TorleLix.ServerCommunication.SSO;

public class SFAccountLoginError
{
    public string Message { get; set; } = default!;
    public int Code { get; set; } = default!;
}
