/*
 * Builds the player profile screen: a profile header with name editing and Facebook state, a block
 * of game statistics, and a scrolling list of per-pack progress rows. OnInit finds the child
 * elements by name and wires every button to a public event. It then clones MaxPacks copies of the
 * PackStatOBJ prefab under the PackStats container before initialising that container, so each
 * clone can be looked up by its Pack{n} name. UpdateGui refills the texts from the player profile
 * singletons and an optional parameter dictionary, shows one pack row per supplied bundle and
 * hides the rest. The view raises events rather than acting on presses itself.
 */
using System;
using System.Collections;
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.GUI;
using MELLENIA.Social;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.SingleAccountLogin;

/// <summary>
/// One pack row: its button shows the pack name and art, and its slider shows the share of answered
/// tracks across the pack's three levels. Init must precede SetData, since SetData writes to the
/// button and slider that Init looks up.
/// </summary>
public class NewProfilePacksView : MonoBehaviour
{
    UIContainer container;
    UIButton PackButton;
    UIElement xpBarSlider;

    //For Data loading
    MusicBundle bundle;

    public event Action<string> EvPackButtonPressed;

    public void Init(UIContainer playlistContainer, string name)
    {
        // The row's container is found by name inside the parent list, so the name passed here
        // must match the clone's GameObject name.
        container = playlistContainer.GetContainer(name);
        xpBarSlider = container.GetElement<UIElement>("XPBarSlider");
        PackButton = container.GetElement<UIButton>("PackButton");
        PackButton.AddListener(OnPackButtonPressed);
    }

    public void SetData(MusicBundle b)
    {
        bundle = b;
        PackButton.Textbox.SetText(bundle.Name);
        // LoadBundleTexture shows the row again when the art arrives. A failed load logs an error
        // and leaves the button image unchanged.
        MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, LoadBundleTexture);

        //calculate the XP. this is for a bundle so use that data to calc XP
        BoughtBundleData bd = PlayerProfile.Instance.BoughtMusicBundles.Find(bun => bun.bundleId == b.bundleId);

        // Progress uses the bought-bundle record whose bundleId matches this bundle. Each level's
        // track count gives the denominator, and the answered-track list for that level in the
        // record gives the numerator.
        int totalA = bundle.level1.tracks.Count;
        int totalB = bundle.level2.tracks.Count;
        int totalC = bundle.level3.tracks.Count;


        int DoneA = bd.tracksAnsweredLevel1.Count;
        int DoneB = bd.tracksAnsweredLevel2.Count;
        int DoneC = bd.tracksAnsweredLevel3.Count;


        float levelProgressA = ((float)DoneA) / ((float)totalA);
        float levelProgressB = ((float)DoneB) / ((float)totalB);
        float levelProgressC = ((float)DoneC) / ((float)totalC);

        // Each level counts equally whatever its size. Example: 5 of 10, 2 of 4 and 0 of 8
        // answered give 0.5, 0.5 and 0, so the slider is 1.0 / 3, about 0.33.
        float SliderVal = (levelProgressA + levelProgressB + levelProgressC) / 3.0f;

        xpBarSlider.GetComponent<Slider>().value = SliderVal;

    }

    //...............................................
    void LoadBundleTexture(string key, Texture2D texture)
    {
        if (texture == null)
        {
            Debug.LogErrorFormat("ERROR: Texture failed to load for key '{0}'.", key);
            return;
        }

        PackButton.Image.SetImage(texture);
        Show();
    }


    void OnPackButtonPressed()
    {
        if (EvPackButtonPressed != null)
        {
            // Reports the bundle id stored by the last SetData call.
            EvPackButtonPressed(bundle.bundleId);
        }
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

}

public class NewProfileView : GuiBaseView {

    public NewProfilePacksView PackStatOBJ;
    /// <summary>
    /// Fixed pool size. OnInit clones this many pack rows up front, and UpdateGui shows at most
    /// this many bundles, dropping any beyond it.
    /// </summary>
    const int MaxPacks = 64;
    const string PackNameFormat = "Pack{0}";


