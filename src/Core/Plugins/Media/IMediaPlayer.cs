/*
 * Playback contract with prepare (by file name), start and stop calls. PlayerReady and two events
 * expose player and playback status.
 */
using System;

namespace Lightning.MAUI.Core.Plugins.Media
{
    public interface IMediaPlayer
    {
        bool PlayerReady { get; }

        event EventHandler<PlaybackEventArgs> PlaybackStatus;

        event EventHandler PlayerStatus;

        void PlayPrepare(string fileName);

        void PlayStart();

        void PlayStop();
    }
}
