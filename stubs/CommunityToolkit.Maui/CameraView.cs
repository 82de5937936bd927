// Stand-in for CommunityToolkit.Maui.Views.CameraView (CommunityToolkit.Maui.Camera) and its handler.
// The camera gets ready as on the platform: when its page is shown (the view is in a window and
// Loaded), its handler is made from the window's MauiContext, which raises HandlerChanged. The
// handler draws no preview.
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using SkiaSharp;

namespace CommunityToolkit.Maui.Views;

/// <summary>
/// Camera preview and capture. With no camera hardware here, a capture draws a scene with SkiaSharp
/// at the capture resolution and returns it as an encoded JPEG.
/// </summary>
public class CameraView : View
{
	public static readonly BindableProperty SelectedCameraProperty = BindableProperty.Create(nameof(SelectedCamera), typeof(CameraInfo), typeof(CameraView), null, BindingMode.TwoWay);
	public static readonly BindableProperty CameraFlashModeProperty = BindableProperty.Create(nameof(CameraFlashMode), typeof(CameraFlashMode), typeof(CameraView), CameraFlashMode.Off);
	public static readonly BindableProperty ZoomFactorProperty = BindableProperty.Create(nameof(ZoomFactor), typeof(float), typeof(CameraView), 1.0f, BindingMode.TwoWay);

	public CameraInfo? SelectedCamera
	{
		get => (CameraInfo?)GetValue(SelectedCameraProperty);
		set => SetValue(SelectedCameraProperty, value);
	}

	public CameraFlashMode CameraFlashMode
	{
		get => (CameraFlashMode)GetValue(CameraFlashModeProperty);
		set => SetValue(CameraFlashModeProperty, value);
	}

	public float ZoomFactor
	{
		get => (float)GetValue(ZoomFactorProperty);
		set => SetValue(ZoomFactorProperty, value);
	}

	/// <summary>
	/// Size of captured pictures; empty means 1920x1080.
	/// </summary>
	public Size ImageCaptureResolution { get; set; }

	public event EventHandler<MediaCaptureFailedEventArgs>? MediaCaptureFailed;

	public CameraView()
	{
		Loaded += (_, _) =>
		{
			if (Handler is null && Window?.Handler?.MauiContext is { } context)
				this.ToHandler(context);
		};
	}

	ICameraProvider CameraProvider => IPlatformApplication.Current?.Services.GetService<ICameraProvider>() ?? (_cameraProvider ??= new CameraProvider());
	ICameraProvider? _cameraProvider;

	public async ValueTask<IReadOnlyList<CameraInfo>> GetAvailableCameras(CancellationToken token)
	{
		await CameraProvider.RefreshAvailableCameras(token);
		return CameraProvider.AvailableCameras ?? [];
	}

	/// <summary>
	/// Takes a picture and returns it as a JPEG stream; raises MediaCaptureFailed and throws when it fails.
	/// </summary>
	public Task<Stream> CaptureImage(CancellationToken token)
	{
		try
		{
			token.ThrowIfCancellationRequested();
			int width = ImageCaptureResolution.Width > 0 ? (int)ImageCaptureResolution.Width : 1920;
			int height = ImageCaptureResolution.Height > 0 ? (int)ImageCaptureResolution.Height : 1080;
			using var surface = SKSurface.Create(new SKImageInfo(width, height));
			var canvas = surface.Canvas;
			// Sky over ground; zoom enlarges the scene, flash brightens it.
			canvas.Clear(CameraFlashMode == CameraFlashMode.On ? new SKColor(200, 225, 255) : new SKColor(120, 170, 230));
			canvas.Scale(Math.Max(1, ZoomFactor), Math.Max(1, ZoomFactor), width / 2f, height / 2f);
			using var paint = new SKPaint { IsAntialias = true, Color = new SKColor(90, 140, 60) };
			canvas.DrawRect(0, height * 0.6f, width, height * 0.4f, paint);
			paint.Color = new SKColor(170, 60, 50);
			canvas.DrawRect(width * 0.35f, height * 0.4f, width * 0.3f, height * 0.25f, paint);
			paint.Color = new SKColor(255, 220, 80);
			canvas.DrawCircle(width * (0.1f + DateTime.Now.Second / 75f), height * 0.15f, height * 0.06f, paint);
			using var image = surface.Snapshot();
			using var data = image.Encode(SKEncodedImageFormat.Jpeg, 90);
			Console.WriteLine($"[Camera] captured {width}x{height} with {SelectedCamera?.Name ?? "default camera"}");
			return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
		}
		catch (Exception ex)
		{
			MediaCaptureFailed?.Invoke(this, new MediaCaptureFailedEventArgs(ex.Message));
			throw;
		}
	}
}

/// <summary>
/// The camera view's handler, registered by UseMauiCommunityToolkitCamera; no platform preview.
/// </summary>
public class CameraViewHandler() : ViewHandler<CameraView, object>(new PropertyMapper<CameraView, CameraViewHandler>())
{
	protected override object CreatePlatformView() => new();
}