    //Clone the scroll area then just make a clone of the Pack stat. 
    //Will need 64ish clones.

    struct ProfileArea
    {
        public UIContainer container;
        public UIContainer warningMsg;
        public UIImage profilePicture;
        public UIContainer FBCoinReward;
        public UITextbox FBRewardText;
        public UITextbox username;
        public UITextbox usernameInput;
        public UITextbox userID;
        public UITextbox xpAmount;
        public UITextbox levelText;
        public UITextbox warningText;

        public UIElement xpSlider;

        public UIButton profileImageButton;
        public UIButton editInfoButton;
        public UIButton acceptChangesButton;
        public UIButton discardChangesButton;
        public UIButton friendsButton;
        public UIButton addFriendsButton;
        public UIButton battlesButton;
        public UIButton fbButton;
        public UIButton shareButton;
    }

    struct GameStatsArea
    {
        public UIContainer container;
        public UIButton battlesPlayed;
        public UIButton highestScore;
        public UIButton myMusic;
        public UIButton battlesWon;
        public UIButton winLossRatio;
        public UIButton packsUnlocked;
    }

    struct PackStatsArea
    {
        public UIContainer container;
        /// <summary>
        /// Indexed by pool slot; slot i holds the clone named Pack{i}.
        /// </summary>
        public NewProfilePacksView[] packs;
    }

    /// <summary>
    /// Anchored position of the Content list, captured in OnInit. UpdateGui restores it so each
    /// refresh scrolls back to where the list started.
    /// </summary>
    Vector2 DefaultScrollPos;
   
    const string userIDFormat = "My ID : {0}";
    const string errorFormat = "Error : {0}";
    const string XPFormat = "XP {0}/{1}";
    const string FBrewardTextFormat = "<sprite=0> +{0}";

    UIContainer ContentList;

    ProfileArea profileArea;
    GameStatsArea gameStatsArea;
    PackStatsArea packStatsArea;

    public event Action EvFacebookButtonPressed;
    public event Action EvBattlesButtonPressed;
    public event Action EvFriendsButtonPressed;
    public event Action EvAddFriendButtonPressed;
    public event Action EvProfilePicButtonPressed;
    public event Action<String> EvShareIDButtonPressed;
    public event Action<string> EvNameChangeConfirmed;
    public event Action<string> EvHighestScoreButtonPressed;
    public event Action EvMyMusicButtonPressed;
    public event Action<string> EvPackStatPressed;
    public event Action EvPacksUnlockedButtonPressed;

    public int TestXPValueToGive = 10;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();
        ContentList = container.GetContainer("Content");
        DefaultScrollPos = ContentList.GetComponent<RectTransform>().anchoredPosition;

        //Collect Profile Data Fields
        UIContainer tempContainer;
        tempContainer = profileArea.container = ContentList.GetContainer("ProfileArea");
        UIContainer tempPC = tempContainer;
        profileArea.profileImageButton = tempPC.GetElement<UIButton>("ProfilePicButton");
        profileArea.profilePicture = tempPC.GetElement<UIImage>("PlayerProfileImage");
        profileArea.username = tempPC.GetElement<UITextbox>("Text-NAME");
        profileArea.usernameInput = tempPC.GetElement<UITextbox>("Input-Name");
        profileArea.userID = tempPC.GetElement<UITextbox>("Text-ID");
        profileArea.xpAmount = tempPC.GetElement<UITextbox>("XPAmountText");
        profileArea.xpSlider = tempPC.GetElement<UIElement>("XPSlider");
        profileArea.levelText = tempPC.GetElement<UITextbox>("LevelText");
        profileArea.warningMsg = tempPC.GetContainer("Warning");
        profileArea.warningText = profileArea.warningMsg.GetElement<UITextbox>("Text");

        profileArea.FBCoinReward = tempPC.GetContainer("CoinReward");
        profileArea.FBRewardText = profileArea.FBCoinReward.GetElement<UITextbox>("Text");

