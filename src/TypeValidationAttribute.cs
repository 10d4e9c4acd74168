/*
 * Validates a string by trying to build the required type from it, either through a public
 * constructor that takes one string or through Convert.ChangeType. When multiple mentions are
 * allowed, the value is split on the separator and every part must convert. Also reports a name,
 * which gains an "Array" suffix for lists, along with a default value and restrictions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TorleLix.Common;

public class TypeValidationAttribute : BaseValidationAttribute
{
    private readonly bool _allowMultipleMentions;
    private readonly char _arraySeparator;
    private readonly ConstructorInfo _constructorFromString;
    private readonly string _defaultValue;
    private readonly Type _requiredType;

    /// <summary>
    /// This constructor never looks up a string constructor, so validation always goes through
    /// Convert.ChangeType; value types default to their zero value as text.
    /// </summary>
    public TypeValidationAttribute(Type requiredType)
    {
        _requiredType = requiredType;
        if (_requiredType.IsValueType)
        {
            _defaultValue = Activator.CreateInstance(_requiredType).ToString();
        }
        else
        {
            _defaultValue = "";
        }
    }

    public TypeValidationAttribute(Type requiredType, string defaultValue)
        : this(requiredType, defaultValue, false, '\0') { }

    public TypeValidationAttribute(Type requiredType, string defaultValue, bool allowMultipleMentions, char arraySeparator)
    {
        _requiredType = requiredType;
        _allowMultipleMentions = allowMultipleMentions;
        _defaultValue = defaultValue;
        _arraySeparator = arraySeparator;
        _constructorFromString = _requiredType.GetConstructor([typeof(string)]);
    }

    public override string DefaultValue => _defaultValue;

    public override string ValidationName => _allowMultipleMentions ? _requiredType.Name + "Array" : _requiredType.Name;

    public override Dictionary<string, object> ValidationRestrictions => new()
    {
        [MULTIPLE_VALUES] = _allowMultipleMentions, [SEPARATOR] = _arraySeparator
    };

    public override bool Validate(string value)
    {
        if (_allowMultipleMentions)
        {
            // An empty input splits into one empty part, and that part must still convert.
            foreach (var valueStr in value.Split(_arraySeparator))
            {
                if (!Validateinternal(valueStr))
                {
                    return false;
                }
            }

            return true;
        }

        return Validateinternal(value);
    }

    /// <summary>
    /// Any exception from the constructor or the conversion counts as invalid, and the value that
    /// was built is thrown away.
    /// </summary>
    private bool Validateinternal(string value)
    {
        try
        {
            if (_constructorFromString != null)
            {
                _constructorFromString.Invoke([value]);
            }
            else
            {
                Convert.ChangeType(value, _requiredType);
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
