// Stand-in for the Unity engine (built-in components: AudioSource, Animator, Camera, Canvas, CanvasGroup,
// ParticleSystem, SpriteRenderer), written from the game's callers. They hold their values; nothing is drawn
// or heard. AudioSource play state and time advance with game time.
using System;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        AudioClip current;
        float position;
        bool playing;

        public AudioSource() { Engine.Tick += Advance; }

        public AudioClip clip { get => current; set { current = value; position = 0f; } }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool isPlaying => playing && current != null;

        public float time
        {
            get => position;
            set => position = current == null ? 0f : Mathf.Clamp(value, 0f, current.length);
        }

        public void Play()
        {
            if (current == null) return;
            if (!playing) position = position >= current.length ? 0f : position;
            playing = true;
        }

        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        /// <summary>
        /// Both overloads do nothing in this stub: no sound starts, and clip, time and isPlaying
        /// stay as they are. In Unity the clip plays once over whatever the source is playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        void Advance(float dt)
        {
            if (destroyed) { Engine.Tick -= Advance; return; }
            if (!playing || current == null || !enabled || go == null || !go.activeInHierarchy) return;
            position += dt;
            if (position < current.length) return;
            if (loop && current.length > 0f) position %= current.length;
            else Stop();
        }
    }

    public struct AnimatorStateInfo
    {
        internal float stateLength;

        public float length => stateLength;
    }

    public sealed class Animator : Behaviour
    {
        string state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void Play(string stateName) => state = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length = 0f;
            foreach (AnimationClip c in runtimeAnimatorController?.animationClips ?? new AnimationClip[0])
                if (c != null && c.name == state) length = c.length;
            return new AnimatorStateInfo { stateLength = length };
        }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.gameObject.CompareTag("MainCamera") && c.enabled);

        /// <summary>
        /// This stub ignores the camera's position, rotation and projection and only shifts x and y
        /// by half the screen size. Unity projects the point through the camera and gives z as the
        /// distance from it.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) =>
            new Vector3(position.x + Screen.width / 2f, position.y + Screen.height / 2f, position.z);
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>
        /// This stub has an empty body; Unity recomputes the layout of every canvas here.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