        profileArea.friendsButton = tempPC.GetElement<UIButton>("FriendsButton");
        profileArea.battlesButton = tempPC.GetElement<UIButton>("BattleButton");
        profileArea.fbButton = tempPC.GetElement<UIButton>("FacebookButton");
        profileArea.editInfoButton = tempPC.GetElement<UIButton>("EditNameButton");
        profileArea.acceptChangesButton = tempPC.GetElement<UIButton>("AcceptChangesButton");
        profileArea.discardChangesButton = tempPC.GetElement<UIButton>("DiscardChangesButton");
        profileArea.addFriendsButton = tempPC.GetElement<UIButton>("AddFriendButton");
        profileArea.shareButton = tempPC.GetElement<UIButton>("ShareButton");

        profileArea.profileImageButton.AddListener(() =>
        {
            if (EvProfilePicButtonPressed != null)
            {
                EvProfilePicButtonPressed();
            }
        });
        profileArea.battlesButton.AddListener(() =>
        {
            if (EvBattlesButtonPressed != null)
            {
                EvBattlesButtonPressed();
                           
            }
        });
        profileArea.friendsButton.AddListener(() =>
        {
            if (EvFriendsButtonPressed != null)
            {
                EvFriendsButtonPressed();

            }
        });
        profileArea.fbButton.AddListener(() =>
        {
            if (EvFacebookButtonPressed != null)
            {
                EvFacebookButtonPressed();
            }
        });
        profileArea.addFriendsButton.AddListener(() =>
        {
              {
                if (EvAddFriendButtonPressed != null)
                {
                    EvAddFriendButtonPressed();

                }
            }
        });
        profileArea.shareButton.AddListener(() =>
        {
            if (EvShareIDButtonPressed != null)
            {
                // The share event carries the account login user name, the same value shown as the
                // player ID.
                EvShareIDButtonPressed(AccountLogin.Instance.UserName);
            }
        });
        // Name editing is a three-button toggle. Edit swaps the name label for an input field,
        // accept raises EvNameChangeConfirmed with the input text, and discard restores the label;
        // both accept and discard end in ResetNameChangeElements.
        profileArea.editInfoButton.AddListener(OnEditNamePressed);
        profileArea.acceptChangesButton.AddListener(OnConfirmNamePressed);
        profileArea.discardChangesButton.AddListener(OnCancelNamePressed);



        //Collect GameStats Fields
         tempContainer = gameStatsArea.container = ContentList.GetContainer("GameStats");
        UIContainer tempContainer2 = tempContainer;
        gameStatsArea.battlesPlayed = tempContainer2.GetElement<UIButton>("BattlesPlayed");
        gameStatsArea.highestScore = tempContainer2.GetElement<UIButton>("HighestScore");
        gameStatsArea.myMusic = tempContainer2.GetElement<UIButton>("MyMusic");
        gameStatsArea.battlesWon = tempContainer2.GetElement<UIButton>("BattlesWon");
        gameStatsArea.winLossRatio = tempContainer2.GetElement<UIButton>("WinLossRatio");
        gameStatsArea.packsUnlocked = tempContainer2.GetElement<UIButton>("PacksUnlocked");
        // Highest-score presses go through a named handler, so the bundle id is read at press time
        // rather than at init.
        gameStatsArea.highestScore.AddListener(OnHighestScoreButtonPressed);
        gameStatsArea.myMusic.AddListener(() =>
        {
            if (EvMyMusicButtonPressed != null)
            {
                EvMyMusicButtonPressed();
            }
        });
        gameStatsArea.packsUnlocked.AddListener(() =>
        {
            if (EvPacksUnlockedButtonPressed != null)
            {
                EvPacksUnlockedButtonPressed();
            }
        });

        // The battles header button and all three battle stat buttons raise the same
        // EvBattlesButtonPressed event.
        gameStatsArea.battlesPlayed.AddListener(() =>
         {
             if (EvBattlesButtonPressed != null)
             {
                 EvBattlesButtonPressed();

             }
         });

