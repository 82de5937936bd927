// Stand-in for CommunityToolkit.Maui's builder extensions (UseMauiCommunityToolkit, UseMauiCommunityToolkitCamera).
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui;

/// <summary>
/// Hooks the toolkit into the app builder.
/// </summary>
public static class AppBuilderExtensions
{
	/// <summary>
	/// Nothing of the toolkit that the app uses needs a service, so the builder is returned as it is.
	/// </summary>
	public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

	/// <summary>
	/// Registers the camera provider that camera views and view models ask for, and the camera view's handler.
	/// </summary>
	public static MauiAppBuilder UseMauiCommunityToolkitCamera(this MauiAppBuilder builder)
	{
		builder.Services.AddSingleton<ICameraProvider, CameraProvider>();
		builder.ConfigureMauiHandlers(handlers => handlers.AddHandler<Views.CameraView, Views.CameraViewHandler>());
		return builder;
	}
}
