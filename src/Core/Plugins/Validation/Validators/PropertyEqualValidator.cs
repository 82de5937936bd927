/*
 * Compares a string value with a string property on the sender, found by name through reflection.
 * It passes when they are equal, or when they differ if Reverse is set. CaseSensitive chooses
 * between plain equality and invariant-culture comparison that ignores case.
 */
using System;
using System.Reflection;

namespace Lightning.MAUI.Core.Plugins.Validation.Validators;

public sealed class PropertyEqualValidator : Validator
{
    /// <summary>
    /// This constructor leaves PropertyName null, so PropertyName must be set before IsValid, or
    /// that call throws.
    /// </summary>
    public PropertyEqualValidator()
    {
    }

    public PropertyEqualValidator(string propertyName, bool caseSensitive = true, bool reverse = false)
    {
        PropertyName = propertyName;
        CaseSensitive = caseSensitive;
        Reverse = reverse;
    }

    public string PropertyName { get; set; }

    public bool Reverse { get; set; }

    public bool CaseSensitive { get; set; } = true;

    public override bool IsValid(object value, object sender = null)
    {
        if (string.IsNullOrEmpty(PropertyName))
        {
            throw new ArgumentException($"{nameof(PropertyName)} cannot be empty.");
        }

        if (sender == null)
        {
            throw new ArgumentException("Sender cannot be null.");
        }

        var propertyInfo = sender.GetType().GetRuntimeProperty(PropertyName);
        // A property value that is not a string becomes null here and is treated as empty.
        var propertyValue = propertyInfo.GetValue(sender) as string;
        var entryText = value as string;

        // Both are null "empty"
        if (string.IsNullOrEmpty(entryText) && string.IsNullOrEmpty(propertyValue))
        {
            // Both sides empty pass and exactly one side empty fails, whatever Reverse is, so
            // "abc" against null fails even when Reverse is set.
            return true;
        }

        // One is empty invalid
        if (string.IsNullOrEmpty(entryText) ^ string.IsNullOrEmpty(propertyValue))
        {
            return false;
        }

        switch (CaseSensitive)
        {
            case true when !Reverse:
                return entryText.Equals(propertyValue);
            case true:
                return !entryText.Equals(propertyValue);
            default:
            {
                if (!Reverse)
                {
                    return entryText.Equals(propertyValue, StringComparison.InvariantCultureIgnoreCase);
                }

                return !entryText.Equals(propertyValue, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