        gameStatsArea.battlesWon.AddListener(() =>
        {
            if (EvBattlesButtonPressed != null)
            {
                EvBattlesButtonPressed();

            }
        });

        gameStatsArea.winLossRatio.AddListener(() =>
        {
            if (EvBattlesButtonPressed != null)
            {
                EvBattlesButtonPressed();

            }
        });


        //Collect Pack Stat Area
        tempContainer = packStatsArea.container = ContentList.GetContainer("PackStats");


        //Fill it

        UIContainer tempPack = tempContainer;

        //Create new ones.
        packStatsArea.packs = new NewProfilePacksView[MaxPacks];

        // The container is initialised only after all clones are parented under it. Each clone's
        // Init then looks itself up in that container by the same Pack{i} name.
        for (int i = 0; i < MaxPacks; i++)
        {
            NewProfilePacksView pack = Instantiate(PackStatOBJ);
            pack.name = string.Format(PackNameFormat, i);
            pack.transform.SetParent(packStatsArea.container.transform);
            // SetParent keeps the world transform by default, which can change local scale, so
            // this sets it back to one.
            pack.transform.localScale = Vector3.one;
            // Every clone forwards its press to OnPackButtonPressed, which re-raises it as
            // EvPackStatPressed.
            pack.EvPackButtonPressed += OnPackButtonPressed;
            packStatsArea.packs[i] = pack;
            
        }

        tempPack.Initialise();


        for(int i = 0; i < MaxPacks; i++)
        {
            packStatsArea.packs[i].Init(tempPack, string.Format(PackNameFormat, i));
            // All rows start hidden; UpdateGui shows only those that receive a bundle.
            packStatsArea.packs[i].Hide();
        }
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Each refresh hides the warning and cancels any open name edit before refilling the
        // fields.
        profileArea.warningMsg.Hide();

        ResetNameChangeElements();
        
        // The coin reward badge shows the configured Facebook login reward until the profile
        // records the reward as received.
        if(PlayerProfile.Instance.FacebookLoginRewardReceived)
        {
            profileArea.FBCoinReward.Hide();
        }
        else
        {
            profileArea.FBCoinReward.Show();
            profileArea.FBRewardText.SetText(string.Format(FBrewardTextFormat, AppConstants.Instance.LoginFacebookReward.ToString()));
        }


