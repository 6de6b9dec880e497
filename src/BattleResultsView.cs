/*
 * Shows the results of a head-to-head battle. The top panel shows the pack and each side's name,
 * score, picture and stars. Below it are ten rows, one per quiz, each showing the right answer's
 * art, title and artist with a marker coloured by whether a chosen player earned discs on it.
 * OnInit caches every widget and wires each row's buttons to handlers that raise public events
 * with that row's TrackData. UpdateGui reads the resultsData and playerData parameters and decides
 * which game player is the local user, to fill playerData and friendData. It ends by colouring the
 * rows for the local user, and the Me and Opponent buttons recolour them from those two records.
 */
using System;
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;

public class BattleResultsView : GuiBaseView
{
    /// <summary>
    /// Each event is raised only when a handler is attached. The buy event carries the BundleID
    /// stored by the last UpdateGui that had results data.
    /// </summary>
    public event Action<string> EvBuyPackButtonPressed;
    public event Action<TrackData> EvPlayButtonPressed;
    /// <summary>
    /// The int is the row index, the same value SetLoveButtonColours takes to refresh that row's
    /// plus and minus icons.
    /// </summary>
    public event Action<TrackData, int> EvMyMusicButtonPressed;
    public event Action<TrackData> EvAmazonButtonPressed;
    public event Action<TrackData> EvITunesButtonPressed;

    /// <summary>
    /// TrackData of each quiz's right answer, filled by UpdateGui. The row buttons index into it by
    /// row number.
    /// </summary>
    private TrackData[] trackData;
    /// <summary>
    /// Row whose play icon is currently swapped for pause. StopCurrentTrack sets it to -1.
    /// </summary>
    private int currentTrackIndex;

    /// <summary>
    /// UpdateGui fills these so that playerData holds the local user's game record and friendData
    /// the other side's, whichever game slot each one occupies.
    /// </summary>
    private PlayerData playerData;
    private PlayerData friendData;

    /// <summary>
    /// Marker colours set in the Inspector: the right colour when the player earned discs on that
    /// track, the wrong colour otherwise.
    /// </summary>
    [SerializeField] private Color RightAnswerButtonColor;
    [SerializeField] private Color WrongAnswerButtonColor;

    /// <summary>
    /// Header widgets. The pack details and both player panels sit inside the Playlist container.
    /// </summary>
    private struct PanelTop
    {
        public UIContainer container;
        public UIContainer packCont;
        public UIImage packImage;
        public UIImage packBGImage;
        public UITextbox packName;
        public UIButton buyPackButton;
        public UIButton MeButton;
        public UIButton FriendsButton;

        public PlayerPanel PlayerResults;
        public PlayerPanel FriendResults;
    }

    /// <summary>
    /// One side's name, score, picture and three star images named Star1 to Star3.
    /// </summary>
    private struct PlayerPanel
    {
        public UIContainer container;

        public UITextbox PlayerName;
        public UITextbox Score;
        public UIImage ProfilePicture;
        public UIImage[] imageStars;
    }
    
    private PanelTop TopPanel;

    /// <summary>
    /// Label inside the opponent panel that SetAwaitingResponse swaps with the opponent's score.
    /// </summary>
    private UITextbox awaitingResponse;

    private struct AnswersSubview
    {
        public UIContainer container;
        public UIContainer scrollContainer;
        public AnswerContentSubview[] answerContents;
    }

    /// <summary>
    /// Widgets of one result row. The row index matches both the quiz index and the trackData
    /// index.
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

    private struct PanelMain
    {
        public UIContainer container;
        public AnswersSubview answers;
    }

    private PanelMain MainPanel;
    /// <summary>
    /// Anchored position of the scroll content at the time OnInit ran.
    /// </summary>
    private Vector2 ScrollDefaultPos;

    /// <summary>
    /// Pack of the results being shown. It is kept between calls for the buy button and for the
    /// bought check in UpdateGui.
    /// </summary>
    private string BundleID;

    /// <summary>
    /// Looks every widget up once by child name. The later methods use only these cached
    /// references, so OnInit must run first.
    /// </summary>
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();

