/*
 * Runs the screens of a quiz with ten questions and three answers each. It shows a loading screen
 * that counts songs, then a gameplay panel with player scores, a clock made of a star progress bar
 * and a countdown, three answer buttons and a row of question numbers, and finally a results
 * panel. OnInit must run first: it looks up every element by name once and stores them in small
 * struct groups. ShowGui fills in player and star data and opens on the loading screen, and
 * HideLoadingTracks swaps to the gameplay panel. The caller feeds each question in through
 * OnTrackUpdated, UpdateGui, StartTimer and OnTrackStartPlay. The view reports taps and timeouts
 * through its events and then gets OnRightAnswerTapped or OnWrongAnswerTapped, with
 * currentAnswerIndex carrying the tapped button between those calls.
 */
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NewGameplayView : GuiBaseView
{
    /// <summary>
    /// These counts fix the sizes of the arrays built in OnInit and the element names looked up,
    /// such as Star1..Star3, Answer1..Answer3 and Question1..Question10, so the layout must contain
    /// exactly that many of each.
    /// </summary>
    private const int NumOfStars = 3;
    private const int NumOfAnswers = 3;
    private const int NumOfQuestions = 10;
    /// <summary>
    /// The bar image is only filled between these two fill amounts, so progress 0 shows a fill of
    /// 0.25 and progress 1 shows a fill of 0.625.
    /// </summary>
    private const float ProgressBarMinFill = 0.25f;
    private const float ProgressBarMaxFill = 0.625f;
    /// <summary>
    /// Z rotations for the star pivots at progress 0 and progress 1; a star's angle is interpolated
    /// linearly between them by its share of the top star value.
    /// </summary>
    private const float MinProgressAngle = 90f;
    private const float MaxProgressAngle = -44.4f;
    /// <summary>
    /// Added to a question number's anchored position to place the current-question marker images
    /// over it.
    /// </summary>
    private const float CurrentQImageXOffset = -1f;
    private const float CurrentQImageYOffset = -2f;
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    private const float QuestionNumberXDiff = 97f;
    private const string LoadingTextFormat = "Loading Songs\n{0} / 10";

    /// <summary>
    /// Carries the fraction of the question time still left when the answer was tapped, plus the
    /// uniqueId of the tapped answer.
    /// </summary>
    public event Action<float, string> EvButtonAnswerPressed;
    public event Action EvButtonPausePressed;
    public event Action EvButtonReplayPressed;
    public event Action EvButtonHomePressed;
    public event Action EvButtonChartsPressed;
    /// <summary>
    /// Raised only when the countdown reaches zero on its own; StopTimer ends the countdown without
    /// raising it.
    /// </summary>
    public event Action EvTimerEnded;

    private LoadingScreenView loadingScreen;
    private UIContainer gameplayContainer;
    private PlayerView player1;
    private PlayerView player2;
    private ProgressBarView progressBar;
    private TimerView timer;
    private AnswerView[] answers;
    private QuestionNumberView questionNumbers;
    private TEMP_ResultsView TEMP_results;
    private UITextbox textboxVersus;
    private UIButton buttonPause;
    private ParticleSystem particleIntro;
    /// <summary>
    /// Set once in OnInit from the two offset constants and reused for every marker move.
    /// </summary>
    private Vector2 currentQuestionOffset;
    private Color currentQuestionColour;

    private GameplayQuizContainerData quizData;
    private GameplayPlayersPanelData playerData;
    /// <summary>
    /// Each of these flags is set when its coroutine starts and cleared when it ends. Clearing one
    /// from outside makes any running instance of that routine exit at its next frame check; the
    /// question routine sets no flag.
    /// </summary>
    private bool scoreAnimRoutineActive;
    private bool progressBarRoutineActive;
    private bool timerAnimRoutineActive;
    private bool questionAnimRoutineActive;
    /// <summary>
    /// Seconds left in the running countdown, written by TimerAnimRoutine and read when an answer
    /// is tapped.
    /// </summary>
    private float currentTimeRemaining;
    /// <summary>
    /// The full length of the current countdown, stored by StartTimer and used as the divisor for
    /// the remaining-time fraction.
    /// </summary>
    private float currentTimeOverall;
    /// <summary>
    /// Last value passed to UpdateProgressBar, in the range 0..1. Star particles use it to tell
    /// when a threshold is crossed.
    /// </summary>
    private float currentProgress;
    /// <summary>
    /// The thresholds of the first two stars as fractions of the third star's value; the third star
    /// is always at 1.
    /// </summary>
    private float star1Progress;
    private float star2Progress;
    /// <summary>
    /// Index of the answer button last tapped, or -1 after OnTrackUpdated. OnRightAnswerTapped and
    /// OnWrongAnswerTapped use it to colour that button.
    /// </summary>
    private int currentAnswerIndex;

    /// <summary>
    /// Finds every element by its hierarchy name and caches it. The view groups are structs held in
    /// fields and arrays, so each member is assigned in place; copying a group into a local first
    /// would leave the field untouched.
    /// </summary>
    public override void OnInit()
    {
        container = base.GetComponent<UIContainer>();
        container.Initialise();

        // The loading screen sits directly under the root container, alongside the gameplay and
        // results subviews, so each can be shown or hidden on its own.
        loadingScreen.container = container.GetContainer("LoadingSubview");
        loadingScreen.textLoading = loadingScreen.container.GetElement<UITextbox>("LoadingText");

        gameplayContainer = container.GetContainer("GameplaySubview");

        UIContainer subview = gameplayContainer.GetContainer("Players");
        player1.container = subview.GetContainer("Player1");
        player1.imagePortrait = player1.container.GetElement<UIImage>("Portrait");
        player1.imageOnline = player1.container.GetElement<UIImage>("Online");
        player1.imageOnlineTick = player1.container.GetElement<UIImage>("OnlineTick");
        player1.textName = player1.container.GetElement<UITextbox>("Name");
        player1.textScore = player1.container.GetElement<UITextbox>("Score");
        textboxVersus = subview.GetElement<UITextbox>("Versus");
        player2.container = subview.GetContainer("Player2");
        player2.imagePortrait = player2.container.GetElement<UIImage>("Portrait");
        player2.imageOnline = player2.container.GetElement<UIImage>("Online");
        player2.imageOnlineTick = player2.container.GetElement<UIImage>("OnlineTick");
        player2.textName = player2.container.GetElement<UITextbox>("Name");
        player2.textScore = player2.container.GetElement<UITextbox>("Score");

        UIContainer clockView = gameplayContainer.GetContainer("Clock");
        progressBar.container = clockView.GetContainer("ProgressBar");
        progressBar.imageBar = progressBar.container.GetElement<UIImage>("Bar");
        progressBar.stars = new ProgressStarView[NumOfStars];
        for (int i = 0; i < NumOfStars; i++)
        {
            // Containers are named from one, so index 0 looks up Star1.
            progressBar.stars[i].container = progressBar.container.GetContainer(string.Format("Star{0}",i+1));
            UIContainer starView = progressBar.stars[i].container;
            progressBar.stars[i].starPivot = starView.GetComponent<RectTransform>();
            progressBar.stars[i].imageGlow = starView.GetElement<UIImage>("Glow");
            progressBar.stars[i].imageStarOff = starView.GetElement<UIImage>("StarOff");
            progressBar.stars[i].imageStarOn = starView.GetElement<UIImage>("StarOn");
            progressBar.stars[i].textScore = starView.GetElement<UITextbox>("Score");
            progressBar.stars[i].particleProgressStar = starView.GetComponentInChildren<ParticleSystem>();
        }

        timer.container = clockView.GetContainer("Timer");
        timer.imageTimer = timer.container.GetElement<UIImage>("Timer");
        timer.textSeconds = timer.container.GetElement<UITextbox>("TimerSeconds");

        UIContainer answersView = gameplayContainer.GetContainer("Answers");
        answers = new AnswerView[NumOfAnswers];
        for (int i = 0; i < NumOfAnswers; i++)
        {
            answers[i].container = answersView.GetContainer(string.Format("Answer{0}",i+1));
            UIContainer answerView = answers[i].container;
            answers[i].buttonAnswer = answerView.GetElement<UIButton>("Button");
            answers[i].textArtistName = answerView.GetElement<UITextbox>("ArtistName");
            answers[i].textSongName = answerView.GetElement<UITextbox>("SongName");
        }
        // Each button gets a lambda with a literal index, so a tap reports which of the three
        // answers it was.
        answers[0].buttonAnswer.AddListener(() => { OnAnswerButtonTapped(0); });
        answers[1].buttonAnswer.AddListener(() => { OnAnswerButtonTapped(1); });
        answers[2].buttonAnswer.AddListener(() => { OnAnswerButtonTapped(2); });

        questionNumbers.container = gameplayContainer.GetContainer("QuestionNumbers");
        questionNumbers.imageCurrQuestionBG = questionNumbers.container.GetElement<UIImage>("CurrentQuestionBackground");
        questionNumbers.rectCurrQuestionBG = questionNumbers.imageCurrQuestionBG.GetComponent<RectTransform>();
        questionNumbers.imageCurrQuestionFG = questionNumbers.container.GetElement<UIImage>("CurrentQuestionForeground");
        questionNumbers.rectCurrQuestionFG = questionNumbers.imageCurrQuestionFG.GetComponent<RectTransform>();
        questionNumbers.textNumbers = new UITextbox[NumOfQuestions];
        questionNumbers.rectNumbers = new RectTransform[NumOfQuestions];
        for (int i = 0; i < NumOfQuestions; i++)
        {
            string q = string.Format("Question{0}", i+1);
            questionNumbers.textNumbers[i] = questionNumbers.container.GetElement<UITextbox>(q);
            questionNumbers.rectNumbers[i] = questionNumbers.textNumbers[i].GetComponent<RectTransform>();
        }

        buttonPause = gameplayContainer.GetElement<UIButton>("PauseButton");

        TEMP_results.container = container.GetContainer("ResultsSubview");
        UIContainer resultsView = TEMP_results.container;
        TEMP_results.textStars = resultsView.GetElement<UITextbox>("Stars");
        TEMP_results.textP1Score = resultsView.GetElement<UITextbox>("Player1Score");
        TEMP_results.textComboScore = resultsView.GetElement<UITextbox>("ComboScore");
        TEMP_results.textP2Score = resultsView.GetElement<UITextbox>("Player2Score");
        TEMP_results.textSongs = new UITextbox[NumOfQuestions];
        for (int i = 0; i < NumOfQuestions; i++)
        {
            TEMP_results.textSongs[i] = resultsView.GetElement<UITextbox>(string.Format("Song{0}",i+1));
        }
        TEMP_results.buttonReplay = resultsView.GetElement<UIButton>("ReplayButton");
        TEMP_results.buttonHome = resultsView.GetElement<UIButton>("HomeButton");
        TEMP_results.buttonCharts = resultsView.GetElement<UIButton>("Leaderboards");

        TEMP_results.buttonReplay.AddListener(OnReplayButtonTapped);
        TEMP_results.buttonHome.AddListener(OnHomeButtonTapped);
        TEMP_results.buttonCharts.AddListener(OnChartsButtonTapped);

        // The marker colour's RGB channels are given out of 255, with blue at full.
        currentQuestionOffset = new Vector2(CurrentQImageXOffset, CurrentQImageYOffset);
        currentQuestionColour = new Color(162f / 255f, 150f / 255f, 1f);
    }

    /// <summary>
    /// The param dictionary must contain playerData; a null or missing entry makes the indexer
    /// below throw. The gameplay and results panels are hidden and only the loading screen is
    /// shown, counting from 0.
    /// </summary>
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        UpdateProgressBar(0f);

        // Portraits are set at once to the default picture when no picture key is given. Otherwise
        // they are set later in the SetPlayer1Icon or SetPlayer2Icon callback.
        playerData = param["playerData"] as GameplayPlayersPanelData;
        player1.textName.SetText(GUISystem.CropPlayerName(playerData.playerOneName, NumOfQuestions));
        player1.textScore.SetText(playerData.playerOneDiscs.ToString());
        if (!string.IsNullOrEmpty(playerData.playerOneProfilePicture))
            MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData.playerOneProfilePicture, playerData.playerOneFB, SetPlayer1Icon);
        else
            player1.imagePortrait.SetImage(GUILinks.Instance.DefaultProfilePicture);

        // In single-player mode the second player's block and the versus label are hidden, and
        // their fields are not filled.
        if (!playerData.isSingle)
        {
            player2.textName.SetText(GUISystem.CropPlayerName(playerData.playerTwoName, NumOfQuestions));
            player2.textScore.SetText(playerData.playerTwoDiscs.ToString("N0"));
            if (!string.IsNullOrEmpty(playerData.playerTwoProfilePicture))
                MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData.playerTwoProfilePicture, playerData.playerTwoFB, SetPlayer2Icon);
            else
                player2.imagePortrait.SetImage(GUILinks.Instance.DefaultProfilePicture);
            player2.container.Show();
            textboxVersus.Show();
        }
        else
        {
            player2.container.Hide();
            textboxVersus.Hide();
        }

        // Star labels and positions come from the level currently held by GameplayModule.
        var levelData = GameplayModule.Instance.CurrentMusicBundleLevel;

        progressBar.stars[0].textScore.SetText(levelData.starValue1.ToString());
        progressBar.stars[1].textScore.SetText(levelData.starValue2.ToString());
        progressBar.stars[2].textScore.SetText(levelData.starValue3.ToString());

        // For example, star values 100, 200 and 300 give thresholds of about 0.333 and 0.667,
        // while the third star always sits at progress 1.
        star1Progress = levelData.starValue1 / (float)levelData.starValue3;
        star2Progress = levelData.starValue2 / (float)levelData.starValue3;

        // The difference is -44.4 - 90 = -134.4. With a threshold of 0.333 the first star's angle
        // is 90 + 0.333 * -134.4, about 45.2 degrees.
        const float diff = MaxProgressAngle - MinProgressAngle;
        float angle1 = MinProgressAngle + (star1Progress * diff);
        Quaternion rotation1 = Quaternion.Euler(0f, 0f, angle1);
        // The pivot turns by the angle to move the star along the arc, and each child image and
        // particle turns back by the same amount, so the star itself stays upright.
        Quaternion antirotation1 = Quaternion.Euler(0f, 0f, -angle1);
        progressBar.stars[0].starPivot.localRotation = rotation1;
        progressBar.stars[0].imageGlow.transform.localRotation = antirotation1;
        progressBar.stars[0].imageStarOff.transform.localRotation = antirotation1;
        progressBar.stars[0].imageStarOn.transform.localRotation = antirotation1;
        progressBar.stars[0].particleProgressStar.transform.localRotation = antirotation1;
        float angle2 = MinProgressAngle + (star2Progress * diff);
        Quaternion rotation2 = Quaternion.Euler(0f, 0f, angle2);
        Quaternion antirotation2 = Quaternion.Euler(0f, 0f, -angle2);
        progressBar.stars[1].starPivot.localRotation = rotation2;
        progressBar.stars[1].imageGlow.transform.localRotation = antirotation2;
        progressBar.stars[1].imageStarOff.transform.localRotation = antirotation2;
        progressBar.stars[1].imageStarOn.transform.localRotation = antirotation2;
        progressBar.stars[1].particleProgressStar.transform.localRotation = antirotation2;
        // The third star's threshold is 1, so its angle is MaxProgressAngle directly.
        float angle3 = MaxProgressAngle;
        Quaternion rotation3 = Quaternion.Euler(0f, 0f, angle3);
        Quaternion antirotation3 = Quaternion.Euler(0f, 0f, -angle3);
        progressBar.stars[2].starPivot.localRotation = rotation3;
        progressBar.stars[2].imageGlow.transform.localRotation = antirotation3;
        progressBar.stars[2].imageStarOff.transform.localRotation = antirotation3;
        progressBar.stars[2].imageStarOn.transform.localRotation = antirotation3;
        progressBar.stars[2].particleProgressStar.transform.localRotation = antirotation3;

        gameplayContainer.Hide();
        TEMP_results.container.Hide();

        ShowAnimated(transform);

        // The loading text starts at 0 until UpdateLoadingTracks reports progress.
        loadingScreen.container.Show();
        loadingScreen.textLoading.SetText(string.Format(LoadingTextFormat, 0));
    }

    public override void HideGui()
    {
        HideAnimated(transform);
    }

    /// <summary>
    /// Either key may be present on its own. New quiz data relabels the three answers and ends any
    /// running countdown; new player data refreshes both score labels.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("quizData"))
        {
            quizData = param["quizData"] as GameplayQuizContainerData;
            for (int i = 0; i < NumOfAnswers; i++)
            {
                answers[i].textArtistName.SetText(quizData.answers[i].author);
                // When an answer's uniqueId matches debugRightTrackId, its song name is shown with
                // a '+' prefix.
                string songName = quizData.answers[i].uniqueId == quizData.debugRightTrackId ?
                    '+'+quizData.answers[i].name : quizData.answers[i].name;
                answers[i].textSongName.SetText(songName);
            }
            // The countdown stops here without raising EvTimerEnded, so the caller must call
            // StartTimer again for the new question.
            StopTimer();
        }
        // Both score labels are rewritten without animation, even in single-player mode where the
        // second player's block is hidden.
        if (param != null && param.ContainsKey("playerData"))
        {
            playerData = param["playerData"] as GameplayPlayersPanelData;
            player1.textScore.SetText(playerData.playerOneDiscs.ToString());
            player2.textScore.SetText(playerData.playerTwoDiscs.ToString());
        }
    }

    private void SetPlayer1Icon(string key, Texture2D texture) { SetPlayerIcon(player1, texture); }

    private void SetPlayer2Icon(string key, Texture2D texture) { SetPlayerIcon(player2, texture); }

    /// <summary>
    /// PlayerView is passed by value, but its members are references to scene objects, so setting
    /// the image on the copy changes the shown portrait. A null texture is logged and the portrait
    /// is left as it was.
    /// </summary>
    private void SetPlayerIcon(PlayerView player, Texture2D texture)
    {
        if (null == texture)
        {
            Debug.LogError("NewGameplayView.SetPlayerIcon - Texture is null");
            return;
        }
        player.imagePortrait.SetImage(texture);
    }

    /// <summary>
    /// Fills the format's placeholder, so 4 gives a second line reading 4 / 10.
    /// </summary>
    public void UpdateLoadingTracks(int loaded)
    {
        loadingScreen.textLoading.SetText(String.Format(LoadingTextFormat, loaded));
    }

    /// <summary>
    /// Ends the loading phase by showing the gameplay panel in place of the loading screen.
    /// </summary>
    public void HideLoadingTracks()
    {
        loadingScreen.container.Hide();
        gameplayContainer.Show();
    }

    /// <summary>
    /// Makes all three answer buttons visible again and resets the green or red result colours back
    /// to white.
    /// </summary>
    public void OnTrackStartPlay()
    {
        for (int i = 0; i < NumOfAnswers; i++)
        {
            answers[i].buttonAnswer.Show();
            answers[i].buttonAnswer.ImageColor = Color.white;
        }
    }

    /// <summary>
    /// Clears the tapped answer before the next question, then starts the marker move to nextIndex,
    /// which must be within 0..9.
    /// </summary>
    public void OnTrackUpdated(int nextIndex)
    {
        currentAnswerIndex = -1;
        StartCoroutine(QuestionAnimRoutine(nextIndex));
    }

    /// <summary>
    /// Stopping the timer first freezes currentTimeRemaining. For example, 6 seconds left of 10
    /// sends 0.6 with the tapped answer's id.
    /// </summary>
    private void OnAnswerButtonTapped(int index)
    {
        currentAnswerIndex = index;
        StopTimer();
        // Raised only when a listener is subscribed; with none, the tap only stops the timer.
        if (null != EvButtonAnswerPressed)
            EvButtonAnswerPressed(currentTimeRemaining / currentTimeOverall, quizData.answers[index].uniqueId);
    }

    /// <summary>
    /// Expects currentAnswerIndex to be set by a tap this question; at -1 the array index would
    /// throw. Only player one's score is animated, and the progress bar animates from its current
    /// value to the given progress.
    /// </summary>
    public void OnRightAnswerTapped(int pointsEarned, int totalPoints, float progress, ComboController comboController)
    {
        PlayScoreAnim(player1, totalPoints);
        answers[currentAnswerIndex].buttonAnswer.ImageColor = Color.green;
        PlayProgressBarAnim(progress);
    }

    /// <summary>
    /// The correct answer is marked green wherever it is. When isAnswered is true, the tapped
    /// button is then set red; this runs after the green step, so it would override it if both were
    /// the same button.
    /// </summary>
    public void OnWrongAnswerTapped(string rightAnswerId, bool isAnswered)
    {
        for (int i = 0; i < NumOfAnswers; i++)
        {
            if (quizData.answers[i].uniqueId == rightAnswerId)
            {
                answers[i].buttonAnswer.ImageColor = Color.green;
                break;
            }
        }
        if (isAnswered)
            answers[currentAnswerIndex].buttonAnswer.ImageColor = Color.red;
    }

    /// <summary>
    /// Fills the results panel and replaces the gameplay panel with it. The song loop reads ten
    /// entries from both the game's quizzes and player one's track data, so both must hold at least
    /// NumOfQuestions items.
    /// </summary>
    public void ShowGameOver(GameplayResultsContainerData resultsData)
    {
        GUISystem.Instance.ShowView("Top");

        TEMP_results.textStars.SetText(String.Format("Stars: {0}", resultsData.TotalStars));
        TEMP_results.textP1Score.SetText(String.Format("Player 1 Score: {0}", resultsData.TotalDiscs));
        TEMP_results.textComboScore.SetText(String.Format("Combo Score: {0}", resultsData.ComboDiscs));
        TEMP_results.textP2Score.SetText(String.Format("Player 2 Score: {0}", playerData.playerTwoDiscs));

        PlayerGame game = GameplayModule.Instance.CurrentGame;
        // Each line reads name - author - answer time - Y or N; an answer time of 4.56 shows as
        // 4.6s.
        for (int i = 0; i < NumOfQuestions; i++)
        {
            string val = string.Empty;
            val += game.Quizes[i].RightAnswer.name + " - " + game.Quizes[i].RightAnswer.author + " - ";
            val += game.playerOne.trackData[i].answerTime.ToString("#0.0") + "s - ";
            // Y only when the track was played and earned more than zero discs.
            val += game.playerOne.trackData[i].isPlayed && game.playerOne.trackData[i].discsEarned > 0 ? "Y" : "N";
            TEMP_results.textSongs[i].SetText(val);
        }

        gameplayContainer.Hide();
        TEMP_results.container.Show();
    }

    private void OnReplayButtonTapped()
    {
        if (null != EvButtonReplayPressed)
            EvButtonReplayPressed();
    }

    private void OnHomeButtonTapped()
    {
        if (null != EvButtonHomePressed)
            EvButtonHomePressed();
    }

    private void OnChartsButtonTapped()
    {
        if (null != EvButtonChartsPressed)
            EvButtonChartsPressed();
    }

    /// <summary>
    /// Counts the score label up or down from the number it is showing now to newScore over about
    /// one second.
    /// </summary>
    private IEnumerator ScoreAnimRoutine(PlayerView player, int newScore)
    {
        scoreAnimRoutineActive = true;

        // The starting value is parsed from the label text, so the label must hold a plain integer
        // when this runs.
        int currentScore = int.Parse(player.textScore.Text);

        // The ease curve's time axis runs 0..1 with values from the old score to the new one; it
        // is sampled by elapsed seconds at speed 1.
        AnimationCurve curve = AnimationCurve.EaseInOut(0f, currentScore, 1f, newScore);

        yield return new WaitForEndOfFrame();

        float timer = 0f;
        const float speed = 1f;
        while (timer < 1f)
        {
            // Stops at once when the shared flag is cleared, leaving whatever value was last
            // written on the label.
            if (!scoreAnimRoutineActive)
                yield break;

            timer += Time.deltaTime * speed;
            // The cast cuts off the fraction, and because timer can pass 1 the last sample is the
            // curve's end value, newScore.
            int score = (int)curve.Evaluate(timer);
            player.textScore.SetText(score.ToString());
            yield return new WaitForEndOfFrame();
        }

        scoreAnimRoutineActive = false;
    }

    private void PlayScoreAnim(PlayerView player, int newScore)
    {
        StartCoroutine(ScoreAnimRoutine(player, newScore));
    }

    /// <summary>
    /// Eases the bar from startPos to endPos over about one second, updating fill and stars each
    /// frame.
    /// </summary>
    private IEnumerator ProgressBarAnimRoutine(float startPos, float endPos)
    {
        progressBarRoutineActive = true;

        // Jumping to startPos first sets currentProgress, so threshold crossings are measured from
        // the animation's start.
        UpdateProgressBar(startPos);

        AnimationCurve curve = AnimationCurve.EaseInOut(0f, startPos, 1f, endPos);

        yield return new WaitForEndOfFrame();

        float timer = 0f;
        const float speed = 1f;
        while (timer < 1f)
        {
            if (!progressBarRoutineActive)
                yield break;

            timer += Time.deltaTime * speed;
            UpdateProgressBar(curve.Evaluate(timer));
            yield return new WaitForEndOfFrame();
        }

        // Writes the exact end value after the loop, so frame timing never leaves the bar short of
        // endPos; a cancelled run skips this.
        UpdateProgressBar(endPos);
        progressBarRoutineActive = false;
    }

    /// <summary>
    /// Maps progress 0..1 onto the bar's fill range and turns each star's lit image on while
    /// progress is at or past its threshold.
    /// </summary>
    private void UpdateProgressBar(float progress)
    {
        float prevProgress = currentProgress;
        currentProgress = progress;
        float diff = ProgressBarMaxFill - ProgressBarMinFill;
        // For example, progress 0.5 gives 0.25 + 0.5 * 0.375 = 0.4375.
        float value = ProgressBarMinFill + (progress)* diff;
        progressBar.imageBar.FillAmount = (value);

        progressBar.stars[0].imageStarOn.gameObject.SetActive(progress >= star1Progress);
        progressBar.stars[1].imageStarOn.gameObject.SetActive(progress >= star2Progress);
        progressBar.stars[2].imageStarOn.gameObject.SetActive(progress >= 1f);
        // The particles play only on an upward crossing, from below a threshold to at or above it,
        // so repeated updates above the threshold, or moving down, do not replay them.
        if (prevProgress < star1Progress && currentProgress >= star1Progress )
        {
            progressBar.stars[0].particleProgressStar.Play();
        }
        if (prevProgress < star2Progress && currentProgress >= star2Progress)
        {
            progressBar.stars[1].particleProgressStar.Play();
        }
        if (prevProgress < 1f && currentProgress >= 1f)
        {
            progressBar.stars[2].particleProgressStar.Play();
        }
    }

    /// <summary>
    /// Starts from the bar's current value, so successive right answers continue from where the
    /// last animation reached.
    /// </summary>
    private void PlayProgressBarAnim(float newProgress)
    {
        StartCoroutine(ProgressBarAnimRoutine(currentProgress, newProgress));
    }

    /// <summary>
    /// Counts down from startTimer seconds in real frame time, updating the dial and the seconds
    /// label every frame.
    /// </summary>
    private IEnumerator TimerAnimRoutine(float startTimer)
    {
        timerAnimRoutineActive = true;

        currentTimeRemaining = startTimer;
        UpdateTimer(currentTimeRemaining, startTimer);

        yield return new WaitForEndOfFrame();

        while (currentTimeRemaining > 0f)
        {
            if (!timerAnimRoutineActive)
                yield break;

            // The clamp keeps the value from dropping below 0, so the loop ends exactly at zero.
            currentTimeRemaining = Mathf.Clamp(currentTimeRemaining - Time.deltaTime, 0f, startTimer);
            UpdateTimer(currentTimeRemaining, startTimer);

            yield return new WaitForEndOfFrame();
        }

        // Reached only when time ran out rather than when the flag was cleared.
        UpdateTimer(0f, startTimer);
        EvTimerEnded();

        timerAnimRoutineActive = false;
    }

    /// <summary>
    /// totalTime must be non-zero for the fill fraction. The label rounds up, so 2.3 seconds left
    /// shows 3, and it reads 0 only at exactly zero.
    /// </summary>
    private void UpdateTimer(float timeRemaining, float totalTime)
    {
        timer.imageTimer.FillAmount = timeRemaining / totalTime;
        timer.textSeconds.SetText(Mathf.CeilToInt(timeRemaining).ToString());
    }

    /// <summary>
    /// Stores the full length for the answer fraction, then starts the countdown coroutine.
    /// </summary>
    public void StartTimer(float trackTime)
    {
        currentTimeOverall = trackTime;
        StartCoroutine(TimerAnimRoutine(trackTime));
    }

    /// <summary>
    /// Only clears the flag; the running countdown exits on its next frame check, and no timeout
    /// event fires.
    /// </summary>
    private void StopTimer()
    {
        timerAnimRoutineActive = false;
    }

    /// <summary>
    /// First fades out the marker and colour on the previous question, if there is one, and then
    /// fades them in on nextQuestionIndex.
    /// </summary>
    private IEnumerator QuestionAnimRoutine(int nextQuestionIndex)
    {
        Color alphaZero = Color.white;
        alphaZero.a = 0f;

        // For the first question, 0, this is -1, so the fade-out step is skipped.
        int prevQuestionIndex = nextQuestionIndex - 1;

        //move previous question marker into place
        if (prevQuestionIndex >= 0)
        {
            // The marker is moved back onto the previous number, shown at full strength, and faded
            // out from there.
            Vector2 rectPos = questionNumbers.rectNumbers[prevQuestionIndex].anchoredPosition + currentQuestionOffset;
            questionNumbers.rectCurrQuestionBG.anchoredPosition = rectPos;
            questionNumbers.rectCurrQuestionFG.anchoredPosition = rectPos;
            
            Color alphaColour1 = currentQuestionColour;
            Color alphaColour2 = Color.white;
            questionNumbers.imageCurrQuestionBG.Color = alphaColour1;
            questionNumbers.imageCurrQuestionFG.Color = alphaColour2;
            questionNumbers.textNumbers[prevQuestionIndex].Color = currentQuestionColour;

            yield return new WaitForEndOfFrame();

            float timer = 0f;
            // At speed 4 the fade-out lasts about a quarter of a second; the number's colour eases
            // from the marker colour back to white.
            const float speed = 4f;
            while (timer < 1f)
            {
                timer += Time.deltaTime * speed;
                alphaColour1.a = 1f - timer;
                alphaColour2.a = 1f - timer;
                questionNumbers.imageCurrQuestionBG.Color = alphaColour1;
                questionNumbers.imageCurrQuestionFG.Color = alphaColour2;
                questionNumbers.textNumbers[prevQuestionIndex].Color = Color.Lerp(currentQuestionColour, Color.white, timer);
                yield return new WaitForEndOfFrame();
            }
            questionNumbers.textNumbers[prevQuestionIndex].Color = Color.white;
        }
        // Both marker images are left fully transparent before they move, so no jump is visible.
        questionNumbers.imageCurrQuestionBG.Color = alphaZero;
        questionNumbers.imageCurrQuestionFG.Color = alphaZero;


        //Move current question marker
        {
            // The marker fades in over about one second at speed 1, while the new number's text
            // eases from white to the marker colour.
            Vector2 rectPos = questionNumbers.rectNumbers[nextQuestionIndex].anchoredPosition + currentQuestionOffset;
            questionNumbers.rectCurrQuestionBG.anchoredPosition = rectPos;
            questionNumbers.rectCurrQuestionFG.anchoredPosition = rectPos;


            Color alphaColour1 = currentQuestionColour;
            Color alphaColour2 = Color.white;

            yield return new WaitForEndOfFrame();

            float timer = 0f;
            const float speed = 1f;
            while (timer < 1f)
            {
                timer += Time.deltaTime * speed;
                alphaColour1.a = timer;
                alphaColour2.a = timer;
                questionNumbers.imageCurrQuestionBG.Color = alphaColour1;
                questionNumbers.imageCurrQuestionFG.Color = alphaColour2;
                questionNumbers.textNumbers[nextQuestionIndex].Color = Color.Lerp(Color.white, currentQuestionColour, timer);
                yield return new WaitForEndOfFrame();
            }
        }
        // Sets the final colours exactly, since the last frame's timer can pass 1.
        questionNumbers.imageCurrQuestionBG.Color = currentQuestionColour;
        questionNumbers.imageCurrQuestionFG.Color = Color.white;
        questionNumbers.textNumbers[nextQuestionIndex].Color = currentQuestionColour;
    }

    /// <summary>
    /// The struct groups below only hold references found in OnInit and have no behaviour of their
    /// own.
    /// </summary>
    struct AnswerView
    {
        public UIContainer container;
        public UIButton buttonAnswer;
        public UITextbox textArtistName;
        public UITextbox textSongName;
    }

    struct LoadingScreenView
    {
        public UIContainer container;
        public UITextbox textLoading;
    }

    /// <summary>
    /// Used for both players; the second player's block is hidden in single-player mode.
    /// </summary>
    struct PlayerView
    {
        public UIContainer container;
        public UIImage imagePortrait;
        public UIImage imageOnline;
        public UIImage imageOnlineTick;
        public UITextbox textName;
        public UITextbox textScore;
    }

    struct ProgressBarView
    {
        public UIContainer container;
        public UIImage imageBar;
        public ProgressStarView[] stars;
    }

    /// <summary>
    /// starPivot is the star's own container transform, rotated to place the star on the arc while
    /// its children are rotated back.
    /// </summary>
    struct ProgressStarView
    {
        public UIContainer container;
        public RectTransform starPivot;
        public UIImage imageGlow;
        public UIImage imageStarOff;
        public UIImage imageStarOn;
        public UITextbox textScore;
        public ParticleSystem particleProgressStar;
    }

    /// <summary>
    /// textNumbers and rectNumbers run in parallel, both indexed 0..9 by question. The two marker
    /// images move and fade together.
    /// </summary>
    struct QuestionNumberView
    {
        public UIContainer container;
        public UIImage imageCurrQuestionBG;
        public UIImage imageCurrQuestionFG;
        public UITextbox[] textNumbers;
        public RectTransform rectCurrQuestionBG;
        public RectTransform rectCurrQuestionFG;
        public RectTransform[] rectNumbers;
    }

    struct TEMP_ResultsView
    {
        public UIContainer container;
        public UITextbox textStars;
        public UITextbox textP1Score;
        public UITextbox textComboScore;
        public UITextbox textP2Score;
        public UITextbox[] textSongs;
        public UIButton buttonReplay;
        public UIButton buttonHome;
        public UIButton buttonCharts;
    }

    struct TimerView
    {
        public UIContainer container;
        public UIImage imageTimer;
        public UITextbox textSeconds;
    }
}