        // The header fields (ID, name, picture, XP, level and Facebook button) refresh only when
        // playerData is supplied. The stats below refresh on every call.
        if (param != null && param.ContainsKey("playerData"))
        {
            //Init Data.
            PlayerData pdata = param["playerData"] as PlayerData;

            //Setting ID.
            if (UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                profileArea.userID.ResetLocalisationTokens();
                // The ID text comes from the account login user name, not from playerData.
                profileArea.userID.SetLocalisationToken(UILocalisation.TokenType.PlayerID, AccountLogin.Instance.UserName.ToString(), false);
                profileArea.userID.SetLocalisationKey("profile_id");
                profileArea.userID.Localise();
            }
            else
            {
                profileArea.userID.SetText(string.Format(userIDFormat, AccountLogin.Instance.UserName.ToString()));
            }

            //username
            profileArea.username.SetText(pdata.displayName);
            profileArea.usernameInput.SetInputText(pdata.displayName);
            
            //set icon with default check.
            if(!string.IsNullOrEmpty(pdata.profilePicture) && pdata.profilePicture != UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name)
            {
                // A picture name that is neither empty nor the default sprite's name is loaded
                // asynchronously and applied through the image's callback. Otherwise the default
                // sprite is set directly.
                MELLENIAContentProvider.Instance.LoadPlayerIcon(pdata, profileArea.profilePicture.SetImageCallback);
            }
            else
            {
                profileArea.profilePicture.SetImage(UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
            }

            //xp
            int xpAmount = PlayerProfile.Instance.XP;
            int level = XPManager.Instance.GetLevel(xpAmount);
            int nextXP = XPManager.Instance.GetNextLevelXP(level);

            //xp slider
            Slider xpSlider = profileArea.xpSlider.GetComponent<Slider>();
            // Below level 200 the text shows the XP earned inside the current level over the XP
            // that level spans. Example: if level data gives 1000 for this level and
            // GetNextLevelXP returns 1500, a player on 1200 XP sees XP 200/500. At level 200 and
            // above the bar is full and the text shows total XP over the level's threshold.
            if (level < 200)
            {
                // Lerp from 0 to 1 returns the bar value clamped to the 0 to 1 range.
                xpSlider.value = Mathf.Lerp(0.0f, 1.0f, XPManager.Instance.GetXPBarValue(xpAmount));
                profileArea.xpAmount.SetText(string.Format(XPFormat, xpAmount - XPManager.Instance.playerLevelData[level].xp, nextXP - 
                    XPManager.Instance.playerLevelData[level].xp));
            }
            else
            {
                xpSlider.value = 1.0f;
                profileArea.xpAmount.SetText(string.Format(XPFormat, PlayerProfile.Instance.XP, 
                    XPManager.Instance.playerLevelData[level].xp));
            }


            //level text
            profileArea.levelText.SetText(level.ToString());

            // The Facebook button reads Sign In when not connected and Sign out when connected.
            // When localisation is enabled it uses localisation keys instead.
            if (!Singleton<SocialProvider>.Instance.IsFacebookLoggedInAndConnected)
            {
                if (UnitySingleton<UILocalisation>.Instance.Enabled)
                {
                    profileArea.fbButton.Textbox.SetLocalisationKey("button_signin");
                    profileArea.fbButton.Textbox.Localise();
                }
                else
                {
                    profileArea.fbButton.Textbox.SetText("Sign In");
                }
            }
            else
            {
                if (UnitySingleton<UILocalisation>.Instance.Enabled)
                {
                    profileArea.fbButton.Textbox.SetLocalisationKey("button_signout");
                    profileArea.fbButton.Textbox.Localise();
                }
                else
                {
                    profileArea.fbButton.Textbox.SetText("Sign out");
                }
            }
        }
        //################################################   
        //########################################### GAme Stats.

        int battlesWon = PlayerProfile.Instance.Statisctics.totalH2HWonGamesCount;
        int battlesPlayed = PlayerProfile.Instance.Statisctics.totalH2HGamesCount;

        // The win ratio is floored to a whole percent; for example, 7 wins out of 9 battles give
        // 77.7, shown as 77%. With no battles played it reads N/A, so nothing is divided by zero.
        if(battlesPlayed > 0)
        {
            gameStatsArea.winLossRatio.Textbox.SetText(string.Format("{0}%", Mathf.Floor(((float)battlesWon / (float)battlesPlayed) * 100f ).ToString()));
        }
        else
        {
            gameStatsArea.winLossRatio.Textbox.SetText("N/A");
        }   

        gameStatsArea.battlesPlayed.Textbox.SetText(battlesPlayed.ToString());
        gameStatsArea.battlesWon.Textbox.SetText(battlesWon.ToString());
        gameStatsArea.highestScore.Textbox.SetText(PlayerProfile.Instance.GetHighestScore().ToString());
        // The highest-score button is disabled when no bundle id is recorded for the best score,
        // since its press reports that id.
        if(PlayerProfile.Instance.GetHighestScoreBundleID() == null)
        {
            gameStatsArea.highestScore.Enabled = false;
        }
        else
        {
            gameStatsArea.highestScore.Enabled = true;
        }
        gameStatsArea.myMusic.Textbox.SetText(PlayerProfile.Instance.MyMusicTracks.Count.ToString());
        // The bundles entry must be a List<MusicBundle>, and its count is shown as packs unlocked.
        if(param != null && param.ContainsKey("bundles"))
        {
            List<MusicBundle> b = param["bundles"] as List<MusicBundle>;
            gameStatsArea.packsUnlocked.Textbox.SetText(b.Count.ToString());

            //Show all packs.
            
            int packCount = Mathf.Min(MaxPacks, b.Count);
            
            int index = 0;
            foreach (MusicBundle bundle in b)
            {
                // Only the first MaxPacks bundles get rows. With 70 bundles, rows 0 to 63 are
                // filled and the rest are skipped, though the count still reads 70.
                if (index >= packCount)
                {
                    //could be too many. Good warning to have.
                    break;
                }
                packStatsArea.packs[index].SetData(bundle);
                packStatsArea.packs[index].Show();
                index++;

                
            }
            // Rows left over from a longer earlier list are hidden, so only slots 0 to index-1
            // stay visible.
            for(int i = index; i < MaxPacks; i++)
            {
                packStatsArea.packs[i].Hide();
            }

        }
        else
        {
            // Without bundles, the pack rows keep whatever visibility they had after the last
            // call.
            gameStatsArea.packsUnlocked.Textbox.SetText("N/A");
        }

        ContentList.GetComponent<RectTransform>().anchoredPosition = DefaultScrollPos;
    }
    //---------------
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            this.gameObject.SetActive(true);
            return;
        }

        // Once visible, the view plays the default open animation, then asks the TextAnims view to
        // update with Default set to true.
        container.Show();
        DefaultStartUpAnim();

        Dictionary<string, object> param1 = new Dictionary<string, object>();
        param1.Add("Default", true);
        GUISystem.Instance.UpdateView("TextAnims", param1);
    }

    public override void HideGui()
    {
        // Hiding goes through the close animation rather than hiding the container directly.
        DefaultCloseDownAnim();
    }

    //###########################################
    void OnHighestScoreButtonPressed()
    {
        if(EvHighestScoreButtonPressed != null)
        {
            EvHighestScoreButtonPressed(PlayerProfile.Instance.GetHighestScoreBundleID());
        }
    }
    
    void OnShareIDPressed()
    {
    }

    void OnEditNamePressed()
    {

        // Seeds the input from the label, so an edit starts from the name currently shown.
        profileArea.usernameInput.SetInputText(profileArea.username.Text);
        profileArea.username.Hide();
        profileArea.usernameInput.Show();

        profileArea.editInfoButton.Hide();
        profileArea.acceptChangesButton.Show();
        profileArea.discardChangesButton.Show();
    }

    void OnConfirmNamePressed()
    {
        if(EvNameChangeConfirmed != null)
        {
            EvNameChangeConfirmed(profileArea.usernameInput.InputText);
        }
        // Only the event is raised here; the label is not changed, so the shown name updates only
        // when UpdateName is called.
        ResetNameChangeElements();

    }

    void OnCancelNamePressed()
    {
        profileArea.username.SetInputText(profileArea.username.Text);
        ResetNameChangeElements();
    }

    void ResetNameChangeElements()
    {
        profileArea.username.Show();
        profileArea.usernameInput.Hide();

        profileArea.editInfoButton.Show();
        profileArea.acceptChangesButton.Hide();
        profileArea.discardChangesButton.Hide();
    }

    /// <summary>
    /// Sets both the label and the input, so a later edit starts from this name.
    /// </summary>
    public void UpdateName(string name)
    {
        profileArea.username.SetText(name);
        profileArea.usernameInput.SetInputText(name);
    }

    public void ShowError(string Error)
    {
        profileArea.warningText.SetText(string.Format(errorFormat, Error));
        // The warning shows for 2.5 seconds and then hides. Repeated errors start separate
        // coroutines, and the earliest one to finish hides the message.
        StartCoroutine(PlayError());
    }
    IEnumerator PlayError()
    {
        profileArea.warningMsg.Show();
        yield return new WaitForSeconds(2.5f);
        profileArea.warningMsg.Hide();
    }

    void OnPackButtonPressed(string BundleID)
    {
        if(EvPackStatPressed != null)
        {
            EvPackStatPressed(BundleID);
        }
    }
}
