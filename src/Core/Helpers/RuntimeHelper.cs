/*
 * Builds a "File.Method - message" prefix from a caller's source path and member name, for use by
 * the debug message builders.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.Core.Helpers;

public static class RuntimeHelper
{
    public static string AddCallerDetailsToMessage(
        this string message,
        string callingFile = "",
        string callingMethod = "")
    {
        var callerDetails = GetCallerDetails(callingFile, callingMethod);
        // A null or empty message is replaced by "NO MESSAGE".
        message = $"{callerDetails.fileMethodName} - {(!string.IsNullOrEmpty(message) ? message : "NO MESSAGE")}";

        return message;
    }

    public static (string fileName, string methodName, string fileMethodName)
           GetCallerDetails(
        string callingFile = "",
        string callingMethod = "")
    {
        // A relative or empty path gives three empty parts, so the message then starts with " - ".
        if (!Path.IsPathFullyQualified(callingFile))
            return (string.Empty, string.Empty, string.Empty);

        var fileName = Path.GetFileNameWithoutExtension(callingFile);
        // The trim drops stray dots and spaces, so an empty method name gives "File", not "File.".
        var fileMethodName = $"{fileName}.{callingMethod}".Trim(['.',' ']);

        return (fileName, callingMethod, fileMethodName);
    }
}
