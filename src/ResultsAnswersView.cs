/*
 * Presents the end-of-game results: a pack summary with score and stars, ten answer rows for the
 * quiz tracks, a leaderboard of the top three plus the local player, and a tutorial overlay.
 * OnInit caches every element by name and wires the buttons. UpdateGui then fills whichever of the
 * "resultsData", "leaderData" and "playerData" keys it receives, so leaderboard data can come in a
 * later call than the results. The trackData array, filled from the current game's quizzes, is
 * shared by UpdateGui and the row button handlers, which raise public events with the pressed
 * row's track.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.BackendConnection;
using MELLENIA.Utils;

public class ResultsAnswersView : GuiBaseView
{
    private struct TutorialArea
    {
        public UIContainer container;

        public UITextbox title;
        public UITextbox message;

        public UIButton okButton;
    }

    /// <summary>
    /// Pack summary area; imageStars holds Star1 to Star3, and the two buttons switch between the
    /// answers and leaderboard tabs.
    /// </summary>
    private struct PlayerSubview
    {
        public UIContainer container;
        public UIContainer packCont;

        public UITextbox packName;
        public UITextbox textboxScore;
        public UIImage packImage;
        public UIImage BlurBGImage;
        public UIImage[] imageStars;

        public UIButton buttonAnswers;
        public UIButton buttonLeaderboard;
    }

    private struct AnswersSubview
    {
        public UIContainer container;
        public UIContainer scrollContainer;

        // 10 of these
        public AnswerContentSubview[] answerContents;
    }

    /// <summary>
    /// One answer row: track text and art, play and pause icons, a plus/minus pair for My Music,
    /// and the store button area.
    /// </summary>
    private struct AnswerContentSubview
    {
        public UIContainer container;
        public UIContainer trackDataContainer;
        public UIContainer appleContainer;

        public UITextbox textboxTitle;
        public UITextbox textboxArtist;

        public UIImage imageAlbumArt;
        public UIImage imageCorrect;
        public UIImage imagePlay;
        public UIImage imagePause;
        public UIImage imagePlus;
        public UIImage imageMinus;
        public UIImage imageApple;
        public UIImage imageAndroid;
        public UIImage imageFade;

        public UIButton buttonPlay;
        public UIButton buttonMyMusic;
        public UIButton buttonCTA;
    }

    /// <summary>
    /// Entries 0 to 2 are the rows named Leader1 to Leader3, and entry 3 is the local player's row.
    /// </summary>
    private struct LeaderboardSubview
    {
        public UIContainer container;

        // 3 + the player
        public LeaderboardEntrySubview[] entries;
    }

    private struct LeaderboardEntrySubview
    {
        public UIContainer container;

        public UITextbox textboxRank;
        public UITextbox textboxName;
        public UITextbox textboxScore;
        public UIImage imageProfile;
    }

    private const string DefaultName = "Loading...";
    private const string UnknownText = "?";

    private TutorialArea tutArea;
    private PlayerSubview player;
    private AnswersSubview answers;
    private LeaderboardSubview leaderboard;

    /// <summary>
    /// Right-answer track for each of the ten rows, written by UpdateGui and read by the button
    /// handlers, so a row's events report the track shown in that row.
    /// </summary>
    private TrackData[] trackData;
    /// <summary>
    /// Row whose play icon currently shows pause; StopCurrentTrack sets it to -1.
    /// </summary>
    private int currentTrackIndex = 0;

    /// <summary>
    /// Tint for a row's correct image: RightAnswerButtonColor when the player earned discs on that
    /// track, WrongAnswerButtonColor otherwise.
    /// </summary>
    [SerializeField]
    private Color RightAnswerButtonColor;
    [SerializeField]
    private Color WrongAnswerButtonColor;

    public event Action EvOnTutOkButtonPressed;

    public event Action<TrackData> EvPlayButtonPressed;
    public event Action<TrackData, int> EvMyMusicButtonPressed;
    public event Action<TrackData> EvAmazonButtonPressed;
    public event Action<TrackData> EvITunesButtonPressed;

    /// <summary>
    /// Position of the scroll content captured in OnInit and restored at the end of UpdateGui, so
    /// each results display starts from that position.
    /// </summary>
    private Vector2 ScrollDefaultPos;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        // Grab references
        tutArea.container = container.GetContainer("TutorialOverlay");
        tutArea.title = tutArea.container.GetElement<UITextbox>("Title");
        tutArea.message = tutArea.container.GetElement<UITextbox>("Message");
        tutArea.okButton = tutArea.container.GetElement<UIButton>("OkButton");
        tutArea.okButton.AddListener(() =>
        {
            if (EvOnTutOkButtonPressed != null)
            {
                EvOnTutOkButtonPressed();
            }
        });

        UIContainer viewContainer;
        UIContainer trackDataContainer;
        UIContainer appleContainer;
        UIContainer subContainer;

        player.container =  viewContainer =  container.GetContainer("PlayerSubview");
        player.packCont = viewContainer.GetContainer("Playlist");
        player.packImage = player.packCont.GetElement<UIImage>("PackImage");
        player.BlurBGImage = player.packCont.GetElement<UIImage>("PackArtBG");
        player.packName = player.packCont.GetElement<UITextbox>("PackName");
        player.textboxScore = player.packCont.GetElement<UITextbox>("Score");
        player.imageStars = new UIImage[3];
        // Stars are named Star1 to Star3, hence i + 1.
        for (int i = 0; i < 3; ++i)
        {
            player.imageStars[i] = player.packCont.GetElement<UIImage>(string.Format("Star{0}", i + 1));
        }
        player.buttonAnswers = viewContainer.GetElement<UIButton>("AnswersButton");
        player.buttonLeaderboard = viewContainer.GetElement<UIButton>("LeaderboardButton");

        player.buttonAnswers.AddListener(OnAnswersButtonPressed);
        player.buttonLeaderboard.AddListener(OnLeaderboardButtonPressed);

        answers.container = viewContainer = container.GetContainer("AnswersSubview");
        UIContainer answerParent = viewContainer;

        answers.answerContents = new AnswerContentSubview[10];
        trackData = new TrackData[10];
        for (int i = 0; i < 10; ++i)
        {
            // Each lambda needs its own copy of the row number; capturing i would give every
            // listener the loop's final value of 10.
            int index = i;
            // The same Content container is looked up on every pass, so scrollContainer and
            // ScrollDefaultPos end up holding its values from before any scrolling.
            answers.scrollContainer = viewContainer = answerParent.GetContainer("Content");
            ScrollDefaultPos = answers.scrollContainer.GetComponent<RectTransform>().anchoredPosition;
            // Rows are named ResultsTrack1 to ResultsTrack10; viewContainer now points at Content,
            // which holds the rows.
            answers.answerContents[i].container = subContainer = viewContainer.GetContainer(string.Format("ResultsTrack{0}", i + 1));
            answers.answerContents[i].imageFade = subContainer.GetElement<UIImage>("Fade");
            answers.answerContents[i].trackDataContainer = trackDataContainer = subContainer.GetContainer("TrackData");
            answers.answerContents[i].textboxTitle = trackDataContainer.GetElement<UITextbox>("SongTitle");
            answers.answerContents[i].textboxArtist = trackDataContainer.GetElement<UITextbox>("Artist");
            answers.answerContents[i].imagePlay = trackDataContainer.GetElement<UIImage>("PlayIcon");
            answers.answerContents[i].imagePause = trackDataContainer.GetElement<UIImage>("PauseIcon");
            answers.answerContents[i].imageAlbumArt = trackDataContainer.GetElement<UIImage>("AlbumImage");
            answers.answerContents[i].imageCorrect = trackDataContainer.GetElement<UIImage>("CorrectImg");
            answers.answerContents[i].buttonPlay = trackDataContainer.GetElement<UIButton>("PlayButton");
            answers.answerContents[i].buttonPlay.AddListener(() =>
            {
                OnPlayButtonPressed(index);
            });

            answers.answerContents[i].buttonMyMusic = subContainer.GetElement<UIButton>("PlusButton");
            answers.answerContents[i].buttonMyMusic.AddListener(() =>
            {
                OnMyMusicButtonPressed(index);
            });
            answers.answerContents[i].imagePlus = subContainer.GetElement<UIImage>("PlusIcon");
            answers.answerContents[i].imageMinus = subContainer.GetElement<UIImage>("MinusIcon");
            answers.answerContents[i].appleContainer = appleContainer = trackDataContainer.GetContainer("BuyNowButton");
            answers.answerContents[i].imageAndroid = appleContainer.GetElement<UIImage>("AndroidIcon");
            answers.answerContents[i].imageApple = appleContainer.GetElement<UIImage>("AppleIcon");
            answers.answerContents[i].buttonCTA = appleContainer.GetElement<UIButton>("CTAButton");
            // The Android icon is shown and the Apple one hidden, and the CTA button raises
            // EvAmazonButtonPressed.
            answers.answerContents[i].imageAndroid.Show();
            answers.answerContents[i].imageApple.Hide();
            answers.answerContents[i].buttonCTA.AddListener(() =>
            {
                OnAmazonButtonPressed(index);
            });
        }

        leaderboard.container = viewContainer = container.GetContainer("LeaderboardSubview");
        UIContainer entryViewContainer = viewContainer;

        leaderboard.entries = new LeaderboardEntrySubview[4];
        for (int i = 0; i < 3; ++i)
        {
            leaderboard.entries[i].container = entryViewContainer.GetContainer(string.Format("Leader{0}", i + 1));
        }
        leaderboard.entries[3].container = entryViewContainer.GetContainer("Player");
        // Entries are structs, so each one is copied to a local, filled, and written back into the
        // array; without the write-back the array would keep null element references.
        for (int i = 0; i < 4; ++i)
        {
            LeaderboardEntrySubview entry = leaderboard.entries[i];
            UIContainer textContainer = entry.container;

            entry.textboxRank = textContainer.GetElement<UITextbox>("Number");
            entry.textboxName = textContainer.GetElement<UITextbox>("Name");
            entry.imageProfile = textContainer.GetElement<UIImage>("ProfilePicture");
            entry.textboxScore = textContainer.GetElement<UITextbox>("Score");

            leaderboard.entries[i] = entry;
        }
    }

    public override void ShowGui(System.Collections.Generic.Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }
        container.Show();
        
        // Places the view at the base class's default position before the start-up animation runs.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(defaultXPos, defaultYPos);

        DefaultStartUpAnim();


        // Sends SoloMode = true to the view registered as "TextAnims".
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("SoloMode", true);
        GUISystem.Instance.UpdateView("TextAnims", dict);

    }

    public override void HideGui()
    {
        // Album art is cleared only when the view has a container, but the close animation runs in
        // both cases.
        if (container != null)
        {           
            ClearImages();
        }

        DefaultCloseDownAnim();
    }

    /// <summary>
    /// Clears each row's album art; nothing happens if OnInit never built the rows.
    /// </summary>
    private void ClearImages()
    {
        if (answers.answerContents != null)
        {
            for (int i = 0; i < answers.answerContents.Length; i++)
            {
                answers.answerContents[i].imageAlbumArt.ClearImage();
            }

            Debug.Log("Cleared " + answers.answerContents.Length + " Images");
        }

    }
    // The results data should be passed in through the use of params
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null)
        {
            if (param.ContainsKey("resultsData"))
            {
                // The value must be a GameplayResultsContainerData; with any other type the
                // as-cast yields null and the first use of data throws.
                GameplayResultsContainerData data = param["resultsData"] as GameplayResultsContainerData;

                // Update contents
                if (UnitySingleton<UILocalisation>.Instance.Enabled)
                {
                    // With localisation on, the bundle id itself serves as the localisation key;
                    // otherwise the name is read from the bundle record.
                    player.packName.SetLocalisationKey(data.BundleId);
                    player.packName.Localise();
                }
                else
                {
                    player.packName.SetText(MELLENIAContentProvider.Instance.GetBundle(data.BundleId).Name);
                }

                player.textboxScore.SetText(data.TotalDiscs.ToString());

                // The same pack art is requested twice, once for the pack image and once for the
                // blurred background behind it.
                MELLENIAContentProvider.Instance.LoadTexture(MELLENIAContentProvider.Instance.GetBundle(data.BundleId).packArt, player.packImage.SetImageCallback);
                MELLENIAContentProvider.Instance.LoadTexture(MELLENIAContentProvider.Instance.GetBundle(data.BundleId).packArt, player.BlurBGImage.SetImageCallback);
                
                // A star shows when its index is below TotalStars: with 2, Star1 and Star2 show
                // and Star3 hides; 0 hides all of them and 3 or more shows all of them.
                for (int i = 0; i < 3; ++i)
                {
                    player.imageStars[i].ShowHide(i < data.TotalStars);
                }
                // The view opens on the answers tab.
                answers.container.Show();

                // Update answer contents
                PlayerGame game = MELLENIA.Utils.Singleton<GameplayModule>.Instance.CurrentGame;
                PlayerData pdata = game.playerOne;
                for (int i = 0; i < 10; ++i)
                {
                    GameQuiz quiz = game.Quizes[i];
                    TrackData track = trackData[i] = quiz.RightAnswer;

                    PlayerTrackData playerTrackAnswer = pdata.trackData[i];
                    // A track counts as correct when the player earned at least one disc on it.
                    bool isCorrect = playerTrackAnswer.discsEarned > 0;

                    answers.answerContents[i].imageCorrect.Color = isCorrect ? RightAnswerButtonColor : WrongAnswerButtonColor;

                    MELLENIAContentProvider.Instance.LoadTexture(track.albumArtworkCode, answers.answerContents[i].imageAlbumArt.SetImageCallback);
                    answers.answerContents[i].textboxTitle.SetText(track.name);
                    answers.answerContents[i].textboxArtist.SetText(track.author);

                    // Must follow the trackData[i] assignment above, because it looks the track up
                    // in trackData.
                    SetLoveButtonColours(i);

                    // Resets each row to the play icon, clearing any pause state left from an
                    // earlier display.
                    answers.answerContents[i].imagePlay.Show();
                    answers.answerContents[i].imagePause.Hide();
                }

                // Hide the leaderboard until leaderboard data has come in
                leaderboard.container.Hide();

                // Set the contents to default
                SetDefaultLeaderboard();
            }

            // Fills at most three rows: with two entries, rows 1 and 2 are filled and shown and
            // row 3 is hidden. leaderData must be a non-null List<LeaderboardEntry>.
            if (param.ContainsKey("leaderData"))
            {
                List<LeaderboardEntry> leaderData = param["leaderData"] as List<LeaderboardEntry>;

                int limit = Mathf.Min(leaderData.Count, 3);

                for (int i = 0; i < limit; ++i)
                {
                    LeaderboardEntrySubview entry = leaderboard.entries[i];
                    LeaderboardEntry data = leaderData[i];

                    entry.textboxRank.SetText(data.Rank.ToString());
                    // A custom picture is loaded only when the name is non-empty and differs from
                    // the default picture's name; otherwise the default sprite is set directly.
                    if ((data.ProfilePicture != null
                        && data.ProfilePicture != string.Empty
                        && data.ProfilePicture != GUILinks.Instance.DefaultProfilePicture.name))
                    {
                        MELLENIAContentProvider.Instance.LoadPlayerIcon(data.GetPlayerData(), entry.imageProfile.SetImageCallback);
                    }
                    else
                    {
                        entry.imageProfile.SetImage(GUILinks.Instance.DefaultProfilePicture);
                    }
                    entry.textboxName.SetText(data.UserName);
                    entry.textboxScore.SetText(data.Score.ToString());

                    entry.container.Show();
                }

                for (int i = limit; i < 3; ++i)
                {
                    leaderboard.entries[i].container.Hide();
                }
            }

            if (param.ContainsKey("playerData"))
            {
                List<LeaderboardEntry> playerEntry = param["playerData"] as List<LeaderboardEntry>;

                // This return also skips the tutorial handling, the unfade and the scroll reset at
                // the end of the method.
                if (playerEntry == null || playerEntry.Count == 0)
                {
                    return;
                }

                LeaderboardEntrySubview entry = leaderboard.entries[3];
                // Picks the entry whose UserId matches the signed-in user's id held by the server
                // connection.
                LeaderboardEntry data = playerEntry.Find(
                    le => le.UserId == ServerConnection.Instance.GamesparkUserId
                );

                entry.textboxRank.SetText(data.Rank.ToString());
                if ((data.ProfilePicture != null
                    && data.ProfilePicture != string.Empty
                    && data.ProfilePicture != GUILinks.Instance.DefaultProfilePicture.name))
                {
                    MELLENIAContentProvider.Instance.LoadPlayerIcon(data.GetPlayerData(), entry.imageProfile.SetImageCallback);
                }
                else
                {
                    entry.imageProfile.SetImage(GUILinks.Instance.DefaultProfilePicture);
                }
                entry.textboxName.SetText(data.UserName);
                entry.textboxScore.SetText(data.Score.ToString());

                // Row 3 is shown even while the leaderboard container stays hidden, until the
                // leaderboard tab is chosen.
                entry.container.Show();
            }
        }

        // Determine if the tutorial is playing and the correct components should be displayed
        if (TutorialManager.Instance.IsTutorialActive)
        {
            tutArea.container.Show();

            Dictionary<string, object> guiParams = new Dictionary<string, object>();
            guiParams.Add("ShowTutorialFooter", true);
            GUISystem.Instance.UpdateView("Top", guiParams);
        }
        else
        {
            GUISystem.Instance.UpdateView("Top", null);
            tutArea.container.Hide();
        }
        
        // Runs on every call that gets this far, including one with null param.
        UnfadeAll();

        answers.scrollContainer.GetComponent<RectTransform>().anchoredPosition = ScrollDefaultPos;
    }

    /// <summary>
    /// Resets all four rows to the default picture, "Loading..." and "?"; only the player's rank
    /// becomes "?", and the top three keep their previous rank text.
    /// </summary>
    private void SetDefaultLeaderboard()
    {
        for (int i = 0; i < leaderboard.entries.Length; ++i)
        {
            leaderboard.entries[i].imageProfile.SetImage(GUILinks.Instance.DefaultProfilePicture);
            leaderboard.entries[i].textboxName.SetText(DefaultName);
            leaderboard.entries[i].textboxScore.SetText(UnknownText);
        }
        leaderboard.entries[3].textboxRank.SetText(UnknownText);
    }

    /// <summary>
    /// The two tab handlers show one of answers or leaderboard and hide the other.
    /// </summary>
    private void OnAnswersButtonPressed()
    {
        answers.container.Show();
        leaderboard.container.Hide();
    }

    private void OnLeaderboardButtonPressed()
    {
        answers.container.Hide();
        leaderboard.container.Show();
    }

    /// <summary>
    /// Swaps the row to the pause icon and records it only when a listener is attached; with no
    /// listener, pressing play changes nothing.
    /// </summary>
    private void OnPlayButtonPressed(int index)
    {
        if (EvPlayButtonPressed != null)
        {
            answers.answerContents[index].imagePlay.Hide();
            answers.answerContents[index].imagePause.Show();
            EvPlayButtonPressed(trackData[index]);

            currentTrackIndex = index;
        }
    }
    /// <summary>
    /// Restores the play icon on the recorded row and sets the record to -1; it expects
    /// currentTrackIndex to be a row index from 0 to 9.
    /// </summary>
    public void StopCurrentTrack()
    {
        answers.answerContents[currentTrackIndex].imagePause.Hide();
        answers.answerContents[currentTrackIndex].imagePlay.Show();
        currentTrackIndex = -1;

    }
    /// <summary>
    /// Shows the fade overlay on every row except index; UnfadeAll removes all of them.
    /// </summary>
    private void FadeRest(int index)
    {
     
        for (int i = 0; i < answers.answerContents.Length; i++)
        {
            if(i != index)
            {
                answers.answerContents[i].imageFade.Show();
            }
        }
    }

    private void UnfadeAll()
    {
      
        for (int i = 0; i < answers.answerContents.Length; i++)
        {
                answers.answerContents[i].imageFade.Hide();
        }
    }
    /// <summary>
    /// Passes the row index along with the track, so the listener can tell which row was pressed.
    /// </summary>
    private void OnMyMusicButtonPressed(int index)
    {
        if (EvMyMusicButtonPressed != null)
        {
            EvMyMusicButtonPressed(trackData[index], index);
        }
    }

    private void OnAmazonButtonPressed(int index)
    {
        if (EvAmazonButtonPressed != null)
        {
            EvAmazonButtonPressed(trackData[index]);
        }
    }

    /// <summary>
    /// Raises EvITunesButtonPressed with the given row's track.
    /// </summary>
    private void OnITunesButtonPressed(int index)
    {
        if (EvITunesButtonPressed != null)
        {
            EvITunesButtonPressed(trackData[index]);
        }
    }

    /// <summary>
    /// Public so a row's plus/minus icon can be refreshed from outside. It shows minus when the
    /// track's uniqueId is already in My Music and plus otherwise, and trackData[index] must
    /// already be set.
    /// </summary>
    public void SetLoveButtonColours(int index)
    {
        if (PlayerProfile.Instance.ExistsInMyMusic(trackData[index].uniqueId))
        {
            answers.answerContents[index].imageMinus.Show();
            answers.answerContents[index].imagePlus.Hide();
        }
        else
        {
            answers.answerContents[index].imageMinus.Hide();
            answers.answerContents[index].imagePlus.Show();
        }
    }
}
