/*
 * A validation rule for setting values that must parse as a date and time; its default value is
 * today's date.
 */
using System;

namespace TorleLix.Common;

public class DateTimeValidationAttribute : BaseValidationAttribute {
    /// <summary>
    /// Both ToString and TryParse use the current culture, so this default passes Validate.
    /// </summary>
    public override string DefaultValue => DateTime.Today.ToString();

    public override string ValidationName => "DateTime";

    public override bool Validate(string value) {
        return DateTime.TryParse(value, out _);
    }
}
