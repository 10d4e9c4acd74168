/*
 * Validates a settings string against an enum type given at construction. The shorter constructors
 * chain down, defaulting to value 0 and allowing several comma-separated names only when the enum
 * carries FlagsAttribute. Default integers are parsed into enum values once.
 * ValidationRestrictions publishes every member name, the multiple-values flag and the comma
 * separator, and Validate applies the same rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TorleLix.Common;

public class EnumValidationAttribute : BaseValidationAttribute
{
    private readonly bool _allowMultipleMentions;

    private readonly Enum[] _defaultValues;

    private readonly Type _enumtype;

    public EnumValidationAttribute(Type enumType) : this(enumType, default)
    {
    }

    public EnumValidationAttribute(Type enumType, int defaultValue)
        : this(enumType, defaultValue, enumType.GetCustomAttribute<FlagsAttribute>() != null)
    {
    }

    public EnumValidationAttribute(Type enumType, int defaultValue, bool allowMultipleMentions)
    {
        if (!enumType.IsEnum)
            throw new ArgumentException(enumType.Name + " is not an enum", nameof(enumType));

        _enumtype = enumType;
        _allowMultipleMentions = allowMultipleMentions;
        // Enum.Parse on a numeric string accepts any integer, even one with no named member, so an
        // undefined default does not throw.
        _defaultValues = [(Enum)Enum.Parse(_enumtype, defaultValue.ToString())];
    }

    public EnumValidationAttribute(Type enumType, int[] defaultValues, bool allowMultipleMentions)
    {
        if (!enumType.IsEnum)
            throw new ArgumentException(enumType.Name + " is not an enum", nameof(enumType));

        _enumtype = enumType;
        _allowMultipleMentions = allowMultipleMentions;
        _defaultValues = defaultValues.Select(i => (Enum)Enum.Parse(_enumtype, i.ToString())).ToArray();
    }

    public override string DefaultValue => _defaultValues.ToString(',');

    public override string ValidationName => _allowMultipleMentions ? _enumtype.Name + nameof(Array) : _enumtype.Name;

    public override Dictionary<string, dynamic> ValidationRestrictions
    {
        get
        {
            var list = new List<string>();

            var enums = Enum.GetValues(_enumtype);

            foreach (var e in enums) list.Add(string.Intern(e.ToString()));

            return new()
            {
            { VALUE_LIST, list.ToArray() },
            { MULTIPLE_VALUES, _allowMultipleMentions },
            { SEPARATOR, ',' }
            };
        }
    }

    public override bool Validate(string value)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(value)) return false;

            var temp = value.Split(',');
            // With multiple mentions off, "A,B" splits into two parts and fails before any
            // parsing.
            if (!_allowMultipleMentions && temp.Length > 1) return false;

            foreach (var t in temp)
            {
                // Enum.Parse throws on an unknown name or on an empty part, such as one left by a
                // trailing comma; the catch turns that into false.
                Enum.Parse(_enumtype, t);
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
