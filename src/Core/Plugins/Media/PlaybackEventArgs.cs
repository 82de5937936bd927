namespace Lightning.MAUI.Core.Plugins.Media;

/// <summary>
/// playback info
/// </summary>
public sealed class PlaybackEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets whether the player stopped
    /// </summary>
    public bool Stopped { get; set; }

    /// <summary>
    /// gets or sets the current media duration
    /// </summary>
    public Double Duration { get; set; }

    /// <summary>
    /// gets or sets the current media time
    /// </summary>
    public double CurrentTime { get; set; }

    /// <summary>
    /// deterimines whether there was an error
    /// </summary>
    public bool HasError { get; set; }

    /// <summary>
    /// gets or sets whether this is new media
    /// </summary>
    public bool IsNew { get; set; }
}
