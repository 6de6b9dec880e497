/*
 * Drives the popup shown after a track is added to a playlist. The view is filled only when the
 * show request carries "trackData", and the close button hides the popup by name.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;

namespace MELLENIA.GUI
{
    public class AddToPlaylistPopupController : GuiBaseController
    {
        public override void OnInit()
        {
            
        }

        public override void UpdateGui(Dictionary<string, object> param = null)
        {
            _view.UpdateGui(param);
        }

        #region GuiBaseController implementation
        public override void SubscribeViewEvents()
        {
            (_view as AddedToPlaylistPopupView).EvOnCloseButtonPressed += OnClosePressed;

        }

        public override void UnsubscribeViewEvents()
        {
            (_view as AddedToPlaylistPopupView).EvOnCloseButtonPressed -= OnClosePressed;
   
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

        /// <summary>
        /// Without a "trackData" entry the view is not updated and keeps whatever it showed before.
        /// </summary>
        public override void OnGuiShown(Dictionary<string, object> param = null)
        {
            if (param != null && param.ContainsKey("trackData"))
            {
                UpdateGui(param);
            }
        }

        void OnClosePressed()
        {
            GUISystem.Instance.HidePopup("AddedToPlaylistPopup");
        }
        #endregion
    }
}
