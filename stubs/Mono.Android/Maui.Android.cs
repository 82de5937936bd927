// Stand-in for MAUI's Android-only types (Microsoft.Maui on net-android): MauiAppCompatActivity,
// MauiApplication and Platform.CurrentActivity; and for the Android build's generated
// _Microsoft.Android.Resource.Designer.ResourceConstant with the resource ids the app reads.
using Android.App;
using Android.Runtime;

namespace Microsoft.Maui
{
	/// <summary>
	/// The activity that hosts the MAUI app.
	/// </summary>
	public class MauiAppCompatActivity : Activity
	{
	}

	/// <summary>
	/// The Android application that builds the MAUI app.
	/// </summary>
	public abstract class MauiApplication : Android.App.Application
	{
		protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }

		protected abstract MauiApp CreateMauiApp();
	}
}

namespace Microsoft.Maui.ApplicationModel
{
	public static class AndroidPlatformExtensions
	{
		extension(Platform)
		{
			/// <summary>
			/// The activity in front: the last one created, or a MauiAppCompatActivity made on first use before any.
			/// </summary>
			public static Activity? CurrentActivity => Activity.Running ??= new MauiAppCompatActivity();
		}
	}
}

namespace _Microsoft.Android.Resource.Designer
{
	/// <summary>
	/// Resource ids of the app's values/*.xml, one nested class per resource kind.
	/// </summary>
	public class ResourceConstant
	{
		public class Boolean
		{
			public const int EnableTneOffline = 2131034112;
			public const int UsePlayStore = 2131034113;
		}

		public class String
		{
			public const int Environment = 2131951616;
			public const int LightningClientId = 2131951617;
			public const int LightningClientSecret = 2131951618;
		}
	}
}
