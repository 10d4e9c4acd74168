/*
 * Validates boolean settings stored as the strings "0" and "1", and offers these two as the only
 * allowed values.
 */
namespace TorleLix.Common;

public class BooleanValidationAttribute : BaseValidationAttribute
{
    private readonly bool _defaultValue;

    public BooleanValidationAttribute() : this(false)
    {
    }

    public BooleanValidationAttribute(bool defaultValue)
    {
        _defaultValue = defaultValue;
    }

    public override string DefaultValue => _defaultValue ? "1" : "0";

    public override string ValidationName => nameof(Boolean);

    public override Dictionary<string, object> ValidationRestrictions => new()
    {
        {VALUE_LIST, new[] {"0", "1"}}
    };

    /// <summary>
    /// Any other text, including "true", "false" or null, is rejected.
    /// </summary>
    public override bool Validate(string value)
    {
        return value != null && (value == "0" || value == "1");
    }
}
