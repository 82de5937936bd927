/*
 * Routes process-wide unhandled exceptions and unobserved task exceptions to the app logger, and
 * breaks into an attached debugger. The logger is looked up from App.ServiceProvider at each
 * event, so a missing logger only skips the log line. Calling Initialize twice logs each exception
 * twice.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Framework.Exceptions;

public class UnhandledExceptionTracker
{
    public static void Initialize()
    {
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
    }

    private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject may not be an Exception, and in that case null is logged with the
        // message.
        var exception = e.ExceptionObject as Exception;
        if (!e.IsTerminating)
        {
            LogException(exception, "Unhandled exception, not a crash");
            return;
        }

        LogException(exception, "Unhandled exception, crashing...");
    }

    private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        LogException(e.Exception, "Unobserved task exception");
    }

    private static void LogException(Exception exception, string message)
    {
        var logger = App.ServiceProvider.GetService<ILogger<UnhandledExceptionTracker>>();
        logger?.LogError(exception, message);

        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }
    }
}
