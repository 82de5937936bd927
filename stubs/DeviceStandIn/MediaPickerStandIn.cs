// Stands in for the phone's camera and photo picker under MAUI Essentials' MediaPicker: the "camera"
// hands back the image files a test queued in Photos, in order; with none queued the user cancels
// (null), as when the camera is closed without a shot.
using System.Collections.Concurrent;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace DeviceStandIn;

/// <summary>Captures and picks photos from the files queued in <see cref="Photos"/>.</summary>
public sealed class MediaPickerStandIn : IMediaPicker
{
    /// <summary>Paths of the image files the camera or picker returns next.</summary>
    public static readonly ConcurrentQueue<string> Photos = new();

    public bool IsCaptureSupported => true;

    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Next("CapturePhotoAsync"));

    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Next("PickPhotoAsync"));

    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null)
    {
        var files = new List<FileResult>();
        while (Next("PickPhotosAsync") is { } file) files.Add(file);
        return Task.FromResult(files);
    }

    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());

    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

    static FileResult Next(string what)
    {
        var file = Photos.TryDequeue(out var path) ? new FileResult(path) : null;
        StandIns.Print($"MediaPicker.{what}: {path ?? "cancelled"}");
        return file;
    }
}
