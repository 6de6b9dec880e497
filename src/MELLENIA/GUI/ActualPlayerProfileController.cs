/*
 * Drives the player's profile screen as one part of a partial controller. Show and refresh
 * requests pass their parameters straight to the view. Ten view button events are wired to
 * handlers when view events are subscribed and removed when they are unsubscribed. The Facebook
 * sign-out, Facebook login and share-ID buttons go through the SocialProvider singleton, and the
 * screen is redrawn after sign-out and after the login response.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.Utils;
using MELLENIA.GUI;
using MELLENIA.BackendConnection;
using MELLENIA.Social;
using MELLENIA.PlayerProfile;
using MELLENIA.Callbacks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace MELLENIA.GUI
{
    public partial class ActualPlayerProfileController : GuiBaseController
    {
        string _requestedID;
        string _requestedFBID;
        PlayerFriend friend;
        public override void OnInit()
        {
            
        }

        /// <summary>
        /// Showing and refreshing use the same path, so the view is redrawn with whatever
        /// parameters the show request carried.
        /// </summary>
        public override void OnGuiShown(Dictionary<string, object> param = null)
        {
            UpdateGui(param);
        }
  
        public override void UpdateGui(Dictionary<string, object> param = null)
        {
            _view.UpdateGui(param);
        }

        #region GuiBaseController implementation

        /// <summary>
        /// Each line casts _view with "as". If the view is not an ActualPlayerProfileView, the cast
        /// gives null and the += throws NullReferenceException.
        /// </summary>
        public override void SubscribeViewEvents()
        {
            (_view as ActualPlayerProfileView).EvButtonMyProfilePressed += OnButtonMyProfilePressed;
            (_view as ActualPlayerProfileView).EvButtonFriendsPressed += OnButtonFriendsPressed;
            (_view as ActualPlayerProfileView).EvButtonEditNamePressed += OnButtonEditNamePressed;
            (_view as ActualPlayerProfileView).EvButtonAddIDPressed += OnButtonAddIDPressed;
            (_view as ActualPlayerProfileView).EvButtonChartPressed += OnButtonChartPressed;
            (_view as ActualPlayerProfileView).EvButtonBattlePressed += OnButtonBattlePressed;
            (_view as ActualPlayerProfileView).EvButtonFaceBookPressed += OnButtonFaceBookPressed;
            (_view as ActualPlayerProfileView).EvButtonSignOutInPressed += OnButtonSignOutInPressed;
            (_view as ActualPlayerProfileView).EvButtonMyMusicPressed += OnButtonMyMusicPressed;
            (_view as ActualPlayerProfileView).EvButtonBackPressed += OnBackPressed;
        }

        /// <summary>
        /// Mirrors SubscribeViewEvents handler for handler. A handler left attached here would fire
        /// twice after the next subscribe.
        /// </summary>
        public override void UnsubscribeViewEvents()
        {
            (_view as ActualPlayerProfileView).EvButtonMyProfilePressed -= OnButtonMyProfilePressed;
            (_view as ActualPlayerProfileView).EvButtonFriendsPressed -= OnButtonFriendsPressed;
            (_view as ActualPlayerProfileView).EvButtonEditNamePressed -= OnButtonEditNamePressed;
            (_view as ActualPlayerProfileView).EvButtonAddIDPressed -= OnButtonAddIDPressed;
            (_view as ActualPlayerProfileView).EvButtonChartPressed -= OnButtonChartPressed;
            (_view as ActualPlayerProfileView).EvButtonBattlePressed -= OnButtonBattlePressed;
            (_view as ActualPlayerProfileView).EvButtonFaceBookPressed -= OnButtonFaceBookPressed;
            (_view as ActualPlayerProfileView).EvButtonSignOutInPressed -= OnButtonSignOutInPressed;
            (_view as ActualPlayerProfileView).EvButtonMyMusicPressed -= OnButtonMyMusicPressed;
            (_view as ActualPlayerProfileView).EvButtonBackPressed -= OnBackPressed;
        }

        /// <summary>
        /// Logout is only attempted when a Facebook session exists. The redraw runs in both cases,
        /// so the button label follows the current login state.
        /// </summary>
        void OnButtonSignOutInPressed()
        {
            if (Singleton<SocialProvider>.Instance.IsLoggedInFacebook)
            {
                Singleton<SocialProvider>.Instance.LogoutFacebook();
            }
            UpdateGui();
        }

        /// <summary>
        /// Login is requested only when the player is not both logged in and connected. Pressing
        /// the button while connected does nothing.
        /// </summary>
        void OnButtonFaceBookPressed()
        {
            if (!Singleton<SocialProvider>.Instance.IsFacebookLoggedInAndConnected)
            {
                Singleton<SocialProvider>.Instance.FBLogin(OnFacebookLoginResponse);
            }
        }

        /// <summary>
        /// The result is not inspected, so the view is redrawn whether the login succeeded or
        /// failed.
        /// </summary>
        void OnFacebookLoginResponse(IOperationResult<PlayerProfileData> result)
        {
            UpdateGui();
        }

        void OnButtonAddIDPressed()
        {
            Singleton<SocialProvider>.Instance.ShareMyUserId();
        }

        public override void SubscribeAppEvents()
        {

        }

        public override void UnsubscribeAppEvents()
        {
          
        }

        public override void OnGuiHidden()
        {
      
        }
        #endregion
    }
}
