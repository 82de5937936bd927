/*
 * Builds diagnostic strings for exceptions, lists, serialized objects and plain messages. Each one
 * gets a "File.Method" prefix taken from the caller attributes and formatted by
 * RuntimeHelper.AddCallerDetailsToMessage.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Lightning.MAUI.Core.Helpers;

/// <summary>
/// Helper for building debug messages at run time.
/// </summary>
public static class DebugHelper
{
    /// <summary>
    /// The caller attributes fill in the path and member name at each call site, so callers pass
    /// only the message and the exception.
    /// </summary>
    public static string BuildExceptionMessage(
        string message,
        Exception ex,
        [CallerFilePath] string filePath = "",
        [CallerMemberName] string methodName = "")
    {
        return BuildDetailedExceptionMessage(message, ex, filePath, methodName);
    }

    public static string BuildDetailedExceptionMessage(string message, Exception ex, string filePath, string methodName)
    {
        // An exception that was never thrown has no stack trace, and that case, like a missing
        // inner exception, prints as "NULL".
        var exMessage = $"\t{message}\n\tException: {ex.Message}\n\tInner Exception: {ex.InnerException?.Message ?? "NULL"}\n\tStack Trace: {ex.StackTrace ?? "NULL"}";
        var exMessageCaller = RuntimeHelper.AddCallerDetailsToMessage(exMessage, filePath, methodName);

        // The result holds the body twice: once after the "ERROR - File.Method - " prefix, and
        // again on the next line.
        return $"ERROR - {exMessageCaller}\n{exMessage}";
    }

    public static void DebugWriteException(
        string message,
        Exception ex,
        [CallerFilePath] string filePath = "",
        [CallerMemberName] string methodName = "")
    {
        var debugMessage = BuildDetailedExceptionMessage(message, ex, filePath, methodName);
    }

    public static void DebugWriteListItems(
        IEnumerable<string> enumerable,
        string enumerableName,
        [CallerFilePath] string filePath = "",
        [CallerMemberName] string methodName = "")
    {
        var enumerableList = enumerable.ToList();

        // Items are numbered from zero in their list order, for example "*** Page.Load - 0 -
        // first".
        for (int i = 0; i < enumerableList.Count; i++)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var fileMethodName = $"{fileName}.{methodName}";
            var debugMessage = $"*** {fileMethodName} - {i} - {enumerableList[i]}";
        }
    }

    public static void DebugWriteObject(
        object obj,
        [CallerFilePath] string filePath = "",
        [CallerMemberName] string methodName = "")
    {
        var debugMessage = JsonSerializer.Serialize(obj);
        var debugMessageCaller = RuntimeHelper.AddCallerDetailsToMessage(debugMessage, filePath, methodName);
    }

    public static void DebugWriteThreadDispatcher(
        string message,
        [CallerFilePath] string filePath = "",
        [CallerMemberName] string methodName = "")
    {
        var debugMessage = RuntimeHelper.AddCallerDetailsToMessage(message, filePath, methodName);
    }
}
