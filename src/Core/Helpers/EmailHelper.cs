/*
 * Accepts an address made of word, dot, hyphen or plus characters, an "@", one domain label, and
 * one or more dot suffixes of at least two word characters; null gives false.
 */
using System.Text.RegularExpressions;

namespace Lightning.MAUI.Core.Helpers;

internal static class EmailHelper
{
    public static bool IsEmailValid(string value)
    {
        if (value == null)
        {
            return false;
        }

        string pattern = @"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$";
        Regex regex = new Regex(pattern);

        var match = regex.Match(value);

        return match.Success;
    }
}
