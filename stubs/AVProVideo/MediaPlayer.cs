// Stands in for RenderHeads AVPro Video's MediaPlayer as AVProVideoPlayer calls it. No decoder here: opening an
// existing file or a URL reports MetaDataReady and ReadyToPlay on the next frame (a missing file reports Error);
// the media has no length or picture (Info stays null), so Play reports Started and FirstFrameReady, then
// FinishedPlaying on the next frame. Control holds the play state and position.
using System;
using System.Collections.Generic;
using System.IO;
using StandIns;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None, LoadFailed, DecodeFailed }

    public class MediaPlayerEvent
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error }

        readonly List<Action<MediaPlayer, EventType, ErrorCode>> _listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> listener) => _listeners.Add(listener);
        internal void Invoke(MediaPlayer player, EventType type, ErrorCode error)
        {
            foreach (var listener in _listeners.ToArray()) listener(player, type, error);
        }
    }

    public interface IMediaControl
    {
        bool IsPlaying();
        float GetCurrentTimeMs();
        void Seek(float timeMs);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
        int GetVideoWidth();
        int GetVideoHeight();
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPersistentDataFolder }

        sealed class Playback : IMediaControl
        {
            public bool Playing;
            public float TimeMs;
            public bool IsPlaying() => Playing;
            public float GetCurrentTimeMs() => TimeMs;
            /// <summary>
            /// Position changes only through Seek and Stop; nothing advances TimeMs during play,
            /// unlike AVPro Video, where the current time follows playback.
            /// </summary>
            public void Seek(float timeMs) => TimeMs = Math.Max(0f, timeMs);
        }

        /// <summary>
        /// Nothing in this stub reads m_AutoOpen, m_AutoStart or m_Loop: nothing opens on Start and
        /// Play never loops. In AVPro Video these fields open and start the set media when the
        /// component starts and restart playback at its end.
        /// </summary>
        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;
        public bool m_Loop;

        readonly MediaPlayerEvent _events = new MediaPlayerEvent();
        Playback _control;

        public MediaPlayerEvent Events => _events;
        public IMediaControl Control => _control;
        public IMediaInfo Info => null;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (_control != null) CloseVideo();
            var control = _control = new Playback();
            var found = path.Contains("://") || File.Exists(path);
            Debug.Log("[AVPro stand-in] open " + path + (found ? "" : " (not found)"));
            ServicePump.Later(1, () =>
            {
                if (_control != control) return;
                if (!found) { _events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed); return; }
                _events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                _events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (autoPlay) Play();
            });
            return true;
        }

        public void CloseVideo()
        {
            if (_control == null) return;
            _control = null;
            _events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
        }

        public void Play()
        {
            var control = _control;
            if (control == null || control.Playing) return;
            control.Playing = true;
            _events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            _events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
            ServicePump.Later(1, () =>
            {
                if (_control != control || !control.Playing) return;
                control.Playing = false;
                _events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            });
        }

        public void Pause() { if (_control != null) _control.Playing = false; }

        public void Stop()
        {
            if (_control == null) return;
            _control.Playing = false;
            _control.TimeMs = 0f;
        }
    }
}