        container.Initialise();

        //top panel
        TopPanel.container = container.GetContainer("ResultsSubview");

        TopPanel.packCont = TopPanel.container.GetContainer("Playlist");
        TopPanel.packImage = TopPanel.packCont.GetElement<UIImage>("PackImage");
        TopPanel.packBGImage = TopPanel.packCont.GetElement<UIImage>("PackArtBG");
        TopPanel.packName = TopPanel.packCont.GetElement<UITextbox>("PackName");
        TopPanel.buyPackButton = TopPanel.packCont.GetElement<UIButton>("BuyButton");
        TopPanel.buyPackButton.AddListener(OnBuyPackButton);

        TopPanel.PlayerResults.container = TopPanel.packCont.GetContainer("Player");
        TopPanel.PlayerResults.PlayerName = TopPanel.PlayerResults.container.GetElement<UITextbox>("Name");
        TopPanel.PlayerResults.Score = TopPanel.PlayerResults.container.GetElement<UITextbox>("Score");
        TopPanel.PlayerResults.ProfilePicture = TopPanel.PlayerResults.container.GetElement<UIImage>("ProfilePic");
        TopPanel.PlayerResults.imageStars = new UIImage[3];
        for (int i = 0; i < 3; ++i)
        {
            TopPanel.PlayerResults.imageStars[i] = TopPanel.PlayerResults.container.GetElement<UIImage>($"Star{i + 1}");
        }

        TopPanel.FriendResults.container = TopPanel.packCont.GetContainer("Opponent");
        TopPanel.FriendResults.PlayerName = TopPanel.FriendResults.container.GetElement<UITextbox>("Name");
        awaitingResponse = TopPanel.FriendResults.container.GetElement<UITextbox>("AwaitingResponse");
        TopPanel.FriendResults.Score = TopPanel.FriendResults.container.GetElement<UITextbox>("Score");
        TopPanel.FriendResults.ProfilePicture = TopPanel.FriendResults.container.GetElement<UIImage>("ProfilePic");
        TopPanel.FriendResults.imageStars = new UIImage[3];
        for (int i = 0; i < 3; ++i)
        {
            TopPanel.FriendResults.imageStars[i] =
                TopPanel.FriendResults.container.GetElement<UIImage>($"Star{i + 1}");
        }


        TopPanel.MeButton = TopPanel.container.GetElement<UIButton>("MeButton");
        TopPanel.MeButton.AddListener(OnMeButtonPressed);
        TopPanel.FriendsButton = TopPanel.container.GetElement<UIButton>("OpponentButton");
        TopPanel.FriendsButton.AddListener(OnFriendsButtonPressed);

        //main panel

        MainPanel.container = container.GetContainer("PANEL-MAIN");

