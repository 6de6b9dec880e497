/*
 * Shows incoming real-time battle invites and answers them. The handler is attached to the
 * RTPVPModule invite event in OnInit, so invites are taken whenever they arrive, not only while
 * the popup is visible. Each invite stores its sender and bundle id, which the accept and decline
 * buttons later use to reply to that sender.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using MELLENIA.RTPVP;


public class RTBattleInvitePopupController : GuiBaseController
{
    /// <summary>
    /// Sender and bundle of the latest invite; a newer invite overwrites both, so the buttons
    /// answer the most recent one.
    /// </summary>
    private ClientData _sender;
    private string _bundleID;


    public RTBattleInvitePopupController() : base() { }

    public override void OnInit()
    {
        RTPVPModule.EvInviteReceived += ShowInvite;
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    { }

    public override void OnGuiHidden()
    { }

    public override void UpdateGui(Dictionary<string, object> param = null)
    { }

    public override void SubscribeViewEvents()
    {
        (_view as RTBattleInvitePopupView).EvAcceptButtonPressed += OnAcceptButtonPressed;
        (_view as RTBattleInvitePopupView).EvDeclineButtonPressed += OnDeclineButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as RTBattleInvitePopupView).EvAcceptButtonPressed -= OnAcceptButtonPressed;
        (_view as RTBattleInvitePopupView).EvDeclineButtonPressed -= OnDeclineButtonPressed;
    }

    private void ShowInvite(ClientData sender, string bundleID)
    {
        this._sender = sender;
        this._bundleID = bundleID;

        this.UpdateGui();
        GUISystem.Instance.ShowPopup("RTBattleInvite", new Dictionary<string, object> { { "otherPlayer", sender.DisplayName } });
    }

    private void OnAcceptButtonPressed()
    {
        // A bundle id that the content provider does not know turns accept into a decline.
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(_bundleID);

        // If client don't have pack
        if (bundle == null)
        {
            Singleton<RTPVPModule>.Instance.DeclineInvite(_sender.UserId);
            return;
        }

        // Check if the player has enough energy
        if (!PlayerProfile.Instance.HasEnoughEnergyToPlay(bundle))
        {
            // Without enough energy, the invite popup is hidden, NoEnergy is shown and the invite
            // is declined, so the sender still gets a reply.
            GUISystem.Instance.HidePopup("RTBattleInvite");
            GUISystem.Instance.ShowPopup("NoEnergy");

            Singleton<RTPVPModule>.Instance.DeclineInvite(_sender.UserId);

            return;
        }

        // On success, the invite is accepted before the popups are closed.
        Singleton<RTPVPModule>.Instance.AcceptInvite(_sender.UserId);
        GUISystem.Instance.HidePopup("RTBattleInvite");
        GUISystem.Instance.HideAllPopups();
    }

    private void OnDeclineButtonPressed()
    {
        Singleton<RTPVPModule>.Instance.DeclineInvite(_sender.UserId);
        GUISystem.Instance.HidePopup("RTBattleInvite");
    }

    public override void SubscribeAppEvents()
    { }

    public override void UnsubscribeAppEvents()
    { }
}
