/*
 * Shows a video from a URL on a RawImage of a target object, using a Unity VideoPlayer that only
 * renders to its API texture, and turns the component's callbacks into the base class's events.
 * Create makes a GameObject, adds this component and runs the private Init, which adds and
 * configures the VideoPlayer and subscribes its handlers; OnDestroy removes them again.
 * Init(target) has to run before Open, because the prepare callback writes to the RawImage and the
 * fitter that Init(target) binds. Open prepares the URL, and when preparation completes the
 * texture is attached, the aspect ratio is set, and playback may start.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Video;

namespace MELLENIA.Media
{
    public class EmbeddedVideoPlayer : AbstractVideoPlayer, IVideoPlayer, IVideoPlayerControl
    {
        /// <summary>
        /// Set only by the private Init that Create calls, and read by every property and control
        /// method, so an instance that was not made through Create has no player to work with.
        /// </summary>
        private VideoPlayer _internalPlayer;
        /// <summary>
        /// Each Open overwrites this, and VideoPlayer_PrepareCompleted reads it, so it always
        /// reflects the most recent Open call.
        /// </summary>
        private bool _autoPlay = false;

        private GameObject _target;
        private RawImage _renderImage;
        private AspectRatioFitter _aspectFitter;

        public bool IsPlaying { get { return _internalPlayer.isPlaying; } }

        /// <summary>
        /// Seconds are frames divided by frames per second: 300 frames at 30 fps gives 10. A frame
        /// rate of 0, as before preparation, gives 0 instead of a division by zero.
        /// </summary>
        public float Duration { get { return (_internalPlayer.frameRate > 0) ? (_internalPlayer.frameCount / _internalPlayer.frameRate) : 0f; } }

        /// <summary>
        /// Uses the same guard as Duration: frame 150 at 30 fps gives 5 seconds.
        /// </summary>
        public float CurrentTime { get { return (_internalPlayer.frameRate > 0) ? Convert.ToSingle(_internalPlayer.frame) / _internalPlayer.frameRate : 0f; } }

        public EmbeddedVideoPlayer()
        {
        }

        /// <summary>
        /// worldPositionStays false places the new object in the parent's local space rather than
        /// keeping its world position.
        /// </summary>
        public static EmbeddedVideoPlayer Create(Transform parent)
        {
            GameObject instance = new GameObject("EmbeddedVideoPlayer");
            instance.transform.SetParent(parent, false);

            EmbeddedVideoPlayer player = instance.AddComponent<EmbeddedVideoPlayer>();
            player.Init();
            return player;
        }

        private void Init()
        {
            VideoPlayer player = gameObject.AddComponent<VideoPlayer>();
            player.source = VideoSource.VideoClip;
            // With APIOnly the component draws nothing itself. The texture is picked up in
            // VideoPlayer_PrepareCompleted and given to the RawImage.
            player.renderMode = VideoRenderMode.APIOnly;
            // Audio output is turned off, so videos played here are silent.
            player.audioOutputMode = VideoAudioOutputMode.None;
            player.playOnAwake = false;
            player.waitForFirstFrame = true;
            player.isLooping = false;

            player.errorReceived += VideoPlayer_ErrorReceived;
            player.frameDropped += VideoPlayer_FrameDropped;
            player.frameReady += VideoPlayer_FrameReady;
            player.loopPointReached += VideoPlayer_LoopPointReached;
            player.prepareCompleted += VideoPlayer_PrepareCompleted;
            player.seekCompleted += VideoPlayer_SeekCompleted;
            player.started += VideoPlayer_Started;

            _internalPlayer = player;
        }

        /// <summary>
        /// Removes the handlers that Init added. The null check covers a component whose Init never
        /// ran.
        /// </summary>
        private void OnDestroy()
        {
            if (_internalPlayer != null)
            {
                _internalPlayer.errorReceived -= VideoPlayer_ErrorReceived;
                _internalPlayer.frameDropped -= VideoPlayer_FrameDropped;
                _internalPlayer.frameReady -= VideoPlayer_FrameReady;
                _internalPlayer.loopPointReached -= VideoPlayer_LoopPointReached;
                _internalPlayer.prepareCompleted -= VideoPlayer_PrepareCompleted;
                _internalPlayer.seekCompleted -= VideoPlayer_SeekCompleted;
                _internalPlayer.started -= VideoPlayer_Started;
            }
        }

        /// <summary>
        /// A RawImage already on the target is reused, otherwise one is added. An AspectRatioFitter
        /// is only used if the target already has one, and its ratio is reset to 1 until the real
        /// video size is known.
        /// </summary>
        public override void Init(GameObject target)
        {
            _target = target;

            _renderImage = _target.GetComponent<RawImage>();
            if (_renderImage == null)
            {
                _renderImage = _target.AddComponent<RawImage>();
            }

            _aspectFitter = _target.GetComponent<AspectRatioFitter>();
            if (_aspectFitter != null)
            {
                _aspectFitter.aspectRatio = 1f;
            }
        }

        private void VideoPlayer_ErrorReceived(VideoPlayer source, string message)
        {
            TriggerEvent(VideoPlayerEventType.Error, new Exception(message));
        }

        private void VideoPlayer_FrameDropped(VideoPlayer source)
        {
        }

        private void VideoPlayer_FrameReady(VideoPlayer source, Int64 frameIdx)
        {
        }

        private void VideoPlayer_LoopPointReached(VideoPlayer source)
        {
            TriggerEvent(VideoPlayerEventType.FinishedPlaying, null);
        }

        /// <summary>
        /// Runs once Prepare, started by Open, has finished. The ratio is texture width over
        /// height, so 1920 by 1080 gives about 1.78. When autoPlay was requested, Play is called
        /// before ReadyToPlay is raised.
        /// </summary>
        private void VideoPlayer_PrepareCompleted(VideoPlayer source)
        {
            Texture texture = _internalPlayer.texture;

            _renderImage.texture = texture;

            if (_aspectFitter != null)
            {
                _aspectFitter.aspectRatio = Convert.ToSingle(texture.width) / texture.height;
            }

            if (_autoPlay)
            {
                Play();
            }

            TriggerEvent(VideoPlayerEventType.ReadyToPlay, null);
        }

        private void VideoPlayer_SeekCompleted(VideoPlayer source)
        {
        }

        private void VideoPlayer_Started(VideoPlayer source)
        {
            TriggerEvent(VideoPlayerEventType.Started, null);
        }

        /// <summary>
        /// The source is set to Url on every call because Close switches it back to VideoClip.
        /// Prepare completes later, in VideoPlayer_PrepareCompleted.
        /// </summary>
        public override void Open(string url, bool autoPlay)
        {
            _autoPlay = autoPlay;
            _internalPlayer.source = VideoSource.Url;
            _internalPlayer.url = url;
            _internalPlayer.Prepare();
        }

        /// <summary>
        /// Closing is raised before the player stops, so listeners can still read its state.
        /// Afterwards the source is back on VideoClip with no clip.
        /// </summary>
        public override void Close()
        {
            TriggerEvent(VideoPlayerEventType.Closing, null);

            _internalPlayer.Stop();
            _internalPlayer.source = VideoSource.VideoClip;
            _internalPlayer.clip = null;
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
        /// Time is turned into a fraction of Duration, clamped to 0..1, then into a frame: 5 s of a
        /// 10 s, 300-frame clip gives frame 150. Duration is 0 before preparation, in which case
        /// the fraction is taken as 0.
        /// </summary>
        public void Seek(float time)
        {
            _internalPlayer.frame = Convert.ToInt64(Mathf.Floor(_internalPlayer.frameCount * ((Duration > 0f) ? Mathf.Clamp01(time / Duration) : 0f)));
        }

        /// <summary>
        /// Event arguments holding a player, typed as object, and a texture. Both are fixed when
        /// the object is constructed.
        /// </summary>
        public class PlaybackEventArgs : EventArgs
        {
            private readonly object _player;
            private readonly Texture _texture;

            public PlaybackEventArgs(object player, Texture texture)
            {
                _player = player;
                _texture = texture;
            }

            public object Player { get { return _player; } }

            public Texture Texture { get { return _texture; } }
        }
    }
}
