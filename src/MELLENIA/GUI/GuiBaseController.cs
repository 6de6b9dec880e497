/*
 * Base class for screen controllers that pair with a view object and run its show and hide cycle.
 * Each controller registers itself with GUISystem in Start, and InitController binds the view
 * whose ViewKey matches its own. ShowGui and HideGui pass the call to the view and then switch app
 * and view event subscriptions through the abstract hooks. Two flags make each subscribe and
 * unsubscribe run once per transition. The methods then update IsViewShown and call OnGuiShown or
 * OnGuiHidden. OnBackPressed implements back navigation through the shared GUISystem.
 */
using System.Collections.Generic;
using MELLENIA.Analytics;
using UnityEngine;

namespace MELLENIA.GUI
{
    public abstract class GuiBaseController : MonoBehaviour
    {
        public bool IsViewShown { get; private set; }

        /// <summary>
        /// Reads from the bound view, so it depends on InitController having set _view.
        /// </summary>
        public bool isVisible
        {
            get
            {
                return _view.IsVisible();
            }
        }

        /// <summary>
        /// Must equal the view's ViewKey for InitController to accept that view.
        /// </summary>
        public string ViewKey;
        public bool isAnimationEnd = true;

        protected GuiBaseView _view;
        /// <summary>
        /// Set when ShowGui subscribes and cleared when HideGui unsubscribes, so repeated ShowGui
        /// calls without a HideGui in between never add handlers twice.
        /// </summary>
        private bool _isSubscribedView;
        private bool _isSubscribedApp;

        public abstract void OnInit();
        public abstract void UpdateGui(Dictionary<string, object> param = null);
        public abstract void SubscribeViewEvents();
        public abstract void UnsubscribeViewEvents();
        public abstract void SubscribeAppEvents();
        public abstract void UnsubscribeAppEvents();
        public abstract void OnGuiShown(Dictionary<string, object> param = null);
        public abstract void OnGuiHidden();

        public void Start()
        {
            GUISystem.Instance.RegisterController(this);
        }

        public void InitController(GuiBaseView view)
        {
            // A view with a different key is only logged, and _view keeps its previous value.
            if (view.ViewKey.Equals(ViewKey))
            {
                _view = view;
                IsViewShown = false;
                // IsViewShown is reset on every successful binding, and the controller's OnInit
                // runs before the view's.
                OnInit();
                _view.OnInit();
            }
            else
            {
                Debug.Log("Seeking " + ViewKey + " Found " + view.ViewKey);
            }
        }

        public void ShowGui(Dictionary<string, object> param = null)
        {
            // The view is shown before events are subscribed, and OnGuiShown runs last so the hook
            // already sees IsViewShown as true.
            _view.ShowGui(param);

            if (!_isSubscribedApp)
            {
                SubscribeAppEvents();
                _isSubscribedApp = true;
            }

            if (!_isSubscribedView)
            {
                _isSubscribedView = true;
                SubscribeViewEvents();
            }

            IsViewShown = true;
            OnGuiShown(param);
        }

        public void HideGui()
        {
            // Mirrors ShowGui: the view hides first, handlers are removed only if they were added,
            // and OnGuiHidden runs after IsViewShown is false.
            _view.HideGui();

            if (_isSubscribedApp)
            {
                UnsubscribeAppEvents();
                _isSubscribedApp = false;
            }

            if (_isSubscribedView)
            {
                UnsubscribeViewEvents();
                _isSubscribedView = false;
            }

            IsViewShown = false;
            OnGuiHidden();
        }

        /// <summary>
        /// Does nothing on loading and in-game screens. Otherwise it logs the back tap with this
        /// ViewKey and tries three steps in order: close the topmost popup, then step back in
        /// history, then jump to Home unless the screen is ForceUpdate or Home. Every path past the
        /// first check refreshes the "Top" view.
        /// </summary>
        public virtual void OnBackPressed()
        {
            //navigate back
            if (GUISystem.Instance.CurrentScreenId == "SoloLoading" || GUISystem.Instance.CurrentScreenId == "BattleLoading" ||
                GUISystem.Instance.CurrentScreenId == "Loading" || GUISystem.Instance.CurrentScreenId == "GameView" || 
                GUISystem.Instance.CurrentScreenId == "RTBattleLoading" || GUISystem.Instance.CurrentScreenId == "RTGameView")
            {
                return;
            }

            var newPacket = new Dictionary<string, object>();
            newPacket.Add(EventParametersList.UIName, ViewKey);
            AnalyticsManager.Instance.TrackEvent(EventsList.buttonBackTapped, newPacket);

            // A true result means a popup was closed, and that counts as the whole back action.
            if (GUISystem.Instance.HideTopmostPopup())
            {
                GUISystem.Instance.UpdateView("Top", null);
                return;
            }

            if (GUISystem.Instance.NavigateBack())
            {
                GUISystem.Instance.UpdateView("Top", null);
                return;
            }

            switch (GUISystem.Instance.CurrentScreenId)
            {
                case "Loading":
                case "ForceUpdate":
                case "Home":
                    break;
                default:
                    // Any screen id not listed above falls back to Home.
                    GUISystem.Instance.NavigateAnim("Home", null, true, false);
                    break;
            }

            GUISystem.Instance.UpdateView("Top", null);
        }

        public virtual void SetActive(bool value)
        {
            _view.gameObject.SetActive(value);
        }

        /// <summary>
        /// The default returns null. Subclasses override it to provide a parameter dictionary.
        /// </summary>
        public virtual Dictionary<string, object> GetParamsForRestore()
        {
            return null;
        }
    }
}
