// Stand-in for CommunityToolkit.Maui.Alerts.Toast, IToast and CommunityToolkit.Maui.Core.ToastDuration.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
	/// <summary>
	/// How long a toast stays on screen.
	/// </summary>
	public enum ToastDuration
	{
		Short,
		Long
	}

	/// <summary>
	/// A short message shown above the app.
	/// </summary>
	public interface IToast
	{
		string Text { get; }
		ToastDuration Duration { get; }
		Task Show(CancellationToken token = default);
	}
}

namespace CommunityToolkit.Maui.Alerts
{
	/// <summary>
	/// A toast; with no screen here, showing it prints the message.
	/// </summary>
	public class Toast : IToast
	{
		public string Text { get; private init; } = string.Empty;
		public ToastDuration Duration { get; private init; }
		public double TextSize { get; private init; }

		public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
			=> new Toast { Text = message, Duration = duration, TextSize = textSize };

		public Task Show(CancellationToken token = default)
		{
			token.ThrowIfCancellationRequested();
			Console.WriteLine($"[Toast {Duration}] {Text}");
			return Task.CompletedTask;
		}
	}
}
