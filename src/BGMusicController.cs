/*
 * Drives background music from the GUI's current screen id. The AudioSource stays disabled until
 * the Home screen first appears. After that, each change of screen id calls UpdateMusicPlaying,
 * which starts music on most screens and stops it on a fixed list of gameplay, loading and results
 * screens. Pause and UnPause set a flag that blocks restarting. Mute sets a hard mute that makes
 * Update, Pause and UnPause do nothing until it is cleared.
 */
using System;
using MELLENIA.Utils;
using MELLENIA.GUI;
using UnityEngine;

public class BGMusicController : UnitySingleton<BGMusicController>
{
    private AudioSource Music;
    private bool FirstTimePlay;
    /// <summary>
    /// Paused only blocks starting music; a track that is already playing is stopped by Pause
    /// itself.
    /// </summary>
    private bool Paused;
    private bool HardMute;
    private string prevScreenId;
 
	void Start () 
    {
        Music = GetComponent<AudioSource>();
        Music.enabled = false; 
        // The empty start value means the first frame after Home appears still counts as a screen
        // change, so music is evaluated then.
        prevScreenId = String.Empty;
	}

    void Update()
    {
        if (HardMute)
        {
            return;
        }
        // The frame that sees Home only enables the source; UpdateMusicPlaying runs on the next
        // frame because prevScreenId is still empty.
        if (!FirstTimePlay)
        {
            if (GUISystem.Instance.CurrentScreenId == "Home")
            {
                FirstTimePlay = true;
                Music.enabled = true;
                Paused = false;
            }
        }
        else if(prevScreenId != GUISystem.Instance.CurrentScreenId )
        {
            UpdateMusicPlaying();
            prevScreenId = GUISystem.Instance.CurrentScreenId;
        }
    }

    private void UpdateMusicPlaying()
    {     
        // The screen list here and the one below must match, or a screen could start music that it
        // never stops, or the reverse.
        if (!Music.isPlaying && !Paused)
        {
            if (GUISystem.Instance.CurrentScreenId != "Loading" &&
                GUISystem.Instance.CurrentScreenId != "GameView" &&
                GUISystem.Instance.CurrentScreenId != "SoloLoading" &&
                GUISystem.Instance.CurrentScreenId != "BattleLoading" &&
                GUISystem.Instance.CurrentScreenId != "MyMusic" &&
                GUISystem.Instance.CurrentScreenId != "FriendsMusic" &&
                GUISystem.Instance.CurrentScreenId != "BattleResults" &&
                GUISystem.Instance.CurrentScreenId != "ResultsAnswers" &&
                GUISystem.Instance.CurrentScreenId != "PostGameSolo" &&
                GUISystem.Instance.CurrentScreenId != "PostBattleSend" &&
                GUISystem.Instance.CurrentScreenId != "PostBattleReceive" &&
                GUISystem.Instance.CurrentScreenId != "RTGameView" &&
                GUISystem.Instance.CurrentScreenId != "RTBattleLoading" &&
                GUISystem.Instance.CurrentScreenId != "RTBattleResults" &&
                GUISystem.Instance.CurrentScreenId != "SOTDResults")
            {
                Music.Play();
            }
        }
        else if (Music.isPlaying)
        {
            if (GUISystem.Instance.CurrentScreenId == "Loading" ||
                GUISystem.Instance.CurrentScreenId == "GameView" ||
                GUISystem.Instance.CurrentScreenId == "SoloLoading" ||
                GUISystem.Instance.CurrentScreenId == "BattleLoading" ||
                GUISystem.Instance.CurrentScreenId == "MyMusic" ||
                GUISystem.Instance.CurrentScreenId == "FriendsMusic" ||
                GUISystem.Instance.CurrentScreenId == "BattleResults" ||
                GUISystem.Instance.CurrentScreenId == "ResultsAnswers" ||
                GUISystem.Instance.CurrentScreenId == "PostGameSolo" ||
                GUISystem.Instance.CurrentScreenId == "PostBattleSend" ||
                GUISystem.Instance.CurrentScreenId == "PostBattleReceive" ||
                GUISystem.Instance.CurrentScreenId == "RTGameView" ||
                GUISystem.Instance.CurrentScreenId == "RTBattleLoading" ||
                GUISystem.Instance.CurrentScreenId == "RTBattleResults" ||
                GUISystem.Instance.CurrentScreenId == "SOTDResults")
            {
                Music.Stop();
            }
        }
    }

    public void Pause()
    {
        if (HardMute)
        {
            return;
        }
        if (Music == null)
        {
            return;
        }
        Paused = true;
        // Calls Stop rather than Pause on the AudioSource, so the track restarts from the
        // beginning when played again.
        Music.Stop();
    }

    public void UnPause()
    {
        if (HardMute)
        {
            return;
        }
        if (Music == null)
        {
            return;
        }
        Paused = false;
        // Music resumes only if the current screen allows it.
        UpdateMusicPlaying();
    }

    public void Mute(bool mute)
    {
        // Before Start runs, Music is null, so calls that early are ignored and HardMute is not
        // set.
        if (Music == null)
        {
            return;
        }
        HardMute = mute;

        if (mute)
        {
            Music.Stop();
        }
        else
        {
            // Unmuting plays regardless of the current screen or the Paused flag.
            Music.Play();
        }
    }
}
