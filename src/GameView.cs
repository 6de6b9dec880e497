/*
 * Drives the in-game quiz screen: OnInit resolves every widget by child name once, ShowGui resets
 * a round for the players, the level's star thresholds and the theme, and UpdateGui fills the
 * three answer buttons for each track. A countdown in Update runs between StartTimer and
 * StopTimer; a tap or a timeout disables the buttons and raises an event. Results then arrive
 * through OnRightAnswerTapped or OnWrongAnswerTapped, which tint the tapped button, mark the
 * question bullet and animate the score, progress stars and combo banners. There are three bullet
 * sets (normal, tutorial, themed), and every bullet method picks one from ThemeEnabled and the
 * tutorial step, so ThemeEnabled and solo must be set before the colour and bullet methods run.
 * Combo banners in the nested InARowAnims are DOTween sequences whose particle timing is driven by
 * coroutines.
 */
using System;
using System.Collections;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Cache;
using MELLENIA.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameView : GuiBaseView {
	#region STRUCTS

	/// <summary>
	/// Widgets of one answer button. As with the other view structs, the fields hold references, so
	/// a copy of the struct still points at the same scene widgets.
	/// </summary>
	private struct AnswerButtonView {
		public UIContainer		container;
		public UIButton			buttonAnswer;
		public UITextbox		textboxArtistName;
		public UITextbox		textboxSongName;
		public UIElement		particle;
	}

	/// <summary>
	/// One question bullet: a default dot plus right and wrong icons that InitiateBulletColours
	/// toggles. Because this is a value type, OnInit copies each array element, fills it and writes
	/// it back; filling the copy alone would leave the array element empty.
	/// </summary>
	private struct AnswerNumberSubview {
		public UIContainer		container;
		public UIImage			imageDefault;
		public UIImage			imageWrong;
		public UIImage			imageRight;
		public UITextbox		textboxNumber;
	}

	public struct Pausemenu{
		public UIContainer		container;
		public UIButton			playbutton;
		public UIButton			ExitButton;
	}

	private struct PlayerView {
		public UIContainer		container;
		public UITextbox		textboxName;
		public UIImage			imagePortrait;
		public UIContainer		onlineContainer;
		public UITextbox		textboxScore;
	}

	/// <summary>
	/// Radial progress bar: imageProgress follows the animated score and imageStarProgress is
	/// filled up to the last star threshold reached.
	/// </summary>
	private struct ProgressBarView {
		public UIContainer		container;
		public UIImage			imageProgress;
		public UIImage			imageStarProgress;
		public ProgressStarView[] stars;
	}

	private struct ProgressStarView {
		public UIContainer		container;
		public UIImage			imageGlow;
		public UIImage			starInner;
		public UIImage			starOuter;
		public UIImage			imageStar;
		public UIElement		Particle;
		public UITextbox		textboxScore;
	}

	/// <summary>
	/// Countdown dial whose two fills and pointer angle are all driven by the fraction of time left
	/// in UpdateTimer.
	/// </summary>
	private struct TimerView {
		public UIContainer		container;
		public UIElement		particle;
		public UIImage			imageTimerTopBack;
		public UIImage			imageTimerTopFront;
		public UIImage			imagePointer;
		public UITextbox		textboxScore;
	}

	#endregion STRUCTS


	public event System.Action		EvResumeGame;
	public event System.Action		EvPauseGame;
	/// <summary>
	/// The float is the fraction of track time left when the answer was tapped (0 to 1); the string
	/// is the chosen answer's uniqueId.
	/// </summary>
	public event System.Action<float, string>	EvButtonAnswerPressed;
	public event System.Action		EvButtonPlayPressed;
	public event System.Action		EvButtonReplayPressed;
	public event System.Action      EvButtonHomePressed;
	public event System.Action      EvButtonChartsPressed;
	/// <summary>
	/// Raised once by Update when the countdown reaches zero, after the answer buttons are
	/// disabled.
	/// </summary>
	public event System.Action		EvTimerEnded;

	public Color					DefaultBulletColor;
	public Color					IndexBulletColor;

	private PlayerView				player1;
	private PlayerView				player2;
	/// <summary>
	/// Three bullets for tutorial rounds, against ten for normal play and ten for the themed
	/// layout.
	/// </summary>
	private AnswerNumberSubview[]	tutorialNumbers;
	private AnswerNumberSubview[]	answerNumbers;
	private ProgressBarView			progressBar;
	private TimerView				timer;
	private AnswerButtonView[]		answers;
	private UITextbox				textboxQuestionNumber;
	private Pausemenu               PauseMenu;
	private UIButton                buttonPause;

	/// <summary>
	/// Answers for the current track, replaced by UpdateGui; OnAnswerButtonTapped reads the tapped
	/// answer's id from it.
	/// </summary>
	private GameplayQuizContainerData quizData = null;
	private GameplayPlayersPanelData  playerData = null;

	/// <summary>
	/// Seconds left and the full track length; their ratio drives the timer dial and the value
	/// reported with an answer.
	/// </summary>
	public float				currentTimeRemaining;
	public float				currentTimeOverall;
	private int					player1Score = 0;
	private int					player2Score = 0;

	/// <summary>
	/// True for a one-player game; hides player two and skips its score and theme colours.
	/// </summary>
	private bool				solo;
	/// <summary>
	/// Index of the tapped answer button (0 to 2); set to -1 when a new track starts, so it is
	/// valid only after a tap.
	/// </summary>
	private int					currentAnswerIndex;
	/// <summary>
	/// One-based number of the current question, used to pick the bullet to highlight and then to
	/// mark right or wrong.
	/// </summary>
	private int					CurrentQuestionNumber;
	private bool				timerRunning;

	/// <summary>
	/// Star 1 and star 2 scores as fractions of the star 3 score, computed in ShowGui.
	/// </summary>
	private float				star1Progress;
	private float				star2Progress;
	/// <summary>
	/// Last value drawn on the progress bar, so the next animation starts where the previous one
	/// stopped.
	/// </summary>
	private float				currentProgress;

	private const float			MinProgBarFill = 0.0f;
	private const float			MaxProgBarFill = 1.0f;

	/// <summary>
	/// The timer's back image fills from 0.25 (no time) to 0.75 (full time); MaxTopBackFill also
	/// scales the star thresholds in UpdateProgressBar.
	/// </summary>
	private const float			MinTopBackFill = 0.25f;
	private const float			MaxTopBackFill = 0.75f;

	private const float			MinTopFrontFill = 0.0f;
	private const float			MaxTopFrontFill = 1.0f;

	/// <summary>
	/// The timer pointer swings from 90 degrees with no time left to -90 with full time.
	/// </summary>
	private const float			MinPointerAngle = 90.0f;
	private const float			MaxPointerAngle = -90.0f;

	private const float			ProgressBarMinFill = 0.0f;
	private const float			ProgressBarMaxFill = 1.0f;

	/// <summary>
	/// Arc of the star markers: a fraction of 0 sits at 90 degrees and a fraction of 1 (star 3) at
	/// -40 degrees.
	/// </summary>
	private const float			MinProgressAngle = 90.0f;
	private const float			MaxProgressAngle = -40.0f;

	public Color				TopColBase;
	public Color				BotColBase;
	public Color				CorrTopCol;
	public Color				CorrBotCol;
	public Color				WrongTopCol;
	public Color				WrongBotCol;

	public Color				BaseAnswerColor;
	public Color				CorrectAnswerColor;
	public Color				WrongAnswerColor;
	private Color				White = new Color(1.0f, 1.0f, 1.0f);

	public Color				StarOnColor;
	public Color				StarOffColor;

	public Color				StarOnInnerColor;
	public Color				StarOffInnerColor;

	public Color				StarOnOuterColor;
	public Color				StarOffOuterColor;

	private UIContainer			BulletContainer;

	private UIContainer			AnimationsContainer;
	private UIContainer			RadialParticle;
	private UIContainer			TutorialBulletCont;

	/// <summary>
	/// Combo banner widgets; its type field persists between combos, so a row length that does not
	/// set a type reuses the previous one.
	/// </summary>
	private InARowAnims			Anims;

	private AudioSource			audioSource;
	public AudioClip			Correct;
	public AudioClip			Wrong;

	/// <summary>
	/// Set true by a tap and false when the next track is announced.
	/// </summary>
	public bool					Answered = false;
	private bool 				paused = false;
	/// <summary>
	/// Cleared while an answer is being handled or the pause menu is open, and set again when a
	/// track starts or ShowGui runs.
	/// </summary>
	public bool 				CanPause;

	/// <summary>
	/// ThemeEnabled is overwritten on every ShowGui from the current game's bundle, so a value set
	/// in the inspector does not survive showing the screen.
	/// </summary>
	[Header("Themed Area")]
	[Space(10)]
	public bool				 	ThemeEnabled;

	private UIContainer			DefaultBG;
	private UIContainer			ThemedBG;

	private UIContainer			ThemeBulletsArea;
	/// <summary>
	/// Ten bullets used only when ThemeEnabled is true, in place of answerNumbers and
	/// tutorialNumbers.
	/// </summary>
	private AnswerNumberSubview[] ThemeBullets;

	private UIImage				PlayerDefaultBG;
	private UIImage				PlayerThemeBG;

	public Color				DefaultTextCol;
	public Color				ThemedTextCol;

	public Color				DefaultPlayerBGCol;
	public Color				ThemedPlayerBGCol;

	public Color				ThemedDefaultBulletCol;
	public Color				ThemedSelectedBulletCol;

	public Color				ThemedDefaultPauseCol;

	public Color				ThemeButtonTextCol;

    [Space(10)]
	public Color				ThemeTopColBase;
	public Color				ThemeBotColBase;

	public Color				ThemeCorrTopCol;
	public Color				ThemeCorrBotCol;

	public Color				ThemeWrongTopCol;
	public Color				ThemeWrongBotCol;

	public Color				ThemeBaseAnswerColor;
	public Color				ThemeCorrectAnswerColor;
	public Color				ThemeWrongAnswerColor;

    [Space(10)]
	public Color				ThemeDefaultVisMinCol;
	public Color				ThemeDefaultVisMaxCol;

	public Color				ThemeVisMinCol;
	public Color				ThemeVisMaxCol;

	/// <summary>
	/// Each star's reach effect fires only once per round; ResetProgBar clears these flags.
	/// </summary>
	private bool				star1Reached;
	private bool				star2Reached;
	private bool				star3Reached;

	/// <summary>
	/// Resolves every widget by child name, wires the button listeners and puts the scores and the
	/// 15 second timer into a starting state. All later methods assume this ran, since they use the
	/// found widgets without null checks.
	/// </summary>
	public override void OnInit() {
		audioSource = GetComponent<AudioSource>();

		container = GetComponent<UIContainer>();
		container.Initialise();

		ThemedBG = container.GetContainer("ThemeBG");
		DefaultBG = container.GetContainer("Background");

		PlayerDefaultBG = container.GetElement<UIImage>("DefaultBG");
		PlayerThemeBG = container.GetElement<UIImage>("ThemedBG");

		RadialParticle = container.GetContainer("Particles");

		ThemeBulletsArea = container.GetContainer("ThemedBulletArea");

		ThemeBullets = new AnswerNumberSubview[10];
		for(int i = 0; i < 10; i++) {
			// Read the struct copy, fill it, then store it back at the end of the loop.
			AnswerNumberSubview answerNumber = ThemeBullets[i];
			answerNumber.container = ThemeBulletsArea.GetContainer(string.Format("Bullet{0}", i+1));
			var container = answerNumber.container;
			answerNumber.imageDefault = container.GetElement<UIImage>("Default");
			answerNumber.imageWrong = container.GetElement<UIImage>("WrongAnswerIcon");
			answerNumber.imageRight = container.GetElement<UIImage>("RightAnswerIcon");
			answerNumber.textboxNumber = container.GetElement<UITextbox>("Number");
			ThemeBullets[i] = answerNumber;
		}

		TutorialBulletCont = container.GetContainer("TutorialBulletArea");

		tutorialNumbers = new AnswerNumberSubview[3];
		for(int i = 0; i < 3; i++) {
			AnswerNumberSubview answerNumber = tutorialNumbers[i];
			answerNumber.container = TutorialBulletCont.GetContainer(string.Format("Bullet{0}", i+1));
			var container = answerNumber.container;
			answerNumber.imageDefault = container.GetElement<UIImage>("Default");
			answerNumber.imageWrong = container.GetElement<UIImage>("WrongAnswerIcon");
			answerNumber.imageRight = container.GetElement<UIImage>("RightAnswerIcon");
			answerNumber.textboxNumber = container.GetElement<UITextbox>("Number");
			tutorialNumbers[i] = answerNumber;
		}

		BulletContainer = container.GetContainer("BULLET AREA");

		answerNumbers = new AnswerNumberSubview[10];
		for(int i = 0; i < 10; i++) {
			AnswerNumberSubview answerNumber = answerNumbers[i];
			answerNumber.container = BulletContainer.GetContainer(string.Format("Bullet{0}", i+1));
			var container = answerNumber.container;
			answerNumber.imageDefault = container.GetElement<UIImage>("Default");
			answerNumber.imageWrong = container.GetElement<UIImage>("WrongAnswerIcon");
			answerNumber.imageRight = container.GetElement<UIImage>("RightAnswerIcon");
			answerNumber.textboxNumber = container.GetElement<UITextbox>("Number");
			answerNumbers[i] = answerNumber;
		}

		// Connects the spectrum component found under this screen to the music player's equalizer.
		Singleton<MusicPlayer>.Instance.AttachToEqualizer(gameObject.GetComponentInChildren<SimpleSpectrum>());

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
		progressBar.stars = new ProgressStarView[3];
		for(int i = 0; i < 3; i++) {
			var star = progressBar.stars[i];
			star.container = progressBar.container.GetContainer(string.Format("Star{0}", i+1));
			star.imageGlow = star.container.GetElement<UIImage>("GlowImage");
			star.starInner = star.container.GetElement<UIImage>("StarInner");
			star.starOuter = star.container.GetElement<UIImage>("StarOuter");
			star.imageStar = star.container.GetElement<UIImage>("StarImage");
			star.Particle = star.container.GetElement<UIElement>("Particle");
			star.textboxScore = star.container.GetElement<UITextbox>("Score");
			progressBar.stars[i] = star;
		}

		timer.container = container.GetContainer("Timer");
		timer.imageTimerTopBack = timer.container.GetElement<UIImage>("GAME-TIMER-topback");
		timer.imageTimerTopFront = timer.container.GetElement<UIImage>("GAME-TIMER-topfront");
		timer.imagePointer = timer.container.GetElement<UIImage>("GAME-TIMER-pointer");
		timer.textboxScore = timer.container.GetElement<UITextbox>("TimerScore");
		timer.particle = timer.container.GetElement<UIElement>("TimerParticle");

		answers = new AnswerButtonView[3];
		for(int i = 0; i < 3; i++) {
			answers[i].container = container.GetContainer(string.Format("Button{0}", i+1));
			var answerContainer = answers[i].container;
			answers[i].buttonAnswer = answerContainer.GetElement<UIButton>("AnswerButton");
			answers[i].textboxArtistName = answerContainer.GetElement<UITextbox>("Artist");
			answers[i].particle = answerContainer.GetElement<UIElement>("Particle");
			answers[i].textboxSongName = answerContainer.GetElement<UITextbox>("SongName");
			// A per-iteration copy of i is needed: a lambda capturing the loop variable would see
			// its final value 3 and index past the three answers.
			int index = i;
			answers[i].buttonAnswer.AddListener( () => { OnAnswerButtonTapped(index); } );
		}

		PauseMenu.container = container.GetContainer("PausedMenu");
		PauseMenu.ExitButton = PauseMenu.container.GetElement<UIButton>("Exit Button");
		// The pause menu's exit button leads home, the same event as the home button.
		PauseMenu.ExitButton.AddListener(() => { if(EvButtonHomePressed != null) { EvButtonHomePressed(); } });
		PauseMenu.playbutton = PauseMenu.container.GetElement<UIButton>("PlayButton");
		PauseMenu.playbutton.AddListener( () => { if(EvResumeGame != null){ EvResumeGame(); }  });
		buttonPause = container.GetElement<UIButton>("PauseButton");
		buttonPause.AddListener( () => { if(EvPauseGame != null){ EvPauseGame(); }  });


		// The combo animation widgets live under their own container; Init also hides them.
		AnimationsContainer = container.GetContainer("Animations");
		Anims = new InARowAnims();
		Anims.Init(AnimationsContainer);

		player1Score = 0;
		player1.textboxScore.SetText(player1Score.ToString());
		player2Score = 0;
		player2.textboxScore.SetText(player2Score.ToString());
		// A 15 second default so the dial is drawn full before any StartTimer call; with both
		// values at 15, UpdateTimer draws a fraction of 1.
		currentTimeRemaining = 15f;
		currentTimeOverall = 15f;
		UpdateTimer();
	}

	/// <summary>
	/// Resets the screen for a new round. param must hold "playerData"; a null param or a missing
	/// key throws. If the screen was not initialised it only activates the GameObject.
	/// </summary>
	public override void ShowGui(System.Collections.Generic.Dictionary<string, object> param = null) {
		if (container == null) {
			this.gameObject.SetActive(true);
			return;
		}

		this.container.Show();

        // The bar is cleared before new thresholds are set so no star effect fires for the
        // previous round's progress.
        currentProgress = 0.0f;

        UpdateProgressBar(0.0f);
		ResetProgBar ();

		// ShowGui shows each player's disc count with thousands separators, while UpdateGui shows
		// it unformatted.
		playerData = param["playerData"] as MELLENIA.GUI.GameplayPlayersPanelData;
		player1.textboxName.SetText(playerData.playerOneName);
		player1Score = 0;
		player1.textboxScore.SetText(playerData.playerOneDiscs.ToString("N0"));

		// The portrait is loaded through the content provider, which applies it later by callback;
		// with no picture name the default image is used at once.
		if (!string.IsNullOrEmpty (playerData.playerOneProfilePicture)) {
			 MELLENIAContentProvider.Instance.LoadPlayerIcon (playerData.playerOneProfilePicture, playerData.playerOneFB, player1.imagePortrait.SetImageCallback);
		} else {
			player1.imagePortrait.SetImage (GUILinks.Instance.DefaultProfilePicture);
		}

        solo = playerData.isSingle;

        // solo must be set here because SetThemedColours later reads it.
        player2.container.ShowHide(!solo);

        if (!solo)
        {
            player2.textboxName.SetText(playerData.playerTwoName);
            player2Score = 0;
            player2.textboxScore.SetText(playerData.playerTwoDiscs.ToString("N0"));

			if (!string.IsNullOrEmpty (playerData.playerTwoProfilePicture)) {
				MELLENIAContentProvider.Instance.LoadPlayerIcon (playerData.playerTwoProfilePicture, playerData.playerTwoFB, player2.imagePortrait.SetImageCallback);
			} else {
				player2.imagePortrait.SetImage (GUILinks.Instance.DefaultProfilePicture);
			}
        }

		MusicBundleLevel level = Singleton<GameplayModule>.Instance.CurrentMusicBundleLevel;
		progressBar.stars[0].textboxScore.SetText(level.starValue1.ToString());
		progressBar.stars[1].textboxScore.SetText(level.starValue2.ToString());
		progressBar.stars[2].textboxScore.SetText(level.starValue3.ToString());

		// Star thresholds as fractions of star 3. For star values 100, 200 and 400: star1Progress
		// is 0.25 and star2Progress is 0.5.
		star1Progress = (float)level.starValue1 / (float)level.starValue3;
		star2Progress = (float)level.starValue2 / (float)level.starValue3;

		// The arc spans 130 degrees (90 minus -40). With star1Progress 0.25 the marker sits at 90
		// - 0.25 * 130 = 57.5 degrees, and star 3 always sits at -40.
		float maxRot = MinProgressAngle - MaxProgressAngle;

		float star1Rot = MinProgressAngle + (star1Progress * -maxRot);
		progressBar.stars[0].container.transform.localRotation = Quaternion.Euler(0, 0, star1Rot);
		// The star image is counter-rotated by the same angle so it stays upright while its
		// container turns along the arc.
		progressBar.stars[0].imageStar.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, -star1Rot);

		float star2Rot = MinProgressAngle + (star2Progress * -maxRot);
		progressBar.stars[1].container.transform.localRotation = Quaternion.Euler(0, 0, star2Rot);
		progressBar.stars[1].imageStar.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, -star2Rot);

		float star3Rot = MinProgressAngle + (1f * -maxRot);
		progressBar.stars[2].container.transform.localRotation = Quaternion.Euler(0, 0, star3Rot);
		progressBar.stars[2].imageStar.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, -star3Rot);

		// Stars and bullets are reset before the bullet layout is chosen and the first bullet is
		// highlighted.
		ResetStarColours ();
		ResetBulletColours();

	    // Tutorial rounds use the three-bullet row unless the tutorial is at its ForcePlay step;
	    // otherwise the ten-bullet row and the radial particles are shown.
	    if (TutorialManager.Instance.IsTutorialActive && !TutorialManager.Instance.IsCurrentStep(TutorialStep.ForcePlay))
	    {
	        TutorialBulletCont.Show();
	        RadialParticle.Hide();
			BulletContainer.Hide();
			ThemeBulletsArea.Hide();
	    }
	    else
	    {
			TutorialBulletCont.Hide();
	        BulletContainer.Show();
			RadialParticle.Show();
			ThemeBulletsArea.Hide();
		}

		// Only one bundle, and not as the song of the day, turns on the themed layout.
		if (Singleton<GameplayModule>.Instance.CurrentGame.bundleId == "80_Take_That" && !Singleton<GameplayModule>.Instance.CurrentGame.isSOTD)
		{
			ThemeEnabled = true;
		}
		else
		{
			ThemeEnabled = false;
		}

		// Must follow the ThemeEnabled decision; the themed branch also overrides the bullet
		// visibility chosen just above.
		SetThemedColours();

	    // The round starts on question 1, so the first bullet is highlighted in whichever set is
	    // active.
	    CurrentQuestionNumber = 1;
	    ChangeBulletIndex(1);

		// Leaves the screen unpaused with the pause button visible, whatever state the previous
		// round ended in.
		paused = false;
        CanPause = true;
        HidePauseMenu();
	}

	public override void HideGui() {
		if (container == null) {
			this.gameObject.SetActive( false );
			return;
		}
		this.container.Hide();
	}

	/// <summary>
	/// Applies partial updates: "quizData" refreshes the answer texts and stops the timer, and
	/// "playerData" refreshes both scores. Either key may be absent.
	/// </summary>
	public override void UpdateGui(System.Collections.Generic.Dictionary<string, object> param = null) {
		if( param != null && param.ContainsKey("quizData") ) {
			quizData = param["quizData"] as GameplayQuizContainerData;
			for(int i = 0; i < 3; i++) {
				answers[i].textboxArtistName.SetText(quizData.answers[i].author);
				// An answer whose uniqueId equals debugRightTrackId gets a "+" prefix on its song
				// name.
				string songLabel = quizData.answers[i].uniqueId == quizData.debugRightTrackId ? ("+"+quizData.answers[i].name) : quizData.answers[i].name;
				answers[i].textboxSongName.SetText(songLabel);
			}

            // With fewer than three tracks neither the tutorial nor the normal bullet row is
            // shown.
            if (quizData.totalTracks < 3)
            {
                TutorialBulletCont.Hide();
                BulletContainer.Hide();
            }

			// Loading a new track halts the countdown; StartTimer restarts it with the track's own
			// length.
			StopTimer();
		}

		if( param != null && param.ContainsKey("playerData") ) {
			playerData = param["playerData"] as GameplayPlayersPanelData;
			player1.textboxScore.SetText(playerData.playerOneDiscs.ToString());
			player2.textboxScore.SetText(playerData.playerTwoDiscs.ToString());
		}
	}

	/// <summary>
	/// Opens the pause menu and hides the pause button. The exit button is hidden during the
	/// tutorial, so only resume is offered there.
	/// </summary>
	public void ShowPauseMenu()
    {
        CanPause = false;
        paused = true;
        PauseMenu.container.Show();

	    if (TutorialManager.Instance.IsTutorialActive)
	    {
	        PauseMenu.ExitButton.Hide();
	    }
	    else
	    {
	        PauseMenu.ExitButton.Show();
	    }

        buttonPause.Hide();
    }

    /// <summary>
    /// Closes the pause menu and shows the pause button again; CanPause is not touched here.
    /// </summary>
    public void HidePauseMenu()
    {
        paused = false;
        PauseMenu.container.Hide();
        buttonPause.Show();
    }

	/// <summary>
	/// Both values are set to the track time, so the dial starts full at a fraction of 1.
	/// </summary>
	public void StartTimer(float trackTime) {
		currentTimeRemaining = trackTime;
		currentTimeOverall = trackTime;
		timerRunning = true;
	}

	public void StopTimer() {
		timerRunning = false;
	}

	/// <summary>
	/// Counts down by frame time while timerRunning. Each frame redraws the dial; the clamp at zero
	/// keeps the fraction from going negative.
	/// </summary>
	private void Update() {
		if (timerRunning)
        {
			currentTimeRemaining = Mathf.Max(currentTimeRemaining - Time.deltaTime, 0.0f);
			UpdateTimer();

			// The end is handled only when EvTimerEnded has a subscriber; otherwise the timer
			// keeps running at zero and redraws every frame.
			if( currentTimeRemaining <= 0.0f && EvTimerEnded != null )
			{
				DisableAnswerButtons();
				StopTimer();
				EvTimerEnded();
			}
		}
	}

	/// <summary>
	/// Restores every answer button to its base look for the active theme and enables taps. Child 0
	/// and child 1 of each button are its top and bottom images, so the button hierarchy must keep
	/// that order.
	/// </summary>
	public void OnTrackStartPlay() {
		for (int i = 0; i < 3; i++)
		{
			if (ThemeEnabled)
			{
				answers[i].buttonAnswer.Show();
				answers[i].buttonAnswer.ImageColor = ThemeBaseAnswerColor;
				answers[i].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = ThemeTopColBase;
				answers[i].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = ThemeBotColBase;
				answers[i].textboxArtistName.Color = ThemeButtonTextCol;
				answers[i].textboxSongName.Color = ThemeButtonTextCol;
			}
			else
			{
				answers[i].buttonAnswer.Show();
				answers[i].buttonAnswer.ImageColor = BaseAnswerColor;
				answers[i].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = TopColBase;
				answers[i].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = BotColBase;
				answers[i].textboxArtistName.Color = White;
				answers[i].textboxSongName.Color = White;
			}
		}
		EnableAnswerButtons();
	}

	/// <summary>
	/// nextIndex is the zero-based track index, so the highlighted bullet is nextIndex + 1; for
	/// nextIndex 2, bullet 3 (array index 2) is highlighted.
	/// </summary>
	public void OnTrackUpdated(int nextIndex)
    {
        Answered = false;

		// From the fourth track on, if the tutorial's next step is its popup, the game is paused
		// and that step is run instead of advancing the bullet.
		if (nextIndex > 2 && TutorialManager.Instance.IsNextStep(TutorialStep.MELLENIAPopup))
        {
            EvPauseGame();
            TutorialManager.Instance.RunNextStep(true);
            return;
        }

		// No button is tapped yet for this track; a wrong result arriving before a tap must pass
		// isAnswered false so this index is not used.
		currentAnswerIndex = -1;

		CanPause = true;

		ChangeBulletIndex(nextIndex + 1);
	}

	/// <summary>
	/// Runs from the button listener: it blocks further taps and pausing, stops the countdown and
	/// reports the answer. With 6 of 15 seconds left the event gets 0.4.
	/// </summary>
	private void OnAnswerButtonTapped(int index) {
        CanPause = false;
        DisableAnswerButtons();
        currentAnswerIndex = index;

        Answered = true;

        StopTimer();
	    if (EvButtonAnswerPressed != null)
	        EvButtonAnswerPressed(currentTimeRemaining / currentTimeOverall, quizData.answers[index].uniqueId);
	}

	/// <summary>
	/// Shows a correct answer: counts the score up to totalPoints, tints the tapped button, marks
	/// the current bullet right, plays sounds, animates the bar to progress and checks for combos.
	/// currentAnswerIndex must be set by a tap first.
	/// </summary>
	public void OnRightAnswerTapped(int pointsEarned, int totalPoints, float progress, ComboController comboController) {
		// The coroutine receives the old score as its start value before player1Score is
		// overwritten on the next line.
		StartCoroutine(UpdatePlayerScore(player1, player1Score, totalPoints));
		player1Score = totalPoints;

		if (ThemeEnabled)
		{
			// The themed look also forces white text, while the default look leaves the text
			// colour from OnTrackStartPlay.
			answers[currentAnswerIndex].buttonAnswer.ImageColor = ThemeCorrectAnswerColor;
			answers[currentAnswerIndex].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = ThemeCorrTopCol;
			answers[currentAnswerIndex].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = ThemeCorrBotCol;
			answers[currentAnswerIndex].textboxArtistName.Color = new Color(1f, 1f, 1f);
			answers[currentAnswerIndex].textboxSongName.Color = new Color(1f, 1f, 1f);
		}
		else
		{
			answers[currentAnswerIndex].buttonAnswer.ImageColor = CorrectAnswerColor;
			answers[currentAnswerIndex].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = CorrTopCol;
			answers[currentAnswerIndex].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = CorrBotCol;
		}

		// Marks the bullet of CurrentQuestionNumber, which ChangeBulletIndex set when the track
		// began.
		InitiateBulletColours(CurrentQuestionNumber, true);

		SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonCorrectPress);
		SoundEffectController.Instance.PlayCheerSFX();

		// Animates from the currently drawn value to the new progress, crossing any star
		// thresholds on the way.
		PlayProgressBarAnim(progress);

		StartCoroutine(HandleCombos(comboController));
    }

	/// <summary>
	/// Shows a wrong result. isAnswered is false on a timeout, so no button is tinted then and
	/// currentAnswerIndex is not read; the sounds and the wrong bullet mark are shown in both
	/// cases.
	/// </summary>
	public void OnWrongAnswerTapped(string rightAnswerId, bool isAnswered) {
		if (isAnswered)
		{
			if (ThemeEnabled)
			{
				answers[currentAnswerIndex].buttonAnswer.ImageColor = ThemeWrongAnswerColor;
				answers[currentAnswerIndex].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = ThemeWrongTopCol;
				answers[currentAnswerIndex].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = ThemeWrongBotCol;
				answers[currentAnswerIndex].textboxArtistName.Color = new Color(1f, 1f, 1f);
				answers[currentAnswerIndex].textboxSongName.Color = new Color(1f, 1f, 1f);
			}
			else
			{
				answers[currentAnswerIndex].buttonAnswer.ImageColor = WrongAnswerColor;
				answers[currentAnswerIndex].buttonAnswer.transform.GetChild(0).GetComponent<Image>().color = WrongTopCol;
				answers[currentAnswerIndex].buttonAnswer.transform.GetChild(1).GetComponent<Image>().color = WrongBotCol;
			}
		}
		SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.buttonIncorrectPress);
		SoundEffectController.Instance.PlayBooSFX();

		InitiateBulletColours(CurrentQuestionNumber, false);
	}

	private void OnReplayButtonTapped() {
		if( EvButtonReplayPressed != null ) EvButtonReplayPressed();
	}

	private void OnHomeButtonTapped() {
		if( EvButtonHomePressed != null ) EvButtonHomePressed();
	}

	private void OnChartsButtonTapped() {
		if( EvButtonChartsPressed != null ) EvButtonChartsPressed();
	}

	/// <summary>
	/// timeLeftFraction is the fraction of time left. At 0.5 the back fill is 0.5, the front fill 0.5
	/// and the pointer sits at 0 degrees. The text rounds up, so 0.2 s left shows "1".
	/// </summary>
	private void UpdateTimer()
    {
		float timeLeftFraction = currentTimeRemaining / currentTimeOverall;

		// At full time the fraction is 1: the back fill is 0.75, the front fill 1 and the pointer
		// sits at -90 degrees.
		timer.imageTimerTopBack.FillAmount = Mathf.Lerp(MinTopBackFill, MaxTopBackFill, timeLeftFraction);
		timer.imageTimerTopFront.FillAmount = Mathf.Lerp(MinTopFrontFill, MaxTopFrontFill, timeLeftFraction);

		timer.imagePointer.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Lerp(MinPointerAngle, MaxPointerAngle, timeLeftFraction));

		timer.textboxScore.SetText(Mathf.CeilToInt(currentTimeRemaining).ToString());
	}

	/// <summary>
	/// Enabled is set on all three answer buttons together, so a round never has a mix of live and
	/// locked buttons.
	/// </summary>
	private void EnableAnswerButtons()
    {
		for (int i = 0; i < answers.Length; ++i)
        {
			answers[i].buttonAnswer.Enabled = true;
		}
	}

	public void DisableAnswerButtons()
    {
		for (int i = 0; i < answers.Length; ++i)
        {
			answers[i].buttonAnswer.Enabled = false;
		}
	}

	/// <summary>
	/// Counts the shown score up over about one second, then idles for another second. With 100 to
	/// 250, a t of 0.5 shows 175; the int cast truncates, and the exact final value is written
	/// after the loop.
	/// </summary>
	private IEnumerator UpdatePlayerScore(PlayerView player, int currentPoints, int newPoints)
    {
		float t = 0;
		while(t < 1.0f)
        {
			t += Time.deltaTime;
			int score = (int)Mathf.Lerp(currentPoints, newPoints, t);
			player.textboxScore.SetText(score.ToString());
			yield return null;
		}
		player.textboxScore.SetText(newPoints.ToString());

		t = 0.0f;
		while(t < 1.0f)
        {
			t += Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator ChangeQuestionIndex(int index)
	{
		float t = 0;

		Color initialCol = textboxQuestionNumber.Color;
		initialCol.a = 1;

		Color invisibleCol = initialCol;
		invisibleCol.a = 0;

		while (t < 1.0f)
		{
			t += Time.deltaTime * 11.0f;
			textboxQuestionNumber.Color = Color.Lerp(initialCol, invisibleCol, t);
			yield return null;
		}

		textboxQuestionNumber.Color = invisibleCol;
		textboxQuestionNumber.SetText(index.ToString());
		yield return null;

		t = 0;
		while (t < 1.0f)
		{
			t += Time.deltaTime * 11.0f;
			textboxQuestionNumber.Color = Color.Lerp(invisibleCol, initialCol, t);
			yield return null;
		}

		textboxQuestionNumber.Color = initialCol;
	}

	/// <summary>
	/// Moves the bar along an ease-in-out curve from startPos to endPos over about one second. Each
	/// step goes through UpdateProgressBar, so star colours and effects follow the moving value.
	/// </summary>
	private IEnumerator ProgressBarAnimRoutine(float startPos, float endPos)
	{
		UpdateProgressBar(startPos);
		AnimationCurve curve = AnimationCurve.EaseInOut(0.0f, startPos, 1.0f, endPos);
		yield return null;

		SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayPointsTicking);
		float t = 0.0f;
		while (t < 1.0f)
		{
			t += Time.deltaTime;
			UpdateProgressBar(curve.Evaluate(t));
			yield return null;
		}
		// t usually passes 1 on the last frame, so the exact end value is drawn once more here.
		UpdateProgressBar(endPos);
	}

	/// <summary>
	/// Clears the star fill, hides the star particles and rearms all three star effects for a new
	/// round.
	/// </summary>
	private void ResetProgBar ()
	{
		progressBar.imageStarProgress.FillAmount = 0.0f;
		progressBar.stars [0].Particle.Hide ();
		progressBar.stars [1].Particle.Hide ();
		progressBar.stars [2].Particle.Hide ();
		star1Reached = false;
		star2Reached = false;
		star3Reached = false;
	}

	/// <summary>
	/// Draws progress and recolours each star. Thresholds are the star fractions scaled by
	/// MaxTopBackFill (0.75): with star1Progress 0.25, star 1 lights at 0.1875, and star 3 at 0.75.
	/// </summary>
	private void UpdateProgressBar(float progress)
	{
		float prev = currentProgress;

		currentProgress = progress;

		progressBar.imageProgress.FillAmount = progress;

		progressBar.stars[0].imageStar.Color = progress >= (star1Progress * MaxTopBackFill) ? StarOnColor : StarOffColor;
		progressBar.stars[0].starInner.Color = progress >= (star1Progress * MaxTopBackFill) ? StarOnInnerColor : StarOffInnerColor;
		progressBar.stars[0].starOuter.Color = progress >= (star1Progress * MaxTopBackFill) ? StarOnOuterColor : StarOffOuterColor;

		progressBar.stars [1].imageStar.Color = progress >= (star2Progress * MaxTopBackFill) ? StarOnColor : StarOffColor;
		progressBar.stars[1].starInner.Color = progress >= (star2Progress * MaxTopBackFill) ? StarOnInnerColor : StarOffInnerColor;
		progressBar.stars[1].starOuter.Color = progress >= (star2Progress * MaxTopBackFill) ? StarOnOuterColor : StarOffOuterColor;

		progressBar.stars [2].imageStar.Color = progress >= MaxTopBackFill ? StarOnColor : StarOffColor;
		progressBar.stars[2].starInner.Color = progress >= MaxTopBackFill ? StarOnInnerColor : StarOffInnerColor;
		progressBar.stars[2].starOuter.Color = progress >= MaxTopBackFill ? StarOnOuterColor : StarOffOuterColor;

		// Star effects run only when both star fractions are above zero.
		if (star1Progress > 0f && star2Progress > 0f)
		{
			// Only one star effect fires per call, highest first. If one jump crosses stars 1 and
			// 3, star 3 fires now; on later calls star 3 is already reached, so the remaining
			// lower stars fire one per call.
			if (progress >= (MaxTopBackFill) && !star3Reached)
			{
				PlayStarAnim(2);

				star3Reached = true;
				progressBar.imageStarProgress.FillAmount = MaxTopBackFill;
				SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayStarLevel3);
				progressBar.stars[2].Particle.Show();
			}
			else if (progress >= (star2Progress * MaxTopBackFill) && !star2Reached)
			{
				PlayStarAnim(1);
				star2Reached = true;
				progressBar.imageStarProgress.FillAmount = star2Progress * MaxTopBackFill;
				SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayStarLevel2);
				progressBar.stars[1].Particle.Show();

			}
			else if (progress >= (star1Progress * MaxTopBackFill) && !star1Reached)
			{
				star1Reached = true;
				PlayStarAnim(0);
				progressBar.imageStarProgress.FillAmount = star1Progress * MaxTopBackFill;
				SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayStarLevel1);
				progressBar.stars[0].Particle.Show();
			}
		}
	}

	private IEnumerator PlayButtonParticle(int index)
	{
		answers[index].particle.Show();
		yield return new WaitForSeconds(1);
		answers[index].particle.Hide();
	}

	/// <summary>
	/// Pops the star: the second child of the star container scales to 2.3 in 0.2 s, then settles
	/// to 1.35 in 0.4 s. These durations follow the global DOTween.timeScale, which InARowAnim
	/// changes.
	/// </summary>
	private void PlayStarAnim(int index)
	{
		Sequence starAnim = DOTween.Sequence();

		starAnim.Append(progressBar.stars[index].container.transform.GetChild(1).GetComponent<RectTransform>().DOScale(2.3f, 0.2f));
		starAnim.Append(progressBar.stars[index].container.transform.GetChild(1).GetComponent<RectTransform>().DOScale(1.35f, 0.4f));

		starAnim.Play();
	}

	private void PlayProgressBarAnim(float newProgress)
	{
		StartCoroutine(ProgressBarAnimRoutine(currentProgress, newProgress));
	}

	/// <summary>
	/// Returns all answer buttons to the default, unthemed base colours; unlike OnTrackStartPlay it
	/// ignores ThemeEnabled and leaves the text colours and enabled state alone.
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
	/// Makes index (one-based) the current question and highlights its bullet in the active set,
	/// restoring the previous bullet. For index 4, array index 3 is highlighted and index 2 is
	/// restored.
	/// </summary>
	private void ChangeBulletIndex(int index)
    {
        CurrentQuestionNumber = index;
        int i = index - 1;

	    if (ThemeEnabled)
	    {
	        // The themed set restores the previous bullet with its own themed default colour.
	        if (i > 0)
	            ThemeBullets[i - 1].imageDefault.Color = ThemedDefaultBulletCol;

	        ThemeBullets[i].imageDefault.Color = ThemedSelectedBulletCol;
	    }
	    else if (TutorialManager.Instance.IsTutorialActive && !TutorialManager.Instance.IsCurrentStep(TutorialStep.ForcePlay))
	    {
	        // The previous tutorial bullet is restored only for array indexes 1 and 2.
	        if (i > 0 && i < 3)
	            tutorialNumbers[i - 1].imageDefault.Color = DefaultBulletColor;
            
            tutorialNumbers[i].imageDefault.Color = IndexBulletColor;
	    }
	    else
	    {
			if (i > 0)
	        	answerNumbers[i - 1].imageDefault.Color = DefaultBulletColor;

			answerNumbers[i].imageDefault.Color = IndexBulletColor;
		}
	}

	/// <summary>
	/// Marks the bullet of a one-based question as right or wrong by showing one icon and hiding
	/// the other.
	/// </summary>
	private void InitiateBulletColours(int index, bool gotItRight)
    {
		index--;

	    if (ThemeEnabled)
	    {
	        ThemeBullets[index].imageDefault.Color = DefaultBulletColor;
	        ThemeBullets[index].imageWrong.ShowHide(!gotItRight);
	        ThemeBullets[index].imageRight.ShowHide(gotItRight);
	    }
	    else if (TutorialManager.Instance.IsTutorialActive && !TutorialManager.Instance.IsCurrentStep(TutorialStep.ForcePlay) &&
	        index != 3)
	    {
	        // During the tutorial the fourth question (index 3) is not marked in the three-bullet
	        // row and falls through to answerNumbers.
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
	/// Clears every bullet in all three sets, whichever set is visible, so switching layout never
	/// shows marks from an earlier round.
	/// </summary>
	private void ResetBulletColours()
    {
        for (int i = 0; i < answerNumbers.Length; i++)
        {
            answerNumbers[i].imageDefault.Color = DefaultBulletColor;
            answerNumbers[i].imageWrong.Hide();
            answerNumbers[i].imageRight.Hide();
        }

        for (int i = 0; i < ThemeBullets.Length; i++)
        {
            ThemeBullets[i].imageDefault.Color = DefaultBulletColor;
            ThemeBullets[i].imageWrong.Hide();
            ThemeBullets[i].imageRight.Hide();
        }

        for (int i = 0; i < tutorialNumbers.Length; i++)
        {
            tutorialNumbers[i].imageDefault.Color = DefaultBulletColor;
            tutorialNumbers[i].imageWrong.Hide();
            tutorialNumbers[i].imageRight.Hide();
        }
	}

	/// <summary>
	/// Turns all three stars off; UpdateProgressBar turns them back on as progress crosses their
	/// thresholds.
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

	/// <summary>
	/// Plays combo banners only when the row is at least 3 long. A fast combo first shows a fast
	/// banner at double speed and then, 1.5 s later, the in-a-row banner for the row length.
	/// </summary>
	IEnumerator HandleCombos(ComboController comboController)
        {
            if (comboController.IsFastCombo && comboController.RowLength >= 3)
            {
                Anims.type = InARowAnims.ComboType.Mid;
                Debug.Log("FastCombo");
			if (UILocalisation.Instance.Enabled)
			{
                StartCoroutine(InARowAnim("gameview_fast", 2));
			}
			else {
                StartCoroutine(InARowAnim("Fast!", 2));
			}

                // The wait lets the double-speed banner finish before the row banner restarts the
                // shared widgets with SetDefaults.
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
	/// Shows the banner for row lengths 3 to 10; any other length shows nothing. Only 3, 6 and 10
	/// set the combo type; 4, 5 and 7 to 9 keep the type left by the previous combo.
	/// </summary>
	void ManageInARowAnims(int rowLength)
		{
			switch (rowLength)
			{
				case 3:
					Anims.type = InARowAnims.ComboType.Small;
					Debug.Log("3 track combo");
					// With localisation on, a key is passed and InARowAnim localises it; otherwise
					// the literal text is shown.
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_3inarow"));
					}
					else {
						StartCoroutine(InARowAnim("Cool!\n 3 in a Row!"));
					}
					break;
				case 4:
					Debug.Log("4 track combo");
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_4inarow"));
					}
					else {
						StartCoroutine(InARowAnim("Nice One!\n 4 in a Row!"));
					}
					break;
				case 5:
					Debug.Log("5 track combo");
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_5inarow"));
					}
					else {
						StartCoroutine(InARowAnim("Good Job!\n 5 in a Row!"));
					}
					break;
				case 6:
					Anims.type = InARowAnims.ComboType.Mid;
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_6inarow"));
					}
					else {
						StartCoroutine(InARowAnim("Awesome!\n 6 in a Row!"));
					}
					break;
				case 7:
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_7inarow"));
					}
					else {
						StartCoroutine(InARowAnim("INSANE!\n 7 in a Row!"));
					}
					break;
				case 8:
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_8inarow"));
					}
					else {
						StartCoroutine(InARowAnim("NUTS!\n 8 in a Row!"));
					}
					break;
				case 9:
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_9inarow"));
					}
					else {
						StartCoroutine(InARowAnim("OMG!\n 9 in a Row!"));
					}
					break;
				case 10:
					Anims.type = InARowAnims.ComboType.Large;
					Debug.Log("Perfect track combo");
					if (UILocalisation.Instance.Enabled)
					{
						StartCoroutine(InARowAnim("gameview_perfect"));
					}
					else {
						StartCoroutine(InARowAnim("PERFECT!"));
					}
					break;
			}
		}

		/// <summary>
		/// Plays one combo banner: the panel, flash, timer fade and text sequences run together,
		/// while this coroutine shows and hides the particle set for Anims.type. Particles appear
		/// at 0.367 s, the horizon set hides at 1.167 s, the burst at 1.367 s and the timer set at
		/// 1.5 s, each time divided by multiplier.
		/// </summary>
		IEnumerator InARowAnim(string localisationKey, int multiplier = 1)
		{
			Anims.SetDefaults();
			// DOTween.timeScale is global, so it speeds up every DOTween tween, including star
			// pops, and stays at this value until the next banner sets it.
			DOTween.timeScale = multiplier;

			if (UILocalisation.Instance.Enabled)
			{
				Anims.Text.text.SetLocalisationKey(localisationKey);
				Anims.Text.text.Localise();
			}
			else
			{
				Anims.Text.text.SetText(localisationKey);
			}

			Sequence DarkPanelColorSequence = DOTween.Sequence();
			{
				// The panel's vertical stretch is a standalone tween beside the colour sequence
				// and runs alongside it.
				Anims.DarkPanel.transform.DOScaleY(6, 0.517f);
				DarkPanelColorSequence.Append(Anims.DarkPanel.image.DOColor(new Color(0.09614f, 0.06941f, 0.22641f, 0.99694f), 0.5f));
				DarkPanelColorSequence.Append(Anims.DarkPanel.image.DOColor(new Color(0.96226f, 0.37673f, 0.84942f, 0.98991f), 0.033f));
				DarkPanelColorSequence.Append(Anims.DarkPanel.image.DOColor(new Color(0.09614f, 0.06941f, 0.22641f, 0.87735f), 0.050f));
				DarkPanelColorSequence.Append(Anims.DarkPanel.image.DOColor(new Color(0.10932f, 0.02024f, 0.12264f, 0.70588f), 0.083f));
				// Placed at 1.583 s so the panel fades out in step with the text, ending at 2.0 s
				// at a time scale of 1.
				DarkPanelColorSequence.Insert(1.583f, Anims.DarkPanel.image.DOColor(new Color(0.09614f, 0.06941f, 0.22641f, 0.0f), 0.417f));
			}

			Sequence NovaAnimSequence = DOTween.Sequence();
			{
				NovaAnimSequence.Append(Anims.Nova.transform.DOScaleY(1.8f, 0.5f));
				NovaAnimSequence.Append(Anims.Nova.image.DOColor(new Color(1.0f, 0.59905f, 0.77833f, 1.0f), 0.017f));
				NovaAnimSequence.Append(Anims.Nova.image.DOColor(Anims.DefaultHiddenCol, 0.317f));
				NovaAnimSequence.Insert(0.5f, Anims.Nova.transform.DOScaleX(2.7f, 1.5f));
			}

			Sequence TimerFadeSequence = DOTween.Sequence();
			{
				TimerFadeSequence.Append(Anims.TimerFade.DOColor(Anims.DefaultSolidCol, 0.017f));
				TimerFadeSequence.Append(Anims.TimerFade.DOColor(Anims.DefaultHiddenCol, 0.183f));
				// The interval is prepended after the two appends, so the timer flash starts at
				// 0.567 s.
				TimerFadeSequence.PrependInterval(0.567f);
			}

			Sequence TextSequence = DOTween.Sequence();
			{
				// The text starts at scale 3 and alpha 0 from SetDefaults, so this shrinks it to 1
				// while it fades in over 0.367 s.
				TextSequence.Append(Anims.Text.transform.DOScale(1.0f, 0.367f));
				TextSequence.Join(Anims.Text.CG.DOFade(1, 0.367f));
				TextSequence.Insert(1.583f, Anims.Text.CG.DOFade(0, 0.417f));
			}

			DarkPanelColorSequence.Play();
			NovaAnimSequence.Play();
			TimerFadeSequence.Play();
			TextSequence.Play();
			SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayCombo);

			// WaitForSeconds does not use DOTween's time scale, so each wait is divided by
			// multiplier to stay in step with the faster tweens; at 2 the first wait is 0.1835 s.
			yield return new WaitForSeconds(0.367f / multiplier);
			if (Anims.type == InARowAnims.ComboType.Small)
			{
				Anims.TextBurstParticlesSmall.Show();
				Anims.HorizonParticlesSmall.Show();
			}
			else if (Anims.type == InARowAnims.ComboType.Mid)
			{
				Anims.TextBurstParticlesMid.Show();
				Anims.HorizonParticlesMid.Show();
			}
			else if (Anims.type == InARowAnims.ComboType.Large)
			{
				Anims.TextBurstParticlesLarge.Show();
				Anims.HorizonParticlesLarge.Show();
			}

			if (Anims.type == InARowAnims.ComboType.Small)
			{
				Anims.TimerParticlesSmall.Show();
			}
			else if (Anims.type == InARowAnims.ComboType.Mid)
			{
				Anims.TimerParticlesMid.Show();
			}
			else if (Anims.type == InARowAnims.ComboType.Large)
			{
				Anims.TimerParticlesLarge.Show();
			}

			yield return new WaitForSeconds(0.800f / multiplier);

			if (Anims.type == InARowAnims.ComboType.Small)
			{
				Anims.HorizonParticlesSmall.Hide();
			}
			else if (Anims.type == InARowAnims.ComboType.Mid)
			{
				Anims.HorizonParticlesMid.Hide();
			}
			else if (Anims.type == InARowAnims.ComboType.Large)
			{
				Anims.HorizonParticlesLarge.Hide();
			}

			yield return new WaitForSeconds(0.200f / multiplier);

			if (Anims.type == InARowAnims.ComboType.Small)
			{
				Anims.TextBurstParticlesSmall.Hide();

			}
			else if (Anims.type == InARowAnims.ComboType.Mid)
			{
				Anims.TextBurstParticlesMid.Hide();
			}
			else if (Anims.type == InARowAnims.ComboType.Large)
			{
				Anims.TextBurstParticlesLarge.Hide();
			}

			yield return new WaitForSeconds(0.133f / multiplier);

			if (Anims.type == InARowAnims.ComboType.Small)
			{
				Anims.TimerParticlesSmall.Hide();
			}
			else if (Anims.type == InARowAnims.ComboType.Mid)
			{
				Anims.TimerParticlesMid.Hide();
			}
			else if (Anims.type == InARowAnims.ComboType.Large)
			{
				Anims.TimerParticlesLarge.Hide();
			}
		}

	/// <summary>
	/// Switches the background, bullet area, pause button, player panels, star labels and spectrum
	/// colours between the themed and default looks. Both branches look up an active GameObject
	/// named "EQUALIZER_"; if none exists, GameObject.Find returns null and the GetComponent call
	/// throws.
	/// </summary>
	void SetThemedColours()
	{
		if (ThemeEnabled)
		{
			DefaultBG.Hide();
			ThemedBG.Show();

			// The themed branch hides both other bullet rows, while the default branch leaves the
			// rows chosen by ShowGui as they are.
			TutorialBulletCont.Hide();
			BulletContainer.Hide();
			ThemeBulletsArea.Show();

			buttonPause.Image.Color = ThemedDefaultBulletCol;

			PlayerDefaultBG.Hide();
			PlayerThemeBG.Show();

			player1.textboxScore.Color = ThemedTextCol;
			player1.textboxName.GetComponentInParent<Image>().color = ThemedPlayerBGCol;

			for (int i = 0; i < progressBar.stars.Length; i++)
			{
				progressBar.stars[i].textboxScore.Color = ThemedDefaultBulletCol;
			}

			if (!solo)
			{
				player2.textboxScore.Color = ThemedTextCol;
				player2.textboxName.GetComponentInParent<Image>().color = ThemedPlayerBGCol;
			}

			// Both spectrum colours are set before the rebuild so the rebuilt spectrum uses the
			// new colours.
			var visualiser = GameObject.Find("EQUALIZER_").GetComponent<SimpleSpectrum>();
			visualiser.colorMin = new Color(1.0f, 1.0f, 1.0f, 0.6f);
			visualiser.colorMax = new Color(1.0f, 1.0f, 1.0f, 0.55f);

			visualiser.RebuildSpectrum();
		}
		else
		{
			DefaultBG.Show();
			ThemedBG.Hide();

			ThemeBulletsArea.Hide();

			buttonPause.Image.Color = ThemedDefaultPauseCol;

			PlayerDefaultBG.Show();
			PlayerThemeBG.Hide();

			player1.textboxScore.Color = DefaultTextCol;
			player1.textboxName.GetComponentInParent<Image>().color = DefaultPlayerBGCol;

			for (int i = 0; i < progressBar.stars.Length; i++)
			{
				progressBar.stars[i].textboxScore.Color = new Color(1f, 1f, 1f);
			}

			if (!solo)
			{
				player2.textboxScore.Color = DefaultTextCol;
				player2.textboxName.GetComponentInParent<Image>().color = DefaultPlayerBGCol;
			}

			var visualiser = GameObject.Find("EQUALIZER_").GetComponent<SimpleSpectrum>();
			visualiser.colorMin = ThemeDefaultVisMinCol;
			visualiser.colorMax = ThemeDefaultVisMaxCol;

			visualiser.RebuildSpectrum();
		}
	    
	}

	/// <summary>
	/// Holds the widgets of the combo banner. Init must run before SetDefaults or any banner, since
	/// both use the components it fetches.
	/// </summary>
	public class InARowAnims {
		public enum ComboType { Small, Mid, Large };

		public Color										DefaultSolidCol = new Color(1, 1, 1, 1);
		public Color										DefaultHiddenCol = new Color(1, 1, 1, 0);

		private UIContainer									container;

		private UIImage										_darkPanel;
		private UIImage										_nova;
		private UIImage										_timerFade;

		public UIElement									TimerParticlesSmall;
		public UIElement									TextBurstParticlesSmall;
		public UIElement									HorizonParticlesSmall;

		public UIElement									TimerParticlesMid;
		public UIElement									TextBurstParticlesMid;
		public UIElement									HorizonParticlesMid;

		public UIElement									TimerParticlesLarge;
		public UIElement									TextBurstParticlesLarge;
		public UIElement									HorizonParticlesLarge;

		public ComboType									type = ComboType.Small;

		private UITextbox									_text;
		public MultiCompImageTrans							DarkPanel;
		public MultiCompImageTrans							Nova;
		public MultiCompTextTrans							Text;
		public Image 										TimerFade;

		/// <summary>
		/// Finds the "3InARowAnim" container under parentContainer and caches the images, text and
		/// nine particle sets. It fetches the Image, RectTransform and CanvasGroup components that
		/// the tweens drive, then hides everything.
		/// </summary>
		public void Init(UIContainer parentContainer) {
			container = parentContainer.GetContainer("3InARowAnim");

			_darkPanel = container.GetElement<UIImage>("DarkPanel");
			_nova = container.GetElement<UIImage>("Nova");
			_text = container.GetElement<UITextbox>("Text");
			_timerFade = container.GetElement<UIImage>("TimerFade");

			TimerParticlesSmall = container.GetElement<UIElement>("TimerParticlesSmall");
			TextBurstParticlesSmall = container.GetElement<UIElement>("TextBurstParticlesSmall");
			HorizonParticlesSmall = container.GetElement<UIElement>("HorizonParticlesSmall");

			TimerParticlesMid = container.GetElement<UIElement>("TimerParticlesMid");
			TextBurstParticlesMid = container.GetElement<UIElement>("TextBurstParticlesMid");
			HorizonParticlesMid = container.GetElement<UIElement>("HorizonParticlesMid");

			TimerParticlesLarge = container.GetElement<UIElement>("TimerParticlesLarge");
			TextBurstParticlesLarge = container.GetElement<UIElement>("TextBurstParticlesLarge");
			HorizonParticlesLarge = container.GetElement<UIElement>("HorizonParticlesLarge");

			// Text, DarkPanel and Nova are struct fields of this class, so assigning their members
			// here changes the stored values.
			Text.text = _text;
			Text.CG = _text.GetComponent<CanvasGroup>();
			Text.transform = _text.GetComponent<RectTransform>();

			DarkPanel.transform = _darkPanel.GetComponent<RectTransform>();
			DarkPanel.image = _darkPanel.GetComponent<Image>();
			Nova.transform = _nova.GetComponent<RectTransform>();
			Nova.image = _nova.GetComponent<Image>();
			TimerFade = _timerFade.GetComponent<Image>();

			// Have pre-fill the values and hide the widgets
			SetDefaults();
		}

		/// <summary>
		/// Puts every banner widget in its hidden start state with zero-duration tweens and direct
		/// colours. InARowAnim calls this first so each banner starts from the same state, whatever
		/// the previous banner left behind.
		/// </summary>
		public void SetDefaults() {
			DarkPanel.transform.DOScale(1, 0.0f);
			DarkPanel.image.color = new Color(0.09614f, 0.06941f, 0.22641f, 0.0f);

			Nova.transform.DOScale(1, 0);
			Nova.image.color = DefaultHiddenCol;

			TimerFade.color = DefaultHiddenCol;

			TimerParticlesSmall.Hide();
			TextBurstParticlesSmall.Hide();
			HorizonParticlesSmall.Hide();

			TimerParticlesMid.Hide();
			TextBurstParticlesMid.Hide();
			HorizonParticlesMid.Hide();

			TimerParticlesLarge.Hide();
			TextBurstParticlesLarge.Hide();
			HorizonParticlesLarge.Hide();

			Text.transform.DOScale(3, 0.0f);
			Text.CG.DOFade(0, 0.0f);
		}


		/// <summary>
		/// Pairs the Image and RectTransform of one widget so colour and scale tweens can reach
		/// both.
		/// </summary>
		public struct MultiCompImageTrans {
			public Image									image;
			public RectTransform							transform;
		}

		public struct MultiCompTextTrans {
			public UITextbox								text;
			public CanvasGroup								CG;
			public RectTransform							transform;
		};
	}
}
