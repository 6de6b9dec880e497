/*
 * Plays music tracks by code through one AudioSource created on first use, and loads the clips
 * through a cache of AudioClips keyed by track code. PlayTrack makes the requested track current,
 * reusing a prepared next track when the codes match, and either starts it at once or asks for it
 * to be loaded. OnTrackLoaded then starts the current track, stores the clip for the next track,
 * or raises EvTrackLoaded for any other key. StartPlay picks the start offset, plays the clip and
 * runs a countdown that raises EvTrackEnded. FadeOutCurrentTrack lowers the volume over
 * TrackFadeDuration, and the fadingOut flag lets a later PlayTrack cancel the fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;
using MELLENIA.Gameplay;
using MELLENIA.Constants;

namespace MELLENIA.MusicPlayerModule
{
    public class MusicPlayer : MELLENIA.Utils.Singleton<MusicPlayer>
    {
        /// <summary>
        /// OnTrackLoaded raises this only for keys that belong to neither the current track nor the
        /// next track.
        /// </summary>
        public Action<string> EvTrackLoaded;
        public Action<string> EvMusicTrackLoaded;
        
        public Action<string> EvTrackStarted;
        public Action<string> EvTrackEnded;

        /// <summary>
        /// Ensures only one CheckEndOfTrack coroutine runs. When one is already running it simply
        /// counts down the new _currentTrackTimeLeft that StartPlay sets.
        /// </summary>
        private bool isCheckingEndOfTrack = false;

        private AudioSource _source;

        /// <summary>
        /// Creates the source on first access and reuses it afterwards. Every playback, volume and
        /// equalizer call goes through this property.
        /// </summary>
        private AudioSource source
        {
            get
            {
                if (_source == null)
                {
                    var sourceParent = UnityEngine.Object.Instantiate(new GameObject());
                    sourceParent.name = "MusicPlayerAudioSource";
                    _source = sourceParent.AddComponent<AudioSource>();
                }

                return _source;
            }
        }

        /// <summary>
        /// Seconds left before the track counts as ended. StartPlay sets it and CheckEndOfTrack
        /// counts it down.
        /// </summary>
        private float _currentTrackTimeLeft = 0f;

        private PlayerTrackData _currentTrack;
        private PlayerTrackData _nextTrack;

        private bool fadingOut = false;
        /// <summary>
        /// A clip is only attached after loading finishes, so a track that is still loading does
        /// not count as playing.
        /// </summary>
        public bool IsPlaying => _currentTrack != null && _currentTrack.clip != null;
        public TrackData CurrentTrack => _currentTrack.data;

        public float CurrentTrackDuration
        {
            get
            {
                if (IsPlaying)
                {
                    return GetClipDuration(_currentTrack.clip);
                }

                return 0f;
            }
        }

        readonly AssetsContainer<AudioClip> _tracksContainer = new AssetsContainer<AudioClip>();

        public bool UnloadTrack(string key)
        {
            return _tracksContainer.Unload(key);
        }

        /// <summary>
        /// Without a predicate every cached track is unloaded. The method returns the number
        /// unloaded, and logs that number together with the total that was cached.
        /// </summary>
        public int UnloadTracks(Predicate<string> predicate = null)
        {
            var total = _tracksContainer.Count;
            var unloaded = predicate == null ? _tracksContainer.UnloadAll() : _tracksContainer.Unload(predicate);

            Debug.LogFormat("[MusicPlayer] {0} tracks were unloaded from {1}!", unloaded, total);

            return unloaded;
        }

        public bool IsLoaded(string code)
        {
            if (_tracksContainer.Contains(code))
            {
                return true;
            }

            return false;
        }

        public void LoadTrack(string code)
        {
            _tracksContainer.LoadAsset(code, OnTrackLoaded);
        }

        public void LoadTrack(TrackData trackData)
        {
            LoadTrack(trackData.code);
        }

        public void LoadAllTracks(List<TrackData> tracksData)
        {
            foreach (var track in tracksData)
            {
                LoadTrack(track.code);
            }
        }

        public void LoadAllTracks(List<PlayerTrack> tracksData)
        {
            foreach (var track in tracksData)
            {
                LoadTrack(track.code);
            }
        }

        /// <summary>
        /// Keeps only the right-answer tracks of the given quizzes. Every cached code that is not
        /// among them is unloaded first, and then a load is requested for each entry in the list.
        /// </summary>
        public void LoadTracks(List<GameQuiz> tracksData)
        {
            var loadingList = tracksData.Select(x => x.RightAnswer.code).ToList();
            UnloadTracks(key => !loadingList.Contains(key));

            foreach (var code in loadingList)
            {
                LoadTrack(code);
            }
        }

        /// <summary>
        /// Null data or an empty code does nothing. A running fade is cancelled and the volume set
        /// back to 1. A different current track is stopped. A prepared next track with the same
        /// code becomes current; any other next track is cleared and its clip unloaded. If the clip
        /// is already present the track starts at once; otherwise a load is requested and
        /// OnTrackLoaded starts it.
        /// </summary>
        public void PlayTrack(TrackData trackData, bool applyOffset = true)
        {
            Debug.Log("PlayTrack " + trackData?.code);
            if (trackData == null || string.IsNullOrEmpty(trackData.code))
            {
                return;
            }

            if (fadingOut)
            {
                StopFadingOut();
                SetVolume(1f);
            }

            // This only stops the sound. _currentTrack itself is replaced further down.
            if (_currentTrack != null && _currentTrack.data.code != trackData.code)
            {
                StopPlayAndClearCurrentTrack();
            }

            if (_nextTrack != null)
            {
                if (_nextTrack.data.code == trackData.code)
                {
                    _currentTrack = _nextTrack;
                    _nextTrack = null;
                }
                else
                {
                    ClearNextTrack();
                }
            }

            // If a different code is still current at this point, no matching next track took its
            // place, so a new entry is built.
            if (_currentTrack != null && _currentTrack.data.code != trackData.code)
            {
                _currentTrack = new PlayerTrackData(trackData, applyOffset);
            }

            if (_currentTrack == null || _currentTrack.data == null)
            {
                _currentTrack = new PlayerTrackData(trackData, applyOffset);
            }

            if (_currentTrack.clip == null)
            {
                LoadTrack(trackData);
            }
            else
            {
                StartPlay(_currentTrack);
            }
        }

        public const float TrackFadeDuration = 3.5f;

        /// <summary>
        /// Does nothing when no track is current. The fadingOut flag is the only link to the
        /// coroutine: clearing it through StopFadingOut or PlayTrack ends the fade but does not
        /// stop the track.
        /// </summary>
        public void FadeOutCurrentTrack()
        {
            if (_currentTrack != null)
            {
                fadingOut = true;
                MELLENIA.Utils.CoroutineHelper.StartCorotine(FadeOutTrack());
            }
        }

        /// <summary>
        /// t grows by frame time divided by TrackFadeDuration, so the volume falls linearly from 1
        /// to 0 over about 3.5 seconds, whatever the volume was before. When the fade completes,
        /// the track is stopped and cleared and the volume is set back to 1.
        /// </summary>
        IEnumerator FadeOutTrack()
        {
            float vol = source.volume;
            float t = 0;
            while (t < 1)
            {
                if (!fadingOut)
                {
                    yield break;
                }

                t += Time.deltaTime / TrackFadeDuration;
                vol = Mathf.Lerp(1, 0, t);

                SetVolume(vol);
                yield return null;
            }

            // The flag is checked again because it may have been cleared during the yield of the
            // last frame.
            if (!fadingOut)
            {
                yield break;
            }

            StopCurrentTrack();
            _currentTrack = null;
            fadingOut = false;
            SetVolume(1f);
        }

        public void StopFadingOut()
        {
            fadingOut = false;
        }

        public void StopCurrentTrack(TrackData nextTrackData = null)
        {
            nextTrackData = null;

            if (_currentTrack != null)
            {
                StopPlayAndClearCurrentTrack();
                _currentTrack = null;
            }

            if (nextTrackData != null)
            {
                PrepareNextTrack(nextTrackData);
            }
        }

        /// <summary>
        /// Any earlier next track is cleared first, which also unloads its clip. The new entry
        /// always applies its offset, and its clip is filled in by OnTrackLoaded.
        /// </summary>
        public void PrepareNextTrack(TrackData nextTrackData)
        {
            if (_nextTrack != null)
            {
                ClearNextTrack();
            }

            _nextTrack = new PlayerTrackData(nextTrackData, true);

            if (_nextTrack.clip == null)
            {
                LoadTrack(nextTrackData);
            }
        }

        /// <summary>
        /// Removes the next track's clip from the cache.
        /// </summary>
        protected void ClearNextTrack()
        {
            if (_nextTrack != null)
            {
                _tracksContainer.Unload(_nextTrack.data.code);

                _nextTrack = null;
            }
        }

        public void PauseCurrentTrack()
        {
            source.Pause();
        }

        /// <summary>
        /// Clamps the value to 0..1, so 1.4 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public void SetVolume(float val)
        {
            if (val > 1f)
            {
                val = 1f;
            }

            if (val < 0f)
            {
                val = 0f;
            }

            source.volume = val;
        }

        /// <summary>
        /// The current track is checked before the next track, so a code that matches both starts
        /// the current one. A clip that arrives for an entry that already has one is ignored.
        /// </summary>
        private void OnTrackLoaded(string key, AudioClip clip)
        {
            if (_currentTrack != null && _currentTrack.data.code.Equals(key))
            {
                if (_currentTrack.clip == null)
                {
                    _currentTrack.clip = clip;
                    StartPlay(_currentTrack);
                }
            }
            else if (_nextTrack != null && _nextTrack.data.code.Equals(key))
            {
                if (_nextTrack.clip == null)
                {
                    _nextTrack.clip = clip;
                }
            }
            else
            {
                if (EvTrackLoaded != null)
                    EvTrackLoaded(key);
            }
        }

        private void GenerateTrackOfset(PlayerTrackData track)
        {
            // The offset range in milliseconds is the clip length minus playbackTime. A 200-second
            // clip with a playbackTime of 30 gives 170000, and the integer Random.Range returns 0
            // to 169999.
            var maxOffsetMs = Mathf.FloorToInt((track.clip.length - track.data.playbackTime) * 1000);
            _currentTrack.data.generatedOffset = UnityEngine.Random.Range(0, maxOffsetMs);
        }

        /// <summary>
        /// An offset of 0 or more is used as given. A negative offset asks for a random one, which
        /// is generated only while generatedOffset is 0 or less. The offset only moves the start
        /// when applyOffset is set and the offset is above 0. For example, a 180-second clip with
        /// an offset of 45000 ms starts at 45 seconds and counts down from 135.
        /// </summary>
        private void StartPlay(PlayerTrackData trackData)
        {
            AudioClip audioClip = trackData.clip;
            int startTime = 0;
            if (trackData.data.offset >= 0)
            {
                startTime = trackData.data.offset;
            }
            else
            {
                if (trackData.data.generatedOffset <= 0)
                {
                    GenerateTrackOfset(trackData);
                }

                startTime = trackData.data.generatedOffset;
            }

            if (EvTrackStarted != null)
                EvTrackStarted(trackData.data.code);

            // The end is counted down by frame time from the clip length left after the start
            // offset, not from the source's own playing state.
            _currentTrackTimeLeft = GetClipDuration(audioClip) - (startTime > 0 && trackData.applyOffset ? startTime / 1000f : 0f);

            if (!isCheckingEndOfTrack)
            {
                MELLENIA.Utils.CoroutineHelper.StartCorotine(CheckEndOfTrack());
            }

            source.clip = audioClip;

            // startTime is in milliseconds, so 45000 becomes 45 seconds.
            if (startTime > 0 && trackData.applyOffset)
            {
                source.time = (float)startTime / 1000f;
            }
            else
            {
                source.time = 0;
            }

            source.Play();
        }

        /// <summary>
        /// The loop stops when the countdown runs out or when the current track is cleared by a
        /// stop or a fade. Only when a track is still current at that point is it cleared and
        /// EvTrackEnded raised with its code. If a new track starts, the same loop carries on with
        /// the new countdown.
        /// </summary>
        public IEnumerator CheckEndOfTrack()
        {
            isCheckingEndOfTrack = true;
            while (_currentTrackTimeLeft > 0 && _currentTrack != null)
            {
                _currentTrackTimeLeft -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            isCheckingEndOfTrack = false;

            if (_currentTrack != null)
            {
                var code = _currentTrack.data.code;
                _currentTrack = null;

                if (EvTrackEnded != null)
                    EvTrackEnded(code);
            }
        }

        /// <summary>
        /// Stops the source but leaves _currentTrack in place. Callers clear or replace it
        /// themselves.
        /// </summary>
        private void StopPlayAndClearCurrentTrack()
        {
            source.Stop();
        }

        private void Reset()
        {
            source.Stop();
            source.clip = null;
        }

        float GetClipDuration(AudioClip clip)
        {
            return clip.length;
        }

        /// <summary>
        /// The equalizer reads the same source as playback, and the source is created here if it
        /// does not exist yet.
        /// </summary>
        public void AttachToEqualizer(SimpleSpectrum equalizer)
        {
            equalizer.audioSource = source;
        }

        /// <summary>
        /// Pairs a track's data with its clip, which stays null until OnTrackLoaded fills it, and
        /// with the flag that decides whether the start offset is applied.
        /// </summary>
        protected class PlayerTrackData
        {
            public TrackData data;
            public AudioClip clip;
            public bool applyOffset;

            public PlayerTrackData(TrackData data, bool applyOffset)
            {
                this.data = data;
                this.applyOffset = applyOffset;
            }
        }
    }
}
