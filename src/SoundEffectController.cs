/*
 * Plays one-shot effects, random cheers and boos that fade out, and looping tracks for a singleton
 * audio controller. Start binds three child AudioSources by GameObject name and builds one looping
 * AudioSource per Loops value. Every other method expects Start to have run first. Effects and
 * loops are looked up by casting the enum to an index, so effectArray and loopArray must follow
 * the enum order. MuteAll only blocks PlaySFX, PlayDelayedSFX, StopSFX and PlayLoop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.Utils;
using DG.Tweening;

public class SoundEffectController : UnitySingleton<SoundEffectController>
{
    public bool MuteAll;

    //0.4f sweet spot
    private const float sfxMaxVolume = 0.4f;

    public enum SoundEffects
    {
        boo1,
        boo2,
        boo3,
        cheer1,
        cheer2,
        cheer3,
        crowdReactGeneral,
        gameplayCountdown,
        gameplayPointsResults,
        gameplayPointsTicking,
        gameplayStarLevel1,
        gameplayStarLevel2,
        gameplayStarLevel3,
        gameplayCombo,
        loadingInSound,
        logoAnimation,
        coinRewardIntro,
        coinRewardV2,
        energyRewardIntro,
        buttonCorrectPress,
        buttonGenericPress,
        buttonIncorrectPress,
        buttonPlayPress,
        buttonUnlockPress,
        screenEntrance,
        packInfoSlideIn,
        packInfoSlideOut,
        popupSound,
        genericScreenSlideDown,
        mainMenuSlideIn,
        mainMenuSlideOut,
        genericScreenSlideIn
    };

    /// <summary>
    /// Indexed by (int)SoundEffects, so clip order must match the enum; e.g. cheer1 sits at index
    /// 3.
    /// </summary>
    public AudioClip[] effectArray;
    private AudioSource sfxPlayer;
    private AudioSource cheersPlayer;
    private AudioSource booPlayer;

    public enum Loops
    {
        LoadingLoop,
        CoinRewardLoop,
        EnergyRewardLoop,
        MAX
    }

    /// <summary>
    /// Needs at least Loops.MAX clips, because Start reads one entry per loop.
    /// </summary>
    public AudioClip[] loopArray;
    public GameObject LoopPrefab;
    /// <summary>
    /// Holds one entry per Loops value; the MAX member is only the count, and Start fills the
    /// array.
    /// </summary>
    private AudioSource[] LoopPlayer;

    void Start()
    {
        var AudioArray = this.GetComponentsInChildren<AudioSource>();
        for (int i = 0; i < AudioArray.Length; i++)
        {
            // Any AudioSource whose object has another name is ignored; a missing name leaves that
            // field null.
            switch (AudioArray[i].gameObject.name)
            {
                case "OneShotSource":
                    sfxPlayer = AudioArray[i];
                    break;

                case "CheersSource":
                    cheersPlayer = AudioArray[i];
                    break;

                case "BooSource":
                    booPlayer = AudioArray[i];
                    break;
            }
        }

        // Assumes the second child of this transform is the parent for the loop objects.
        Transform LoopsTransform = this.transform.GetChild(1);
        LoopPlayer = new AudioSource[(int)Loops.MAX];

        // Each loop gets its own source so several loops can play at once, and each can be stopped
        // alone.
        for (int i = 0; i < (int)Loops.MAX; i++)
        {
            GameObject NewLoop = Instantiate(LoopPrefab, LoopsTransform);
            NewLoop.name = string.Format("Loop{0}", i);
            LoopPlayer[i] = NewLoop.GetComponent<AudioSource>();
            LoopPlayer[i].clip = loopArray[i];
            LoopPlayer[i].loop = true;
            LoopPlayer[i].volume = 1.0f;
            LoopPlayer[i].playOnAwake = false;
            LoopPlayer[i].Stop();
        }
    }

    public void PlaySFX(SoundEffects SFX, float volume = 1.0f)
    {
        if (MuteAll)
        {
            return;
        }

        // PlayOneShot layers this clip over any clip already playing on the same source.
        sfxPlayer.PlayOneShot(effectArray[(int)SFX], volume);           
    }

    public void PlayDelayedSFX(SoundEffects SFX, float delay, float volume = 1.0f)
    {
        if (MuteAll)
        {
            return;
        }

        // MuteAll is checked only here, so muting after scheduling does not cancel the pending
        // sound.
        StartCoroutine(DelayedSFX(SFX, delay, volume));
    }

    public IEnumerator DelayedSFX(SoundEffects SFX, float delay, float volume = 1.0f)
    {
        yield return new WaitForSeconds(delay);
        sfxPlayer.PlayOneShot(effectArray[(int)SFX], volume);
    }

    public void StopSFX()
    {
        if (MuteAll)
        {
            return;
        }

        sfxPlayer.Stop();
    }

    public void PlayLoop(Loops loop, float volume = 1.0f)
    {
        if (MuteAll)
        {
            return;
        }

        // The volume passed here stays on the source for later plays.
        LoopPlayer[(int)loop].volume = volume;
        LoopPlayer[(int)loop].Play();
    }

    public void StopLoop(Loops loop)
    {
        // Calling Stop on a loop that is not playing does nothing.
        if (IsLoopPlaying(loop))
        {
            LoopPlayer[(int)loop].Stop();
        }
    }

    public void PlayCheerSFX()
    {
        // The integer Range excludes its upper bound, so this picks index 3 or 4, which is cheer1
        // or cheer2.
        int cheerIndex = Random.Range(3, 5);

        cheersPlayer.clip = effectArray[cheerIndex];
        cheersPlayer.volume = sfxMaxVolume;
        cheersPlayer.Play();

        FadeOutCheersSFX();
    }

    private void FadeOutCheersSFX()
    {
        StartCoroutine(FadeOutCheersSFXRoutine());
    }

    private IEnumerator FadeOutCheersSFXRoutine()
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / 3.5f;
            // Lerp gives 1 - t, clamped to 0.4, so the volume holds at 0.4 until t passes 0.6
            // (about 2.1 s), then falls to 0 at about 3.5 s.
            cheersPlayer.volume = Mathf.Clamp(Mathf.Lerp(1, 0, t), 0, sfxMaxVolume);
            yield return null;
        }

        // Ensures silence even if the final step overshot t past 1.
        cheersPlayer.volume = 0;
    }

    public void StopCheersSFX()
    {
        cheersPlayer.Stop();
    }

    public void PlayBooSFX()
    {
        // Returns 0 or 1, which picks boo1 or boo2.
        int booIndex = Random.Range(0, 2);

        booPlayer.clip = effectArray[booIndex];
        booPlayer.volume = sfxMaxVolume;
        booPlayer.Play();

        FadeOutBooSFX();
    }

    private void FadeOutBooSFX()
    {
        StartCoroutine(FadeOutBooSFXRoutine());
    }

    private IEnumerator FadeOutBooSFXRoutine()
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / 3.5f;
            // Uses the same 3.5-second fade curve as the cheer routine.
            booPlayer.volume = Mathf.Clamp(Mathf.Lerp(1, 0, t), 0, sfxMaxVolume);
            yield return null;
        }

        booPlayer.volume = 0;
    }

    public void StopBooSFX()
    {
        booPlayer.Stop();
    }

    private bool IsLoopPlaying(Loops loop)
    {        
        return LoopPlayer[(int)loop].isPlaying;
    }
}
