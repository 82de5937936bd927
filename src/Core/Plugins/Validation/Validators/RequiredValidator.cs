/*
 * Passes any non-null value, but a string must be non-empty and differ from DefaultValue, so a
 * placeholder equal to DefaultValue counts as missing.
 */
#region

using System;

#endregion

namespace Lightning.MAUI.Core.Plugins.Validation.Validators;

public sealed class RequiredValidator : Validator
{
    public override bool Required => base.Required = true;

    public string DefaultValue { get; set; }

    public override bool IsValid(object value, object sender = null)
    {
        if (value is string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            return !s.Equals(DefaultValue);
        }

        return value != null;
    }
}
