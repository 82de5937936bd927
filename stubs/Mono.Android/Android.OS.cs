// Stand-in for Android.OS, Android.Net, Android.Provider, Android.Views and Android.Runtime (Mono.Android):
// the members the app uses.
namespace Android.OS
{
	public enum BuildVersionCodes
	{
		UpsideDownCake = 34
	}

	/// <summary>
	/// The stand-in device runs Android 14 (API 34).
	/// </summary>
	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
			public static string? Release => "14";
		}
	}

	public class Bundle
	{
	}

	public class PersistableBundle
	{
	}
}

namespace Android.Net
{
	/// <summary>
	/// A URI string; like Android's, parsing never fails.
	/// </summary>
	public class Uri
	{
		readonly string _text;

		Uri(string text) => _text = text;

		public static Uri Parse(string uriString) => new(uriString);

		public string? Scheme => _text.IndexOf(':') is var i and > 0 ? _text[..i] : null;

		public override string ToString() => _text;
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionFingerprintEnroll = "android.settings.FINGERPRINT_ENROLL";
		public const string ActionSecuritySettings = "android.settings.SECURITY_SETTINGS";
		public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
	}
}

namespace Android.Views
{
	public class View
	{
		public Android.Content.Res.ColorStateList? BackgroundTintList { get; set; }
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer
	}
}
