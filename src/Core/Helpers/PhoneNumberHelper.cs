/*
 * Checks that a phone number has exactly ten digits, with any non-digit characters around or
 * between them, and strips formatting down to the digits alone.
 */
using System;
using System.Text.RegularExpressions;

namespace Lightning.MAUI.Core.Helpers;

internal static class PhoneNumberHelper
{
    public static bool IsPhoneNumberValid(string phoneNumber)
    {
        // For example, "(012) 345-6789" has ten digits and matches, while an eleven-digit number
        // with a country code fails.
        string regexPattern = @"^(\D*\d){10}\D*$";
        Regex regex = new Regex(regexPattern);

        var match = regex.Match(phoneNumber);

        return match.Success;
    }

    public static string StripPhoneNumberFormatting(string phoneNumber)
    {
        string tempPhoneNumber = string.Empty;

        foreach (char c in phoneNumber)
        {
            if (Char.IsDigit(c))
                tempPhoneNumber += c;
        }

        return tempPhoneNumber;
    }
}
