/*
 * Screen showing another player's profile. Showing it with a PlayerFriend under the Friend key
 * starts a server request for that player's profile. The callback stores the response and sends
 * the view the friend, the loaded profile and the unlockable bundles that player owns. The music,
 * delete and battle buttons all read the stored response, so they rely on a successful load having
 * happened first. The my-profile button just navigates to the NewProfile view.
 */
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using System.Collections.Generic;
using System.Linq;

public class FriendsProfileController : GuiBaseController
{
    /// <summary>
    /// Friend taken from the show parameters; it is sent back to the view along with the loaded
    /// profile.
    /// </summary>
    private PlayerFriend data;
    /// <summary>
    /// Last successful server response; a failed request leaves it unchanged.
    /// </summary>
    public OtherPlayerResponseData d;
    public FriendsProfileController()
    {

    }

    public override void OnInit()
    {

    }

    public override void SubscribeViewEvents()
    {
        (_view as FriendsProfileView).EvButtonMyProfilePressed += OnMyProfileButtonPressed;
        (_view as FriendsProfileView).EvDeleteButtonPressed += OnDeleteButtonPressed;
        (_view as FriendsProfileView).EvButtonBattlePressed += OnBattleButtonPressed;
        (_view as FriendsProfileView).EvFriendsMusicButtonPressed += OnFriendsMusicButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as FriendsProfileView).EvButtonMyProfilePressed -= OnMyProfileButtonPressed;
        (_view as FriendsProfileView).EvDeleteButtonPressed -= OnDeleteButtonPressed;
        (_view as FriendsProfileView).EvButtonBattlePressed -= OnBattleButtonPressed;
        (_view as FriendsProfileView).EvFriendsMusicButtonPressed -= OnFriendsMusicButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {

    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // Without a Friend entry nothing is requested, and the view keeps its previous content.
        if (param != null && param.ContainsKey(GUIParams.Friend))
        {
            UpdateGui(param);
        }
    }

    public override void OnGuiHidden()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param!=null && param.ContainsKey(GUIParams.Friend))
        {
            data = param[GUIParams.Friend] as PlayerFriend;
            ServerConnection.Instance.GetOtherPlayerProfile(data.UserId, OnDataReceived);
        }
    }

    private void OnDataReceived(bool isSuccess, object loadedData)
    {
        var dict = new Dictionary<string, object>();
        dict.Add(GUIParams.Friend, data);
        // On failure the view is not updated at all.
        if (isSuccess)
        {
            d = loadedData as OtherPlayerResponseData;
            dict.Add(GUIParams.PlayerData, d.profile);
            // Keeps the provider's bundles that the other player has, matched by bundleId, and
            // that can be unlocked; FindAll keeps the provider's order.
            var listUnlockedBundles = MELLENIAContentProvider.Instance.GetBundlesWithCategories().FindAll(b => d.bundles.Exists(bb => bb.bundleId == b.bundleId) && b.canBeUnlocked);
            var t = new List<MusicBundle>();
                for (int i = 0; i < listUnlockedBundles.Count(); i++)
            {
                // Each match is fetched again by id, so the view receives the bundle from
                // GetBundle rather than the entry from the categorised list.
                var bundle = MELLENIAContentProvider.Instance.GetBundle(listUnlockedBundles[i].bundleId);
                t.Add(bundle);
            }
            dict.Add("bundles", t);
            _view.UpdateGui(dict);
        }
    }
    private void OnFriendsMusicButtonPressed()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            {"data", d.profile.myMusicTracks},
            {"Username", d.profile.DisplayName},
        };
        GUISystem.Instance.NavigateAnim(ViewsList.FriendsMusic, parameters);
    }

    private void OnDeleteButtonPressed()
    {
        // The popup gets the friend's loaded profile (it reads it as ClientData).
        Dictionary<string, object> param = new Dictionary<string, object> { { GUIParams.PlayerData, d.profile } };
        GUISystem.Instance.ShowPopup(GuiPopup.DeleteFriendPopup, param);
    }

    private void OnBattleButtonPressed()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // Only the other player's UserId goes to PackSelect, under the OtherPlayer key.
        param.Add(GUIParams.OtherPlayer, d.profile.UserId);
        GUISystem.Instance.NavigateAnim(ViewsList.PackSelect, param);
    }

    private void OnMyProfileButtonPressed()
    {
        GUISystem.Instance.NavigateAnim(ViewsList.NewProfile);
    }
}
