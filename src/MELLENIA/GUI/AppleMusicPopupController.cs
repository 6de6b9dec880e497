/*
 * Drives the Apple Music popup for one track. The track arrives in the show parameters under
 * "trackData" and is kept for the button handlers. Play and add-to-playlist first check for
 * internet and otherwise open a lost-connection popup that retries the same handler. Playback
 * start and stop set isPlaying and send a one-key update to the view. OnAddedToPlaylist passes the
 * kept track to "AddedToPlaylistPopup", which only draws when that key is present.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.Utils;

namespace MELLENIA.GUI
{
    public class AppleMusicPopupController : GuiBaseController
    {
        /// <summary>
        /// Set from "trackData" in UpdateGui. Updates without that key keep the previous track, and
        /// the handlers throw NullReferenceException if it was never set.
        /// </summary>
        private TrackData trackRef;
        private bool isPlaying;

        public override void OnInit()
        {
            
        }

        public override void UpdateGui(Dictionary<string, object> param = null)
        {
            
            if (param != null && param.ContainsKey("trackData"))
            {
                trackRef = param["trackData"] as TrackData;
            }
            _view.UpdateGui(param);
        }

        #region GuiBaseController implementation
        public override void SubscribeViewEvents()
        {
            (_view as AppleMusicPopupView).EvPlayTrackPressed += OnPlayTrackPressed;
            (_view as AppleMusicPopupView).EvAddToPlaylistPressed += OnAddToPlaylistPressed;
            (_view as AppleMusicPopupView).EvOpenInAppleMusicPressed += OnOpenInAppleMusicPressed;
            (_view as AppleMusicPopupView).EvOpenInItunes += OnOpenInItunesPressed;
            (_view as AppleMusicPopupView).EvOnCloseButtonPressed += OnClosePressed;

        }

        public override void UnsubscribeViewEvents()
        {
            (_view as AppleMusicPopupView).EvPlayTrackPressed -= OnPlayTrackPressed;
            (_view as AppleMusicPopupView).EvAddToPlaylistPressed -= OnAddToPlaylistPressed;
            (_view as AppleMusicPopupView).EvOpenInAppleMusicPressed -= OnOpenInAppleMusicPressed;
            (_view as AppleMusicPopupView).EvOpenInItunes -= OnOpenInItunesPressed;
            (_view as AppleMusicPopupView).EvOnCloseButtonPressed -= OnClosePressed;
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

        public override void OnGuiShown(Dictionary<string, object> param = null)
        {
            if (param != null && param.ContainsKey("trackData"))
            {
                
                // The popup always opens in the stopped state. Dictionary.Add throws
                // ArgumentException if the caller already supplied "appleMusicStopping".
                isPlaying = false;
                param.Add("appleMusicStopping", true);
                UpdateGui(param);
            }
        }

        void OnPlayTrackPressed()
        {
            if (Singleton<AppModes>.Instance.IsInternetAvailable) 
            {
				string appleTrackId=trackRef.GetLocalisedAppleTrackID();

            } else
            {
                // The retry callback is this same handler, so after the connection returns the
                // lost-connection popup can run the internet check again.
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    {
                        "callback", 
                        (SimpleCallback)OnPlayTrackPressed
                    },
                    {
                        "showBackButton", 
                        true
                    }
                };
                GUISystem.Instance.ShowPopup("NewLostConnection", data);
            }

        }

        void OnAddToPlaylistPressed()
        {
            if (Singleton<AppModes>.Instance.IsInternetAvailable) 
            {
				string appleTrackId=trackRef.GetLocalisedAppleTrackID();

            } else
            {
                // Mirrors the offline branch of OnPlayTrackPressed, with this handler as the retry
                // callback.
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    {
                        "callback", 
                        (SimpleCallback)OnAddToPlaylistPressed
                    },
                    {
                        "showBackButton", 
                        true
                    }
                };
                GUISystem.Instance.ShowPopup("NewLostConnection", data);
            }

        }

        void OnOpenInAppleMusicPressed()
        {
			string appleTrackURL=trackRef.GetLocalisedAppleTrackURL();
        }

        void OnOpenInItunesPressed()
        {
            string url=trackRef.downloadLinkIos;
        }

        /// <summary>
        /// The update carries no "trackData", so trackRef is left unchanged and only the playing
        /// state reaches the view.
        /// </summary>
        void OnTrackPlaying()
        {
            isPlaying = true;
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("appleMusicPlaying", true);
            UpdateGui(data);
        }

        void OnTrackStopped()
        {
            isPlaying = false;
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("appleMusicStopping", true);
            UpdateGui(data);
        }

        /// <summary>
        /// Sends trackRef under "trackData", the key AddToPlaylistPopupController requires before
        /// it fills its view.
        /// </summary>
        void OnAddedToPlaylist()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("trackData", trackRef);
            GUISystem.Instance.ShowPopup("AddedToPlaylistPopup", data);
        }

        void OnClosePressed()
        {
			GUISystem.Instance.HidePopup("AppleMusicPopup");
        }
        #endregion
    }
}
