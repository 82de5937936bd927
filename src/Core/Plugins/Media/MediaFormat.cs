/*
 * Two media formats. WAV is the zero value and so the default.
 */
namespace Lightning.MAUI.Core.Plugins.Media
{
    public enum MediaFormat
    {
        WAV,
        MP3
    }
}
