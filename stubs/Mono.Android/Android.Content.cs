// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): Context, Intent,
// PackageManager, Resources and friends. The app's manifest and values/*.xml ship beside the app
// (Platforms/Android under the output folder) and are read from there.
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	/// <summary>
	/// Access to the app's package, resources and system services.
	/// </summary>
	public class Context
	{
		public const string NotificationService = "notification";

		internal static readonly string PlatformFolder = Path.Combine(AppContext.BaseDirectory, "Platforms", "Android");
		static readonly Lazy<XElement> _manifest = new(() => XElement.Load(Path.Combine(PlatformFolder, "AndroidManifest.xml")));
		internal static XElement Manifest => _manifest.Value;

		/// <summary>
		/// Every intent started through StartActivity, in order.
		/// </summary>
		public static readonly List<Intent> StartedIntents = [];

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public virtual string? PackageName => (string?)Manifest.Attribute("package");

		public virtual PackageManager? PackageManager { get; } = new PackageManager();

		public virtual Resources? Resources { get; } = new Resources(Path.Combine(PlatformFolder, "Resources", "values"));

		public virtual object? GetSystemService(string name) => name == NotificationService ? Android.App.NotificationManager.Instance : null;

		/// <summary>
		/// Starts the activity the intent resolves to; records and prints it. An intent naming one of
		/// the app's activities is brought to it.
		/// </summary>
		public virtual void StartActivity(Intent intent)
		{
			var component = intent.ResolveActivity(PackageManager!) ?? throw new ActivityNotFoundException($"No Activity found to handle {intent}");
			lock (StartedIntents)
				StartedIntents.Add(intent);
			Console.WriteLine($"[Android] StartActivity {intent} -> {component}");
			if (intent.ActivityType != null)
				Android.App.Activity.Deliver(intent);
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		NoAnimation = 65536,
		NewTask = 268435456
	}

	public class ActivityNotFoundException(string message) : Exception(message)
	{
	}

	/// <summary>
	/// A package and class naming an activity.
	/// </summary>
	public sealed record ComponentName(string PackageName, string ClassName)
	{
		public override string ToString() => $"{PackageName}/{ClassName}";
	}

	/// <summary>
	/// A request to start an activity.
	/// </summary>
	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";

		readonly Dictionary<string, string?> _extras = [];

		public Intent() { }

		public Intent(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext.PackageName ?? string.Empty, type.FullName!);
			ActivityType = type;
		}

		/// <summary>
		/// The activity class an explicit intent names.
		/// </summary>
		internal Type? ActivityType { get; }

		public Intent(string action, Android.Net.Uri? uri)
		{
			Action = action;
			Data = uri;
		}

		public string? Action { get; private set; }
		public Android.Net.Uri? Data { get; }
		public ComponentName? Component { get; }
		public ActivityFlags Flags { get; private set; }

		public Intent SetAction(string? action)
		{
			Action = action;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent PutExtra(string name, string? value)
		{
			_extras[name] = value;
			return this;
		}

		public string? GetStringExtra(string name) => _extras.GetValueOrDefault(name);

		public void RemoveExtra(string name) => _extras.Remove(name);

		public ComponentName? ResolveActivity(PackageManager pm) => pm.ResolveActivity(this);

		public override string ToString()
			=> $"Intent {{ act={Action} dat={Data} cmp={Component} flg=0x{(int)Flags:x} extras={string.Join(", ", _extras.Select(e => $"{e.Key}={e.Value}"))} }}";
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode
	{
		Multiple,
		SingleTop
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024,
		SmallestScreenSize = 2048,
		Density = 4096
	}

	[Flags]
	public enum PackageInfoFlags : long
	{
	}

	public class PackageInfo
	{
		public string? PackageName { get; init; }
		public string? VersionName { get; init; }
		public long LongVersionCode { get; init; }
	}

	/// <summary>
	/// Knows this app's package (from its manifest) and the apps of the stand-in device that
	/// handle intents: browser, dialer, mail, maps and settings.
	/// </summary>
	public class PackageManager
	{
		const string AndroidNs = "{http://schemas.android.com/apk/res/android}";

		static readonly Dictionary<string, ComponentName> _handlers = new()
		{
			[$"{Intent.ActionView}:http"] = new("com.android.chrome", "com.google.android.apps.chrome.Main"),
			[$"{Intent.ActionView}:https"] = new("com.android.chrome", "com.google.android.apps.chrome.Main"),
			[$"{Intent.ActionView}:tel"] = new("com.android.dialer", "com.android.dialer.DialtactsActivity"),
			[$"{Intent.ActionView}:mailto"] = new("com.google.android.gm", "com.google.android.gm.ComposeActivityGmail"),
			[$"{Intent.ActionView}:geo"] = new("com.google.android.apps.maps", "com.google.android.maps.MapsActivity"),
			[$"{Android.Provider.Settings.ActionFingerprintEnroll}:"] = new("com.android.settings", "com.android.settings.biometrics.fingerprint.FingerprintEnrollIntroduction"),
			[$"{Android.Provider.Settings.ActionSecuritySettings}:"] = new("com.android.settings", "com.android.settings.SecuritySettings"),
		};

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var manifest = Context.Manifest;
			if (packageName != (string?)manifest.Attribute("package"))
				throw new NameNotFoundException(packageName);
			return new PackageInfo
			{
				PackageName = packageName,
				VersionName = (string?)manifest.Attribute(AndroidNs + "versionName"),
				LongVersionCode = (long?)manifest.Attribute(AndroidNs + "versionCode") ?? 0,
			};
		}

		internal ComponentName? ResolveActivity(Intent intent)
			=> intent.Component ?? _handlers.GetValueOrDefault($"{intent.Action}:{intent.Data?.Scheme}");

		public class NameNotFoundException(string name) : Exception(name)
		{
		}
	}
}

namespace Android.Content.Res
{
	public class ColorStateList
	{
		public int DefaultColor { get; private init; }

		public static ColorStateList ValueOf(Android.Graphics.Color color) => new() { DefaultColor = color.ToArgb() };
	}

	/// <summary>
	/// The app's values resources (values/*.xml), looked up by the ids in ResourceConstant.
	/// </summary>
	public class Resources(string valuesFolder)
	{
		static readonly Dictionary<string, string> _kinds = new() { ["String"] = "string", ["Boolean"] = "bool" };

		public string GetString(int id) => Find(id);

		public bool GetBoolean(int id) => bool.Parse(Find(id));

		string Find(int id)
		{
			// The id names a const field of a nested class of ResourceConstant: String.X is <string name="X">.
			var field = typeof(_Microsoft.Android.Resource.Designer.ResourceConstant).GetNestedTypes()
				.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
				.FirstOrDefault(f => f.IsLiteral && f.GetRawConstantValue() is int value && value == id)
				?? throw new NotFoundException($"Resource ID #0x{id:x}");
			var kind = _kinds[field.DeclaringType!.Name];
			return Directory.GetFiles(valuesFolder, "*.xml")
				.SelectMany(file => XElement.Load(file).Elements(kind))
				.Where(e => (string?)e.Attribute("name") == field.Name)
				.Select(e => e.Value)
				.FirstOrDefault()
				?? throw new NotFoundException($"{kind} resource {field.Name} (#0x{id:x})");
		}

		public class NotFoundException(string message) : Exception(message)
		{
		}
	}
}
