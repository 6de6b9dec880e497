/*
 * Results screen for a single-track game, showing the XP awarded, the track the player heard and
 * the pack it came from with a buy option. OnInit resolves every named element into the PackPanel
 * and MusicPanel structs and wires the buttons to private handlers. Those handlers raise the
 * public events with the stored TrackData or MusicBundle. UpdateGui reads its data from
 * GameplayModule's current game rather than from the parameters, adds XP to the player profile and
 * fills both panels. StopCurrentTrack and SetLoveButtonColours let the controller update the icons
 * after handling those events.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using TMPro;
using UnityEngine;

public class SongoftheDayResultsView : MELLENIA.GUI.GuiBaseView
{
    /// <summary>
    /// TextMeshPro rich text: a sprite tag followed by the price in place of {0}.
    /// </summary>
    const string CoinFormat = "<sprite=0> {0}";

    private UIContainer XPArea;
    private UITextbox XPValue;

    private PackPanel packPanel;

    /// <summary>
    /// Element references for the pack panel, resolved once in OnInit and held by value in
    /// packPanel.
    /// </summary>
    public struct PackPanel
    {
        public UIContainer container;
        public UIContainer coinscontainer;

        public UIImage PackImage;
        public UIImage PackArtBG;

        public UITextbox PackName;
        public UITextbox PackDesc;
        public UITextbox CoinValue;
        public UIButton BuyButton;
    }
    private MusicPanel trackPanel;

    /// <summary>
    /// Element references for the track panel; the plus and minus icons show whether the track is
    /// in the player's music, the play and pause icons whether it is playing.
    /// </summary>
    private struct MusicPanel
    {
        public UIContainer container;
        public UIContainer appleContainer;

        public UITextbox textboxTitle;
        public UITextbox textboxArtist;

        public UIImage imagePlay;
        public UIImage imagePause;
        public UIImage imageAlbumArt;

        public UIImage imageAndroid;
        public UIImage imageApple;

        public UIImage imagePlus;
        public UIImage imageMinus; 

        public UIButton buttonPlay;
        public UIButton buttonMyMusic;
        public UIButton buttonCTA;
    }

    /// <summary>
    /// Track shown in the panel, set in UpdateGui and passed to every track event; it must be set
    /// before a track button is tapped or SetLoveButtonColours runs.
    /// </summary>
    private TrackData trackData;

    /// <summary>
    /// Pack shown in the pack panel, set in UpdateGui and passed to EvBuyButtonPressed.
    /// </summary>
    private MusicBundle bundle;
    
    /***************************EVENTS***********************************/

    public event Action<MusicBundle> EvBuyButtonPressed;

    public event Action<TrackData> EvPlayButtonPressed;

    public event Action<TrackData> EvMyMusicButtonPressed;
    public event Action<TrackData> EvAmazonButtonPressed;
    public event Action<TrackData> EvITunesButtonPressed;
    
    public SongoftheDayResultsView()
    {
    }

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        packPanel.container = container.GetContainer("PackoftheDay");
        packPanel.PackImage = packPanel.container.GetElement<UIImage>("PackImage");
        packPanel.PackArtBG = packPanel.container.GetElement<UIImage>("PackArtBG");

        packPanel.PackName = packPanel.container.GetElement<UITextbox>("Name");
        packPanel.PackDesc = packPanel.container.GetElement<UITextbox>("Description");

        packPanel.coinscontainer = packPanel.container.GetContainer("CoinsContainer");
        packPanel.CoinValue = packPanel.coinscontainer.GetElement<UITextbox>("Coins");

        packPanel.BuyButton = packPanel.container.GetElement<UIButton>("BuyButton");
        packPanel.BuyButton.AddListener(() =>
        {
            OnBuyButtonPressed();
        });

        XPArea = container.GetContainer("XPArea");
        XPValue = XPArea.GetElement<UITextbox>("TextValue");

        trackPanel.container = container.GetContainer("Track");
        trackPanel.textboxTitle = trackPanel.container.GetElement<UITextbox>("SongTitle");
        trackPanel.textboxArtist = trackPanel.container.GetElement<UITextbox>("Artist");
        trackPanel.imageAlbumArt = trackPanel.container.GetElement<UIImage>("AlbumImage");

        trackPanel.buttonPlay = trackPanel.container.GetElement<UIButton>("PlayButton");

        trackPanel.imagePlay = trackPanel.container.GetElement<UIImage>("PlayIcon");
        trackPanel.imagePause = trackPanel.container.GetElement<UIImage>("PauseIcon");

        trackPanel.imagePlus = trackPanel.container.GetElement<UIImage>("PlusIcon");
        trackPanel.imageMinus = trackPanel.container.GetElement<UIImage>("MinusIcon");

        trackPanel.buttonMyMusic = trackPanel.container.GetElement<UIButton>("MyMusicButton");

        trackPanel.appleContainer = trackPanel.container.GetContainer("BuyNowButton");

        trackPanel.imageApple = trackPanel.appleContainer.GetElement<UIImage>("AppleIcon");
        trackPanel.imageAndroid = trackPanel.appleContainer.GetElement<UIImage>("AndroidIcon");

        trackPanel.buttonCTA = trackPanel.appleContainer.GetElement<UIButton>("CTAButton");

        trackPanel.buttonMyMusic.AddListener(() =>
        {
            OnMyMusicButtonPressed();
        });

        // Only the Android icon is shown, and the call-to-action button is wired to
        // OnAmazonButtonPressed.
        trackPanel.imageAndroid.Show();
        trackPanel.imageApple.Hide();
        trackPanel.buttonCTA.AddListener(() =>
        {
            OnAmazonButtonPressed();
        });

        trackPanel.buttonPlay.AddListener(() =>
        {
            OnPlayButtonPressed();
        });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The resultsData key works as a switch; its value is not read here.
        if (param != null && param.ContainsKey("resultsData"))
        {

            PlayerGame currentGame = GameplayModule.Instance.CurrentGame;

            PlayerData player = currentGame.playerOne;

            // Only the first quiz and player one's first track entry are used.
            GameQuiz quiz = currentGame.Quizes[0];

            TrackData track = trackData = quiz.RightAnswer;

            PlayerTrackData playerTrackData = player.trackData[0];

            // Earning at least one disc gives 250 XP, otherwise 50; the amount is added to the
            // profile here and the same figure is written to the label.
            bool awardXP = playerTrackData.discsEarned > 0;

            if (awardXP)
            {
                PlayerProfile.Instance.AdjustXP(250);
                XPValue.SetText("250");
            }
            else
            {
                PlayerProfile.Instance.AdjustXP(50);
                XPValue.SetText("50");
            }

            trackPanel.textboxTitle.SetText(track.name);
            trackPanel.textboxArtist.SetText(track.author);
            MELLENIAContentProvider.Instance.LoadTexture(track.albumArtworkCode, trackPanel.imageAlbumArt.SetImageCallback);
            SetLoveButtonColours();
            trackPanel.imagePlay.Show();
            trackPanel.imagePause.Hide();


            bundle = MELLENIAContentProvider.Instance.GetBundle(currentGame.bundleId);
            

            // With localisation on, the bundle id serves as the name key and
            // DescriptionLocalisationId as the description key; otherwise the plain Name and
            // Description are shown.
            if (UILocalisation.Instance.Enabled)
            {
                packPanel.PackName.SetLocalisationKey(bundle.bundleId);
                packPanel.PackName.Localise();
                packPanel.PackDesc.SetLocalisationKey(bundle.DescriptionLocalisationId);
                packPanel.PackDesc.Localise();
            }
            else
            {
                packPanel.PackName.SetText(bundle.Name);
                packPanel.PackDesc.SetText(bundle.Description);
            }
            
            // The pack image and its background are both filled from the same texture key; with no
            // art key both keep whatever they showed before.
            if ((bundle.packArt != null) && (bundle.packArt != string.Empty))
            {
                MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, packPanel.PackImage.SetImageCallback);
                MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, packPanel.PackArtBG.SetImageCallback);
            }
            
            // The buy button and price appear only when the bundle is not an active purchase; with
            // a current price of 300 the label reads the sprite followed by 300.
            if (!PlayerProfile.Instance.IsBoughtBundleActive(bundle.bundleId))
            {
                packPanel.BuyButton.Show();
                packPanel.coinscontainer.Show();

                var price = bundle.GetCurrentPrice();
                packPanel.CoinValue.SetText(string.Format(CoinFormat, price.ToString()));
            }
            else
            {
                packPanel.BuyButton.Hide();
                packPanel.coinscontainer.Hide();

            }
        }

        // Checked after the results block, so an Unlocked entry hides the buy button and price
        // even when the bundle was not bought.
        if (param != null && param.ContainsKey("Unlocked"))
        {
            packPanel.BuyButton.Hide();
            packPanel.coinscontainer.Hide();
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
        DefaultStartUpAnim();
    }

    public override void HideGui()
    {
        DefaultCloseDownAnim();

        // The album art is cleared before Resources.UnloadUnusedAssets, which frees only assets
        // that nothing references any more.
        if (trackPanel.imageAlbumArt != null)
        {
            trackPanel.imageAlbumArt.ClearImage();
        }
        
        Resources.UnloadUnusedAssets();
    }

    void OnBuyButtonPressed()
    {
        if (EvBuyButtonPressed != null)
        {
            EvBuyButtonPressed(bundle);
        }
    }

    void OnPlayButtonPressed()
    {
        // The icons swap to pause only when a handler is subscribed, so with no subscriber the tap
        // changes nothing.
        if (EvPlayButtonPressed != null)
        {
            trackPanel.imagePlay.Hide();
            trackPanel.imagePause.Show();
            EvPlayButtonPressed(trackData);
        }
    }

    void OnMyMusicButtonPressed()
    {
        if (EvMyMusicButtonPressed != null)
        {
            EvMyMusicButtonPressed(trackData);
        }
    }

    void OnAmazonButtonPressed()
    {
        if (EvAmazonButtonPressed != null)
        {
            EvAmazonButtonPressed(trackData);
        }
    }

    void OnITunesButtonPressed()
    {
        if (EvITunesButtonPressed != null)
        {
            EvITunesButtonPressed(trackData);
        }
    }

    /// <summary>
    /// Shows minus when the track is already in the player's music and plus when it is not.
    /// </summary>
    public void SetLoveButtonColours()
    {
        if (PlayerProfile.Instance.ExistsInMyMusic(trackData.uniqueId))
        {
            trackPanel.imageMinus.Show();
            trackPanel.imagePlus.Hide();
        }
        else
        {
            trackPanel.imageMinus.Hide();
            trackPanel.imagePlus.Show();
        }
    }
    
    /// <summary>
    /// Restores the play icon, undoing the swap made in OnPlayButtonPressed.
    /// </summary>
    public void StopCurrentTrack()
    {
        trackPanel.imagePause.Hide();
        trackPanel.imagePlay.Show();
    }
}
