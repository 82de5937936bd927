/*
 * Recording contract: start with a file name, then stop. Callers can also set RecorderReady.
 */
namespace Lightning.MAUI.Core.Plugins.Media
{
    public interface IMediaRecorder
    {
        bool RecorderReady { get; set; }

        void RecordStart(string fileName);

        void RecordStop();
    }
}
