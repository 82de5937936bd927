using Android.App;
using Android.Runtime;

namespace Lightning.MAUI;

/// <summary>
/// The Android application: builds the MAUI app through MauiProgram when the process starts.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
	public MainApplication(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}

	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
