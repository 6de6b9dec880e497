/*
 * Keeps a pool of inactive video players in a singleton and hands them out on request.
 * SingletonAwake fills the pool up to the serialized count. Create takes the most recently pooled
 * player, or builds a new one if the pool is empty, records it as in use and activates it. Release
 * deactivates a player that is in use and puts it back in the pool. CreateInternal only ever
 * builds AVProVideoPlayer instances.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalrarex.Unity;

namespace MELLENIA.Media
{
    public class VideoPlayerFactory : MonoBehaviourSingleton<VideoPlayerFactory>
    {
        /// <summary>
        /// Holds the inactive players that are ready to hand out, while _instances holds the
        /// players currently in use.
        /// </summary>
        private List<IVideoPlayer> _pool = new List<IVideoPlayer>(10);
        private List<IVideoPlayer> _instances = new List<IVideoPlayer>(10);

        [SerializeField]
        private int _poolOnAwake = 1;

        public VideoPlayerFactory()
        {
        }

        protected override void SingletonAwake()
        {
            base.SingletonAwake();

            // A _poolOnAwake of 0 or less creates no players at start.
            while (_pool.Count < _poolOnAwake)
            {
                IVideoPlayer instance = CreateInternal(transform);
                instance.SetActive(false);
                _pool.Add(instance);
            }
        }

        private IVideoPlayer CreateInternal(Transform parent)
        {
            return AVProVideoPlayer.Create(parent);
        }

        public IVideoPlayer Create()
        {
            IVideoPlayer instance = null;

            int count = _pool.Count;
            if (count > 0)
            {
                // Taking the last entry means RemoveAt does not have to shift the rest of the
                // list.
                int index = count - 1;

                instance = _pool[index];
                _pool.RemoveAt(index);
            }

            if (instance == null)
            {
                instance = CreateInternal(transform);
            }

            _instances.Add(instance);

            instance.SetActive(true);
            return instance;
        }

        public bool Release(IVideoPlayer instance)
        {
            // Only a player handed out by Create goes back to the pool. A player that is unknown,
            // or already released, is ignored.
            if (_instances.Remove(instance))
            {
                instance.SetActive(false);
                _pool.Add(instance);
            }

            return false;
        }
    }
}
