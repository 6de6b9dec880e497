/*
 * Shows one music pack's detail screen: cover art, name and description, three level buttons with
 * star ratings and lock overlays, a block of stats and sixteen challenge entries. OnInit must run
 * first; it looks up every child under the Content container and clones the challenge prefab,
 * filling the subview structs that UpdateGui reads later. In UpdateGui, a "bundle" entry sets the
 * pack and loads the player's saved progress, and a "BundleStats" entry fills the stat buttons.
 * The mastery and challenge sections use the stored Bundle and boughtBundleData, so a bundle must
 * have been supplied at least once. Presses are passed outward through the three events rather
 * than handled here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.Analytics;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PackStatsView : GuiBaseView
{
	/// <summary>
	/// Raised with the zero-based level index (0 to 2), and only for a level that is unlocked.
	/// </summary>
	public event Action<int> EvPlayButtonPressed;
	/// <summary>
	/// Raised with the current bundle's id when either the highest-score button or the
	/// chart-position button is pressed.
	/// </summary>
	public event Action<string> EvHighestScoreButtonPressed;
	/// <summary>
	/// Forwards each cloned challenge entry's press unchanged.
	/// </summary>
	public event Action<ChallengeType, string> EvChallengePressed;

	/// <summary>
	/// Anchored position of the scroll content, captured at init; UpdateGui restores it so each
	/// update returns the list to its starting scroll position.
	/// </summary>
	private Vector2 DefaultScrollPos;

	private struct LevelSelectSubview
	{
		public UIContainer container;
		public LevelSelectButton[] levelSelectButtons;

		public UIImage TutFade;

		public UIButton buttonCharts;
		public UIButton buttonPackStats;
		public UIButton buttonBattle;

		public UITextbox textboxPosition;
		public UITextbox textboxScore;
	}

	/// <summary>
	/// Widgets for one level; starImages always holds three entries, one per possible star.
	/// </summary>
	private struct LevelSelectButton
	{
		public UIContainer container;
		public UIButton buttonPlay;
		public UIImage imageLock;
		public UIImage playFade;

		public UIImage[] starImages;
	}

	private struct ProgressBar
	{
		public UIContainer container;
		public Image ProgBar;
		public UITextbox outOfText;
		public UITextbox progress;

		public UIElement sliderElement;
	}

	private struct PackInfoSubview
	{
		public UIContainer container;
		public UIImage imageCover;
		public UIImage packBGImage;
		public UITextbox textboxName;
		public UITextbox textboxDescription;
	}

	private struct PackStatsArea
	{
		public UIContainer container;
		public ProgressBar totalMastery;
		public ProgressBar[] levelMastery;
		public UIButton chartPosition;
		public UIButton highestScore;
		public UIButton battlesPlayed;
		public UIButton battlesWon;
		public UIButton winLossRatio;
		public UIButton songsMastered;
	}

	private struct PackChallengesArea
	{
		public UIContainer container;
		public PackStatsChallenge[] Challenges;
	}

	/// <summary>
	/// Prefab that InitialiseChallenges clones sixteen times, so it must be set before OnInit
	/// builds the challenge list.
	/// </summary>
	public PackStatsChallenge PackChallengeOBJ;
	/// <summary>
	/// Names both the clones and the later lookups, so the clone named Challenge3 is found again by
	/// Init under that same name.
	/// </summary>
	private const string ChallengeNameFormat = "Challenge{0}";

	private MusicBundle Bundle;
	private const int MaxChallenges = 24;
	private BoughtBundleData boughtBundleData;
	
	private const string MasteryProgressBarsFormat = "Level{0}Mastery";
	private const string MasteryProgressFormat = "{0} /";

	private UIContainer ContentList;
	private UIContainer TutorialHighlight;
	private UITextbox TutorialMessage;
	private PackInfoSubview packInfo;
	private LevelSelectSubview levelSelect;

	/// <summary>
	/// Stars earned per level, copied from saved data on each bundle update and used as a count of
	/// star images to show; because each level has three images, values run from 0 to 3.
	/// </summary>
	private int[] levelStars;
	/// <summary>
	/// Filled by the unlock rule in UpdateGui; OnPlayButtonPressed checks it before raising the
	/// play event.
	/// </summary>
	private bool[] unlocked;

	private bool coverShowing;
	private bool flipAnimRunning;
	/// <summary>
	/// Handle of the running pulse, so UpdateGui can stop the current one before starting another.
	/// </summary>
	private Coroutine fadeRoutine;

	private PackStatsArea packStatsArea;
	private PackChallengesArea packChallengeArea;

	#region GUI Callbacks

	public override void OnInit()
	{
		// The container is initialised before any of the lookups below, which all start from it.
		container = GetComponent<UIContainer>();
		container.Initialise();

		ContentList = container.GetContainer("Content");
		DefaultScrollPos = ContentList.GetComponent<RectTransform>().anchoredPosition;

		// Each of the four sections pulls its children from ContentList, so ContentList must be
		// found first.
		InitialisePackInfo();

		InitialisePlayArea();

		InitialisePackStats();

		InitialiseChallenges();
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		// Refreshes the shared text animation view on every update, whatever keys are present.
		MELLENIA.GUI.GUISystem.Instance.UpdateView("TextAnims");
		
		if (param != null && param.ContainsKey("bundle"))
		{
			Bundle = param["bundle"] as MusicBundle;

			// The same pack art is loaded into both the cover image and the background image.
			MELLENIAContentProvider.Instance.LoadTexture(Bundle.packArt, packInfo.imageCover.SetImageCallback);

			MELLENIAContentProvider.Instance.LoadTexture(Bundle.packArt, packInfo.packBGImage.SetImageCallback);

			// With localisation on, the bundle id and the description id are used as lookup keys;
			// otherwise the raw name and description are shown.
			if(UILocalisation.Instance.Enabled)
			{
				packInfo.textboxName.SetLocalisationKey(Bundle.bundleId);
				packInfo.textboxName.Localise();
				packInfo.textboxDescription.SetLocalisationKey(Bundle.DescriptionLocalisationId);
				packInfo.textboxDescription.Localise();
			}
			else
			{
				packInfo.textboxName.SetText(Bundle.Name);
				packInfo.textboxDescription.SetText(Bundle.Description);
			}

			boughtBundleData = PlayerProfile.Instance.GetBoughtBundleData(Bundle.bundleId);
			levelStars[0] = boughtBundleData.starsLevel1;
			levelStars[1] = boughtBundleData.starsLevel2;
			levelStars[2] = boughtBundleData.starsLevel3;

			// Unlock rule: level 1 is always open, and each later level opens only when the
			// previous level has all three stars. Once one level is locked, every later level
			// stays locked. Example: stars 3, 2, 3 leave levels 1 and 2 open, and level 3 is
			// locked because level 2 has only two stars.
			bool lockRestOfLevels = false;
			for(int i = 0; i < 3; i++)
			{
				if(!lockRestOfLevels && (i == 0 || levelStars[i-1] == 3))
				{
					levelSelect.levelSelectButtons[i].imageLock.Hide();
					// Shows the first levelStars[i] stars and hides the rest, so a value of 2
					// shows Star1 and Star2 and hides Star3.
					for(int j = 0; j < levelStars[i]; j++)
					{
						levelSelect.levelSelectButtons[i].starImages[j].Show();
					}
					for (int j = levelStars[i]; j < 3; j++)
					{
						levelSelect.levelSelectButtons[i].starImages[j].Hide();
					}
					unlocked[i] = true;
				}
				else
				{
					// A locked level shows its lock overlay and no stars.
					levelSelect.levelSelectButtons[i].imageLock.Show();
					for (int j = 0; j < 3; j++)
					{
						levelSelect.levelSelectButtons[i].starImages[j].Hide();
					}
					unlocked[i] = false;
					lockRestOfLevels = true;
				}

			}

			if (fadeRoutine != null)
			{
				StopCoroutine(fadeRoutine);
			}
			// The pulse goes to the furthest level reached: level 3 when level 2 has three stars,
			// otherwise level 2 when level 1 has three, otherwise level 1.
			if (levelStars[1] == 3)
			{
				// The StopCoroutine calls elsewhere build a fresh enumerator, so the running pulse
				// is stopped above through its handle before a new one starts.
				fadeRoutine = StartCoroutine(PlayFadeAnim(levelSelect.levelSelectButtons[2].playFade.GetComponent<CanvasGroup>()));
			}
			else if (levelStars[0] == 3)
			{
				fadeRoutine = StartCoroutine(PlayFadeAnim(levelSelect.levelSelectButtons[1].playFade.GetComponent<CanvasGroup>()));
			}
			else
			{
				fadeRoutine = StartCoroutine(PlayFadeAnim(levelSelect.levelSelectButtons[0].playFade.GetComponent<CanvasGroup>()));
			}
		}

		if(param != null && param.ContainsKey("BundleStats"))
		{
			// This is a direct cast, so the entry must be a PackStats value; its fields are passed
			// straight to the button textboxes.
			PackStatsController.PackStats stats = (PackStatsController.PackStats)param["BundleStats"];
			packStatsArea.chartPosition.Textbox.SetText(stats.ChartPosition);
			packStatsArea.highestScore.Textbox.SetText(stats.HighScore);
			packStatsArea.battlesPlayed.Textbox.SetText(stats.BattlesPlayed);
			packStatsArea.battlesWon.Textbox.SetText(stats.BattlesWon);
			packStatsArea.winLossRatio.Textbox.SetText(stats.WinRatio);
		}

		// This section runs on every update, using the last Bundle and boughtBundleData stored by
		// a "bundle" update.
		int tracksLevel1 = Bundle.level1.tracks.Count;
		int tracksLevel2 = Bundle.level2.tracks.Count;
		int tracksLevel3 = Bundle.level3.tracks.Count;

		int songsLevel1 = boughtBundleData.tracksAnsweredLevel1.Count;
		int songsLevel2 = boughtBundleData.tracksAnsweredLevel2.Count;
		int songsLevel3 = boughtBundleData.tracksAnsweredLevel3.Count;

		// Mastery is the plain mean of the three levels' answered fractions, not total answered
		// over total tracks. Example: 5 of 10, 10 of 10 and 0 of 20 give (0.5 + 1 + 0) / 3 = 0.5,
		// shown as 50%; pooled counts would give 15 of 40.
		float levelFraction1 = (float)songsLevel1/(float)tracksLevel1;
		float levelFraction2 = (float)songsLevel2/ (float)tracksLevel2;
		float levelFraction3 = (float)songsLevel3 / (float)tracksLevel3;
		float songsInsideLevel = (float)songsLevel1 + (float)songsLevel2 + (float)songsLevel3;
		float masteryAveage = (levelFraction1 + levelFraction2 + levelFraction3) / 3f;
		float songsMastered = (masteryAveage * 100f);
		// Mathf.RoundToInt rounds a half to the even number, so a mastery of 0.125 gives 12.5 and
		// is shown as 12%.
		packStatsArea.songsMastered.Textbox.SetText(Mathf.RoundToInt(songsMastered).ToString() + "%");

		// Entry i gets the challenge type whose value is i, so ChallengeType values 0 to 15 fill
		// the entries in order.
		for(int i = 0; i < 16; i++)
		{
			packChallengeArea.Challenges[i].SetData(Bundle, (ChallengeType)i);
			packChallengeArea.Challenges[i].Show();
		}

		// During the tutorial only level 1 and its highlight stay visible; the other levels, the
		// stats and the challenges are hidden, and all of them are shown again otherwise.
		if(TutorialManager.Instance.IsTutorialActive)
		{
			levelSelect.levelSelectButtons[1].container.Hide();
			levelSelect.levelSelectButtons[2].container.Hide();
			packStatsArea.container.Hide();
			packChallengeArea.container.Hide();
			TutorialHighlight.Show();
		}
		else
		{
			levelSelect.levelSelectButtons[1].container.Show();
			levelSelect.levelSelectButtons[2].container.Show();
			packStatsArea.container.Show();
			packChallengeArea.container.Show();
			TutorialHighlight.Hide();
		}

		ContentList.GetComponent<RectTransform>().anchoredPosition = DefaultScrollPos;
	}

	public override void ShowGui(Dictionary<string, object> param = null)
	{
		// Before OnInit has set container, the view only activates its GameObject and skips the
		// overlay reset and the opening animation.
		if (container == null)
		{
			gameObject.SetActive(true);
			return;
		}

		container.Show();
		// Starts every play overlay fully transparent; the pulse coroutine fades only one of them
		// in.
		for (int i = 0; i < 3; i++)
		{
			levelSelect.levelSelectButtons[i].playFade.GetComponent<CanvasGroup>().alpha = 0f;
		}

		DefaultStartUpAnim();
	}

	public override void HideGui()
	{
		StopCoroutine(PlayFadeAnim(null));

		DefaultCloseDownAnim();
	}
    #endregion

    #region Packinfo

    void InitialisePackInfo()
    {
        var pack = ContentList.GetContainer("PackInfo");

		packInfo.container = pack;
		
        packInfo.imageCover = pack.GetElement<UIImage>("PackImage");
		packInfo.packBGImage = pack.GetElement<UIImage>("PackArtBG");
		packInfo.textboxName = pack.GetElement<UITextbox>("Name");
        packInfo.textboxDescription = pack.GetElement<UITextbox>("Description");
    }
    #endregion

    #region Play area

    /// <summary>
    /// Builds the three level entries from children named Level1 to Level3. Each entry has a
    /// PlayButton, a PlayFade overlay, an image named Fade that serves as the lock overlay, and
    /// Star1 to Star3.
    /// </summary>
    void InitialisePlayArea()
    {
		var playArea = ContentList.GetContainer("PlayArea");

		levelSelect.container = playArea;
		
		var tutFade = playArea.GetElement<UIImage>("TutorialFade");
        levelSelect.TutFade = tutFade;
		
        levelSelect.levelSelectButtons = new LevelSelectButton[3];

        for (int i = 0; i < 3; ++i)
        {
			// LevelSelectButton is a struct, so this is a copy; it is filled here and written back
			// into the array at the end of the loop.
			var lvlBtn = levelSelect.levelSelectButtons[i];
			lvlBtn.container = playArea.GetContainer(string.Format("Level{0}", (i + 1)));

			var levelCont = lvlBtn.container;

			lvlBtn.buttonPlay = levelCont.GetElement<UIButton>("PlayButton");
			lvlBtn.playFade = levelCont.GetElement<UIImage>("PlayFade");
			lvlBtn.imageLock = levelCont.GetElement<UIImage>("Fade");

			lvlBtn.starImages = new UIImage[3];
            for (int s = 0; s < 3; ++s)
            {
                lvlBtn.starImages[s] = levelCont.GetElement<UIImage>(string.Format("Star{0}", s + 1));
            }

            // Copies the loop index so each listener keeps its own level number instead of the
            // loop's final value.
            var localScopeI = i;
            lvlBtn.buttonPlay.AddListener(() => { OnPlayButtonPressed(localScopeI); });

            levelSelect.levelSelectButtons[i] = lvlBtn;
        }

		// The tutorial highlight lives inside the first level's container, which is the one level
		// left visible during the tutorial.
		TutorialHighlight = levelSelect.levelSelectButtons[0].container.GetContainer("TutHighlight");
		TutorialMessage = TutorialHighlight.GetElement<UITextbox>("TutMessage");

		// Sized for the three levels; UpdateGui fills both arrays.
		levelStars = new int[3];
		unlocked = new bool[3];
    }
	#endregion

	#region Pack Stats

	void InitialisePackStats()
    {
        var packStats = ContentList.GetContainer("PackStats");

		packStatsArea.container = packStats;
		
        packStatsArea.chartPosition = packStats.GetElement<UIButton>("ChartPosition");
        packStatsArea.highestScore = packStats.GetElement<UIButton>("HighestScore");
        packStatsArea.battlesPlayed = packStats.GetElement<UIButton>("BattlesPlayed");
        packStatsArea.battlesWon = packStats.GetElement<UIButton>("BattlesWon");
        packStatsArea.winLossRatio = packStats.GetElement<UIButton>("WinLossRatio");
        packStatsArea.songsMastered = packStats.GetElement<UIButton>("SongsMastered");

        // Both the score button and the chart-position button raise the same highest-score event.
        packStatsArea.highestScore.AddListener(OnHighestScoreButtonPressed);
		packStatsArea.chartPosition.AddListener(OnHighestScoreButtonPressed);
    }
	#endregion

	#region Challenges

	/// <summary>
	/// Parents all sixteen clones under PackChallenges before the container is initialised. Each
	/// clone is then bound by its name and hidden until UpdateGui gives it data.
	/// </summary>
	void InitialiseChallenges()
	{
		var packChallenges = ContentList.GetContainer("PackChallenges");
		packChallengeArea.container = packChallenges;
		packChallengeArea.Challenges = new PackStatsChallenge[16];

		for (int i = 0; i < 16; ++i)
		{
			var BntPrefab = Instantiate(this.PackChallengeOBJ);
			BntPrefab.name = string.Format(ChallengeNameFormat, i);
			BntPrefab.transform.SetParent(packChallenges.transform);
			// SetParent keeps the world transform by default, so the local scale is reset to one
			// after reparenting.
			BntPrefab.transform.localScale = Vector3.one;
			BntPrefab.EvChallengeButtonPressed += OnChallengeButtonPressed;
			packChallengeArea.Challenges[i] = BntPrefab;
		}

		packChallenges.Initialise();

		for (int i = 0; i < 16; ++i)
        {
			packChallengeArea.Challenges[i].Init(packChallenges, string.Format(ChallengeNameFormat, i));
			packChallengeArea.Challenges[i].Hide();
        }
	}

	void OnChallengeButtonPressed(ChallengeType type, string bundleID)
	{
		if (EvChallengePressed != null)
		{
			EvChallengePressed(type, bundleID );
		}
	}
	#endregion

	#region Button callbacks

	void OnHighestScoreButtonPressed()
    {
		StopCoroutine(PlayFadeAnim(null));
		if (EvHighestScoreButtonPressed != null)
        {
			EvHighestScoreButtonPressed(Bundle.bundleId);
        }
    }

	/// <summary>
	/// A locked level opens the locked-level popup, passing the zero-based index as a string ("0"
	/// for level 1), and raises no play event.
	/// </summary>
	void OnPlayButtonPressed(int index)
    {
		if (!unlocked[index])
		{
			var param = new Dictionary<string, object>
			{
				{ "Level", index.ToString() },
			};
			GUISystem.Instance.ShowPopup("LockedLevelPopup", param);
			return;
		}

        if (EvPlayButtonPressed != null)
        {
            StopCoroutine(PlayFadeAnim(null));
            EvPlayButtonPressed(index);
        }
    }

	/// <summary>
	/// Endless pulse on one play overlay. After a 2 s wait, it fades to 0.7 alpha over 0.8 s and
	/// back to 0 over 0.4 s, four times at 1.65 s per pulse, then rests 10 s before repeating. It
	/// never ends by itself, so it runs until it is stopped through fadeRoutine or its GameObject
	/// is deactivated.
	/// </summary>
	IEnumerator PlayFadeAnim(CanvasGroup cg)
	{
		while (true)
		{

			yield return new WaitForSeconds(2f);
			cg.DOFade(0.7f, 0.8f);
			yield return new WaitForSeconds(1f);
			cg.DOFade(0, 0.4f);
			yield return new WaitForSeconds(0.65f);
			cg.DOFade(0.7f, 0.8f);
			yield return new WaitForSeconds(1f);
			cg.DOFade(0, 0.4f);
			yield return new WaitForSeconds(0.65f);
			cg.DOFade(0.7f, 0.8f);
			yield return new WaitForSeconds(1f);
			cg.DOFade(0, 0.4f);
			yield return new WaitForSeconds(0.65f);
			cg.DOFade(0.7f, 0.8f);
			yield return new WaitForSeconds(1f);
			cg.DOFade(0, 0.4f);
			yield return new WaitForSeconds(10f);
		}		
	}
	#endregion
}
