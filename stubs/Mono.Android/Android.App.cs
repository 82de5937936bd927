// Stand-in for Android.App (Mono.Android): Activity, Application, the Activity/Application attributes,
// NotificationManager, Notification and PendingIntent (whose Send is a tap on its notification).
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
	public string? Theme { get; set; }
	public bool MainLauncher { get; set; }
	public bool NoHistory { get; set; }
	public bool Exported { get; set; }
	public string? Name { get; set; }
	public ConfigChanges ConfigurationChanges { get; set; }
	public LaunchMode LaunchMode { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}

/// <summary>
/// A screen of the app.
/// </summary>
public class Activity : Context
{
	/// <summary>
	/// The intent that started the activity; a tapped notification's intent carries its extras.
	/// </summary>
	public Intent? Intent { get; set; }

	/// <summary>
	/// The activity in front, once one has been created (Platform.CurrentActivity).
	/// </summary>
	internal static Activity? Running { get; set; }

	protected virtual void OnCreate(Bundle? savedInstanceState) => Running = this;

	/// <summary>
	/// Takes an intent started for this running single-top activity; Intent stays as it was unless the activity sets it.
	/// </summary>
	protected virtual void OnNewIntent(Intent? intent) { }

	/// <summary>
	/// Brings an explicit intent to its activity as Android does: the running activity of its class
	/// takes it as a new intent when that class is single-top; otherwise a new activity is created with it.
	/// </summary>
	internal static void Deliver(Intent intent)
	{
		var type = intent.ActivityType!;
		if (Running?.GetType() == type && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
		{
			Running.OnNewIntent(intent);
			return;
		}
		var activity = (Activity)Activator.CreateInstance(type)!;
		activity.Intent = intent;
		activity.OnCreate(null);
	}

	public virtual void OnCreate(Bundle? savedInstanceState, PersistableBundle? persistentState) => OnCreate(savedInstanceState);

	/// <summary>
	/// Chooses the transition animations; nothing is animated here.
	/// </summary>
	public void OverridePendingTransition(int enterAnim, int exitAnim) { }
}

/// <summary>
/// The app's process-wide context.
/// </summary>
public class Application : Context
{
	static Context? _context;

	public Application() => _context = this;

	protected Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

	/// <summary>
	/// The application context (package name, resources, services).
	/// </summary>
	public static Context Context => _context ?? new Application();

	public override Context ApplicationContext => this;
}

[Flags]
public enum PendingIntentFlags
{
	Immutable = 67108864,
	UpdateCurrent = 134217728
}

public enum NotificationPriority
{
	High = 1
}

[Flags]
public enum NotificationDefaults
{
	Sound = 1
}

/// <summary>
/// An intent to run later, e.g. when a notification is tapped.
/// </summary>
public sealed class PendingIntent
{
	public Intent Intent { get; private init; } = null!;
	public int RequestCode { get; private init; }
	public PendingIntentFlags Flags { get; private init; }

	public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags)
		=> new() { Intent = intent, RequestCode = requestCode, Flags = flags };

	/// <summary>
	/// Performs the intent, as tapping its notification does: its activity is started.
	/// </summary>
	public void Send() => Application.Context.StartActivity(Intent);
}

/// <summary>
/// A notification as built by NotificationCompat.Builder.
/// </summary>
public class Notification
{
	public string? ChannelId { get; internal set; }
	public string? ContentTitle { get; internal set; }
	public string? ContentText { get; internal set; }
	public string? BigText { get; internal set; }
	public int SmallIcon { get; internal set; }
	public int Priority { get; internal set; }
	public int Defaults { get; internal set; }
	public bool AutoCancel { get; internal set; }
	public PendingIntent? ContentIntent { get; internal set; }

	public override string ToString() => $"[{ChannelId}] {ContentTitle}: {BigText ?? ContentText}";
}

/// <summary>
/// Posts notifications. With no status bar here, each one is kept in Posted and printed.
/// </summary>
public class NotificationManager
{
	/// <summary>
	/// Every notification posted, in order, with its id.
	/// </summary>
	public static readonly List<(int Id, Notification Notification)> Posted = [];

	internal static NotificationManager Instance { get; } = new();

	public void Notify(int id, Notification notification)
	{
		lock (Posted)
			Posted.Add((id, notification));
		Console.WriteLine($"[Android] Notification {id}: {notification}");
	}
}
