// The platform's part of showing Lightning.MAUI, as MAUI on Android does it: the launcher starts the
// app's activity, which creates the App's window and raises its lifecycle, and the Shell renderer
// realizes the current page and raises its Appearing/Disappearing as the user navigates. No page is
// drawn: there are no platform handlers.
using System.Reflection;
using DeviceStandIn;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Host;

public static class HostPlatform
{
	static readonly MethodInfo _SendAppearing = typeof(Page).GetMethod("SendAppearing", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
	static readonly MethodInfo _SendItemAppearing = typeof(BaseShellItem).GetMethod("SendAppearing", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
	static readonly PropertyInfo _IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
	static readonly MethodInfo _SendDisappearing = typeof(Page).GetMethod("SendDisappearing", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
	static Page _Shown;

	/// <summary>
	/// Installs the main-thread dispatcher and the device, builds the app through
	/// MauiProgram.CreateMauiApp() on the main thread, lets <paramref name="configure"/> adjust it,
	/// creates the window, raises its lifecycle and shows the Shell's current page.
	/// </summary>
	public static async Task<MauiApp> StartAsync(string deviceFolder = null, Action<MauiApp> configure = null)
	{
		var folder = StandIns.Install(deviceFolder);
		Console.WriteLine($"[host] device folder: {folder}");
		return await MainThread.InvokeOnMainThreadAsync(() =>
		{
			// MainApplication.CreateMauiApp()
			var mauiApp = MauiProgram.CreateMauiApp();
			configure?.Invoke(mauiApp);
			var application = mauiApp.Services.GetRequiredService<IApplication>();

			// The launcher starts the app's activity: its window, then the window's lifecycle.
			Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity)));
			var mauiContext = new MauiContext(mauiApp.Services);
			// The application's handler carries the app's MauiContext, as MauiApplication's does: views
			// no longer in the window (a page the Shell has let go) still find their animations there.
			((Application)application).Handler = new WindowHandler(mauiContext);
			var window = application.CreateWindow(new ActivationState(mauiContext));
			((Window)window).Handler = new WindowHandler(mauiContext);
			window.Created();
			window.Activated();
			window.Resumed();
			// The activity answers the window's alerts, action sheets and prompts.
			var alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window)!;
			alertManager.GetType().GetField("_subscription", BindingFlags.Instance | BindingFlags.NonPublic)!
				.SetValue(alertManager, DispatchProxy.Create(alertManager.GetType().Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription")!, typeof(Dialogs)));
			if (Shell.Current is { } shell)
			{
				// The Shell is on screen too: alerts shown on it (Windows[0].Page) go to the window.
				_IsPlatformEnabled.SetValue(shell, true);
				shell.Navigated += (_, e) => Console.WriteLine($"[host] navigated ({e.Source}): {e.Current?.Location}");
				shell.PropertyChanged += (_, e) =>
				{
					if (e.PropertyName is nameof(Shell.CurrentItem) or nameof(Shell.CurrentState))
						Show(shell);
				};
				Console.WriteLine($"[host] shell at {shell.CurrentState?.Location}");
				Show(shell);
			}
			return mauiApp;
		});
	}

	/// <summary>The page the user sees now: the top of the current section's stack, or its content.</summary>
	public static Page CurrentPage(Shell shell, bool create = true)
	{
		var section = shell.CurrentItem?.CurrentItem;
		if (section?.Stack.LastOrDefault() is Page pushed)
			return pushed;
		return section?.CurrentItem is IShellContentController content ? (create ? content.GetOrCreateContent() : content.Page) : null;
	}

	static void Show(Shell shell)
	{
		// The page that leaves disappears first; then the renderer shows the current item, section
		// and content (not when a page is pushed over it), then the page on top (creating the
		// content page already raises its Appearing).
		if (_Shown != null && _Shown != CurrentPage(shell, false))
			_SendDisappearing.Invoke(_Shown, null);
		var page = CurrentPage(shell);
		var section = shell.CurrentItem?.CurrentItem;
		foreach (BaseShellItem item in new BaseShellItem[] { shell.CurrentItem, section, section?.Stack.Count > 1 ? null : section?.CurrentItem })
			if (item != null)
				_SendItemAppearing.Invoke(item, null);
		if (page == _Shown)
			return;
		_Shown = page;
		if (page != null)
		{
			// The page is on screen: its pending alerts and prompts now go to the window.
			_IsPlatformEnabled.SetValue(page, true);
			_SendAppearing.Invoke(page, null);
		}
	}

	/// <summary>
	/// What the user answers to the next alerts, action sheets and prompts, in order: a bool for an
	/// alert (accept or cancel), the chosen button's text for an action sheet, the text for a prompt.
	/// With none queued the user cancels. Each dialog and its answer is printed.
	/// </summary>
	public static readonly System.Collections.Concurrent.ConcurrentQueue<object> Answers = new();

	/// <summary>Every dialog shown so far, as printed ("alert 'title': message [accept|cancel] -> answer").</summary>
	public static readonly List<string> Shown = new();

	static void Print(string dialog)
	{
		lock (Shown)
			Shown.Add(dialog);
		Console.WriteLine("[host] " + dialog);
	}

	/// <summary>The dialogs the platform shows: each takes the next queued answer.</summary>
	public class Dialogs : DispatchProxy
	{
		protected override object Invoke(MethodInfo targetMethod, object[] args)
		{
			object answer = null;
			if (args[1] is not bool)
				Answers.TryDequeue(out answer);
			switch (args[1])
			{
				case Microsoft.Maui.Controls.Internals.AlertArguments alert:
					Print($"alert '{alert.Title}': {alert.Message} [{alert.Accept}|{alert.Cancel}] -> {answer ?? false}");
					alert.SetResult(answer as bool? ?? false);
					break;
				case Microsoft.Maui.Controls.Internals.ActionSheetArguments sheet:
					Print($"action sheet '{sheet.Title}': [{string.Join("|", sheet.Buttons)}] -> {answer ?? sheet.Cancel}");
					sheet.SetResult(answer as string ?? sheet.Cancel);
					break;
				case Microsoft.Maui.Controls.Internals.PromptArguments prompt:
					Print($"prompt '{prompt.Title}': {prompt.Message} -> {answer}");
					prompt.SetResult(answer as string);
					break;
			}
			return null;
		}
	}

	/// <summary>The window's (and the application's) handler: it carries the MauiContext the pages are made from and draws nothing.</summary>
	sealed class WindowHandler(IMauiContext mauiContext) : IElementHandler
	{
		public object PlatformView => null;
		public IElement VirtualView { get; private set; }
		public IMauiContext MauiContext => mauiContext;
		public void SetMauiContext(IMauiContext context) { }
		public void SetVirtualView(IElement view) => VirtualView = view;
		public void UpdateValue(string property) { }
		public void Invoke(string command, object args = null) { }
		public void DisconnectHandler() => VirtualView = null;
	}
}
