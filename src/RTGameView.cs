/*
 * Runs the in-game quiz screen. OnInit looks up named UI elements and stores them in small view
 * structs. ShowGui fills the player panels and the star progress gauge, and UpdateGui refreshes
 * the answer texts and scores. A parent object calls StartTimer, OnTrackStartPlay, OnTrackUpdated
 * and the right or wrong answer handlers, and hears back through the Ev events when a button is
 * tapped or the countdown reaches zero. Correct answers animate the score and the progress bar
 * with its three star thresholds, and runs of three or more also play a combo banner built from
 * DOTween sequences. Until OnInit has stored the container, ShowGui and HideGui only toggle the
 * GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.Utils;
using MELLENIA.MusicPlayerModule;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class RTGameView : MELLENIA.GUI.GuiBaseView
{
    /// <summary>
    /// IndexBulletColor marks the bullet of the question in play. DefaultBulletColor is restored on
    /// bullets that are no longer current or have been scored.
    /// </summary>
    public Color DefaultBulletColor;
    public Color IndexBulletColor;

    /// <summary>
    /// Three bullets are used while the tutorial runs and ten in a normal round. OnInit fills both
    /// arrays, and they are indexed by question number minus one.
    /// </summary>
    AnswerNumberSubview[] tutorialNumbers;
    AnswerNumberSubview[] answerNumbers;

    PlayerView player1;
    PlayerView player2;

    ProgressBarView progressBar;
    TimerView timer;
    AnswerButtonView[] answers;

    GameplayQuizContainerData quizData;
    MELLENIA.GUI.GameplayPlayersPanelData playerData;

    /// <summary>
    /// UpdateTimer divides the remaining seconds by the total. The total is therefore set to 15 in
    /// OnInit and to the track time in StartTimer before any redraw.
    /// </summary>
    float currentTimeRemaining;
    float currentTimeOverall;

    /// <summary>
    /// These hold the last score shown for each player. OnRightAnswerTapped animates from
    /// player1Score to the new total and then stores the total.
    /// </summary>
    int player1Score;
    int player2Score;

    bool solo;

    private const float MinProgBarFill = 0f;
    private const float MaxProgBarFill = 1f;
    /// <summary>
    /// The back timer image fills between a quarter and three quarters, and the front image across
    /// its whole range. MaxTopBackFill is also the progress at which UpdateProgressBar treats the
    /// third star as reached.
    /// </summary>
    private const float MinTopBackFill = 0.25f;
    private const float MaxTopBackFill = 0.75f;
    private const float MinTopFrontFill = 0f;
    private const float MaxTopFrontFill = 1f;
    /// <summary>
    /// The timer pointer turns from 90 degrees with no time left to -90 degrees with the full time
    /// left.
    /// </summary>
    private const float MinPointerAngle = 90f;
    private const float MaxPointerAngle = -90f;
    private const float ProgressBarMinFill = 0f;
    private const float ProgressBarMaxFill = 1f;
    /// <summary>
    /// Star markers sit on an arc from 90 degrees at zero progress to -40 degrees for the third
    /// star. ShowGui uses this 130 degree span.
    /// </summary>
    private const float MinProgressAngle = 90f;
    private const float MaxProgressAngle = -40f;

    public Color TopColBase, BotColBase, CorrTopCol, CorrBotCol, WrongTopCol, WrongBotCol, SelectedTopCol, SelectedBotCol;
    public Color BaseAnswerColor, CorrectAnswerColor, WrongAnswerColor, SelectedColor;

    public Color StarOnColor;
    public Color StarOffColor;

    public Color StarOnInnerColor;
    public Color StarOffInnerColor;

    public Color StarOnOuterColor;
    public Color StarOffOuterColor;

    /// <summary>
    /// This is the index of the tapped answer button, or -1 after OnTrackUpdated. The right and
    /// wrong answer handlers use it to tint that button.
    /// </summary>
    private int currentAnswerIndex;
    public event Action<int> EvButtonAnswerPressed;
    public event Action EvButtonReplayPressed;
    public event Action EvButtonHomePressed;
    public event Action EvButtonChartsPressed;
    public event Action EvTimerEnded;

    int CurrentQuestionNumber;

    /// <summary>
    /// StartTimer sets this flag. StopTimer clears it, as does Update when the countdown reaches
    /// zero and an EvTimerEnded handler is subscribed.
    /// </summary>
    bool timerRunning;

    /// <summary>
    /// These are the thresholds of the first two stars as fractions of the third star's value,
    /// computed in ShowGui.
    /// </summary>
    float star1Progress;
    float star2Progress;

    /// <summary>
    /// UpdateProgressBar last drew this progress value, and PlayProgressBarAnim starts the next
    /// animation from it.
    /// </summary>
    float currentProgress;

    private UIContainer BulletContainer;


    private UIContainer AnimationsContainer;

    private UIContainer TutorialBulletCont;

    /// <summary>
    /// Holds the combo banner elements. Its type field persists between combos and decides which
    /// particle set InARowAnim shows.
    /// </summary>
    InARowAnims Anims;

    private AudioSource audioSource;
    public AudioClip Correct;
    public AudioClip Wrong;
    private bool paused;

    /// <summary>
    /// Looks up every named child once and stores it in the view structs. Because these are
    /// structs, each field is written through the array element or the field itself; writing to a
    /// local copy would leave the stored value unchanged.
    /// </summary>
    public override void OnInit()
    {
        audioSource = this.GetComponent<AudioSource>();
        this.container = this.GetComponent<UIContainer>();
        this.container.Initialise();

        TutorialBulletCont = container.GetContainer("TutorialBulletArea");
        tutorialNumbers = new AnswerNumberSubview[3];

        // Tutorial bullets are named Bullet1 to Bullet3 inside TutorialBulletArea. The main row
        // uses Bullet1 to Bullet10 inside BULLET AREA.
        for (int i = 0; i < 3; i++)
        {
            UIContainer bullet = TutorialBulletCont.GetContainer("Bullet" + (i + 1));
            tutorialNumbers[i].container = bullet;
            tutorialNumbers[i].imageDefault = bullet.GetElement<UIImage>("Default");
            tutorialNumbers[i].imageWrong = bullet.GetElement<UIImage>("WrongAnswerIcon");
            tutorialNumbers[i].imageRight = bullet.GetElement<UIImage>("RightAnswerIcon");
            tutorialNumbers[i].textboxNumber = bullet.GetElement<UITextbox>("Number");
        }

        BulletContainer = this.container.GetContainer("BULLET AREA");

        answerNumbers = new AnswerNumberSubview[10];
        for (int i = 0; i < 10; i++)
        {
            UIContainer bullet = BulletContainer.GetContainer("Bullet" + (i + 1));
            answerNumbers[i].container = bullet;
            answerNumbers[i].imageDefault = bullet.GetElement<UIImage>("Default");
            answerNumbers[i].imageWrong = bullet.GetElement<UIImage>("WrongAnswerIcon");
            answerNumbers[i].imageRight = bullet.GetElement<UIImage>("RightAnswerIcon");
            answerNumbers[i].textboxNumber = bullet.GetElement<UITextbox>("Number");
        }

        // Hands the SimpleSpectrum found among this view's children to MusicPlayer.Instance.
        MusicPlayer.Instance.AttachToEqualizer(this.GetComponentInChildren<SimpleSpectrum>());

        player1.container = container.GetContainer("Player1");
        player1.textboxName = player1.container.GetElement<UITextbox>("Name");
        player1.imagePortrait = player1.container.GetElement<UIImage>("ProfilePicture");
        player1.onlineContainer = player1.container.GetContainer("OnlineStatus");
        player1.textboxScore = player1.container.GetElement<UITextbox>("ScoreText");

        player2.container = container.GetContainer("Player2");
        player2.textboxName = player2.container.GetElement<UITextbox>("Name");
        player2.imagePortrait = player2.container.GetElement<UIImage>("ProfilePicture");
        player2.onlineContainer = player2.container.GetContainer("OnlineStatus");
        player2.textboxScore = player2.container.GetElement<UITextbox>("ScoreText");

        progressBar.container = container.GetContainer("ProgressBar");
        progressBar.imageProgress = progressBar.container.GetElement<UIImage>("ProgressImage");
        progressBar.imageStarProgress = progressBar.container.GetElement<UIImage>("ProgressStarImg");

        // ShowGui rotates each star container onto the arc. UpdateProgressBar recolours the images
        // inside it and shows its particle once the star is reached.
        progressBar.stars = new ProgressStarView[3];
        for (int i = 0; i < 3; i++)
        {
            UIContainer star = progressBar.container.GetContainer("Star" + (i + 1));
            progressBar.stars[i].container = star;
            progressBar.stars[i].imageGlow = star.GetElement<UIImage>("GlowImage");
            progressBar.stars[i].starInner = star.GetElement<UIImage>("StarInner");
            progressBar.stars[i].starOuter = star.GetElement<UIImage>("StarOuter");
            progressBar.stars[i].imageStar = star.GetElement<UIImage>("StarImage");
            progressBar.stars[i].Particle = star.GetElement<UIElement>("Particle");
            progressBar.stars[i].textboxScore = star.GetElement<UITextbox>("Score");
        }

        timer.container = container.GetContainer("Timer");
        timer.imageTimerTopBack = timer.container.GetElement<UIImage>("GAME-TIMER-topback");
        timer.imageTimerTopFront = timer.container.GetElement<UIImage>("GAME-TIMER-topfront");
        timer.imagePointer = timer.container.GetElement<UIImage>("GAME-TIMER-pointer");

        timer.textboxScore = timer.container.GetElement<UITextbox>("TimerScore");

        timer.particle = timer.container.GetElement<UIElement>("TimerParticle");

        answers = new AnswerButtonView[3];
        for (int i = 0; i < 3; i++)
        {
            answers[i].container = container.GetContainer("Button" + (i + 1));

            answers[i].buttonAnswer = answers[i].container.GetElement<UIButton>("AnswerButton");

            answers[i].textboxArtistName = answers[i].container.GetElement<UITextbox>("Artist");
            answers[i].textboxSongName = answers[i].container.GetElement<UITextbox>("SongName");

            // Copying i into a local for each pass makes each listener report its own button. All
            // closures share a for loop's variable, so without the copy every button would read 3
            // once the loop ends.
            int index = i;
            answers[i].buttonAnswer.AddListener(() => { OnAnswerButtonTapped(index); });
        }

        #region 3inARowAnims
        // The combo banner lives under the Animations container, and Init puts it into its hidden
        // starting pose straight away.
        AnimationsContainer = container.GetContainer("Animations");
        Anims = new InARowAnims();
        Anims.Init(AnimationsContainer);
        #endregion
        // Starts with zero scores and a full 15 second countdown, so the timer graphic is drawn
        // before any track plays. With both times equal, UpdateTimer gets a fraction of 1.
        player1Score = 0;
        player1.textboxScore.SetText(player1Score.ToString());
        player2Score = 0;
        player2.textboxScore.SetText(player2Score.ToString());
        currentTimeRemaining = 15f;
        currentTimeOverall = 15f;
        UpdateTimer();
    }

    /// <summary>
    /// Once initialised, this expects param to hold playerData and bundleRank. It resets the
    /// progress bar, stars and bullets, then highlights question 1.
    /// </summary>
    public override void ShowGui(Dictionary<string,object> param = null)
    {
        if(container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();

        // Progress is zeroed before ResetProgBar clears the star flags, so the next animation
        // starts from an empty bar.
        currentProgress = 0f;
        UpdateProgressBar(0f);

        ResetProgBar();

        playerData = param["playerData"] as MELLENIA.GUI.GameplayPlayersPanelData ;

        player1.textboxName.SetText(playerData.playerOneName);
        // The internal counter restarts at zero while the textbox shows the disc count. N0 formats
        // it with group separators and no decimals, for example 12,500.
        player1Score = 0;
        player1.textboxScore.SetText(playerData.playerOneDiscs.ToString("N0"));
        // An empty picture reference falls back to the shared default portrait. Otherwise the
        // content provider loads the icon and passes it to SetImageCallback.
        if(!string.IsNullOrEmpty(playerData.playerOneProfilePicture))
            MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData.playerOneProfilePicture, playerData.playerOneFB,player1.imagePortrait.SetImageCallback);
        else
            player1.imagePortrait.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);

        solo = playerData.isSingle;

        // Solo rounds hide the second player panel and skip filling it.
        player2.container.ShowHide(!solo);

        if(!solo)
        {
            player2.textboxName.SetText(playerData.playerTwoName);
            player2Score = 0;
            player2.textboxScore.SetText(playerData.playerTwoDiscs.ToString("N0"));
            if (!string.IsNullOrEmpty(playerData.playerTwoProfilePicture))
                MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData.playerTwoProfilePicture, playerData.playerTwoFB, player2.imagePortrait.SetImageCallback);
            else
                player2.imagePortrait.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
        }

        MusicBundleLevel dat = param["bundleRank"] as MusicBundleLevel;

        progressBar.stars[0].textboxScore.SetText(dat.starValue1.ToString());
        progressBar.stars[1].textboxScore.SetText(dat.starValue2.ToString());
        progressBar.stars[2].textboxScore.SetText(dat.starValue3.ToString());

        // Both lower thresholds are fractions of the third star's value. For example, star values
        // 100, 200 and 400 give 0.25 and 0.5.
        star1Progress = (float)dat.starValue1 / dat.starValue3;
        star2Progress = (float)dat.starValue2 / dat.starValue3;

        // angleRange is 90 - (-40) = 130 degrees. With star1Progress at 0.25, angle1 = 90 - 0.25 *
        // 130 = 57.5 degrees. The star image turns by the opposite angle so it stays upright while
        // its container rotates.
        var angleRange = MinProgressAngle - MaxProgressAngle;
        var angle1 = MinProgressAngle + star1Progress * -angleRange;
        progressBar.stars[0].container.transform.localRotation = Quaternion.Euler(0f, 0f, angle1);
        progressBar.stars[0].imageStar.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0f,0f,-angle1);

        var angle2 = MinProgressAngle + star2Progress * -angleRange;
        progressBar.stars[1].container.transform.localRotation = Quaternion.Euler(0f, 0f, angle2);
        progressBar.stars[1].imageStar.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0f, 0f, -angle2);

        // The third star sits at the end of the arc.
        var angle3 = MaxProgressAngle;
        progressBar.stars[2].container.transform.localRotation = Quaternion.Euler(0f, 0f, angle3);
        progressBar.stars[2].imageStar.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0f, 0f, -angle3);

        ResetStarColours();
        ResetBulletColours();

        TutorialBulletCont.Hide();
        BulletContainer.Show();

        // Questions are numbered from 1, and ChangeBulletIndex converts the number to a zero-based
        // slot.
        CurrentQuestionNumber = 1;
        ChangeBulletIndex(CurrentQuestionNumber);

    }

    /// <summary>
    /// Mirrors ShowGui: before OnInit, only the GameObject is deactivated.
    /// </summary>
    public override void HideGui()
    {
        if(container == null)
        {
            gameObject.SetActive(false);
            return;
        }

        container.Hide();
    }

    /// <summary>
    /// Each key is handled on its own, so one call may carry new answers, new scores or both. A
    /// null param changes nothing.
    /// </summary>
    public override void UpdateGui(Dictionary<string,object> param = null)
    {
        if (param != null && param.ContainsKey("quizData"))
        {
            quizData = param["quizData"] as GameplayQuizContainerData;

            // Fills exactly three buttons, so quizData.answers needs at least three entries.
            for (int i = 0; i < 3; i++)
            {
                answers[i].textboxArtistName.SetText(quizData.answers[i].author);
                // The answer whose uniqueId equals debugRightTrackId gets a leading "+" on its
                // song label.
                string songLabel = quizData.answers[i].uniqueId == quizData.debugRightTrackId ? "+" + quizData.answers[i].name : quizData.answers[i].name;
                answers[i].textboxSongName.SetText(songLabel);
            }

            // When the round has fewer than three tracks, both bullet rows are hidden.
            if (quizData.totalTracks < 3)
            {
                TutorialBulletCont.Hide();
                BulletContainer.Hide();
            }

            // New answers stop the countdown, and it restarts only when StartTimer is called with
            // the track length.
            StopTimer();
        }
        if (param != null && param.ContainsKey("playerData"))
        {
            // Both score texts are written even in solo rounds, where the second panel is hidden.
            playerData = param["playerData"] as MELLENIA.GUI.GameplayPlayersPanelData;
            player1.textboxScore.SetText(playerData.playerOneDiscs.ToString());
            player2.textboxScore.SetText(playerData.playerTwoDiscs.ToString());
        }
    }

    /// <summary>
    /// Resets both times to trackTime, so the timer graphic returns to full on the next Update.
    /// </summary>
    public void StartTimer(float trackTime)
    {
        currentTimeRemaining = trackTime;
        currentTimeOverall = trackTime;
        timerRunning = true;
    }

    public void StopTimer()
    {
        timerRunning = false;
    }

    /// <summary>
    /// While running, counts down by frame time, clamped at zero, and redraws the timer each frame.
    /// </summary>
    void Update()
    {
        if (timerRunning)
        {
            currentTimeRemaining = Mathf.Max(currentTimeRemaining - Time.deltaTime, 0f);
            UpdateTimer();
            // Expiry only acts when an EvTimerEnded handler is subscribed; without one, the timer
            // keeps running at zero and the buttons stay enabled. With a handler, the buttons are
            // disabled and the timer stopped before it runs, so a handler that calls StartTimer is
            // not overridden.
            if (currentTimeRemaining <= 0f && EvTimerEnded != null)
            {
                DisableAnswerButtons();
                StopTimer();
                EvTimerEnded();
            }
        }
    }

    #region ParentControls
    /// <summary>
    /// At the start of each track, restores all three buttons to their base colours and enables
    /// them. Children 0 and 1 of each button are the top and bottom images that take the paired
    /// colours.
    /// </summary>
    public void OnTrackStartPlay()
    {
        for (int i = 0; i < 3; i++)
        {
            answers[i].buttonAnswer.Show();

            answers[i].buttonAnswer.ImageColor = BaseAnswerColor;
            answers[i].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = TopColBase;
            answers[i].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = BotColBase;
        }

        EnableAnswerButtons();
    }

    public void OnTrackUpdated(int nextIndex)
    {
        // After the third track, a pending MELLENIAPopup tutorial step takes over. The marker does not
        // move on in that case.
        if (nextIndex > 2 && TutorialManager.Instance.IsNextStep(TutorialStep.MELLENIAPopup))
        {
            TutorialManager.Instance.RunNextStep(true);
        }
        else
        {
            // Clears the selection until the next tap. nextIndex counts from zero, so nextIndex 2
            // highlights the bullet for question 3.
            currentAnswerIndex = -1;
            ChangeBulletIndex(nextIndex + 1);
        }
    }
    #endregion

    #region Button Callbacks
    /// <summary>
    /// Locks all buttons first so a second tap cannot change the answer. It then marks the tapped
    /// button as selected, stops the timer and passes the index to the event.
    /// </summary>
    void OnAnswerButtonTapped(int index)
    {


        DisableAnswerButtons();

        answers[index].buttonAnswer.ImageColor = SelectedColor;
        answers[index].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = SelectedTopCol;
        answers[index].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = SelectedBotCol;

        currentAnswerIndex = index;
        StopTimer();
        if (EvButtonAnswerPressed != null)
        {
            EvButtonAnswerPressed(index);
        }
    }
    /// <summary>
    /// Expects currentAnswerIndex to hold the tapped button. For example, with player1Score 120 and
    /// totalPoints 220, the label counts from 120 to 220 while player1Score becomes 220 at once.
    /// </summary>
    public void OnRightAnswerTapped(int pointsEarned, int totalPoints, float progress, ComboController comboController)
    {
        // The old score is passed in before player1Score is overwritten, so the animation starts
        // from the previous value.
        StartCoroutine(UpdatePlayerScore(player1, player1Score, totalPoints));
        player1Score = totalPoints;

        answers[currentAnswerIndex].buttonAnswer.ImageColor = CorrectAnswerColor;
        answers[currentAnswerIndex].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = CorrTopCol;
        answers[currentAnswerIndex].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = CorrBotCol;
        // Shows the right-answer icon on the current question's bullet.
        InitiateBulletColours(CurrentQuestionNumber, true);

        audioSource.PlayOneShot(Correct);
        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonCorrectPress, 1f);
        SoundEffectController.Instance.PlayCheerSFX();

        // Animates the bar from currentProgress to the new value over about one second.
        PlayProgressBarAnim(progress);

        // Combo banners start only for runs of three or more; see HandleCombos.
        StartCoroutine(HandleCombos(comboController));
    }
    /// <summary>
    /// When isAnswered is false, no button is tinted, so currentAnswerIndex (which OnTrackUpdated
    /// sets to -1) is not used as an index. The bullet still gets the wrong icon.
    /// </summary>
    public void OnWrongAnswerTapped(bool isAnswered)
    {
        if (isAnswered)
        {
            answers[currentAnswerIndex].buttonAnswer.ImageColor = WrongAnswerColor;
            answers[currentAnswerIndex].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = WrongTopCol;
            answers[currentAnswerIndex].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = WrongBotCol;
        }

        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonIncorrectPress, 1f);
        SoundEffectController.Instance.PlayBooSFX();

        InitiateBulletColours(CurrentQuestionNumber, false);
    }

    /// <summary>
    /// Each of these raises its event only when a handler is subscribed.
    /// </summary>
    void OnReplayButtonTapped()
    {
        if (EvButtonReplayPressed != null)
        {
            EvButtonReplayPressed();
        }
    }

    void OnHomeButtonTapped()
    {
        if (EvButtonHomePressed != null)
        {
            EvButtonHomePressed();
        }
    }

    void OnChartsButtonTapped()
    {
        if (EvButtonChartsPressed != null)
        {
            EvButtonChartsPressed();
        }
    }
    #endregion

    #region ContentControl

    /// <summary>
    /// Maps the remaining fraction onto the timer images. For example, 7.5 of 15 seconds gives 0.5:
    /// the back and front images both fill to 0.5, the pointer sits at 0 degrees, and the label
    /// shows 8 because seconds are rounded up.
    /// </summary>
    private void UpdateTimer()
    {
        var timeLeftFraction = currentTimeRemaining / currentTimeOverall;

        timer.imageTimerTopBack.FillAmount = Mathf.Lerp(MinTopBackFill, MaxTopBackFill, timeLeftFraction);
        timer.imageTimerTopFront.FillAmount = Mathf.Lerp(MinTopFrontFill, MaxTopFrontFill, timeLeftFraction);
        timer.imagePointer.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(MinPointerAngle, MaxPointerAngle, timeLeftFraction));
        timer.textboxScore.SetText(Mathf.CeilToInt(currentTimeRemaining).ToString());
    }

    /// <summary>
    /// Both loops walk answers.Length, which OnInit sets to three.
    /// </summary>
    void EnableAnswerButtons()
    {
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].buttonAnswer.Enabled = true;
        }
    }

    /// <summary>
    /// Update calls this when time runs out, and OnAnswerButtonTapped calls it on a tap.
    /// </summary>
    public void DisableAnswerButtons()
    {
        for (int i = 0; i < answers.Length; i++)
        {
            answers[i].buttonAnswer.Enabled = false;
        }
    }

    public void ShowBadConnection()
    {
    }

    public void HideBadConnection()
    {
    }
    #endregion

    /// <summary>
    /// Counts the label up over about one second of frame time; Mathf.Lerp clamps t at 1 and the
    /// cast truncates. For example, 120 to 220 shows 170 at t of 0.5. The exact final value is then
    /// written, and the coroutine idles for one more second before it ends.
    /// </summary>
    IEnumerator UpdatePlayerScore(PlayerView player, int currentPoints, int newPoints)
    {
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime;
            var score = (int)Mathf.Lerp(currentPoints, newPoints, t);
            player.textboxScore.SetText(score.ToString());
            yield return null;
        }

        player.textboxScore.SetText(newPoints.ToString());

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Draws the start value at once and waits one frame. It then plays the ticking sound and
    /// follows an ease-in-out curve from startPos to endPos over about one second, and the closing
    /// call writes endPos exactly. Each UpdateProgressBar call also checks the star thresholds, so
    /// stars fire while the bar moves.
    /// </summary>
    IEnumerator ProgressBarAnimRoutine(float startPos, float endPos)
    {
        UpdateProgressBar(startPos);
        AnimationCurve curve = AnimationCurve.EaseInOut(0, startPos, 1, endPos);

        yield return null;

        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayPointsTicking, 1f);

        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime;
            UpdateProgressBar(curve.Evaluate(t));
            yield return null;
        }
        UpdateProgressBar(endPos);
    }

    /// <summary>
    /// Empties the star progress image, hides the three star particles and clears the reached
    /// flags, so each star can fire once more in the next round.
    /// </summary>
    private void ResetProgBar()
    {
        progressBar.imageStarProgress.FillAmount = 0;
        progressBar.stars[0].Particle.Hide();
        progressBar.stars[1].Particle.Hide();
        progressBar.stars[2].Particle.Hide();

        star1Reached = false;
        star2Reached = false;
        star3Reached = false;
    }

    /// <summary>
    /// Each flag lets a star's animation, sound and particle fire once per round, and ResetProgBar
    /// clears them.
    /// </summary>
    bool star1Reached;
    bool star2Reached;
    bool star3Reached;

    /// <summary>
    /// Redraws the bar at the given progress and turns each star on or off against its threshold. A
    /// lower star's threshold is its fraction times MaxTopBackFill, and the third star's is 0.75.
    /// For example, star1Progress 0.25 lights star 1 from 0.1875 onward.
    /// </summary>
    void UpdateProgressBar(float progress)
    {
        var lastProg = currentProgress;
        currentProgress = progress;

        progressBar.imageProgress.FillAmount = progress * ProgressBarMaxFill;
        progressBar.stars[0].imageStar.Color = progress >= star1Progress * MaxTopBackFill ? StarOnColor : StarOffColor;
        progressBar.stars[0].starInner.Color = progress >= star1Progress * MaxTopBackFill ? StarOnInnerColor : StarOffInnerColor;
        progressBar.stars[0].starOuter.Color = progress >= star1Progress * MaxTopBackFill ? StarOnOuterColor : StarOffOuterColor;
        progressBar.stars[1].imageStar.Color = progress >= star2Progress * MaxTopBackFill ? StarOnColor : StarOffColor;
        progressBar.stars[1].starInner.Color = progress >= star2Progress * MaxTopBackFill ? StarOnInnerColor : StarOffInnerColor;
        progressBar.stars[1].starOuter.Color = progress >= star2Progress * MaxTopBackFill ? StarOnOuterColor : StarOffOuterColor;

        progressBar.stars[2].imageStar.Color = progress >= MaxTopBackFill ? StarOnColor : StarOffColor;
        progressBar.stars[2].starInner.Color = progress >= MaxTopBackFill ? StarOnInnerColor : StarOffInnerColor;
        progressBar.stars[2].starOuter.Color = progress >= MaxTopBackFill ? StarOnOuterColor : StarOffOuterColor;

        // Star events need both lower thresholds above zero. The else-if chain handles at most one
        // star per call, highest unreached first. A lower star passed in the same jump fires on a
        // later call if progress is still above its threshold, since its flag is still clear.
        if (star1Progress > 0 && star2Progress > 0)
        {
            if (progress >= MaxTopBackFill && !star3Reached)
            {
                PlayStarAnim(2);
                star3Reached = true;
                // The star progress image is set to the threshold of the star just reached.
                progressBar.imageStarProgress.FillAmount = MaxTopBackFill;
                SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayStarLevel3, 1f);
                progressBar.stars[2].Particle.Show();
            }
            else if (progress >= star2Progress * MaxTopBackFill && !star2Reached)
            {
                PlayStarAnim(1);
                star2Reached = true;
                progressBar.imageStarProgress.FillAmount = star2Progress * MaxTopBackFill;
                SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayStarLevel2, 1f);
                progressBar.stars[1].Particle.Show();
            }
            else if (progress >= star1Progress * MaxTopBackFill && !star1Reached)
            {
                star1Reached = true;
                PlayStarAnim(0);
                progressBar.imageStarProgress.FillAmount = star1Progress * MaxTopBackFill;
                SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayStarLevel1, 1f);
                progressBar.stars[0].Particle.Show();
            }
        }
    }

    /// <summary>
    /// Shows the button's particle for one second, then hides it.
    /// </summary>
    IEnumerator PlayButtonParticle(int index)
    {
        answers[index].particle.Show();

        yield return new WaitForSeconds(1f);

        answers[index].particle.Hide();
    }

    /// <summary>
    /// Scales child 1 of the star container up to 2.3 in 0.2 seconds, then down to 1.35 in 0.4
    /// seconds. DOTween.timeScale, which InARowAnim sets, changes the speed of this as well.
    /// </summary>
    void PlayStarAnim(int index)
    {
        Sequence seq = DOTween.Sequence();

        seq.Append(progressBar.stars[index].container.transform.GetChild(1).GetComponent<RectTransform>().DOScale(2.3f, 0.2f));
        seq.Append(progressBar.stars[index].container.transform.GetChild(1).GetComponent<RectTransform>().DOScale(1.35f, 0.4f));
        seq.Play();
    }

    /// <summary>
    /// Each call starts its own coroutine from the progress currently drawn.
    /// </summary>
    void PlayProgressBarAnim(float newProgress)
    {
        StartCoroutine(ProgressBarAnimRoutine(currentProgress, newProgress));
    }

    /// <summary>
    /// Does the same restore as OnTrackStartPlay but leaves the buttons' enabled state unchanged.
    /// </summary>
    public void resetColours()
    {
        for (int i = 0; i < 3; i++)
        {
            answers[i].buttonAnswer.Show();
            answers[i].buttonAnswer.ImageColor = BaseAnswerColor;
            answers[i].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = TopColBase;
            answers[i].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = BotColBase;
        }
    }


    /// <summary>
    /// index is the question number starting at 1 and is stored as CurrentQuestionNumber. The
    /// previous slot goes back to the default colour and the current slot gets the index colour.
    /// For example, index 3 with the tutorial active clears tutorial slot 1 and marks slot 2, while
    /// index 4 marks answerNumbers[3] and clears answerNumbers[2]. index must lie between 1 and 10.
    /// </summary>
    private void ChangeBulletIndex(int index)
    {
        CurrentQuestionNumber = index;

        var slot = index-1;

        // During the tutorial, the first three questions use the tutorial row.
        if (TutorialManager.Instance.IsTutorialActive && slot < 3)
        {
            // slot > 0 skips clearing a previous bullet before the first one.
            if(slot > 0 && slot < 3)
            {
                tutorialNumbers[slot - 1].imageDefault.Color = DefaultBulletColor;
            }
            tutorialNumbers[slot].imageDefault.Color = IndexBulletColor;
        }
        else
        {
            if(slot > 0)
            {
                answerNumbers[slot - 1].imageDefault.Color = DefaultBulletColor;
            }
            answerNumbers[slot].imageDefault.Color = IndexBulletColor;
        }
    }

    /// <summary>
    /// Takes the question number starting at 1, restores the default colour and shows either the
    /// right or the wrong icon. While the tutorial is active, every zero-based slot other than 3 is
    /// marked in the tutorial row; otherwise the main row is marked.
    /// </summary>
    private void InitiateBulletColours(int index, bool gotItRight)
    {
        index-=1;
        if (TutorialManager.Instance.IsTutorialActive && index!=3)
        {
            tutorialNumbers[index].imageDefault.Color = DefaultBulletColor;
            tutorialNumbers[index].imageWrong.ShowHide(!gotItRight);
            tutorialNumbers[index].imageRight.ShowHide(gotItRight);
        }
        else
        {
            answerNumbers[index].imageDefault.Color = DefaultBulletColor;
            answerNumbers[index].imageWrong.ShowHide(!gotItRight);
            answerNumbers[index].imageRight.ShowHide(gotItRight);
        }
    }

    /// <summary>
    /// Clears both rows to the default colour with no icons.
    /// </summary>
    private void ResetBulletColours()
    {
        for (int i = 0; i < answerNumbers.Length; i++)
        {
            answerNumbers[i].imageDefault.Color = DefaultBulletColor;
            answerNumbers[i].imageWrong.Hide();
            answerNumbers[i].imageRight.Hide();
        }
        for (int i = 0; i < tutorialNumbers.Length; i++)
        {
            tutorialNumbers[i].imageDefault.Color = DefaultBulletColor;
            tutorialNumbers[i].imageWrong.Hide();
            tutorialNumbers[i].imageRight.Hide();
        }
    }

    /// <summary>
    /// Turns all three stars off, and UpdateProgressBar turns them back on as thresholds are
    /// passed.
    /// </summary>
    private void ResetStarColours()
    {
        progressBar.stars[0].imageStar.Color = StarOffColor;
        progressBar.stars[0].starInner.Color = StarOffInnerColor;
        progressBar.stars[0].starOuter.Color = StarOffOuterColor;
        progressBar.stars[1].imageStar.Color = StarOffColor;
        progressBar.stars[1].starInner.Color = StarOffInnerColor;
        progressBar.stars[1].starOuter.Color = StarOffOuterColor;
        progressBar.stars[2].imageStar.Color = StarOffColor;
        progressBar.stars[2].starInner.Color = StarOffInnerColor;
        progressBar.stars[2].starOuter.Color = StarOffOuterColor;
    }

    //Anim Coroutines
    #region AnimationHandling
    IEnumerator HandleCombos(ComboController comboController)
    {
        // A fast run of three or more first shows a banner at double speed, then the row-length
        // banner after 1.5 seconds. Other runs of three or more go straight to the row banner, and
        // shorter runs show nothing. The Mid type set here stays for rows 4, 5, 7, 8 and 9, which
        // keep whatever type was last set.
        if (comboController.IsFastCombo && comboController.RowLength >= 3)
        {
            Anims.type = InARowAnims.ComboType.Mid;
            Debug.Log("FastCombo");
            if(UILocalisation.Instance.Enabled)
                StartCoroutine(InARowAnim("gameview_fast", 2));
            else
                StartCoroutine(InARowAnim("Fast!", 2));
            // This wait uses scaled game time while the fast banner's tweens run at
            // DOTween.timeScale 2. The next InARowAnim call resets that scale to 1.
            yield return new WaitForSeconds(1.5f);
            ManageInARowAnims(comboController.RowLength);
        }
        else if (!comboController.IsFastCombo && comboController.RowLength >= 3)
        {
            ManageInARowAnims(comboController.RowLength);
        }
        yield return null;
    }

    /// <summary>
    /// Only rows of exactly 3 to 10 start a banner. The type is set only at 3 (Small), 6 (Mid) and
    /// 10 (Large); other lengths reuse the previous Anims.type. With localisation enabled the
    /// string is a key, otherwise it is the literal text shown.
    /// </summary>
    void ManageInARowAnims(int rowLength)
    {
        switch (rowLength)
        {
            case 3:
                Anims.type = InARowAnims.ComboType.Small;
                Debug.Log("3 track combo");
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_3inarow"));
                else
                    StartCoroutine(InARowAnim("Cool!\n 3 in a Row!"));
                break;
            case 4:
                Debug.Log("4 track combo");
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_4inarow"));
                else
                    StartCoroutine(InARowAnim("Nice One!\n 4 in a Row!"));
                break;
            case 5:
                Debug.Log("5 track combo");
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_5inarow"));
                else
                    StartCoroutine(InARowAnim("Good Job!\n 5 in a Row!"));
                break;
            case 6:
                Anims.type = InARowAnims.ComboType.Mid;
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_6inarow"));
                else
                    StartCoroutine(InARowAnim("Awesome!\n 6 in a Row!"));
                break;
            case 7:
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_7inarow"));
                else
                    StartCoroutine(InARowAnim("INSANE!\n 7 in a Row!"));
                break;
            case 8:
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_8inarow"));
                else
                    StartCoroutine(InARowAnim("NUTS!\n 8 in a Row!"));
                break;
            case 9:
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_9inarow"));
                else
                    StartCoroutine(InARowAnim("OMG!\n 9 in a Row!"));
                break;
            case 10:
                Anims.type = InARowAnims.ComboType.Large;
                Debug.Log("Perfect track combo");
                if(UILocalisation.Instance.Enabled)
                    StartCoroutine(InARowAnim("gameview_perfect"));
                else
                    StartCoroutine(InARowAnim("PERFECT!"));
                break;
        }
    }

    /// <summary>
    /// Resets the banner, sets the global DOTween.timeScale to multiplier, fills the text, then
    /// plays four tween sequences side by side. It shows and hides the particle set for Anims.type
    /// on a schedule. Each wait is divided by multiplier because WaitForSeconds ignores
    /// DOTween.timeScale; at multiplier 2, the 0.367 second wait shrinks to about 0.18 seconds to
    /// match the faster tweens.
    /// </summary>
    IEnumerator InARowAnim(string localisationKey, int multiplier = 1)
    {
        #region reset things
        Anims.SetDefaults();
        #endregion
        // DOTween.timeScale applies to every tween in the game, including PlayStarAnim, until the
        // next call changes it.
        DOTween.timeScale = multiplier;
        // With localisation on, the argument is a key that Localise resolves; otherwise it is
        // displayed as given.
        if(UILocalisation.Instance.Enabled)
        {
            Anims.Text.text.SetLocalisationKey(localisationKey);
            Anims.Text.text.Localise();
        }
        else
        {
            Anims.Text.text.SetText(localisationKey);
        }
        Sequence DarkPanelColorSequence = DOTween.Sequence();
        // This stretch runs outside DarkPanelColorSequence, so it starts immediately and alongside
        // it.
        Anims.DarkPanel.transform.DOScaleY(6f, 0.517f);
        // The panel colour steps through four tints in order, taking about 0.67 seconds in all.
        DarkPanelColorSequence.Append(
            Anims.DarkPanel.image.DOColor(
                new Color(
                    0.09614f,
                    0.06941f,
                    0.22641f,
                    0.99694f),
                0.5f));
        DarkPanelColorSequence.Append(
            Anims.DarkPanel.image.DOColor(
                new Color(
                    0.96226f,
                    0.37673f,
                    0.84942f,
                    0.98991f),
                0.033f));
        DarkPanelColorSequence.Append(
            Anims.DarkPanel.image.DOColor(
                new Color(
                    0.09614f,
                    0.06941f,
                    0.22641f,
                    0.87735f),
                0.05f));
        DarkPanelColorSequence.Append(
            Anims.DarkPanel.image.DOColor(
                new Color(
                    0.10932f,
                    0.02024f,
                    0.12264f,
                    0.70588f),
                0.083f));
        // Insert places the fade to transparent at 1.583 seconds from the sequence start, whatever
        // was appended, so it ends at 2.0 seconds.
        DarkPanelColorSequence.Insert(
            1.583f,
            Anims.DarkPanel.image.DOColor(
                new Color(
                    0.09614f,
                    0.06941f,
                    0.22641f,
                    0f),
                0.417f));

        #region NovaAnim
        Sequence NovaAnimSequence = DOTween.Sequence();
        // The nova stretches vertically for 0.5 seconds, flashes a tint, then fades to
        // DefaultHiddenCol. From 0.5 seconds it also widens horizontally over 1.5 seconds.
        NovaAnimSequence.Append(Anims.Nova.transform.DOScaleY(1.8f, 0.5f));
        NovaAnimSequence.Append(
            Anims.Nova.image.DOColor(
                new Color(
                    1f,
                    0.59905f,
                    0.77833f,
                    1f),
                0.017f));
        NovaAnimSequence.Append(
            Anims.Nova.image.DOColor(
                Anims.DefaultHiddenCol,
                0.317f));
        NovaAnimSequence.Insert(0.5f, Anims.Nova.transform.DOScaleX(2.7f, 1.5f));
        #endregion
        Sequence TimerFadeSequence = DOTween.Sequence();
        TimerFadeSequence.Append(
            Anims.TimerFade.DOColor(
                Anims.DefaultSolidCol,
                0.017f));
        TimerFadeSequence.Append(
            Anims.TimerFade.DOColor(
                Anims.DefaultHiddenCol,
                0.183f));
        // PrependInterval delays the timer flash by 0.567 seconds, so it peaks about 0.58 seconds
        // in and is gone by 0.767.
        TimerFadeSequence.PrependInterval(0.567f);

        Sequence TextSequence = DOTween.Sequence();
        // The text shrinks from the scale of 3 set in SetDefaults down to 1 while fading in over
        // 0.367 seconds. It fades out from 1.583 seconds, in step with the panel fade.
        TextSequence.Append(
            Anims.Text.transform.DOScale(1f,
                0.367f));
        TextSequence.Join(
            Anims.Text.CG.DOFade(1f,
                0.367f));
        TextSequence.Insert(
            1.583f,
            Anims.Text.CG.DOFade(0f,
                0.417f));
        DarkPanelColorSequence.Play();
        NovaAnimSequence.Play();
        TimerFadeSequence.Play();
        TextSequence.Play();
        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayCombo, 1f);
        // This first wait matches the text entrance, so particles start once the text has landed.
        // At multiplier 1, the later waits hide the horizon particles at about 1.17 seconds, the
        // text burst at 1.37 and the timer particles at 1.5.
        yield return new WaitForSeconds(0.367f / multiplier);
        #region Starting particles for the combination type

        switch (Anims.type)
        {
            case InARowAnims.ComboType.Small:
                Anims.TextBurstParticlesSmall.Show();
                Anims.HorizonParticlesSmall.Show();
                break;
            case InARowAnims.ComboType.Mid:
                Anims.TextBurstParticlesMid.Show();
                Anims.HorizonParticlesMid.Show();
                break;
            case InARowAnims.ComboType.Large:
                Anims.TextBurstParticlesLarge.Show();
                Anims.HorizonParticlesLarge.Show();
                break;
        }
        #endregion
        #region Timer Particles
        switch (Anims.type)
        {
            case InARowAnims.ComboType.Small:
                Anims.TimerParticlesSmall.Show();
                break;
            case InARowAnims.ComboType.Mid:
                Anims.TimerParticlesMid.Show();
                break;
            case InARowAnims.ComboType.Large:
                Anims.TimerParticlesLarge.Show();
                break;
        }
        #endregion
        yield return new WaitForSeconds(0.8f / multiplier);
        #region Ending particles for the combination type

        switch (Anims.type)
        {
            case InARowAnims.ComboType.Small: Anims.HorizonParticlesSmall.Hide();
                break;
            case InARowAnims.ComboType.Mid: Anims.HorizonParticlesMid.Hide();
                break;
            case InARowAnims.ComboType.Large: Anims.HorizonParticlesLarge.Hide();
                break;
        }
        #endregion
        yield return new WaitForSeconds(0.2f / multiplier);
        #region Ending Text Burst particles for correct combination type
        switch (Anims.type)
        {
            case InARowAnims.ComboType.Small: Anims.TextBurstParticlesSmall.Hide();
                break;
            case InARowAnims.ComboType.Mid: Anims.TextBurstParticlesMid.Hide();
                break;
            case InARowAnims.ComboType.Large: Anims.TextBurstParticlesLarge.Hide();
                break;
        }
        #endregion
        yield return new WaitForSeconds(0.133f / multiplier);
        #region Ending Timer Particles
        switch (Anims.type)
        {
            case InARowAnims.ComboType.Small: Anims.TimerParticlesSmall.Hide();
                break;
            case InARowAnims.ComboType.Mid: Anims.TimerParticlesMid.Hide();
                break;
            case InARowAnims.ComboType.Large: Anims.TimerParticlesLarge.Hide();
                break;
        }
        #endregion
    }

    /// <summary>
    /// Init finds the combo banner's parts under 3InARowAnim and pairs each image or text with its
    /// RectTransform so InARowAnim can tween them. SetDefaults returns everything to the hidden
    /// starting pose.
    /// </summary>
    public class InARowAnims
    {
        public enum ComboType
        {
            Small, Mid, Large
        }
        /// <summary>
        /// ManageInARowAnims or HandleCombos sets this, and it keeps its value until changed.
        /// </summary>
        public ComboType type;
        public Color DefaultSolidCol = new Color(1f, 1f, 1f, 1f);
        public Color DefaultHiddenCol = new Color(1f, 1f, 1f, 0f);
        private UIContainer container;
        private UIImage _darkPanel, _nova, _timerFade;
        public UIElement TimerParticlesSmall, TextBurstParticlesSmall, HorizonParticlesSmall,
            TimerParticlesMid, TextBurstParticlesMid, HorizonParticlesMid,
            TimerParticlesLarge, TextBurstParticlesLarge, HorizonParticlesLarge;
        private UITextbox _text;
        public MultiCompImageTrans DarkPanel, Nova;
        public MultiCompTextTrans Text;
        public Image TimerFade;
        /// <summary>
        /// Pairs an Image with its RectTransform so colour and scale tweens can target the same
        /// element.
        /// </summary>
        public struct MultiCompImageTrans
        {
            public Image image;
            public RectTransform transform;
        }
        public struct MultiCompTextTrans
        {
            public UITextbox text;
            public CanvasGroup CG;
            public RectTransform transform;
        }
        /// <summary>
        /// Must run before SetDefaults or InARowAnim, since both read the structs filled here.
        /// </summary>
        public void Init(UIContainer parentContainer)
        {
            container = parentContainer.GetContainer("3InARowAnim");
            _darkPanel = container.GetElement<UIImage>("DarkPanel");
            _nova = container.GetElement<UIImage>("Nova");
            _text = container.GetElement<UITextbox>("Text");
            _timerFade = container.GetElement<UIImage>("TimerFade");
            TimerParticlesSmall = container.GetElement<UIElement>("TimerParticlesSmall"); TextBurstParticlesSmall = container.GetElement<UIElement>("TextBurstParticlesSmall"); HorizonParticlesSmall = container.GetElement<UIElement>("HorizonParticlesSmall");
            TimerParticlesMid = container.GetElement<UIElement>("TimerParticlesMid"); TextBurstParticlesMid = container.GetElement<UIElement>("TextBurstParticlesMid"); HorizonParticlesMid = container.GetElement<UIElement>("HorizonParticlesMid");
            TimerParticlesLarge = container.GetElement<UIElement>("TimerParticlesLarge"); TextBurstParticlesLarge = container.GetElement<UIElement>("TextBurstParticlesLarge"); HorizonParticlesLarge = container.GetElement<UIElement>("HorizonParticlesLarge");

            Text.text = _text;
            Text.CG = _text.GetComponent<CanvasGroup>();
            Text.transform = _text.GetComponent<RectTransform>();
            DarkPanel.transform = _darkPanel.GetComponent<RectTransform>();
            DarkPanel.image = _darkPanel.GetComponent<Image>();
            Nova.transform = _nova.GetComponent<RectTransform>();
            Nova.image = _nova.GetComponent<Image>();
            TimerFade = _timerFade.GetComponent<Image>();
            SetDefaults();
        }

        public void SetDefaults()
        {
            // A DOScale tween with zero duration sets the scale without a visible animation.
            DarkPanel.transform.DOScale(1f, 0f);
            DarkPanel.image.color = new Color(0.09614f, 0.06941f, 0.22641f, 0f);

            Nova.transform.DOScale(1f, 0f);
            Nova.image.color = DefaultHiddenCol;

            TimerFade.color = DefaultHiddenCol;

            TimerParticlesSmall.Hide(); TextBurstParticlesSmall.Hide(); HorizonParticlesSmall.Hide();
            TimerParticlesMid.Hide(); TextBurstParticlesMid.Hide(); HorizonParticlesMid.Hide();
            TimerParticlesLarge.Hide(); TextBurstParticlesLarge.Hide(); HorizonParticlesLarge.Hide();

            // The text starts three times larger and transparent, the pose that TextSequence
            // animates from.
            Text.transform.DOScale(3f, 0f);
            Text.CG.DOFade(0f, 0f);
        }
    }
    #endregion

    /// <summary>
    /// Holds references to one answer button's parts.
    /// </summary>
    private struct AnswerButtonView
    {
        public UIContainer container;
        public UIButton buttonAnswer;
        public UIElement particle;
        public UITextbox textboxArtistName;
        public UITextbox textboxSongName;
    }

    /// <summary>
    /// One numbered bullet: a default image recoloured for the current question, plus one icon for
    /// a right answer and one for a wrong answer.
    /// </summary>
    private struct AnswerNumberSubview
    {
        public UIContainer container;
        public UIImage imageDefault;
        public UIImage imageWrong;
        public UIImage imageRight;
        public UITextbox textboxNumber;
    }

    /// <summary>
    /// A player's panel, which OnInit looks up under Player1 or Player2.
    /// </summary>
    private struct PlayerView
    {
        public UIContainer container;
        public UITextbox textboxName;
        public UIImage imagePortrait;
        public UIContainer onlineContainer;
        public UITextbox textboxScore;
    }

    /// <summary>
    /// The progress gauge. imageProgress follows the current progress, and imageStarProgress jumps
    /// to the threshold of the last star reached.
    /// </summary>
    private struct ProgressBarView
    {
        public UIContainer container;
        public UIImage imageProgress;
        public UIImage imageStarProgress;
        public ProgressStarView[] stars;
    }

    /// <summary>
    /// One star marker. Its container is rotated onto the arc, and its images and particle react
    /// when the star is reached.
    /// </summary>
    private struct ProgressStarView
    {
        public UIContainer container;
        public UIImage imageGlow;
        public UIImage starInner;
        public UIImage starOuter;
        public UIImage imageStar;
        public UIElement Particle;
        public UITextbox textboxScore;
    }

    /// <summary>
    /// The timer parts that UpdateTimer redraws from the remaining fraction and seconds.
    /// </summary>
    private struct TimerView
    {
        public UIContainer container;
        public UIElement particle;
        public UIImage imageTimerTopBack;
        public UIImage imageTimerTopFront;
        public UIImage imagePointer;
        public UITextbox textboxScore;
    }
}
