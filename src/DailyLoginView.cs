/*
 * Shows a seven-day login bonus track, a claim button with a countdown, and a sequence that
 * reveals the rewards. OnInit caches the day slots and the components of the reward areas. Each
 * UpdateGui reads DailyBonusesModule, clears save data when the chain was broken after day 1, and
 * ticks the days already collected. Update polls the module state every frame to swap the gift
 * sprite, show or hide the claim button and write either the prompt or the countdown. Claiming
 * chains StartGiftAnim into PlayRewardsAnim, and PlayDoubleCoinAnim lets the owner replay the coin
 * reveal with a new amount.
 */
using MELLENIA;
using MELLENIA.DailyBonuses;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyLoginView : MELLENIA.GUI.GuiBaseView
{
    /// <summary>
    /// One slot in the day track. collected mirrors whether ClaimedImage is shown. Because this is
    /// a struct, fields are always written through days[index]; a copy held in a local would leave
    /// the array unchanged.
    /// </summary>
    private struct DayItem
    {
        public int day;
        public bool collected;
        public UIContainer container;
        public UIImage ClaimedImage;
    }

    public event System.Action EvDoubleCoinsPressed;
    public event System.Action<int> EvClaimButtonPressed;
    public event System.Action EvContinueButtonPressed;

    private UIContainer _rewardContainer;
    private UIContainer _XPArea;
    private UIContainer _CoinArea;
    private UIContainer _buttonArea;
    private UIElement xpParticle;
    private UIElement coinParticle;
    private UIButton doubleCoinsButton;
    private UIButton continueButton;
    private UITextbox xpValue;
    private UITextbox coinValue;

    /// <summary>
    /// A CanvasGroup and RectTransform pair, cached once in InitialiseAnim so that the fade and
    /// scale tweens avoid repeated GetComponent calls.
    /// </summary>
    private struct RewardComp
    {
        public CanvasGroup CG;
        public RectTransform transform;
    }
    private RewardComp XPArea;
    private RewardComp CoinArea;
    private RewardComp ButtonArea;


    /// <summary>
    /// Child container names for the slots; for example, index 0 becomes "DayItem1" and index 6
    /// becomes "DayItem7".
    /// </summary>
    private const string DayNameFormat = "DayItem{0}";

    private UIButton ClaimButton;
    private UITextbox TimerText;
    private UIImage GiftImage;
    /// <summary>
    /// Frames that StartGiftAnim plays in order. Index 0 is shown while a bonus is waiting and the
    /// last index once it has been received, so the array must not be empty.
    /// </summary>
    public Sprite[] GiftSprites;

    /// <summary>
    /// True while the gift frames cycle, so that Update does not overwrite the frame being shown.
    /// </summary>
    bool AnimPlaying = false;
    private const int NumOfDays = 7;
    private DayItem[] days;

    /// <summary>
    /// The UTC instant the countdown targets. It starts as default(DateTime), so the first
    /// BonusReceived frame finds no time left, calls SetTimer and redraws the table.
    /// </summary>
    private DateTime timer;

    private int currentDay;

    /// <summary>
    /// Today's XP reward, kept so that PlayRewardsAnim can work out the XP the player had before
    /// the award.
    /// </summary>
    int xpAwarded;
    bool TextAndImageSet = false;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();

        container.Initialise();


        // init days
        days = new DayItem[NumOfDays];

        for (int i = 0; i < days.Length; i++)
        {
            // Each slot container must have a "Claimed" image child, and days are numbered from 1,
            // matching DailyBonusDay.day.
            var dayContainer = days[i].container = container.GetContainer(string.Format(DayNameFormat, i + 1));
            // save day counter
            days[i].day = i + 1;
            days[i].collected = false;
            days[i].ClaimedImage = dayContainer.GetElement<UIImage>("Claimed");
        }


        GiftImage = container.GetElement<UIImage>("Gift");
        TimerText = container.GetElement<UITextbox>("TimerText");
        ClaimButton = container.GetElement<UIButton>("Button");
        ClaimButton.AddListener(() => OnClaimButtonPressed());

        _rewardContainer = container.GetContainer("RewardAnim");
        _XPArea = _rewardContainer.GetContainer("XPArea");
        xpParticle = _XPArea.GetElement<UIElement>("Particle");
        xpValue = _XPArea.GetElement<UITextbox>("TextValue");
        _CoinArea = _rewardContainer.GetContainer("CoinArea");
        coinParticle = _CoinArea.GetElement<UIElement>("Particle");
        coinValue = _CoinArea.GetElement<UITextbox>("TextValue");
        _buttonArea = _rewardContainer.GetContainer("Buttons");
        doubleCoinsButton = _buttonArea.GetElement<UIButton>("DoubleButton");
        doubleCoinsButton.AddListener(OnDoubleCoinsPressed);
        continueButton = _buttonArea.GetElement<UIButton>("Continue");
        continueButton.AddListener(() =>
        {
            if (EvContinueButtonPressed != null)
            {
                EvContinueButtonPressed();
            }
        });
        // Must run after the reward areas are resolved, because it reads their components, and
        // SetDefaultAnimValues in UpdateGui relies on the cached pairs.
        InitialiseAnim();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {

        // Every refresh returns the reward reveal to its hidden starting pose.
        SetDefaultAnimValues();


        var info = Singleton<DailyBonusesModule>.Instance.GetInfo();
        currentDay = info.CurrentDay;

        // A broken chain past day 1 clears the module's save data and unticks every slot before
        // the bonus is checked again.
        if (!info.InChain && info.CurrentDay > 1)
        {
            Singleton<DailyBonusesModule>.Instance.ResetSaveData();
            ResetDaysTable();
        }

        // Update reads CurrentState every frame afterwards to decide between the claim prompt and
        // the countdown.
        Singleton<DailyBonusesModule>.Instance.CheckBonus();

        for (int i = 0; i < days.Length; i++)
        {
            if (i >= days.Length)
            {
                continue;
            }

            DailyBonusDay day = info.Days.Find((d) => d.day == (i + 1));

            DailyBonusDayViewState state = DailyBonusDayViewState.nongathered;

            // For example, with CurrentDay 3 and InChain true, days 1 and 2 become gathered, day 3
            // active and days 4 to 7 nongathered; with InChain false, day 3 becomes missed.
            if ((i + 1) < info.CurrentDay)
            {
                state = DailyBonusDayViewState.gathered;
            }
            else if ((i + 1) == info.CurrentDay)
            {
                state = info.InChain ? DailyBonusDayViewState.active : DailyBonusDayViewState.missed;
            }
            else if ((i + 1) > info.CurrentDay)
            {
                state = DailyBonusDayViewState.nongathered;
            }

            SetupDay(i, state);

        }

        TextAndImageSet = false;
    }

    private void SetTimer()
    {
        // The next refresh is set to the next 02:00 UTC; for example, at 15:00 UTC on a given day
        // it lands 11 hours later.
        var now = System.DateTime.UtcNow;
        timer = now.Date.AddHours(2);
        // The comparison is <=, so at exactly 02:00 the target moves to the next day and is never
        // zero hours away.
        if (timer <= now)
        {
            timer = timer.AddDays(1);
        }
    }

    private void Update()
    {

        // When the state is neither BonusReceived nor HaveBonus, nothing on screen is changed this
        // frame.
        if (Singleton<DailyBonusesModule>.Instance.CurrentState == DailBonusState.BonusReceived)
        {
            if (!AnimPlaying)
            {
                // Shows the final gift frame unless the opening animation is still running.
                GiftImage.SetImage(GiftSprites[GiftSprites.Length - 1]);
            }

            TextAndImageSet = true;
            ClaimButton.Hide();

            var timeRemaining = timer - System.DateTime.UtcNow;

            // When the countdown runs out, the target moves on and the table is rebuilt so the new
            // day's state appears.
            if (timeRemaining.TotalMilliseconds <= 0)
            {
                SetTimer();
                UpdateGui(null);
            }

            // Clears the key set by the HaveBonus branch before writing the raw countdown.
            TimerText.SetLocalisationKey(string.Empty);
            // Hours excludes whole days, which is sufficient because the target is at most a day
            // ahead; for example, 11 h 5 min 3 s is shown as "11:05:03".
            TimerText.SetText(string.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds));
        }
        else if (Singleton<DailyBonusesModule>.Instance.CurrentState == DailBonusState.HaveBonus)
        {
            if (!AnimPlaying)
            {
                GiftImage.SetImage(GiftSprites[0]);
            }

            TimerText.SetLocalisationKey("dailylogin_reward_available");
            // Shown on every HaveBonus frame, so the button only stays hidden after a claim once
            // the module leaves that state.
            ClaimButton.Show();
            TextAndImageSet = true;

        }
    }

    /// <summary>
    /// Only the gathered state shows the Claimed image; the active, missed and nongathered states
    /// all hide it and clear collected.
    /// </summary>
    private void SetupDay(int index, DailyBonusDayViewState state)
    {
        switch (state)
        {
            case DailyBonusDayViewState.gathered:
                days[index].collected = true;
                days[index].ClaimedImage.Show();
                break;
            case DailyBonusDayViewState.nongathered:
                days[index].collected = false;
                days[index].ClaimedImage.Hide();
                break;
            case DailyBonusDayViewState.active: // current available
                days[index].collected = false;
                days[index].ClaimedImage.Hide();
                break;
            case DailyBonusDayViewState.missed: // missed
                days[index].collected = false;
                days[index].ClaimedImage.Hide();
                break;
        }
    }

    /// <summary>
    /// Unticks every slot and restores its numbering, independent of the module's data.
    /// </summary>
    private void ResetDaysTable()
    {
        for (int i = 0; i < days.Length; i++)
        {
            days[i].day = i + 1;
            days[i].collected = false;
            days[i].ClaimedImage.Hide();
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        // Unlike the plain popups, showing with a container also plays the base view's default
        // start-up animation.
        DefaultStartUpAnim();
    }

    public override void HideGui()
    {
        // Always delegates to the close-down animation, with no fallback for a missing container.
        DefaultCloseDownAnim();
    }

    private void OnClaimButtonPressed()
    {
        // Both reward values are written before the reveal starts, so the text is ready when the
        // areas fade in.
        coinValue.SetText(Singleton<DailyBonusesModule>.Instance.GetTodaysCoinReward().ToString());
        xpAwarded = Singleton<DailyBonusesModule>.Instance.GetTodaysXPReward();
        xpValue.SetText(Singleton<DailyBonusesModule>.Instance.GetTodaysXPReward().ToString());
        StartCoroutine(StartGiftAnim());
        // Hidden at once so that the claim cannot be pressed again during the animation.
        ClaimButton.Hide();
        if (EvClaimButtonPressed != null)
        {
            // The listener receives today's coin reward, read from the module again rather than
            // taken from the text.
            EvClaimButtonPressed(Singleton<DailyBonusesModule>.Instance.GetTodaysCoinReward());
        }
    }

    /// <summary>
    /// Each frame is held for 0.038 s, so ten frames take about 0.38 s. AnimPlaying is cleared
    /// after the last frame, and after a 0.5 s pause the reward reveal starts.
    /// </summary>
    IEnumerator StartGiftAnim()
    {
        AnimPlaying = true;
        for (int i = 0; i < GiftSprites.Length; i++)
        {
            GiftImage.SetImage(GiftSprites[i]);
            yield return new WaitForSeconds(0.038f);
        }

        AnimPlaying = false;
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(PlayRewardsAnim());
    }


    /// <summary>
    /// The XP, coin and button areas each need both a CanvasGroup and a RectTransform for the
    /// tweens to have targets.
    /// </summary>
    private void InitialiseAnim()
    {
        XPArea.CG = _XPArea.GetComponent<CanvasGroup>();
        XPArea.transform = _XPArea.GetComponent<RectTransform>();
        CoinArea.CG = _CoinArea.GetComponent<CanvasGroup>();
        CoinArea.transform = _CoinArea.GetComponent<RectTransform>();
        ButtonArea.CG = _buttonArea.GetComponent<CanvasGroup>();
        ButtonArea.transform = _buttonArea.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Zero-duration tweens apply at once. The areas start transparent at scale 3 so that the
    /// reveal shrinks them into place, and the particles and the double-coins button start hidden.
    /// </summary>
    private void SetDefaultAnimValues()
    {
        GiftImage.GetComponent<Image>().DOFade(1.0f, 0f);
        ButtonArea.CG.alpha = 0f;
        CoinArea.CG.alpha = 0f;
        CoinArea.transform.DOScale(3, 0f);
        coinParticle.Hide();
        XPArea.CG.alpha = 0f;
        XPArea.transform.DOScale(3f, 0f);
        xpParticle.Hide();
        doubleCoinsButton.Hide();

    }

    /// <summary>
    /// Timeline from the start: the gift fades over 0.75 s; XP grows in at 0.5 s; the XP particle
    /// appears at 1.25 s; XP fades out and shrinks at 2.0 s; the coin area grows in at 2.3 s; the
    /// coin particle appears at 3.05 s; at 4.05 s the level check runs and the buttons fade in.
    /// </summary>
    private IEnumerator PlayRewardsAnim()
    {
        GiftImage.GetComponent<Image>().DOFade(0.0f, 0.75f);
        yield return new WaitForSeconds(0.5f);


        XPArea.CG.DOFade(1f, 0.75f);
        XPArea.transform.DOScale(1f, 0.75f);
        yield return new WaitForSeconds(0.75f);
        xpParticle.Show();
        yield return new WaitForSeconds(0.75f);

        XPArea.CG.DOFade(0f, 0.5f);
        XPArea.transform.DOScale(.3f, 0.5f);
        yield return new WaitForSeconds(0.3f);

        CoinArea.CG.DOFade(1f, 0.75f);
        CoinArea.transform.DOScale(1, 0.75f);
        yield return new WaitForSeconds(0.75f);
        coinParticle.Show();
        yield return new WaitForSeconds(1f);
        // Treats the profile XP as already including the award. For example, with XP 1200 and an
        // award of 200, it checks a gain of 200 starting from 1000 and passes the total 1200 to
        // the popup.
        if (XPManager.Instance.CheckIfLeveled(PlayerProfile.Instance.XP - xpAwarded, xpAwarded))
        {

            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("XPCount", PlayerProfile.Instance.XP);
                GUISystem.Instance.ShowPopup("LevelUpPopup", param);
            }
        }
        doubleCoinsButton.Show();
        ButtonArea.CG.DOFade(1f, 0.7f);
    }

    /// <summary>
    /// Acts only when someone is listening. It puts the coin area back into its hidden pose and
    /// hides the button, so that PlayDoubleCoinAnim can replay the reveal from there.
    /// </summary>
    private void OnDoubleCoinsPressed()
    {
        if (EvDoubleCoinsPressed != null)
        {
            CoinArea.CG.alpha = 0f;
            CoinArea.transform.DOScale(3f, 0f);
            coinParticle.Hide();
            doubleCoinsButton.Hide();
            EvDoubleCoinsPressed();
        }
    }

    public void PlayDoubleCoinAnim(int coins)
    {
        // Shows exactly the amount the caller passes.
        coinValue.SetText(coins.ToString());
        StartCoroutine(DoubleCoinAnim());
    }

    /// <summary>
    /// Over 1 s the coin area fades in and scales from 3 to 1, and then its particle is shown.
    /// </summary>
    private IEnumerator DoubleCoinAnim()
    {
        CoinArea.CG.DOFade(1f, 1f);
        CoinArea.transform.DOScale(1, 1f);
        yield return new WaitForSeconds(1f);
        coinParticle.Show();
    }
}
/// <summary>
/// Holds references for a reward animation; only Init fills in any of them, and only the giftAnim
/// members.
/// </summary>
public class DailyRewardAnims
{

