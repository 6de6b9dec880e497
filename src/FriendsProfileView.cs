/*
 * Shows a friend's profile: name, picture, ID, XP bar and level, and head-to-head statistics, with
 * buttons that are raised again as this view's parameterless events. OnInit looks up every element
 * by name once and stores them in two structs. UpdateGui then fills them from a parameter
 * dictionary whose keys "friend", "playerData" and "bundles" are each handled only when present.
 * The "playerData" branch reads the friend stored from a "friend" entry, so that key must arrive
 * in the same call or an earlier one. Moozzo friends take their XP from PlayerFriend.Moozzo and
 * have the delete button hidden.
 */
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FriendsProfileView : GuiBaseView
{
    public event System.Action EvButtonBattlePressed;

    public event System.Action EvButtonMyProfilePressed;

    public event System.Action EvDeleteButtonPressed;

    public event System.Action EvFriendsMusicButtonPressed;

    /// <summary>
    /// References to elements of the "ProfileArea" container, filled by name in OnInit.
    /// </summary>
    private struct ProfileArea
    {
        public UIContainer container;
        public UIImage profilePicture;
        public UITextbox username;
        public UITextbox usernameInput;
        public UITextbox userID;
        public UITextbox xpAmount;
        public UITextbox levelText;
        public UIElement xpSlider;
        public UIButton myProfileButton;
        public UIButton battleButton;
        public UIButton deleteButton;
    }

    /// <summary>
    /// References to the statistics elements of the "GameStats" container; each is a button whose
    /// Textbox shows a value, and only myMusic gets a listener.
    /// </summary>
    private struct GameStatsArea
    {
        public UIContainer container;
        public UIButton battlesPlayed;
        public UIButton highestScore;
        public UIButton myMusic;
        public UIButton battlesWon;
        public UIButton winLossRatio;
        public UIButton packsUnlocked;
    }

    private const string userIDFormat = "ID : {0}";
    private const string errorFormat = "Error : {0}";
    private const string XPFormat = "XP {0}/{1}";

    private ProfileArea profileArea;
    private GameStatsArea gameStatsArea;

    private PlayerFriend friendData;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();
        UIContainer cont;
        profileArea.container = cont = container.GetContainer("ProfileArea");
        UIContainer pCont = cont;
        profileArea.profilePicture = pCont.GetElement<UIImage>("PlayerProfileImage");
        profileArea.username = pCont.GetElement<UITextbox>("Text-NAME");
        profileArea.usernameInput = pCont.GetElement<UITextbox>("Input-Name");
        profileArea.userID = pCont.GetElement<UITextbox>("Text-ID");
        profileArea.xpAmount = pCont.GetElement<UITextbox>("XPAmountText");
        profileArea.xpSlider = pCont.GetElement<UIElement>("XPSlider");
        profileArea.levelText = pCont.GetElement<UITextbox>("LevelText");
        profileArea.myProfileButton = pCont.GetElement<UIButton>("MyProfileButton");
        profileArea.battleButton = pCont.GetElement<UIButton>("BattleButton");
        profileArea.deleteButton = pCont.GetElement<UIButton>("DeleteButton");
        // Each listener raises its event only when it has a subscriber, so presses with none do
        // nothing.
        profileArea.battleButton.AddListener(() =>
        {
            if (EvButtonBattlePressed != null)
                EvButtonBattlePressed();
        });
        profileArea.myProfileButton.AddListener(() =>
        {
            if (EvButtonMyProfilePressed != null)
                EvButtonMyProfilePressed();
        });
        profileArea.deleteButton.AddListener(() =>
        {
            if (EvDeleteButtonPressed != null)
                EvDeleteButtonPressed();
        });

        gameStatsArea.container = cont = container.GetContainer("GameStats");
        UIContainer gsCont = cont;
        gameStatsArea.battlesPlayed = gsCont.GetElement<UIButton>("BattlesPlayed");
        gameStatsArea.highestScore = gsCont.GetElement<UIButton>("HighestScore");
        // The "FriendsMusic" element is kept in the myMusic field.
        gameStatsArea.myMusic = gsCont.GetElement<UIButton>("FriendsMusic");
        gameStatsArea.battlesWon = gsCont.GetElement<UIButton>("BattlesWon");
        gameStatsArea.winLossRatio = gsCont.GetElement<UIButton>("WinLossRatio");
        gameStatsArea.packsUnlocked = gsCont.GetElement<UIButton>("PacksUnlocked");
        gameStatsArea.myMusic.AddListener(() =>
        {
            if (EvFriendsMusicButtonPressed != null)
                EvFriendsMusicButtonPressed();
        });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("friend"))
        {
            // Kept across calls, so a later call carrying only "playerData" still uses this
            // friend.
            friendData = param["friend"] as PlayerFriend;
        }
        if (param != null && param.ContainsKey("playerData"))
        {
            ClientData data = param["playerData"] as ClientData;
            profileArea.username.SetText(data.DisplayName);

            // A non-empty picture name that differs from the default sprite's name is loaded
            // through the content provider and applied by callback; an empty name or the default
            // name shows the default sprite at once.
            if (data.ProfilePicture != null && data.ProfilePicture != string.Empty && data.ProfilePicture != UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name)
                MELLENIAContentProvider.Instance.LoadPlayerIcon(data.GetPlayerData(), profileArea.profilePicture.SetImageCallback);
            else
                profileArea.profilePicture.SetImage(UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);

            // Moozzo's XP comes from PlayerFriend.Moozzo instead of data.XP, the ID text is fixed,
            // the delete button is hidden and no level cap check is made.
            if (friendData.IsMoozzo)
            {
                Slider slider = profileArea.xpSlider.GetComponent<Slider>();
                int xp = PlayerFriend.Moozzo.XP;
                int level = XPManager.Instance.GetLevel(xp);
                int nextLevelXP = XPManager.Instance.GetNextLevelXP(level);
                // Mathf.Lerp(0, 1, t) clamps t to 0–1, so the slider gets the bar value kept
                // within range.
                slider.value = Mathf.Lerp(0, 1, XPManager.Instance.GetXPBarValue(xp));

                // XP is shown relative to the current level's threshold: with a level start of
                // 1000, next level at 1500 and 1200 XP the text reads "XP 200/500".
                profileArea.xpAmount.SetText(string.Format(XPFormat, xp - XPManager.Instance.playerLevelData[level].xp, nextLevelXP - XPManager.Instance.playerLevelData[level].xp));
                profileArea.levelText.SetText(XPManager.Instance.GetLevel(PlayerFriend.Moozzo.XP).ToString());
                profileArea.userID.SetText(string.Format(userIDFormat, "Moozzo"));
                profileArea.deleteButton.Hide();
            }
            else
            {
                profileArea.deleteButton.Show();
                int xp = data.XP;
                int level = XPManager.Instance.GetLevel(xp);
                int nextLevelXP = XPManager.Instance.GetNextLevelXP(level);
                Slider slider = profileArea.xpSlider.GetComponent<Slider>();

                // At level 200 and above the bar is full and the text shows total XP over that
                // level's threshold, not progress within the level.
                if (level < 200)
                {
                    slider.value = Mathf.Lerp(0, 1, XPManager.Instance.GetXPBarValue(xp));
                    profileArea.xpAmount.SetText(string.Format(XPFormat, xp - XPManager.Instance.playerLevelData[level].xp, nextLevelXP - XPManager.Instance.playerLevelData[level].xp));
                }
                else
                {
                    slider.value = 1;
                    profileArea.xpAmount.SetText(string.Format(XPFormat, xp, XPManager.Instance.playerLevelData[level].xp));
                }
                profileArea.levelText.SetText(level.ToString());
                // With localisation on, the ID text is built from the "friendprofile_id" key with
                // the user name as the PlayerID token; tokens are reset first so those set for an
                // earlier friend are cleared.
                if (UnitySingleton<UILocalisation>.Instance.Enabled)
                {
                    profileArea.userID.ResetLocalisationTokens();
                    profileArea.userID.SetLocalisationToken(UILocalisation.TokenType.PlayerID, data.UserName);
                    profileArea.userID.SetLocalisationKey("friendprofile_id");
                    profileArea.userID.Localise();
                }
                else
                {
                    profileArea.userID.SetText(string.Format(userIDFormat, data.UserName));
                }
            }

            int wins = data.statisctics.totalH2HWonGamesCount;
            int total = data.statisctics.totalH2HGamesCount;
            // The ratio is wins over total battles rounded down: 7 wins of 9 gives 77.7, shown as
            // "77%"; with no battles "N/A" is shown and no division happens.
            if (total > 0)
                gameStatsArea.winLossRatio.Textbox.SetText(string.Format("{0}%", Mathf.Floor((float)wins / (float)total * 100f).ToString()));
            else
                gameStatsArea.winLossRatio.Textbox.SetText("N/A");

            gameStatsArea.battlesPlayed.Textbox.SetText(total.ToString());
            gameStatsArea.battlesWon.Textbox.SetText(wins.ToString());
            gameStatsArea.highestScore.Textbox.SetText(data.statisctics.highestScore.ToString());
            // The music count is the length of the friend's myMusicTracks list.
            gameStatsArea.myMusic.Textbox.SetText(data.myMusicTracks.Count.ToString());
        }
        if (param != null && param.ContainsKey("bundles"))
        {
            // Packs unlocked is the number of bundles passed in.
            List<MusicBundle> data = param["bundles"] as List<MusicBundle>;
            gameStatsArea.packsUnlocked.Textbox.SetText(data.Count.ToString());
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (!container)
        {
            gameObject.SetActive(true);
            return;
        }
        container.Show();

        DefaultStartUpAnim();
        // After the open animation starts, the "TextAnims" view is updated with "Default" set to
        // true.
        Dictionary<string, object> dict = new Dictionary<string, object> {
            {"Default", true}
        };
        GUISystem.Instance.UpdateView("TextAnims", dict);
    }

    public override void HideGui()
    {
        // Hiding only plays the close animation; no stored data is cleared.
        DefaultCloseDownAnim();
    }
}