        // The chained assignment stores the answers container in the struct field and also keeps a
        // local alias for the loop.
        var answers = MainPanel.answers.container = MainPanel.container.GetContainer("AnswersSubview");
        // Ten rows and ten track slots, matching the ten quizzes that UpdateGui and the Me and
        // Opponent buttons read.
        MainPanel.answers.answerContents = new AnswerContentSubview[10];
        trackData = new TrackData[10];
        for (int i = 0; i < 10; ++i)
        {
            // Per-iteration copy of i for the lambdas below. A for loop has one shared variable,
            // so capturing i directly would leave every button seeing 10 once the loop ends.
            var it = i;
            var scrollContainer = MainPanel.answers.scrollContainer = answers.GetContainer("Content");
            ScrollDefaultPos = MainPanel.answers.scrollContainer.GetComponent<RectTransform>().anchoredPosition;
            // AnswerContentSubview is a struct, so this is a copy. It is filled in here and
            // written back into the array at the end of the iteration; without that step the array
            // would keep empty entries.
            var answer = MainPanel.answers.answerContents[i];

            answer.container = scrollContainer.GetContainer($"ResultsTrack{i + 1}");
            answer.imageFade = answer.container.GetElement<UIImage>("Fade");

            var trackData = answer.trackDataContainer = answer.container.GetContainer("TrackData");
            answer.textboxTitle = trackData.GetElement<UITextbox>("SongTitle");
            answer.textboxArtist = trackData.GetElement<UITextbox>("Artist");
            answer.imagePlay = trackData.GetElement<UIImage>("PlayIcon");
            answer.imagePause = trackData.GetElement<UIImage>("PauseIcon");
            answer.imageAlbumArt = trackData.GetElement<UIImage>("AlbumImage");
            answer.imageCorrect = trackData.GetElement<UIImage>("CorrectImg");

            answer.buttonPlay = trackData.GetElement<UIButton>("PlayButton");
            answer.buttonPlay.AddListener(() => { OnPlayButtonPressed(it); });
            answer.buttonMyMusic = answer.container.GetElement<UIButton>("PlusButton");
            answer.buttonMyMusic.AddListener(() => { OnMyMusicButtonPressed(it); });
            answer.imagePlus = answer.container.GetElement<UIImage>("PlusIcon");
            answer.imageMinus = answer.container.GetElement<UIImage>("MinusIcon");

            answer.appleContainer = trackData.GetContainer("BuyNowButton");
            answer.imageAndroid = answer.appleContainer.GetElement<UIImage>("AndroidIcon");
            answer.imageApple = answer.appleContainer.GetElement<UIImage>("AppleIcon");
            answer.buttonCTA = answer.appleContainer.GetElement<UIButton>("CTAButton");

            // Only the Android icon of the buy-now area is shown. The CTA button forwards the row
            // index like the other row buttons.
            answer.imageAndroid.Show();
            answer.imageApple.Hide();
            answer.buttonCTA.AddListener(() => { OnAmazonButtonPressed(it); });

            MainPanel.answers.answerContents[i] = answer;
        }
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Switches the TextAnims view into battle mode before this view fills itself.
        var paramsDict = new Dictionary<string, object>();
        paramsDict.Add("BattleMode", true);
        GUISystem.Instance.UpdateView("TextAnims", paramsDict);

        //Top Panel
        if (param != null && param.ContainsKey("resultsData"))
        {
            GameplayResultsContainerData data = param["resultsData"] as GameplayResultsContainerData;

            // With localisation on, the bundle id doubles as the key for the pack name. Otherwise
            // the bundle's own Name is shown.
            if (UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                TopPanel.packName.SetLocalisationKey(data.BundleId);
                TopPanel.packName.Localise();
            }
            else
            {
                TopPanel.packName.SetText(
                    MELLENIAContentProvider.Instance.GetBundle(data.BundleId).Name);
            }

            MELLENIAContentProvider.Instance.LoadTexture(
                MELLENIAContentProvider.Instance.GetBundle(data.BundleId).packArt, TopPanel.packImage.SetImageCallback);

            BundleID = data.BundleId;

            TopPanel.PlayerResults.PlayerName.SetText(PlayerProfile.Instance.DisplayName);
            // The local player's score is the total discs from the results data.
            TopPanel.PlayerResults.Score.SetText(data.TotalDiscs.ToString());
            string url = PlayerProfile.Instance.ProfilePicture;
            // A custom picture is only loaded when the URL is non-empty and differs from the
            // default picture's name. Otherwise the default sprite is set directly.
            if (url != null && url != string.Empty &&
                url != UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name)
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(PlayerProfile.Instance.GetPlayerData(),
                    TopPanel.PlayerResults.ProfilePicture.SetImageCallback);
                MELLENIAContentProvider.Instance.LoadTexture(url, TopPanel.PlayerResults.ProfilePicture.SetImageCallback);
            }
            else
            {
                TopPanel.PlayerResults.ProfilePicture.SetImage(
                    UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
            }

            // Shows the first TotalStars stars. With 2, Star1 and Star2 show and Star3 hides. 0
            // hides all three, and 3 or more shows all three.
            for (int i = 0; i < 3; ++i)
            {
                TopPanel.PlayerResults.imageStars[i].ShowHide((i < data.TotalStars));
            }

            //player
            var game = Singleton<GameplayModule>.Instance.CurrentGame;
            var player = game.playerOne;
            // Compares the game's first player with the user id ServerConnection reports, to
            // decide whether playerOne is the local user. Its record goes to playerData if so and
            // to friendData if not.
            var self = (game.playerOne.uid == ServerConnection.Instance.GamesparkUserId);
            if (self)
                playerData = player;
            else
                friendData = player;
            // Rows are filled from the game's first ten quizzes. The marker colour here follows
            // playerOne, but OnMeButtonPressed at the end of UpdateGui recolours the rows for the
            // local user.
            for (int i = 0; i < 10; ++i)
            {
                var quiz = game.Quizes[i];
                var track = trackData[i] = quiz.RightAnswer;
                var trackResult = player.trackData[i];

                // More than zero discs earned counts as right, and 0 gives the wrong colour.
                bool discsGranted = trackResult.discsEarned > 0;

                MainPanel.answers.answerContents[i].imageCorrect.Color =
                    discsGranted ? RightAnswerButtonColor : WrongAnswerButtonColor;

                // Album art loads asynchronously through the callback, while the title and artist
                // are set at once.
                MELLENIAContentProvider.Instance.LoadTexture(track.albumArtworkCode,
                    MainPanel.answers.answerContents[i].imageAlbumArt.SetImageCallback);
                MainPanel.answers.answerContents[i].textboxTitle.SetText(track.name);
                MainPanel.answers.answerContents[i].textboxArtist.SetText(track.author);
                SetLoveButtonColours(i);
            }
        }

