// Stand-in for the Unity engine (UnityEngine.Video), written from the game's callers. No decoding: a prepared
// player reports its clip's frames and plays them over game time.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2
    }

    public class VideoClip : Object
    {
        public ulong frameCount { get; set; }
        public double frameRate { get; set; } = 30;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event ErrorEventHandler errorReceived;
        public event EventHandler frameDropped;
        public event FrameReadyEventHandler frameReady;
        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event EventHandler started;

        bool prepared;
        bool playing;
        double position;

        public VideoPlayer() { Engine.Tick += Advance; }

        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPlaying => playing;
        public bool isPrepared => prepared;
        public Texture texture { get; private set; }
        public float frameRate => (float)(clip != null ? clip.frameRate : 30.0);
        public ulong frameCount => clip != null ? clip.frameCount : 0;
        /// <summary>
        /// Setting frame only moves the position and never raises seekCompleted, unlike Unity,
        /// where setting frame starts a seek that ends with that event.
        /// </summary>
        public long frame { get => (long)(position * frameRate); set => position = value / (double)frameRate; }

        public void Prepare()
        {
            // prepareCompleted fires inside Prepare on the same call, unlike Unity, where
            // preparation finishes asynchronously on a later frame.
            if (prepared) return;
            if (source == VideoSource.Url && !System.IO.File.Exists(url ?? ""))
            {
                errorReceived?.Invoke(this, "Cannot read file: " + url);
                return;
            }
            prepared = true;
            // The texture is a fixed 2x2 Texture2D that never receives frames, unlike Unity, where
            // it shows the decoded video.
            texture = new Texture2D(2, 2);
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            Prepare();
            if (!prepared || playing) return;
            playing = true;
            started?.Invoke(this);
        }

        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            position = 0;
        }

        void Advance(float dt)
        {
            if (destroyed) { Engine.Tick -= Advance; return; }
            if (!playing || !enabled || go == null || !go.activeInHierarchy) return;
            position += dt * playbackSpeed;
            frameReady?.Invoke(this, frame);
            if (frameCount == 0 || (ulong)frame < frameCount) return;
            loopPointReached?.Invoke(this);
            if (isLooping) position = 0;
            else playing = false;
        }
    }
}