    public UIContainer container;

    private UIImage _BorderBot;
    private UIImage _BorderTop;
    private UIImage _Circle;
    private UIImage _CoinFade;
    private UIImage _CoinHighlight;
    private UIImage _CoinPanel;
    private UIImage _DarkPanel;
    private UIImage _GiftBoxOpen;
    private UIImage _GiftBoxFlat;
    private UIImage _LargeCoinIcon;
    private UIImage _LargeEnergyIcon;
    private UIImage _WhiteOut;

    public UITextbox _CoinRewardText;
    public UITextbox _congratsText;

    public Image borderBot;
    public Image borderTop;
    public Image circle;
    public Image coinFade;
    public Image coinPanel;
    public Image darkPanel;
    public Image giftBoxOpen;
    public Image giftBoxFlat;

    //anim comps
    public MultiCompImageTrans coinHighlight;
    public MultiCompImageTrans largeCoinIcon;
    public MultiCompImageTrans largeEnergyIcon;
    public MultiCompImageTrans whiteOut;
    public MultiCompTransCanvas congratsText;
    public MultiCompTransCanvas coinRewardText;

    public UIElement CoinAnim;
    public UIElement EnergyAnim;
    public UIElement EnergyParticles;
    public UIElement GiftAnim;
    public UIElement CoinParticles;

    public SpriteAnim giftAnim;

    /// <summary>
    /// giftAnim is a struct field, so its members are written in place here. The container needs a
    /// "GiftAnim" element with a SpriteRenderer, and playback starts from frame 0.
    /// </summary>
    public void Init(UIContainer AnimContainer, Sprite[] giftsprite)
    {
        container = AnimContainer;
        giftAnim.element = AnimContainer.GetElement<UIElement>("GiftAnim");
        giftAnim.outputRenderer = giftAnim.element.GetComponent<SpriteRenderer>();
        giftAnim.frames = giftsprite;
        giftAnim.currentFrame = 0;
    }

    #region Structs

    public struct MultiCompImageTrans
    {
        public Image image;
        public RectTransform transform;
    }

    public struct MultiCompTransCanvas
    {
        public CanvasGroup canvas;
        public RectTransform transform;
    }

    public struct SpriteAnim
    {
        public UIElement element;
        public Transform transform;
        public Sprite[] frames;
        public SpriteRenderer outputRenderer;
        public int currentFrame;
        public bool play;
    }

    #endregion
}