        if (param != null && param.ContainsKey("playerData"))
        {
            GameplayPlayersPanelData data = param["playerData"] as GameplayPlayersPanelData;

            // A null or empty name falls back to the label Opponent.
            if (string.IsNullOrEmpty(data.playerTwoName))
                TopPanel.FriendResults.PlayerName.SetText("Opponent");
            else
                TopPanel.FriendResults.PlayerName.SetText(data.playerTwoName);

            if (string.IsNullOrEmpty(data.playerTwoDiscs.ToString()))
                TopPanel.FriendResults.Score.SetText("N/A");
            else
                TopPanel.FriendResults.Score.SetText(data.playerTwoDiscs.ToString());

            // Same picture rule as for the local player.
            string url = data.playerTwoProfilePicture;
            if (url != null && url != string.Empty &&
                url != UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name)
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(data.GetPlayerTwoData(),
                    TopPanel.FriendResults.ProfilePicture.SetImageCallback);
            }
            else
            {
                TopPanel.FriendResults.ProfilePicture.SetImage(
                    UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
            }

            // Shows the first playerTwoStars stars of the opponent panel, in the same way as the
            // player's stars.
            for (int i = 0; i < 3; ++i)
                TopPanel.FriendResults.imageStars[i].ShowHide((i < data.playerTwoStars));

            //player
            var game = Singleton<GameplayModule>.Instance.CurrentGame;
            var player = game.playerTwo;
            // Same test as above with the roles swapped: when playerOne is the local user,
            // playerTwo is the friend.
            var self = (game.playerOne.uid == ServerConnection.Instance.GamesparkUserId);
            if (self)
                friendData = player;
            else
                playerData = player;
        }

        // The buy button only appears when the pack is not an active bought bundle. If resultsData
        // was absent, BundleID still holds the value from an earlier call.
        if (!PlayerProfile.Instance.IsBoughtBundleActive(BundleID))
        {
            TopPanel.buyPackButton.Show();
        }
        else
        {
            TopPanel.buyPackButton.Hide();
        }

