/*
 * Serializable quiz round data: answer tracks, track duration, current track out of the total,
 * starting disc count and a debug track id.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.Purchases;
using MELLENIA.Cache;
using System;
using MELLENIA.LocalizationModule;
using MELLENIA.PlayerProfile;

[System.Serializable]
public class GameplayQuizContainerData
{
    public List<TrackData> answers;
    public float TrackDuration;
    public int currentTrack;
    public int totalTracks;
    public int StartDiscsCount;
    public string debugRightTrackId;
}
