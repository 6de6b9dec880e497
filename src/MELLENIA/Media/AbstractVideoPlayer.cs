/*
 * Base for video player components. Subclasses implement Init, Open and Close and report state
 * changes through TriggerEvent, which forwards them to EventTriggered subscribers with this player
 * as sender.
 */
using System;
using UnityEngine;

namespace MELLENIA.Media
{
    public abstract class AbstractVideoPlayer : MonoBehaviour, IVideoPlayer
    {
        public event VideoPlayerEventHandler EventTriggered;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Uses Unity's overloaded equality, so this becomes true once the component is destroyed,
        /// even though the C# reference remains.
        /// </summary>
        public bool IsDestroyed => this == null;

        protected void TriggerEvent(VideoPlayerEventType eventType, Exception error)
        {
            EventTriggered?.Invoke(this, eventType, error);
        }

        public abstract void Init(GameObject target);
        public abstract void Open(string url, bool autoPlay);
        public abstract void Close();
    }
}
