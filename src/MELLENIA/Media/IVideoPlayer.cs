using System;
using UnityEngine;

namespace MELLENIA.Media
{
    public enum VideoPlayerEventType
    {
        ReadyToPlay,
        Started,
        FinishedPlaying,
        Closing,
        Error
    }

    public delegate void VideoPlayerEventHandler(IVideoPlayer sender, VideoPlayerEventType eventType, Exception error);

    /// <summary>
    /// A video player that opens a video on a target object and reports its state.
    /// </summary>
    public interface IVideoPlayer
    {
        event VideoPlayerEventHandler EventTriggered;

        bool IsDestroyed { get; }

        void SetActive(bool active);

        void Init(GameObject target);

        void Open(string url, bool autoPlay);

        void Close();
    }

    /// <summary>
    /// Playback control of an opened video.
    /// </summary>
    public interface IVideoPlayerControl
    {
        bool IsPlaying { get; }

        float Duration { get; }

        float CurrentTime { get; }

        void Play();

        void Pause();

        void Stop();

        void Seek(float time);
    }
}
