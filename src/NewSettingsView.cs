/*
 * Builds and drives a settings screen with a language list, music and sound-effect switches, push
 * notification switches and help buttons. OnInit must run first: it creates one language item per
 * known localization and looks up every control by name in the container tree, and all later calls
 * use those references. UpdateGui reads PlayerPrefs and the player profile to place each switch
 * knob and fill. Each press handler animates a switch and raises an event carrying the value the
 * switch now shows. Apart from the language change, which goes straight to the localization
 * singleton, the view stores no setting itself and only reports presses through its events.
 */
using System;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class NewSettingsView : GuiBaseView
{
    #region Editor Variables

    /// <summary>
    /// Cloned once per known localization in OnInit, one clone per list entry.
    /// </summary>
    public NewLanguageListItem LanguagePrefab;

    #endregion

    #region Private Variables

    /// <summary>
    /// Taken from KnownLocalizations.Count when the view object is constructed; it sizes the
    /// Languages array and bounds both loops in OnInit.
    /// </summary>
    private int MaxLanguages = MELLENIA.LocalizationModule.Localization.KnownLocalizations.Count;
    private const string LanguageNameFormat = "Language{0}";

    private UIContainer musictoggleCont;
    private UIContainer SoundEffectsCont;

    private UIContainer LanguageList;
    private UIContainer GameArea;
    private UIContainer pushNotificationsCont;
    private UIContainer HelpConditions;

    private UIButton SoundEffectsToggle;
    private UIButton MusicToggle;
    private UIButton Support;
    private UIButton ReplayTutorial;
    private UIButton Credits;
    private UIButton TermsAndCond;
    private UIButton PrivacyPolicy;
    private UIButton DailyLoginDebug;

    private UIImage MTSwitchFill;

    private UIImage SFXSwitchFill;

    private NewLanguageListItem[] Languages;
    private UIButton buttonPushSOTD;
    private UIButton buttonPushNewSongPacks;
    private UIButton buttonPushChallengeReceived;
    private UIButton buttonPushFriendRequests;

    private UIImage imagePushSOTD;
    private UIImage imagePushNewSongPacks;
    private UIImage imagePushChallengeReceived;
    private UIImage imagePushFriendRequests;

    /// <summary>
    /// Anchored X of a switch knob: +80 shows on and -80 shows off, and the fill amount is set to 1
    /// or 0 alongside it.
    /// </summary>
    private const float OnPosition = 80f;
    private const float OffPosition = -80f;

    /// <summary>
    /// Cached music state, set from PlayerPrefs in UpdateGui and flipped in OnToggleMusic; the
    /// other switches read their state from a controller or the profile instead of from a field
    /// like this.
    /// </summary>
    private bool MusicOn = true;

    #endregion

    #region Events

    public event Action<string> EvLanguageButtonPressed;
    /// <summary>
    /// Receives the music state after the press, where true means music is on.
    /// </summary>
    public event Action<bool> EvButtonToggleMusicPressed;
    public event Action EvButtonSupportPressed;
    public event Action<bool> EvButtonToggleSoundPressed;
    /// <summary>
    /// Each push event receives the negation of the profile flag read at the moment of the press,
    /// which is the side the switch has just animated to.
    /// </summary>
    public event Action<bool> EvButtonTogglePushSOTD;
    public event Action<bool> EvButtonTogglePushSongPacks;
    public event Action<bool> EvButtonTogglePushChallenges;
    public event Action<bool> EvButtonTogglePushFriendRequests;
    public event Action EvButtonTutorialPressed;
    public event Action EvButtonTermsPressed;
    public event Action EvButtonPrivacyPressed;
    public event Action EvButtonCreditsPressed;
    public event Action EvButtonDailyLoginPressed;

    #endregion

    #region Init

    public override void OnInit()
    {
        // Stored in the base field; ShowGui activates the game object instead when this is null.
        container = GetComponent<UIContainer>();
        container.Initialise();

        UIContainer contentsContainer = container.GetContainer("Content");

        // The language list is a child container also named "Content", found inside the outer
        // "Content" container.
        LanguageList = contentsContainer.GetContainer("Content");

        Languages = new NewLanguageListItem[MaxLanguages];

        for (int i = 0; i < MaxLanguages; i++)
        {
            // Each clone gets an indexed name; index 2, for example, gives "Language2".
            NewLanguageListItem listItem = Instantiate(LanguagePrefab);
            listItem.name = string.Format(LanguageNameFormat, i);
            // SetParent keeps the world position by default, which can change the local scale, so
            // the next line resets the scale to one.
            listItem.transform.SetParent(LanguageList.transform);
            listItem.transform.localScale = Vector3.one;

            // Every item reports presses to OnLanguageButtonPressed, which passes the locale
            // straight to the localization singleton.
            listItem.EvLanguageButtonPressed += OnLanguageButtonPressed;

            Languages[i] = listItem;
        }

        // Runs after all items are parented and before each item's Init, which is handed this same
        // container.
        LanguageList.Initialise();

        for (int i = 0; i < MaxLanguages; i++)
        {
            if (i < MELLENIA.LocalizationModule.Localization.KnownLocalizations.Count)
            {
                // Each item gets the localization at its own index plus that index, so the list
                // order follows KnownLocalizations.
                Languages[i].Init(LanguageList,MELLENIA.LocalizationModule.Localization.KnownLocalizations[i], i);
            }
            else
            {
                Languages[i].Hide();
            }
        }


        // Each switch is a container holding a "Fill" image and a "Button" knob; the knob position
        // and fill amount together show the state.
        GameArea = contentsContainer.GetContainer("GameArea");
        musictoggleCont = GameArea.GetContainer("Switch");
        MTSwitchFill = musictoggleCont.GetElement<UIImage>("Fill");
        MusicToggle = musictoggleCont.GetElement<UIButton>("Button");

        SoundEffectsCont = GameArea.GetContainer("SwitchSFX");
        SFXSwitchFill = SoundEffectsCont.GetElement<UIImage>("Fill");
        SoundEffectsToggle = SoundEffectsCont.GetElement<UIButton>("Button");

        MusicToggle.AddListener(OnToggleMusic);
        SoundEffectsToggle.AddListener(OnToggleSFX);

        // The push notification switches use the same Fill/Button layout, and each is bound to its
        // own handler.
        pushNotificationsCont = contentsContainer.GetContainer("PushNotifications");
        UIContainer sotdCont = pushNotificationsCont.GetContainer("SOTD");
        imagePushSOTD = sotdCont.GetElement<UIImage>("Fill");
        buttonPushSOTD = sotdCont.GetElement<UIButton>("Button");
        buttonPushSOTD.AddListener(OnTogglePushSOTD);

        UIContainer songPacksCont = pushNotificationsCont.GetContainer("NewSongPacks");
        imagePushNewSongPacks = songPacksCont.GetElement<UIImage>("Fill");
        buttonPushNewSongPacks = songPacksCont.GetElement<UIButton>("Button");
        buttonPushNewSongPacks.AddListener(OnTogglePushSongPacks);

        UIContainer challengeCont = pushNotificationsCont.GetContainer("ChallengeReceived");
        imagePushChallengeReceived = challengeCont.GetElement<UIImage>("Fill");
        buttonPushChallengeReceived = challengeCont.GetElement<UIButton>("Button");
        buttonPushChallengeReceived.AddListener(OnTogglePushChallenges);

        UIContainer friendRequestCont = pushNotificationsCont.GetContainer("FriendRequests");
        imagePushFriendRequests = friendRequestCont.GetElement<UIImage>("Fill");
        buttonPushFriendRequests = friendRequestCont.GetElement<UIButton>("Button");
        buttonPushFriendRequests.AddListener(OnTogglePushFriendRequests);

        HelpConditions = contentsContainer.GetContainer("Help&Conditions");
        Support = HelpConditions.GetElement<UIButton>("BUTTON-Support");
        TermsAndCond = HelpConditions.GetElement<UIButton>("BUTTON-TERMS");
        PrivacyPolicy = HelpConditions.GetElement<UIButton>("BUTTON-PRIVACY");
        ReplayTutorial = HelpConditions.GetElement<UIButton>("ResetTutorial");
        Credits = HelpConditions.GetElement<UIButton>("BUTTON-Credits");
        DailyLoginDebug = HelpConditions.GetElement<UIButton>("DailyLogin");

        // The help buttons only forward to their events, and a press does nothing when the event
        // has no subscriber.
        Support.AddListener(() =>
        {
            if (EvButtonSupportPressed != null) EvButtonSupportPressed();
        });
        
        TermsAndCond.AddListener(() =>
        {
            if (EvButtonTermsPressed != null) EvButtonTermsPressed();
        });
        
        PrivacyPolicy.AddListener(() =>
        {
            if (EvButtonPrivacyPressed != null) EvButtonPrivacyPressed();
        });
        
        ReplayTutorial.AddListener(() =>
        {
            if (EvButtonTutorialPressed != null) EvButtonTutorialPressed();
        });
        
        Credits.AddListener(() =>
        {
            if (EvButtonCreditsPressed != null) EvButtonCreditsPressed();
        });
        
        DailyLoginDebug.AddListener(() =>
        {
            if (EvButtonDailyLoginPressed != null) EvButtonDailyLoginPressed();
        });
    }

    #endregion

    #region Methods Overrides

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The daily-login button and the whole push notification group are hidden on each update,
        // while their controls stay wired from OnInit.
        DailyLoginDebug.Hide();
        pushNotificationsCont.Hide();
        
        // PlayerPrefs.GetInt returns 0 for a missing key, so music counts as on until "MuteMusic"
        // holds a nonzero value. The duration of 0 makes the knob and fill jump instead of slide.
        if (PlayerPrefs.GetInt("MuteMusic") == 0)
        {
            MusicOn = true;
            MusicToggle.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0f);
            MTSwitchFill.GetComponent<Image>().DOFillAmount(1, 0f);
        }
        else
        {
            MusicOn = false;
            MusicToggle.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0f);
            MTSwitchFill.GetComponent<Image>().DOFillAmount(0, 0f);
        }

        // Same rule for "MuteSFX", but this switch slides over 0.2 seconds. No flag is cached
        // because OnToggleSFX reads the sound controller instead.
        if (PlayerPrefs.GetInt("MuteSFX") == 0)
        {
            SoundEffectsToggle.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            SFXSwitchFill.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }
        else
        {
            SoundEffectsToggle.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            SFXSwitchFill.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }

        // The push switches mirror the flags in the profile's PushNoteSettings; for example,
        // songOfTheDay false puts the knob at -80 with an empty fill.
        if (PlayerProfile.Instance.PushNoteSettings.songOfTheDay)
        {
            buttonPushSOTD.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushSOTD.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }
        else
        {
            buttonPushSOTD.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushSOTD.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        
        if (PlayerProfile.Instance.PushNoteSettings.newSongPacks)
        {
            buttonPushNewSongPacks.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushNewSongPacks.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }
        else
        {
            buttonPushNewSongPacks.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushNewSongPacks.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        
        if (PlayerProfile.Instance.PushNoteSettings.challengeReceived)
        {
            buttonPushChallengeReceived.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushChallengeReceived.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }
        else
        {
            buttonPushChallengeReceived.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushChallengeReceived.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        
        if (PlayerProfile.Instance.PushNoteSettings.friendRequestReceived)
        {
            buttonPushFriendRequests.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushFriendRequests.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }
        else
        {
            buttonPushFriendRequests.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushFriendRequests.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Without a container the game object is simply activated. With one, the container is
        // shown and the base start-up animation plays. UpdateGui is not called here, so the
        // switches keep the positions from the last UpdateGui call.
        if (container == null)
        {
            gameObject.SetActive(true);
        }
        else
        {
            container.Show();
            DefaultStartUpAnim();
        }
    }

    public override void HideGui()
    {
        // Closes through the base close-down animation in every case.
        DefaultCloseDownAnim();
    }

    #endregion

    #region Private

    private void OnLanguageButtonPressed(string locale)
    {
        // The locale string from the pressed item goes directly to the localization singleton.
        MELLENIA.Utils.Singleton<MELLENIA.LocalizationModule.Localization>.Instance.UpdateLocalization(locale);
    }
    
    private void OnToggleSFX()
    {
        // The direction comes from the current SoundEffectController.MuteAll: not muted slides to
        // off, muted slides to on. The event then receives MuteAll read again. The view never
        // changes MuteAll itself; for example, with MuteAll false the knob goes to -80, the fill
        // goes to 0 and the event gets false.
        if (!MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.MuteAll)
        {
            SoundEffectsToggle.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            SFXSwitchFill.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        else
        {
            SoundEffectsToggle.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            SFXSwitchFill.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }

        if (EvButtonToggleSoundPressed != null) EvButtonToggleSoundPressed(MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.MuteAll);
    }

    private void OnToggleMusic()
    {
        // Flips the cached flag before animating so the event below reports the new state. For
        // example, MusicOn true becomes false, the knob goes to -80 and the event gets false.
        if (MusicOn)
        {
            MusicOn = false;
            MusicToggle.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            MTSwitchFill.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        else
        {
            MusicOn = true;
            MusicToggle.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            MTSwitchFill.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }

        if (EvButtonToggleMusicPressed != null) EvButtonToggleMusicPressed(MusicOn);
    }

    private void OnTogglePushSOTD()
    {
        // Animates toward the opposite of the stored flag and reports that opposite. The profile
        // is not written here, so a second press animates to the same side unless a listener has
        // stored the change. For example, songOfTheDay true sends the knob to -80, sets the fill
        // to 0 and raises the event with false.
        if (PlayerProfile.Instance.PushNoteSettings.songOfTheDay)
        {
            buttonPushSOTD.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushSOTD.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        else
        {
            buttonPushSOTD.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushSOTD.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }

        if (EvButtonTogglePushSOTD != null) EvButtonTogglePushSOTD(!PlayerProfile.Instance.PushNoteSettings.songOfTheDay);
    }

    private void OnTogglePushSongPacks()
    {
        // Same pattern as OnTogglePushSOTD, driven by newSongPacks.
        if (PlayerProfile.Instance.PushNoteSettings.newSongPacks)
        {
            buttonPushNewSongPacks.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushNewSongPacks.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        else
        {
            buttonPushNewSongPacks.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushNewSongPacks.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }

        if (EvButtonTogglePushSongPacks != null) EvButtonTogglePushSongPacks(!PlayerProfile.Instance.PushNoteSettings.newSongPacks);
    }

    private void OnTogglePushChallenges()
    {
        // Same pattern, driven by challengeReceived.
        if (PlayerProfile.Instance.PushNoteSettings.challengeReceived)
        {
            buttonPushChallengeReceived.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushChallengeReceived.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        else
        {
            buttonPushChallengeReceived.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushChallengeReceived.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }

        if (EvButtonTogglePushChallenges != null) EvButtonTogglePushChallenges(!PlayerProfile.Instance.PushNoteSettings.challengeReceived);
    }

    private void OnTogglePushFriendRequests()
    {
        // Same pattern, driven by friendRequestReceived.
        if (PlayerProfile.Instance.PushNoteSettings.friendRequestReceived)
        {
            buttonPushFriendRequests.GetComponent<RectTransform>().DOAnchorPosX(OffPosition, 0.2f);
            imagePushFriendRequests.GetComponent<Image>().DOFillAmount(0, 0.2f);
        }
        else
        {
            buttonPushFriendRequests.GetComponent<RectTransform>().DOAnchorPosX(OnPosition, 0.2f);
            imagePushFriendRequests.GetComponent<Image>().DOFillAmount(1, 0.2f);
        }

        if (EvButtonTogglePushFriendRequests != null) EvButtonTogglePushFriendRequests(!PlayerProfile.Instance.PushNoteSettings.friendRequestReceived);
    }

    #endregion
}
