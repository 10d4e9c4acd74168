/*
 * Base for attributes that describe how a string setting is validated: a default value, a name, a
 * restriction map keyed by the constants below, and a check.
 */
namespace TorleLix.Common;

public abstract class BaseValidationAttribute : Attribute
{
    public const string
        MIN_VALUE = "min",
        MAX_VALUE = "max",
        MAX_PRECISION = "precision",
        VALUE_LIST = "valueList",
        MULTIPLE_VALUES = "multipleValues",
        Format = "format",
        SEPARATOR = "separator";

    public abstract string DefaultValue { get; }

    public abstract string ValidationName { get; }

    public virtual Dictionary<string, object> ValidationRestrictions { get; } = new();

    public abstract bool Validate(string value);
}
