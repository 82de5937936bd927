// Stand-in for MetroLog.MicrosoftExtensions: the streaming file logger (AddStreamingFileLogger) that writes
// the app's log files, one per day, into a folder.
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MetroLog.MicrosoftExtensions;

/// <summary>
/// Where the log files go.
/// </summary>
public class StreamingFileLoggerOptions
{
	public string FolderPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "logs");
}

public static class LoggingBuilderExtensions
{
	/// <summary>
	/// Adds a provider that appends every log entry to the day's file (Log-yyyyMMdd.log) in the options' folder.
	/// </summary>
	public static ILoggingBuilder AddStreamingFileLogger(this ILoggingBuilder builder, Action<StreamingFileLoggerOptions> configure)
	{
		var options = new StreamingFileLoggerOptions();
		configure(options);
		builder.Services.AddSingleton<ILoggerProvider>(new StreamingFileLoggerProvider(options));
		return builder;
	}
}

/// <summary>
/// Writes log entries to one file a day.
/// </summary>
public sealed class StreamingFileLoggerProvider(StreamingFileLoggerOptions options) : ILoggerProvider
{
	readonly object _lock = new();
	StreamWriter? _writer;
	string? _path;

	public ILogger CreateLogger(string categoryName) => new StreamingFileLogger(this, categoryName);

	internal void Write(string line)
	{
		lock (_lock)
		{
			var path = Path.Combine(options.FolderPath, $"Log-{DateTime.Now:yyyyMMdd}.log");
			if (path != _path)
			{
				_writer?.Dispose();
				Directory.CreateDirectory(options.FolderPath);
				_writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8) { AutoFlush = true };
				_path = path;
			}
			_writer!.WriteLine(line);
		}
	}

	public void Dispose()
	{
		lock (_lock)
		{
			_writer?.Dispose();
			_writer = null;
			_path = null;
		}
	}

	sealed class StreamingFileLogger(StreamingFileLoggerProvider provider, string category) : ILogger
	{
		public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

		public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
		{
			if (!IsEnabled(logLevel))
				return;
			var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}|{logLevel.ToString().ToUpperInvariant()}|{Environment.CurrentManagedThreadId}|{category}|{formatter(state, exception)}";
			provider.Write(exception is null ? line : $"{line} --> {exception}");
		}
	}
}
