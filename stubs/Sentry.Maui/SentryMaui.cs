// Stand-in for Sentry.Maui: SentryMauiOptions and the UseSentry builder extension.
using Sentry;
using Sentry.Maui;

namespace Sentry.Maui
{
	/// <summary>
	/// Sentry options for a MAUI app.
	/// </summary>
	public class SentryMauiOptions : Sentry.Extensions.Logging.SentryLoggingOptions
	{
	}
}

namespace Microsoft.Maui.Hosting
{
	public static class SentryMauiAppBuilderExtensions
	{
		/// <summary>
		/// Fills the options and starts the Sentry SDK with them.
		/// </summary>
		public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
		{
			var options = new SentryMauiOptions();
			configureOptions(options);
			SentrySdk.Init(options);
			return builder;
		}
	}
}
