/*
 * Checks a value against the regular expression in Pattern and supplies ready-made email and
 * password patterns. When Required is false, null or whitespace-only input passes. Otherwise only
 * non-empty strings reach the regex, trimmed first.
 */
using System;
using System.Text.RegularExpressions;

namespace Lightning.MAUI.Core.Plugins.Validation.Validators;

public sealed class RegularExpressionValidator : Validator
{
    public const string EMAIL_REGEX = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";
    public const string PASSWORD_REGEX = @"(?=.*[0-9])(?=.*[~!@#$%^&*()_+={}[|\/\\:;""<>,.?'\]-])(?=.*[a-z])(?=.*[A-Z])[0-9a-zA-Z~!@#$%^&*()_+={}[|\/\\:;""<>,.?'\]-]{8,}";

    public string Pattern { get; set; } = string.Empty;

    public override bool IsValid(object o, object sender = null)
    {
        if (string.IsNullOrEmpty(Pattern))
        {
            throw new Exception("No pattern found to evaluate.");
        }

        if (!Required)
        {
            if (o == null)
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(o.ToString()))
            {
                return true;
            }
        }

        // The as-cast makes any non-string object, such as a boxed number, fail here, even though
        // its ToString has text.
        if (string.IsNullOrEmpty(o as string))
        {
            return false;
        }

        var value = o.ToString().Trim();
        if (!Regex.IsMatch(value, Pattern))
        {
            return false;
        }

        return true;
    }
}
