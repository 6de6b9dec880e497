/*
 * Handles the settings screen. The sound and music toggles update their audio controllers and
 * store a mute flag in PlayerPrefs. Link buttons open external pages, and other buttons navigate
 * to daily login or credits. The tutorial reset runs as a coroutine, so reinitialisation comes one
 * frame after the reset. UpdateGui sends the view no data.
 */
using System.Collections;
using System.Collections.Generic;
using MELLENIA.GUI;
using UnityEngine;

public class NewSettingsController : GuiBaseController
{
    public NewSettingsController()
    {
    }

    public override void OnInit()
    {
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    public override void SubscribeViewEvents()
    {
        (_view as NewSettingsView).EvButtonToggleSoundPressed += OnToggleSound;
        (_view as NewSettingsView).EvButtonToggleMusicPressed += OnToggleMusic;
        (_view as NewSettingsView).EvButtonSupportPressed += OnSupportPressed;
        (_view as NewSettingsView).EvButtonTutorialPressed += OnResetTutorial;
        (_view as NewSettingsView).EvButtonTermsPressed += OnTermsButtonPressed;
        (_view as NewSettingsView).EvButtonPrivacyPressed += OnPrivacyButtonPressed;
        (_view as NewSettingsView).EvButtonCreditsPressed += OnCreditsPressed;
        (_view as NewSettingsView).EvButtonDailyLoginPressed += OnDailyLoginPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as NewSettingsView).EvButtonToggleSoundPressed -= OnToggleSound;
        (_view as NewSettingsView).EvButtonToggleMusicPressed -= OnToggleMusic;
        (_view as NewSettingsView).EvButtonSupportPressed -= OnSupportPressed;
        (_view as NewSettingsView).EvButtonTutorialPressed -= OnResetTutorial;
        (_view as NewSettingsView).EvButtonTermsPressed -= OnTermsButtonPressed;
        (_view as NewSettingsView).EvButtonPrivacyPressed -= OnPrivacyButtonPressed;
        (_view as NewSettingsView).EvButtonCreditsPressed -= OnCreditsPressed;
        (_view as NewSettingsView).EvButtonDailyLoginPressed -= OnDailyLoginPressed;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The view is always handed null here, whatever param was passed in.
        _view.UpdateGui(null);
    }

    public override void OnGuiHidden()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui();
    }

    private void OnTermsButtonPressed()
    {
        Application.OpenURL("https://www.publisher.example/legal/tos/");
    }

    private void OnPrivacyButtonPressed()
    {
        Application.OpenURL("https://www.publisher.example/legal/privacy/");
    }

    private void OnSupportPressed()
    {
        Application.OpenURL("http://support.example/");
    }

    public void OnResetTutorial()
    {
        StartCoroutine(ResetTut());
    }

    private void OnDailyLoginPressed()
    {
        GUISystem.Instance.NavigateAnim("DailyLoginView", null, false, false);
    }

    public void OnToggleSound(bool on)
    {
        // The stored flag is the inverse of the toggle: on writes MuteSFX 0 and off writes 1.
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.MuteAll = !on;
        PlayerPrefs.SetInt("MuteSFX", (on ? 0 : 1));
        if(on)
        {
            // Sound has been enabled, at this point play another (global) sound to indicate volume is back on
            MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonGenericPress, 1f);
        }
    }

    public void OnToggleMusic(bool on)
    {
        MELLENIA.Utils.UnitySingleton<BGMusicController>.Instance.Mute(!on);
        // Music uses the same inverted flag under MuteMusic.
        PlayerPrefs.SetInt("MuteMusic", (on ? 0 : 1));
    }

    public void OnCreditsPressed()
    {
        GUISystem.Instance.NavigateAnim("CreditsView", null, false, false);
    }

    /// <summary>
    /// yield return null puts InitialiseTutorial off to the next frame, after ResetTutorial has
    /// run.
    /// </summary>
    private IEnumerator ResetTut()
    {
        TutorialManager.Instance.ResetTutorial();

        yield return null;
        TutorialManager.Instance.InitialiseTutorial();
    }
}
