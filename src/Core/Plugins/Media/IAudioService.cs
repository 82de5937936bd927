/*
 * Groups one recorder and one player behind read-only properties.
 */
namespace Lightning.MAUI.Core.Plugins.Media
{
    public interface IAudioService
    {
        IMediaRecorder Recorder { get; }

        IMediaPlayer Player { get; }
    }
}