        // Colours the rows for the local user. This needs playerData to have been set by this call
        // or an earlier one.
        OnMeButtonPressed();
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Until OnInit has filled container, the view can only switch its GameObject on.
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        DefaultStartUpAnim();
    }

    public override void HideGui()
    {
        if (container != null)
        {
            // Unloads the music tracks and drops the album art from the ten rows.
            // DefaultCloseDownAnim runs even when OnInit has not.
            Singleton<MusicPlayer>.Instance.UnloadTracks(null);
            ClearImages();
        }

        DefaultCloseDownAnim();
    }

    void ClearImages()
    {
        // answerContents stays null until OnInit runs.
        if (MainPanel.answers.answerContents != null)
        {
            for (int i = 0; i < MainPanel.answers.answerContents.Length; i++)
            {
                MainPanel.answers.answerContents[i].imageAlbumArt.ClearImage();
            }

            Debug.Log("Cleared " + MainPanel.answers.answerContents.Length + " Images");
        }
    }

    private void OnBuyPackButton()
    {
        if (!(EvBuyPackButtonPressed is null
            )) EvBuyPackButtonPressed(BundleID);
    }

    /// <summary>
    /// Recolours each row's marker from the discs the local user earned on that track.
    /// </summary>
    private void OnMeButtonPressed()
    {
        for (int i = 0; i < 10; ++i)
        {
            PlayerTrackData trackData = playerData.trackData[i];

            bool discsGranted = trackData.discsEarned > 0;

            MainPanel.answers.answerContents[i].imageCorrect.Color =
                discsGranted ? RightAnswerButtonColor : WrongAnswerButtonColor;
        }
    }

    /// <summary>
    /// Recolours each row's marker from the discs the other side earned on that track.
    /// </summary>
    private void OnFriendsButtonPressed()
    {
        for (int i = 0; i < 10; ++i)
        {
            PlayerTrackData trackData = friendData.trackData[i];

            bool discsGranted = trackData.discsEarned > 0;

            MainPanel.answers.answerContents[i].imageCorrect.Color =
                discsGranted ? RightAnswerButtonColor : WrongAnswerButtonColor;
        }
    }

    /// <summary>
    /// Swaps the icons and records the row only when a handler exists. The handler receives the
    /// row's right-answer track.
    /// </summary>
    private void OnPlayButtonPressed(int index)
    {
        if (!(EvPlayButtonPressed is null))
        {
            MainPanel.answers.answerContents[index].imagePlay.Hide();
            MainPanel.answers.answerContents[index].imagePause.Show();

            EvPlayButtonPressed(trackData[index]);
            currentTrackIndex = index;
        }
    }

    /// <summary>
    /// Puts the play icon back on the recorded row and sets the index to -1, meaning no row is
    /// marked as playing.
    /// </summary>
    public void StopCurrentTrack()
    {
        MainPanel.answers.answerContents[currentTrackIndex].imagePause.Hide();
        MainPanel.answers.answerContents[currentTrackIndex].imagePlay.Show();
        currentTrackIndex = -1;
    }

    private void OnMyMusicButtonPressed(int index)
    {
        if (!(EvMyMusicButtonPressed is null)) EvMyMusicButtonPressed(trackData[index], index);
    }

    private void OnAmazonButtonPressed(int index)
    {
        if (!(EvAmazonButtonPressed is null)) EvAmazonButtonPressed(trackData[index]);
    }

    private void OnITunesButtonPressed(int index)
    {
        if (!(EvITunesButtonPressed is null)) EvITunesButtonPressed(trackData[index]);
    }

    /// <summary>
    /// Shows minus when the track's uniqueId is already in the profile's My Music, and plus
    /// otherwise. index must be 0 to 9, with trackData already filled.
    /// </summary>
    public void SetLoveButtonColours(int index)
    {
        if (PlayerProfile.Instance.ExistsInMyMusic(trackData[index].uniqueId))
        {
            MainPanel.answers.answerContents[index].imageMinus.Show();
            MainPanel.answers.answerContents[index].imagePlus.Hide();
        }
        else
        {
            MainPanel.answers.answerContents[index].imageMinus.Hide();
            MainPanel.answers.answerContents[index].imagePlus.Show();
        }
    }

    /// <summary>
    /// An invite shows the awaiting label in place of the opponent's score. Otherwise the score is
    /// shown and the label hidden.
    /// </summary>
    public void SetAwaitingResponse(bool isChallengeInvite)
    {
        if (isChallengeInvite)
        {
            awaitingResponse.Show();
            TopPanel.FriendResults.Score.Hide();
        }
        else
        {
            awaitingResponse.Hide();
            TopPanel.FriendResults.Score.Show();
        }
    }
}
