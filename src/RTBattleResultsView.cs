/*
 * Shows the end-of-battle results. A top panel holds the pack, both players' names, scores,
 * pictures and up to three stars each, and a scrolling list holds the ten tracks played. OnInit
 * resolves every element once and binds each row's buttons to its index. UpdateGui reads
 * "rtBattleResultsContent", "resultsData" and "playerData" from its parameters. It fills the rows
 * and rtTrackData, and decides which PlayerData is the local side's and which is the opponent's.
 * The Me and Opponent buttons recolour each row's correctness image from that data. Row buttons
 * raise events carrying the matching entry of rtTrackData.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.RTPVP;
using MELLENIA.Utils;
using UnityEngine;

public class RTBattleResultsView : GuiBaseView
{
    public event System.Action<string> EvBuyPackButtonPressed;
    public event System.Action<RTPVPGameTrack> EvPlayButtonPressed;
    public event System.Action<RTPVPGameTrack, int> EvMyMusicButtonPressed;
    public event System.Action<RTPVPGameTrack> EvAmazonButtonPressed;
    public event System.Action<RTPVPGameTrack> EvITunesButtonPressed;

    /// <summary>
    /// One side's results widgets. imageStars holds exactly three images, found by the names Star1
    /// to Star3.
    /// </summary>
    private struct PlayerPanel
    {
        public UIContainer container;
        public UITextbox PlayerName;
        public UITextbox Score;
        public UIImage ProfilePicture;
        public UIImage[] imageStars;
    }

    /// <summary>
    /// Top area with the pack details, the buy button, the Me and Opponent toggles, and both
    /// players' panels.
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
    /// Widgets of one track row, including the play/pause icon pair, the plus/minus My Music pair
    /// and the store call-to-action button.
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

    private struct AnswersSubview
    {
        public UIContainer container;
        public UIContainer scrollContainer;
        public AnswerContentSubview[] answerContents;
    }

    private struct PanelMain
    {
        public UIContainer container;
        public AnswersSubview answers;
    }

    //Panels
    private PanelTop TopPanel;                      //Top Panel (Music Packs, Users, Stars and score)
    private PanelMain MainPanel;                    //Summary of each song played
    //

    RTPVPGameTrack[] rtTrackData;
    /// <summary>
    /// Kept across UpdateGui calls. The resultsData and playerData branches both dereference it, so
    /// it must be supplied in the same call or an earlier one.
    /// </summary>
    RTBattleResultsContent rtBRContent;
    /// <summary>
    /// Row whose pause icon is showing. OnPlayButtonPressed sets it and StopCurrentTrack sets it
    /// back to -1.
    /// </summary>
    int currentTrackIndex;

    /// <summary>
    /// playerData drives the Me view and friendData the Opponent view. Which PlayerData lands in
    /// each depends on whether localPlayer's uid matches the signed-in user.
    /// </summary>
    private MELLENIA.Gameplay.PlayerData playerData;
    private MELLENIA.Gameplay.PlayerData friendData;

    /// <summary>
    /// Set in the Inspector. These colour the correctness image for rows scored right or wrong.
    /// </summary>
    [SerializeField]
    private Color RightAnswerButtonColor;
    [SerializeField]
    private Color WrongAnswerButtonColor;

    Vector2 ScrollDefaultPos;

    /// <summary>
    /// Taken from resultsData. It is used by the buy button event and by the ownership check at the
    /// end of UpdateGui.
    /// </summary>
    private string BundleID;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        //==============================================
        //TOP PANEL - MUSIC PACKS, USERS, STARS
        //==============================================
        TopPanel.container      = container.GetContainer("ResultsSubview");
        TopPanel.packCont       = TopPanel.container.GetContainer("Playlist");
        TopPanel.packImage      = TopPanel.packCont.GetElement<UIImage>("PackImage");
        TopPanel.packBGImage    = TopPanel.packCont.GetElement<UIImage>("PackArtBG");
        TopPanel.packName       = TopPanel.packCont.GetElement<UITextbox>("PackName");
        TopPanel.buyPackButton  = TopPanel.packCont.GetElement<UIButton>("BuyButton");
        // The buy button is wired once, here. The bundle it reports is read from BundleID at press
        // time.
        TopPanel.buyPackButton.AddListener(OnBuyPackButton);

        TopPanel.PlayerResults.container            = TopPanel.packCont.GetContainer("Player");
        TopPanel.PlayerResults.PlayerName           =   TopPanel.PlayerResults.container.GetElement<UITextbox>("Name");;
        TopPanel.PlayerResults.Score                =   TopPanel.PlayerResults.container.GetElement<UITextbox>("Score");;
        TopPanel.PlayerResults.ProfilePicture       =   TopPanel.PlayerResults.container.GetElement<UIImage>("ProfilePic");
        // Indexes 0 to 2 map to the element names Star1 to Star3 via i+1.
        TopPanel.PlayerResults.imageStars           = new UIImage[3];
        for(int i = 0; i < 3; i++)
        {
            TopPanel.PlayerResults.imageStars[i] = TopPanel.PlayerResults.container.GetElement<UIImage>(String.Format("Star{0}", i+1));
        }

        TopPanel.FriendResults.container            =   TopPanel.packCont.GetContainer("Opponent");
        TopPanel.FriendResults.PlayerName           =   TopPanel.FriendResults.container.GetElement<UITextbox>("Name");;
        TopPanel.FriendResults.Score                =   TopPanel.FriendResults.container.GetElement<UITextbox>("Score");;
        TopPanel.FriendResults.ProfilePicture       =   TopPanel.FriendResults.container.GetElement<UIImage>("ProfilePic");
        TopPanel.FriendResults.imageStars           = new UIImage[3];
        for(int i = 0; i < 3; i++)
        {
            TopPanel.FriendResults.imageStars[i] = TopPanel.FriendResults.container.GetElement<UIImage>(String.Format("Star{0}", i+1));
        }

        TopPanel.MeButton           = TopPanel.container.GetElement<UIButton>("MeButton");
        TopPanel.MeButton.AddListener(OnMeButtonPressed);
        TopPanel.FriendsButton      = TopPanel.container.GetElement<UIButton>("OpponentButton");
        TopPanel.FriendsButton.AddListener(OnFriendsButtonPressed);
        //==============================================
        
        //==============================================
        //MAIN PANEL - ANSWERS 
        //==============================================
        MainPanel.container                            = container.GetContainer("PANEL-MAIN");

        MainPanel.answers.container                    = MainPanel.container.GetContainer("AnswersSubview");
        UIContainer answersContainer = MainPanel.answers.container;
        // The list is fixed at ten rows. rtTrackData has the same size, so index i pairs a row
        // with its track.
        MainPanel.answers.answerContents            = new AnswerContentSubview[10];
        rtTrackData                                   = new RTPVPGameTrack[10];
        for(int i = 0; i < 10; i++)
        {
            // Copies the loop variable, because a for loop shares one variable across iterations.
            // Without the copy, every lambda would see 10.
            int index = i;
            // Looked up again on every pass, and the last lookup is what stays in the field.
            MainPanel.answers.scrollContainer = answersContainer.GetContainer("Content");
            ScrollDefaultPos = MainPanel.answers.scrollContainer.GetComponent<RectTransform>().anchoredPosition;
            UIContainer scrollContainer = MainPanel.answers.scrollContainer;
            // AnswerContentSubview is a struct, so this is a copy. It is stored back into the
            // array at the end of the loop; without that, the fields set here would be lost.
            AnswerContentSubview subview = MainPanel.answers.answerContents[i];
            subview.container               = scrollContainer.GetContainer ( "ResultsTrack"+(i+1) );
            subview.imageFade               = subview.container.GetElement<UIImage>("Fade");
            UIContainer container           = subview.container;
            subview.trackDataContainer      = container.GetContainer("TrackData");
            UIContainer trackdataContainer  = subview.trackDataContainer;

            subview.textboxTitle        = trackdataContainer.GetElement<UITextbox>("SongTitle");
            subview.textboxArtist       = trackdataContainer.GetElement<UITextbox>("Artist");
            subview.imagePlay           = trackdataContainer.GetElement<UIImage>("PlayIcon");
            subview.imagePause          = trackdataContainer.GetElement<UIImage>("PauseIcon");
            subview.imageAlbumArt       = trackdataContainer.GetElement<UIImage>("AlbumImage");
            subview.imageCorrect        = trackdataContainer.GetElement<UIImage>("CorrectImg");

            subview.buttonPlay = trackdataContainer.GetElement<UIButton>("PlayButton");
            subview.buttonPlay.AddListener(() => { OnPlayButtonPressed(index); });

            subview.buttonMyMusic = container.GetElement<UIButton>("PlusButton");
            subview.buttonMyMusic.AddListener(() => { OnMyMusicButtonPressed(index); });
            subview.imagePlus = container.GetElement<UIImage>("PlusIcon");
            subview.imageMinus = container.GetElement<UIImage>("MinusIcon");

            subview.appleContainer =  trackdataContainer.GetContainer("BuyNowButton");
            subview.buttonCTA = subview.appleContainer.GetElement<UIButton>("CTAButton");

            subview.imageAndroid = subview.appleContainer.GetElement<UIImage>("AndroidIcon");
            subview.imageApple = subview.appleContainer.GetElement<UIImage>("AppleIcon");
            // The Android icon is shown and the Apple icon hidden, and the call-to-action button
            // routes to OnAmazonButtonPressed.
            subview.imageAndroid.Show();
            subview.imageApple.Hide();
            subview.buttonCTA.AddListener(() => { OnAmazonButtonPressed(index); });

            
            MainPanel.answers.answerContents[i] = subview;
        }
        //==============================================
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // ===================================
        // Temporary hard setting of text animations
        var newTextAnimParam = new System.Collections.Generic.Dictionary<string, object>();
        newTextAnimParam.Add("BattleMode", true);
        MELLENIA.GUI.GUISystem.Instance.UpdateView("TextAnims", newTextAnimParam);
        // ===================================

        if(param != null && param.ContainsKey("rtBattleResultsContent"))
        {
            rtBRContent = (RTBattleResultsContent)param["rtBattleResultsContent"];
        }

        if (param != null && param.ContainsKey("resultsData"))
        {
            GameplayResultsContainerData resultsData = param["resultsData"] as GameplayResultsContainerData;
            
            // With localisation on, the bundle id itself is the lookup key. Otherwise the bundle's
            // Name is shown as is.
            if(UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                TopPanel.packName.SetLocalisationKey(resultsData.BundleId);
                TopPanel.packName.Localise();
            }
            else
                TopPanel.packName.SetText(MELLENIAContentProvider.Instance.GetBundle(resultsData.BundleId).Name);

            MELLENIAContentProvider.Instance.LoadTexture(MELLENIAContentProvider.Instance.GetBundle(resultsData.BundleId).packArt, TopPanel.packImage.SetImageCallback);

            BundleID = resultsData.BundleId;
            TopPanel.PlayerResults.PlayerName.SetText(MELLENIA.PlayerProfile.PlayerProfile.Instance.DisplayName);
            TopPanel.PlayerResults.Score.SetText(resultsData.TotalDiscs.ToString());
                
            string rPictureID = MELLENIA.PlayerProfile.PlayerProfile.Instance.ProfilePicture;
            // Uses the same default-picture test as the opponent's side. In the non-default case,
            // two loads are requested into the same picture callback.
            if(rPictureID != null && rPictureID != String.Empty && rPictureID != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(MELLENIA.PlayerProfile.PlayerProfile.Instance.GetPlayerData(), TopPanel.PlayerResults.ProfilePicture.SetImageCallback);
                MELLENIAContentProvider.Instance.LoadTexture(rPictureID, TopPanel.PlayerResults.ProfilePicture.SetImageCallback);
            }
            else
                TopPanel.PlayerResults.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);

            // Star i is shown when i < TotalStars. For example, 2 shows Star1 and Star2 and hides
            // Star3; 0 hides all three; anything above 3 shows all three.
            for(int i = 0; i < 3; i++)
            {
                TopPanel.PlayerResults.imageStars[i].ShowHide(i < resultsData.TotalStars);
            }

            #region Populate table and top panel
            MELLENIA.Gameplay.PlayerData playerResult = rtBRContent.localPlayer;
            // If localPlayer's uid equals the signed-in user id, localPlayer's data becomes the Me
            // side; otherwise it becomes the friend side. The playerData branch assigns
            // otherPlayer the opposite way, so both sides are set only when both keys arrive.
            bool playerIsLocal = rtBRContent.localPlayer.uid == MELLENIA.BackendConnection.ServerConnection.Instance.GamesparkUserId;

            if(playerIsLocal)
                playerData = playerResult;
            else
                friendData = playerResult;

            MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(rtBRContent.bundleID);

            // Reads ten entries from rtBRContent.questions and downloadableCodes, so both must
            // hold at least ten.
            for(int i = 0; i < 10; i++)
            {
                RTPVPGameQuiz relevantQuestion = rtBRContent.questions[i];
                // Picks the candidate track whose shortCode matches the code downloaded for that
                // round, and stores it for the button events. List.Find returns null when nothing
                // matches, and the next line dereferences the result.
                RTPVPGameTrack track = rtTrackData[i] = relevantQuestion.tracks.Find(t => t.shortCode == rtBRContent.downloadableCodes[i]);
                TrackData trackData = bundle.GetTrack(rtTrackData[i].shortCode);

                MainPanel.answers.answerContents[i].textboxTitle.SetText(track.name);
                MainPanel.answers.answerContents[i].textboxArtist.SetText(track.author);
                MELLENIAContentProvider.Instance.LoadTexture(track.albumArtworkCode, MainPanel.answers.answerContents[i].imageAlbumArt.SetImageCallback);
                // Sets row i's plus or minus icon. It needs rtTrackData[i], which was filled just
                // above.
                SetLoveButtonColours(i);
            }
            #endregion
        }

        if(param != null && param.ContainsKey("playerData"))
        {
            MELLENIA.GUI.GameplayPlayersPanelData playerPanelInfo = param["playerData"] as MELLENIA.GUI.GameplayPlayersPanelData;
            TopPanel.FriendResults.PlayerName.SetText(playerPanelInfo.playerTwoName);
            // The opponent's name, score and stars come from the playerTwo fields of the panel
            // data, not from rtBRContent.
            TopPanel.FriendResults.Score.SetText(playerPanelInfo.playerTwoDiscs.ToString());

            string rPictureID = playerPanelInfo.playerTwoProfilePicture;
            if(rPictureID != null && rPictureID != String.Empty && rPictureID != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(playerPanelInfo.GetPlayerTwoData(), TopPanel.FriendResults.ProfilePicture.SetImageCallback);
            }
            else
                TopPanel.FriendResults.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);

            for(int i = 0; i < 3; i++)
            {
                // Same rule as the local stars. For example, playerTwoStars of 1 shows Star1 only.
                TopPanel.FriendResults.imageStars[i].ShowHide(i < playerPanelInfo.playerTwoStars);
            }

            #region Populate friends board
            MELLENIA.Gameplay.PlayerData playerResult = rtBRContent.otherPlayer;
            bool playerIsLocal = rtBRContent.localPlayer.uid == MELLENIA.BackendConnection.ServerConnection.Instance.GamesparkUserId;

            if(playerIsLocal)
                friendData = playerResult;
            else
                playerData = playerResult;
            #endregion
        }

        // The buy button is shown only when the bundle is not an active purchase, using the
        // BundleID from this call or an earlier one.
        if(!MELLENIA.PlayerProfile.PlayerProfile.Instance.IsBoughtBundleActive(BundleID))
        {
            TopPanel.buyPackButton.Show();
        }
        else
        {
            TopPanel.buyPackButton.Hide();
        }

        // Defaults the correctness column to the Me view. This needs playerData set and its
        // trackData holding at least ten entries.
        OnMeButtonPressed();
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
            gameObject.SetActive(true);
        else
        {
            container.Show();
            // The open animation runs only on the container path; without a container the
            // GameObject is just activated.
            DefaultStartUpAnim();
        }
    }

    /// <summary>
    /// Album art is cleared only when a container exists, but the close-down animation runs either
    /// way.
    /// </summary>
    public override void HideGui()
    {
        if (container != null)
        {
            ClearImages();
        }
        DefaultCloseDownAnim();
    }

    /// <summary>
    /// Releases the album art on every row, so the next results do not briefly show the previous
    /// tracks' art.
    /// </summary>
    void ClearImages()
    {
        if(MainPanel.answers.answerContents != null)
        {
            for(int i=0; i<MainPanel.answers.answerContents.Length; i++)
            {
                MainPanel.answers.answerContents[i].imageAlbumArt.ClearImage();
            }
            Debug.Log("Cleared "+MainPanel.answers.answerContents.Length+ " Images");
        }
    }

    #region Button Methods
    void OnBuyPackButton()
    {
        if(EvBuyPackButtonPressed != null)
        {
            EvBuyPackButtonPressed(BundleID);
        }
    }

    void OnMeButtonPressed()
    {
        for(int i = 0; i < 10; i++)
        {
            var result = playerData.trackData[i];
            // A row counts as correct when at least one disc was earned for it. Zero discs gives
            // the wrong-answer colour.
            bool correct = result.discsEarned > 0;
            MainPanel.answers.answerContents[i].imageCorrect.Color = correct ? RightAnswerButtonColor : WrongAnswerButtonColor;
        }
    }

    void OnFriendsButtonPressed()
    {
        for(int i = 0; i < 10; i++)
        {
            var result = friendData.trackData[i];
            bool correct = result.discsEarned > 0;
            MainPanel.answers.answerContents[i].imageCorrect.Color = correct ? RightAnswerButtonColor : WrongAnswerButtonColor;
        }
    }

    /// <summary>
    /// The icons swap and the index is recorded only when something is subscribed. With no
    /// subscriber, a press does nothing.
    /// </summary>
    void OnPlayButtonPressed(int index)
    {
        if(EvPlayButtonPressed != null)
        {
            MainPanel.answers.answerContents[index].imagePlay.Hide();
            MainPanel.answers.answerContents[index].imagePause.Show();
            EvPlayButtonPressed(rtTrackData[index]);
            currentTrackIndex = index;
        }
    }

    /// <summary>
    /// Reverts the icons on the row last started and records -1 to mean no row is playing.
    /// </summary>
    public void StopCurrentTrack()
    {
        MainPanel.answers.answerContents[currentTrackIndex].imagePause.Hide();
        MainPanel.answers.answerContents[currentTrackIndex].imagePlay.Show();
        currentTrackIndex = -1;
    }

    /// <summary>
    /// Passes the row index along with its track.
    /// </summary>
    void OnMyMusicButtonPressed(int index)
    {
        if(EvMyMusicButtonPressed != null)
        {
            EvMyMusicButtonPressed(rtTrackData[index], index);
        }
    }

    void OnAmazonButtonPressed(int index)
    {
        if(EvAmazonButtonPressed != null)
        {
            EvAmazonButtonPressed(rtTrackData[index]);
        }
    }

    void OnITunesButtonPressed(int index)
    {
        if(EvITunesButtonPressed != null)
        {
            EvITunesButtonPressed(rtTrackData[index]);
        }
    }
    #endregion

    /// <summary>
    /// Shows the minus icon when the row's track is already in My Music, and the plus icon
    /// otherwise.
    /// </summary>
    public void SetLoveButtonColours(int index)
    {
        if (MELLENIA.PlayerProfile.PlayerProfile.Instance.ExistsInMyMusic(rtTrackData[index]))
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
}
