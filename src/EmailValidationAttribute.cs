/*
 * Validates a settings value as an email address: an empty string always passes, any other text
 * must be accepted by MailAddress.TryCreate, and the default comes from the constructor.
 */
using System.Net.Mail;

namespace TorleLix.Common;

public class EmailValidationAttribute : BaseValidationAttribute
{
    private readonly string _defaultEmail;

    public EmailValidationAttribute(string defaultEmail = "") : base() => _defaultEmail = defaultEmail;

    public override string ValidationName => nameof(MailAddress);

    public override string DefaultValue => _defaultEmail;

    public override bool Validate(string value)
    {
        if (value == "") return true;

        return MailAddress.TryCreate(value, out _);
    }
}
