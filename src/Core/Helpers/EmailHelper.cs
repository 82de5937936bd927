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

        var result = value;
        var match = regex.Match(result);

        return match.Success;
    }
}
