/*
 * Adapts an AVPro MediaPlayer to the project's video player interface. Create builds a child
 * object with this component and a MediaPlayer that has auto open, auto start and looping off.
 * Init(target) then binds an optional AspectRatioFitter on the display object. The MediaPlayer's
 * events are translated into VideoPlayerEventType notifications, and playback starts on
 * ReadyToPlay when autoPlay was requested. Times are exposed in seconds and converted from the
 * milliseconds the control uses.
 */
using RenderHeads.Media.AVProVideo;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLENIA.Media
{
    public class AVProVideoPlayer : AbstractVideoPlayer, IVideoPlayerControl
    {
        const float SecToMs = 1000f;
        const float MsToSec = 0.001f;

        MediaPlayer _internalPlayer;

        GameObject _target;
        AspectRatioFitter _aspectFitter;
        /// <summary>
        /// True from Open until ReadyToPlay, a failed open or Close; while it is set, Closing
        /// events are not forwarded.
        /// </summary>
        bool _isOpening;
        /// <summary>
        /// Remembered from the last Open and checked once the media reports ReadyToPlay.
        /// </summary>
        bool _autoPlay;

        public static AVProVideoPlayer Create(Transform parent)
        {
            var go = new GameObject("AVProVideoPlayer");
            // worldPositionStays false keeps the new object's local transform at its defaults
            // under the parent.
            go.transform.SetParent(parent, false);

            var player = go.AddComponent<AVProVideoPlayer>();
            player.Init();

            return player;
        }

        public bool IsPlaying
        {
            get
            {
                // When Control is null, the player reports not playing, and CurrentTime below
                // reports zero.
                var control = _internalPlayer.Control;
                if (control == null)
                    return false;
                return control.IsPlaying();
            }

        }
        public float Duration
        {
            get
            {
                var info = _internalPlayer.Info;
                if (info == null)
                    return 0f;
                // Example: a duration of 12500 ms is reported as 12.5 seconds.
                var ms = info.GetDurationMs();
                return ms * MsToSec;
            }
        }
        public float CurrentTime
        {
            get
            {
                var control = _internalPlayer.Control;
                if (control == null)
                    return 0f;
                var ms = control.GetCurrentTimeMs();
                return ms * MsToSec;
            }
        }

        /// <summary>
        /// Private setup used only by Create; it must run before the playback members, because they
        /// all read _internalPlayer.
        /// </summary>
        void Init()
        {
            var mediaPlayer = gameObject.AddComponent<MediaPlayer>();
            mediaPlayer.m_AutoOpen = false;
            mediaPlayer.m_AutoStart = false;
            mediaPlayer.m_Loop = false;
            mediaPlayer.Events.AddListener(HandleMediaPlayerEvent);
            _internalPlayer = mediaPlayer;
        }

        public override void Init(GameObject target)
        {
            _target = target;
            _aspectFitter = _target.GetComponent<AspectRatioFitter>();
            if (_aspectFitter != null) {
                _aspectFitter.aspectRatio = 1f;
            }
        }

        void HandleMediaPlayerEvent(MediaPlayer player, MediaPlayerEvent.EventType @event, ErrorCode error)
        {
            switch (@event)
            {
                case MediaPlayerEvent.EventType.MetaDataReady: {
                    if (_aspectFitter != null) {
                        var info = player.Info;
                        if (info != null) {
                            var width = info.GetVideoWidth();
                            var height = info.GetVideoHeight();
                            // Example: 1920 by 1080 gives about 1.78; the float cast keeps the
                            // division from truncating to 1.
                            _aspectFitter.aspectRatio = (float)width / height;
                        } else {
                            _aspectFitter.aspectRatio = 1f;
                        }
                    }
                    break;
                }
                case MediaPlayerEvent.EventType.ReadyToPlay: {
                    _isOpening = false;
                    if (_autoPlay) {
                        Play();
                    }
                    TriggerEvent(VideoPlayerEventType.ReadyToPlay, null);
                    break;
                }
                case MediaPlayerEvent.EventType.Started: {
                    TriggerEvent(VideoPlayerEventType.Started, null);
                    break;
                }
                case MediaPlayerEvent.EventType.FirstFrameReady: {
                    break;
                }
                case MediaPlayerEvent.EventType.FinishedPlaying: {
                    TriggerEvent(VideoPlayerEventType.FinishedPlaying, null);
                    break;
                }
                case MediaPlayerEvent.EventType.Closing: {
                    if (!_isOpening) {
                        TriggerEvent(VideoPlayerEventType.Closing, null);
                    }
                    break;
                }
                case MediaPlayerEvent.EventType.Error: {
                    // The AVPro error code is passed on as the message of a new Exception.
                    TriggerEvent(VideoPlayerEventType.Error, new Exception(error.ToString()));
                    break;
                }
            }
        }

        public override void Open(string url, bool autoPlay)
        {
            _isOpening = true;
            _autoPlay = autoPlay;

            if (url.StartsWith("file:///")) {
                url = url.Substring(url.Length > 9 && url[9] == ':' ? 8 : 7);
            }

            // The fitter is reset to square before and after the open call, so only metadata sets
            // the actual ratio.
            if (_aspectFitter != null) {
                _aspectFitter.aspectRatio = 1f;
            }

            // The final false keeps the MediaPlayer from starting by itself; playback begins
            // through autoPlay on ReadyToPlay or an explicit Play.
            var success = _internalPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, url, false);
            if (!success)
            {
                // A failed open clears the flag and reports Error instead of throwing.
                _isOpening = false;
                TriggerEvent(VideoPlayerEventType.Error, new Exception(String.Format("MediaPlayer.OpenVideoFromFile() failed: {0}", url)));
                return;
            }

            if (_aspectFitter != null) {
                _aspectFitter.aspectRatio = 1f;
            }
        }

        public override void Close()
        {
            // Clearing the flag first lets a Closing event from this close reach listeners.
            _isOpening = false;
            _internalPlayer.CloseVideo();
        }

        public void Play()
        {
            _internalPlayer.Play();
        }
        public void Pause()
        {
            _internalPlayer.Pause();
        }
        public void Stop()
        {
            _internalPlayer.Stop();
        }
        /// <summary>
        /// Takes seconds, so 2.5 becomes 2500 ms; the call is ignored when no control is available.
        /// </summary>
        public void Seek(float time)
        {
            var control = _internalPlayer.Control;
            if (control != null)
                control.Seek(time * SecToMs);
        }
    }
}
