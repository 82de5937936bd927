// Stand-in for CommunityToolkit.Maui.Camera's core types: CameraInfo, CameraPosition, CameraFlashMode,
// MediaCaptureFailedEventArgs, ICameraProvider and its implementation.
namespace CommunityToolkit.Maui.Core;

/// <summary>
/// Where a camera faces.
/// </summary>
public enum CameraPosition
{
	Unknown,
	Rear,
	Front
}

/// <summary>
/// Flash setting of a camera.
/// </summary>
public enum CameraFlashMode
{
	Off,
	On,
	Auto
}

/// <summary>
/// One camera of the device.
/// </summary>
public class CameraInfo(string name, string deviceId, CameraPosition position, float minimumZoomFactor, float maximumZoomFactor, IReadOnlyList<Size> supportedResolutions)
{
	public string Name { get; } = name;
	public string DeviceId { get; } = deviceId;
	public CameraPosition Position { get; } = position;
	public float MinimumZoomFactor { get; } = minimumZoomFactor;
	public float MaximumZoomFactor { get; } = maximumZoomFactor;
	public IReadOnlyList<Size> SupportedResolutions { get; } = supportedResolutions;

	public override string ToString() => $"{Name} ({DeviceId}, {Position})";
}

/// <summary>
/// Tells why a capture failed.
/// </summary>
public class MediaCaptureFailedEventArgs(string failureReason) : EventArgs
{
	public string FailureReason { get; } = failureReason;
}

/// <summary>
/// Lists the device's cameras.
/// </summary>
public interface ICameraProvider
{
	IReadOnlyList<CameraInfo>? AvailableCameras { get; }

	ValueTask RefreshAvailableCameras(CancellationToken token);
}

/// <summary>
/// The cameras of this stand-in device: a rear and a front camera.
/// </summary>
public class CameraProvider : ICameraProvider
{
	public IReadOnlyList<CameraInfo>? AvailableCameras { get; private set; }

	public ValueTask RefreshAvailableCameras(CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		AvailableCameras =
		[
			new CameraInfo("Back camera", "0", CameraPosition.Rear, 1, 8, [new Size(640, 480), new Size(1280, 720), new Size(1920, 1080), new Size(4032, 3024)]),
			new CameraInfo("Front camera", "1", CameraPosition.Front, 1, 4, [new Size(640, 480), new Size(1280, 720), new Size(1920, 1080)]),
		];
		return ValueTask.CompletedTask;
	}
}
