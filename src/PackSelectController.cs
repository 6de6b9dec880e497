/*
 * Controls the pack selection screen, which serves solo play and also the choice of pack before a
 * battle. On show it keeps the opponent id and the rematch and realtime flags from the parameters.
 * It then sends the view the categorised bundles along with a mode flag. Pressing an owned pack
 * goes to PackStats and carries those kept values forward, while pressing a pack that is not owned
 * opens the locked-pack popup. Back during a rematch asks for confirmation, and a confirm marks
 * the previous challenge as ended on the server before going back.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.BackendConnection;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;
using MELLENIA.Cache;
using MELLENIA.LocalizationModule;
using MELLENIA.RTPVP;

public class PackSelectController : GuiBaseController
{
    /// <summary>
    /// A null value means the screen is in solo mode, and pack presses then send no battle keys.
    /// </summary>
    private string otherPlayerId;
    /// <summary>
    /// Used only while isNextChallenge is true, both when forwarding to PackStats and when ending
    /// the challenge after a confirmed back.
    /// </summary>
    private string prevChallengeInstanceId;
    private bool isNextChallenge;
    private bool isRTBattle;
    public override void OnInit()
    {
        
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("otherPlayer"))
        {
            otherPlayerId = param["otherPlayer"] as string;
            if(param.ContainsKey("isNextChallenge"))
            {
                isNextChallenge = true;
                // The "isNextChallenge" key must come with "friendsChallenge". The dictionary
                // indexer throws if that key is missing.
                prevChallengeInstanceId = param["friendsChallenge"] as string;
            }
            else
            {
                isNextChallenge = false;
                prevChallengeInstanceId = null;
            }
            if (param.ContainsKey("isRealtime"))
            {
                isRTBattle = true;
            }
            else
            {
                isRTBattle = false;
            }
        
            // The full incoming param goes to UpdateGui, which reads "otherPlayer" from it again
            // to choose the mode flag.
            UpdateGui(param);
        }
        else
        {
            // All battle state is cleared so that an earlier battle visit does not carry into a
            // solo visit. prevChallengeInstanceId keeps its value, but nothing reads it while
            // isNextChallenge is false.
            otherPlayerId = null;
            isNextChallenge = false;
            isRTBattle = false;
            UpdateGui(param);
        }             
    }

    public override void OnGuiHidden()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Mode flag: "Battle" when an opponent is given, and "Solo" when param exists without
        // "LoadingSetPackData". No flag is sent when param is null, which happens on the refresh
        // after a subscription change, or when "LoadingSetPackData" is present.
        if (param != null && param.ContainsKey("otherPlayer"))
        {
            data.Add("Battle", true);
        }
        else if(param != null && !param.ContainsKey("LoadingSetPackData"))
        {
            data.Add("Solo",true);
        }

        // The bundle list is sent in every case, so a refresh always rebuilds the grouped pack
        // list.
        Dictionary<string, List<MusicBundle>> bundles = MELLENIAContentProvider.Instance.GetCategorisedBundles();
       
        data.Add("bundles", bundles);

        _view.UpdateGui(data);
    }

    public override void SubscribeViewEvents()
    {
        (_view as PackSelectView).EvPackButtonPressed += OnPackButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as PackSelectView).EvPackButtonPressed -= OnPackButtonPressed;
    }

    private void OnPackButtonPressed(string bundleId)  
    {
        Debug.LogFormat("Pressed pack button for '{0}'", bundleId);

        // Only a bundle that is bought and active counts as playable. A bought bundle that is not
        // active goes to the locked popup.
        if (PlayerProfile.Instance.IsBoughtBundleActive(bundleId))
        {
            Debug.Log("Bundle has been bought, open pack info screen");

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("bundleId", bundleId);

            // These keys match the ones OnGuiShown reads, so PackStats receives the battle context
            // in the same form this screen got it.
            if(otherPlayerId != null)
            {
                data.Add("otherPlayer", otherPlayerId);
                if(isNextChallenge)
                {
                    data.Add("friendsChallenge", prevChallengeInstanceId);
                    data.Add("isNextChallenge", true);
                }
                if(isRTBattle)
                {
                    data.Add("isRealtime", true);
                }            
            }
            GUISystem.Instance.NavigateAnim("PackStats", data, false, false);
        }
        else
        {   

            Dictionary<string, object> data = new Dictionary<string, object>();
            // The locked popup controller passes this "bundle" id straight to its view.
            data.Add("bundle", bundleId);

            GUISystem.Instance.ShowPopup("LockedPackPopup", data);
        }
    }

    public override void SubscribeAppEvents()
    {
        // This event is static on the PlayerProfile class, so the handler is attached and removed
        // on the type and not on an instance.
        MELLENIA.PlayerProfile.PlayerProfile.EvSubscriptionStateChanged += PlayerProfile_EvSubscriptionStateChanged;
    }

    public override void UnsubscribeAppEvents()
    {
        MELLENIA.PlayerProfile.PlayerProfile.EvSubscriptionStateChanged -= PlayerProfile_EvSubscriptionStateChanged;
    }

    private void PlayerProfile_EvSubscriptionStateChanged()
    {
        // This calls UpdateGui with no param, so the view gets the bundles again but no Solo or
        // Battle flag.
        UpdateGui();
    }

    public override void OnBackPressed()
    {
        // Only a rematch asks before leaving. Every other case goes back right away.
        if(isNextChallenge == true)
        {
            ConfirmPopupView confirmPopup = GUISystem.Instance.GetView("ConfirmPopup") as ConfirmPopupView; 
            // The handler is attached on each back press and removed in OnConfirmedAction. That
            // keeps one handler per open confirmation, as long as the view raises the event for
            // both answers.
            confirmPopup.EvConfirmedAction += OnConfirmedAction;

            Dictionary<string, object> confirmPopupdata = new Dictionary<string, object>();
            // With localisation on, the popup gets a localisation key. With it off, it gets the
            // literal English text.
            if (UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                confirmPopupdata.Add("confirmText", "confirmpopup_text");
            }
            else
            {
                confirmPopupdata.Add("confirmText", "Exiting will cancel a re-match. Are you sure you want to quit?");
            }
            GUISystem.Instance.ShowPopup("ConfirmPopup", confirmPopupdata);
        }               
        else
        {
            base.OnBackPressed();
        }
    }

    private void OnConfirmedAction(bool confirm)
    {
        ConfirmPopupView confirmPopup = GUISystem.Instance.GetView("ConfirmPopup") as ConfirmPopupView;
        // The handler detaches before anything else, whatever the answer was, so a later
        // confirmation made elsewhere does not end this challenge.
        confirmPopup.EvConfirmedAction -= OnConfirmedAction;

        GUISystem.Instance.HidePopup("ConfirmPopup");
        
        if (confirm)
        {
            // The previous challenge is marked "P2_RESULT_END" with no callback, and the screen
            // goes back right away without waiting for the server.
            ServerConnection.Instance.SetChallengeCustomMatchState(prevChallengeInstanceId,"P2_RESULT_END", null);
            base.OnBackPressed();            
        }
    }
}
