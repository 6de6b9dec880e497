using System;
using MELLENIA.Advertisement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.DailyBonuses;
using MELLENIA;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using MELLENIA.MusicPlayerModule;
using UnityEngine.EventSystems;

namespace MELLENIA.GUI
{
	/// <summary>
	/// Screen manager that owns the view and controller registries, the full-screen back stack and
	/// the popup list. Views and controllers are paired by the same view key.
	/// </summary>
	public class GUISystem : MonoBehaviour
	{
		/// <summary>
		/// Carousel pages that other views open the battle carousel on ("BattleCarouselTarget").
		/// </summary>
		public enum SimulationState
		{
			CHALLENGES = 1
		}

		/// <summary>
		/// Registry for a controller by its view identifier.
		/// </summary>
		Dictionary<string, GuiBaseController> 	_controllers;
		/// <summary>
		/// Registry for a view by its identifier.
		/// </summary>
		Dictionary<string, GuiBaseView> 		_views;
		/// <summary>
		/// The canvas loaded.
		/// </summary>
		bool 									canvasLoaded;
		/// <summary>
		/// The GUI inited.
		/// </summary>
		bool 									guiInited;
		/// <summary>
		/// Is restart game is happened
		/// </summary>
		bool isRestart;
		/// <summary>
		/// Container for view that was visible before restart 
		/// </summary>
		string windowToRestore;
		/// <summary>
		/// Container for view params that were in use before restart 
		/// </summary>
		Dictionary<string,object> paramsForWindowToRestore;

		static GUISystem instance;
		
		public static GUISystem Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<GUISystem>();
				}
				return instance;
			}
		}
		
		public bool GuiInited
		{
			get { return guiInited; }
		}

		public event EventHandler CurrentScreenChanged;

		protected void RaiseCurrentScreenChanged(EventArgs e)
		{
			if (CurrentScreenChanged != null)
			{
				CurrentScreenChanged(this, e);
			}
		}

		public string CurrentScreenId
		{
			get
			{
				string key = null;
				if (_currentBackStackItem != null)
				{
					key = _currentBackStackItem.NavigationKey;
				}
				return key;
			}
		}

		UnityEngine.GameObject _canvasPrefab;
		bool _canIstantiatePrefab;
		readonly List<BackStackItem> _popupList = new List<BackStackItem>();
		readonly NavigationStack _navigationStack = new NavigationStack();
		GUISkinsManager _skinManager;
		BackStackItem _currentBackStackItem;
		public NavigationStack NavigationStack
		{
			get { return _navigationStack; }
		}
		
		public bool IsNavigating;

		/// <summary>
		/// The instance is set here, so any code reading Instance before this component's Awake
		/// runs does not get this object.
		/// </summary>
		void Awake() {
			instance = this;
			_skinManager = new GUISkinsManager();
			// The canvas prefab can arrive before or after InitGUI; OnCanvasLoaded handles both
			// orders.
			_skinManager.OnLoaded += OnCanvasLoaded;
			_canIstantiatePrefab = false;
		}

		/// <summary>
		/// Waiting for the end of the first frame lets views and controllers register in their own
		/// Awake before the first navigation.
		/// </summary>
		IEnumerator Start() {
			yield return new WaitForEndOfFrame();
			OnLaunched();
		}

		public bool ViewsNotNull {
			get { return _views != null; }
		}
		
		/// <summary>
		/// A "Canvas" child already in the scene is used as is. Otherwise the prefab is requested.
		/// If it has not arrived yet, the flag makes OnCanvasLoaded instantiate it later.
		/// </summary>
		public void InitGUI() {
			if (transform.Find("Canvas")) {
				canvasLoaded = true;
				_canIstantiatePrefab = false;
			}
			else {
				_skinManager.GetGui();
				if (_canvasPrefab == null) {
					_canIstantiatePrefab = true;
				} else {
					InstantiatePrefab();
				}
			}
		}
		
		public string DEBUG_PostLoadView;
		
		public void OnLaunched() {
			Navigate("Loading", null, true);
		}

		public void OnLoaded()
		{
			if (NewEntryPoint.Instance.GameLoaded) {
				Debug.Log("Gui system. onLoaded => Game Not Loaded");
				return;
			}
			
			DataRequester.Instance.Activate();

			if (!TutorialManager.Instance.IsTutorialComplete)
			{
				Debug.Log("<color=green> Starting Tutorial </color>");

				var param = new Dictionary<string, object>();

				if (UILocalisation.Instance.Enabled)
				{
					param.Add("loadingText", "loadingview_starting_tutorial");
				}
				else
				{
					param.Add("loadingText", "Starting Tutorial...");
				}
				Instance.UpdateView("Loading", param);
				if (TutorialManager.Instance.InitialiseTutorial()){
					return;
				}
			}
			
			if (DEBUG_PostLoadView != null && DEBUG_PostLoadView != string.Empty) {
				Navigate(DEBUG_PostLoadView, null, true);
				UpdateView(DEBUG_PostLoadView);
			}
			else
			{
				var param = new Dictionary<string, object>();
				param.Add("PlayAnim", true);

                ShowView("Top", param);

				DailyBonusesModule.Instance.CheckBonus();


				switch (DailyBonusesModule.Instance.CurrentState)
				{
					case DailBonusState.HaveBonus:
						Navigate("DailyLoginView", null, true);
						break;
					default:
						Navigate("Home", param, true);
						break;
				}

				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}

		/// <summary>
		/// Popups are closed first so that none stay on top of the Loading screen. Passing true
		/// clears the back stack, so Back cannot return to a screen from before the restart.
		/// </summary>
		public void OnRestart() {
			isRestart = true;
			HideAllPopups();
			Navigate("Loading", null, true);
		}

		/// <summary>
		/// Unsubscribing means only the first loaded prefab is ever used as the canvas.
		/// </summary>
		void OnCanvasLoaded(UnityEngine.GameObject go) {
			_canvasPrefab = go;
			_canvasPrefab.name = "Canvas";
			_skinManager.OnLoaded -= OnCanvasLoaded;
			if (_canIstantiatePrefab) {
				InstantiatePrefab();
			}
		}

		void InstantiatePrefab() {
			var go = Instantiate(_canvasPrefab) as UnityEngine.GameObject;
			go.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
			go.GetComponent<Canvas>().worldCamera = Camera.main;
			go.transform.SetParent(transform, false);
			// After SetParent the new canvas is the last child; moving it to childCount - 2 places
			// it just before the child that was last. With 3 children before, there are 4 after,
			// and the canvas goes to index 2.
			go.transform.SetSiblingIndex(transform.childCount - 2);
			canvasLoaded = true;
			_canIstantiatePrefab = false;
		}

		bool _exiting = false;
		/// <summary>
		/// _exiting latches while Escape is held, so one press calls OnBackPressed once, not once
		/// per frame. Back goes to the topmost popup, or to the current screen if there is none.
		/// </summary>
		void Update() {
			if (Input.GetKey(KeyCode.Escape) && !_exiting) {
				_exiting = true;
				
				string viewToProcess = GetTopmostViewId();
				if (_controllers.ContainsKey(viewToProcess))
				{
					_controllers[viewToProcess].OnBackPressed();
				}
			} else if (_exiting && !Input.GetKey(KeyCode.Escape)) {
				_exiting = false;
			}
			
			// GUI setup runs once: after the canvas exists and only when every view has a
			// controller, judged by equal counts.
			if (canvasLoaded && !guiInited && _views.Count == _controllers.Count) {
				UILocalisation.Instance.Setup();
				NewEntryPoint.Instance.OnGUISetup();
				guiInited = true;
			} else if (_views.Count != _controllers.Count) {
				var viewsBigger = _views.Count > _controllers.Count;
				if (viewsBigger) {
					foreach (var view in _views) {
						if (!_controllers.ContainsKey(view.Key)) {
							Debug.LogErrorFormat("Missing controller with key [\"{0}\"]", view.Key);
						}
					}
				}
				else {
					foreach (var controller in _controllers) {
						if (!_views.ContainsKey(controller.Key)) {
							Debug.LogErrorFormat("Missing view with key [\"{0}\"]", controller.Key);
						}
					}
				}
			}
		}
		
		public void ClearBackStack()
		{
			_navigationStack.Clear();
		}

		/// <summary>
		/// The request is ignored while another navigation is running or when the target is already
		/// the current screen.
		/// </summary>
		public void NavigateAnim(string viewId, Dictionary<string, object> param = null, bool clearBackStack = false, bool ignoreBackStack = false)
		{
			if (!IsNavigating && viewId != CurrentScreenId)
			{
				Debug.LogFormat("<color=#ff4000>Navigating to {0}</color>", viewId);
				IsNavigating = true;
				StartCoroutine(NavigateAnimRoutine(viewId,param,clearBackStack, ignoreBackStack));
			}
		}

		IEnumerator NavigateAnimRoutine(string viewId, Dictionary<string, object> param = null, bool clearBackStack = false, bool ignoreBackStack = false)
		{
			// The out-animation time comes from the current screen's view, so a current screen
			// must already exist.
			yield return ShowViewInternalAnim(viewId, _views[_currentBackStackItem.NavigationKey].animOutTime,param, true, false, ignoreBackStack);
			
			if (clearBackStack) {//Clear Back Stack if is needed
				ClearBackStack();
			}
			
			// Music keeps playing only when the target is RTGameView.
			if (MusicPlayer.Instance.IsPlaying && viewId != "RTGameView")
			{
				MusicPlayer.Instance.StopCurrentTrack();
			}
			// Top is refreshed after every screen change so it reflects the new screen.
			UpdateView("Top");
		}
		
		
		/// <summary>
		/// Navigates the with clear the back stack if is needed.
		/// </summary>
		/// <param name="viewId">View identifier.</param>
		/// <param name="param">Parameter.</param>
		/// <param name="clearBackStack">If set to <c>true</c> clear back stack.</param>
		public bool Navigate(string viewId, Dictionary<string, object> param = null, bool clearBackStack = false, bool ignoreBackStack = false)
		{	
			if (ShowViewInternal(viewId,param, true, false, ignoreBackStack))
			{
				//Clear Back Stack if is needed
				if (clearBackStack) {
					ClearBackStack();
				}
				if (MusicPlayer.Instance.IsPlaying && viewId != "RTGameView")
				{
					MusicPlayer.Instance.StopCurrentTrack();
				}
				UpdateView("Top");
				return true;
			}
			return false;
		}

		public bool NavigateBack()
		{

			// Pop returns null on an empty stack, and then nothing happens. Going back also clears
			// the rest of the stack.
			var stackItem = _navigationStack.Pop();
			if (stackItem != null)
			{
				NavigateAnim(stackItem.NavigationKey, stackItem.NavigationArgs as Dictionary<string, object>, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shows the popup and call ShowGui on the view-controller with the ViewKey that equal viewId.
		/// </summary>
		/// <param name="viewId">View identifier.</param>
		/// <param name="param">This param will be given to the ShowGui method.</param>
		public bool ShowPopup(string viewId, Dictionary<string, object> param = null)
		{
			// isFullScreen is false, so the back stack and the current screen are untouched.
			// Showing the same id twice adds two list entries.
			if (ShowViewInternal(viewId,param,false,true))
			{
				SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.popupSound, 1);
				_popupList.Add(new BackStackItem(viewId, param, false));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hides the popup and call HideGui on the view-controller with the ViewKey that equal viewId.
		/// </summary>
		/// <param name="viewId">View identifier.</param>
		public bool HidePopup(string viewId)
		{
			// Searches from the newest entry, so when a popup id appears twice, the most recent
			// one is closed.
			for (int index = _popupList.Count - 1; index >= 0; index--) {
				BackStackItem _item = _popupList[index];
				if (_item.NavigationKey == viewId) {
					_popupList.RemoveAt(index);
					HideViewInternal(_item.NavigationKey);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hides the topmost popup and call HideGui on the view-controller with the ViewKey that equal popupKey
		/// </summary>
		public bool HideTopmostPopup() {
			if (_popupList.Count > 0) {
				int topmostID = _popupList.Count - 1;	//The higher then id the higher on hierarchy	
				BackStackItem popupData = _popupList[topmostID];
				_popupList.RemoveAt(topmostID);
				HideViewInternal(popupData.NavigationKey);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hides the popups.
		/// </summary>
		public void HideAllPopups()
		{
			// Popups are closed from the top down, in reverse of the order they were opened.
			while (_popupList.Count > 0)
			{
				int topmostId = _popupList.Count - 1;	//The higher then id the higher on hierarchy	
				BackStackItem popupData = _popupList[topmostId];
				_popupList.RemoveAt(topmostId);
				HideViewInternal(popupData.NavigationKey);
			}
		}
		
		void LogStackAndPopups() {
			Debug.Log(_navigationStack.ToString());

			string log = string.Empty;
			for (int i = 0; i < _popupList.Count; i++)
			{
				log += string.Format("BackStack[{0}] - '{1}'\n", i, _popupList[i].NavigationKey);
			}
			Debug.Log(log);
		}

		/// <summary>
		/// Shows the view and call ShowGui on the view-controller with the ViewKey that equal viewId.
		/// </summary>
		/// <param name="viewId">View identifier.</param>
		/// <param name="param">This param will be given to the ShowGui method.</param>
		public bool ShowView(string viewId, Dictionary<string, object> param = null)
		{
			return ShowViewInternal(viewId, param, false, true);
		}

		/// <summary>
		/// Hides the view and call HideGui on the view-controller with the ViewKey that equal viewId.
		/// </summary>
		/// <param name="viewId">View identifier.</param>
		public void HideView(string viewId)
		{
			HideViewInternal(viewId);
		}

		private bool ShowViewInternal(
			string viewId,
			Dictionary<string, object> param = null,
			bool isFullScreen = true,
			bool ignoreNavigationStack = false,
			bool ignoreBackStack = false)
		{
			Debug.Log("<color=#656565ff>[GUI] show view " + viewId + "\n </color>");
			
			// Unknown ids return false with no side effects.
			if (_controllers.ContainsKey(viewId)) {
				
				bool success = true;
				// A full-screen show closes all popups and hides the current screen. The current
				// screen is pushed onto the back stack unless this call or that screen asked to
				// skip it.
				if (isFullScreen) {
					HideAllPopups();
					if (_currentBackStackItem == null || _currentBackStackItem.NavigationKey != viewId)
					{
						if (_currentBackStackItem != null)
						{
							HideViewInternal(_currentBackStackItem.NavigationKey);
							if (!ignoreNavigationStack && !_currentBackStackItem.IgnoreBackStack)
							{
								_navigationStack.Push(_currentBackStackItem);
							}
						}

						_currentBackStackItem = new BackStackItem(viewId, param, ignoreBackStack);
						RaiseCurrentScreenChanged(EventArgs.Empty);
					}
					else
					{
						success = false;
					}
				}
			
				// ShowGui runs even when the screen was already current. In that case success is
				// false.
				_controllers[viewId].ShowGui(param);
				
				// Every show except Loading and TextAnims can trigger an interstitial ad, but only
				// for an initialised profile that is not subscribed.
				if (AdvertisementModule.Instance.Config != null && viewId != "Loading" && viewId != "TextAnims" &&
				    PlayerProfile.PlayerProfile.Instance.Inited && !PlayerProfile.PlayerProfile.Instance.Subscribed)
				{
					AdvertisementModule.Instance.ReloadInterstitial();
					AdvertisementModule.Instance.ShowInterstitial(viewId, InterstitialShowEvents.ScreenShown);
				}
				
				return success;
			}
			return false;
		}

		private bool HideViewInternal(string viewId) {
			if (_controllers.ContainsKey(viewId)) 
			{
				// A view that is already hidden returns false and fires no ad event.
				if (!_controllers[viewId].isVisible)
				{
					return false;
				}

				Debug.Log("<color=#656565ff>[GUI] hide view " + viewId + "\n </color>");
				_controllers[viewId].HideGui();
				
				if (AdvertisementModule.Instance.Config != null && viewId != "Loading" && viewId != "TextAnims" &&
				    PlayerProfile.PlayerProfile.Instance.Inited && !PlayerProfile.PlayerProfile.Instance.Subscribed)
				{
					AdvertisementModule.Instance.ReloadInterstitial();
					AdvertisementModule.Instance.ShowInterstitial(viewId, InterstitialShowEvents.ScreenHidden);
				}
				
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the view by controllers UpdateGui method with given param if is contains that view-controller.
		/// </summary>
		/// <param name="viewId">View identifier.</param>
		/// <param name="param">This param will be given to the UpdateGui method.</param>
		public void UpdateView(string viewId, Dictionary<string, object> param = null) {
			if (_controllers.ContainsKey(viewId)) {
				_controllers[viewId].UpdateGui(param);
			} 
		}

		/// <summary>
		/// Called by controller during OnAwake, it register the controller in the Registry for a controller by its view identifier.
		/// If a controller with same view identifier already registred then it will be override.
		/// If there are a corresponding view with the same identifier then the inplementation of InitController will be called on the registered controller.
		/// </summary>
		/// <param name="controller">Controller.</param>
		public void RegisterController(GuiBaseController controller) {
			// Registration works in either order: whichever of the pair comes second triggers
			// InitController.
			if (_controllers == null) {
				_controllers = new Dictionary<string, GuiBaseController>();
			}
			if (!_controllers.ContainsKey(controller.ViewKey)) {
				_controllers.Add(controller.ViewKey, controller);
			} else {
				_controllers[controller.ViewKey] = controller;
			}
			if (_views != null && _views.ContainsKey(controller.ViewKey)) {
				controller.InitController(_views[controller.ViewKey]);
			}
		}

		/// <summary>
		/// Called by view during OnAwake, it register the view in the Registry for a view by its identifier.
		/// It force hide the GUI.
		/// If a view with same view identifier already registred then it will be override.
		/// If there are a corresponding controller with the same identifier then the inplementation of InitController will be called on the registered controller.
		/// </summary>
		/// <param name="view">View.</param>
		public void RegisterView(GuiBaseView view) {
			view.HideGui();
			if (_views == null) {
				_views = new Dictionary<string, GuiBaseView>();
			}
			bool wasActive = false;
			if (!_views.ContainsKey(view.ViewKey)) {
				_views.Add(view.ViewKey, view);
			} 
			else {
				// When an active view is replaced, it is hidden through its controller and then
				// shown again on the new view.
				if (_views[view.ViewKey].isActiveAndEnabled) {
					if (_controllers.ContainsKey(view.ViewKey)) {
						_controllers[view.ViewKey].HideGui();
						wasActive = true;
					}
					else {
						_views[view.ViewKey].HideGui();
					}
				}
				_views[view.ViewKey] = view;
			}

			if (_controllers != null && _controllers.ContainsKey(view.ViewKey)) {
				_controllers[view.ViewKey].InitController(view);
				if (wasActive) {
					_controllers[view.ViewKey].ShowGui();
				}
			}
		}

		/// <summary>
		/// Return name that corresponds ContentDisplay.
		/// It is shorts name by rules spasing with some unicode symbols.
		/// No more then targetLenght symbols in result.
		/// </summary>
		/// <returns>The player name.</returns>
		/// <param name="userName">name for corections.</param>
		/// <param name="targetLenght">No more then symbols.</param>
		public static string CropPlayerName(string userName, int targetLenght = 10) {
			if (userName == null) {
				return string.Empty;
			}
			string[] names = userName.Split(' ');
			int n = names.GetLength(0);
			if (n == 0) {
				return string.Empty;
			}
			if (n == 1) {
				if (names[0].Length > targetLenght) {
					return names[0].Substring(0, targetLenght - 2) + "..";
				}
				else {
					return names[0];
				}
			}
			if (names[0].Length > targetLenght) {
				return names[0].Substring(0, targetLenght - 2) + "..";
			}
			// At most targetLenght - 3 characters leaves room for " X.".
			if (names[0].Length <= targetLenght - 3) {
				if (String.IsNullOrEmpty(names[1])) {
					return names[0];
				}
				else {
					return names[0] + " " + names[1][0] + ".";
				}
			}
			else {//(names[0].Length > targetLenght - 3)
				if (String.IsNullOrEmpty(names[1])) {
					return names[0].Substring(0, targetLenght - 2) + "..";
				}
				else {
					return names[0].Substring(0, targetLenght - 3) + " " + names[1][0] + ".";
				}
			}
		}

		/// <summary>
		/// Chks if is a view visible.
		/// </summary>
		/// <returns><c>true</c>, if a view visible was valid, <c>false</c> otherwise.</returns>
		/// <param name="view">View.</param>
		public bool IsViewVisible(string view) 
		{
			if (_views != null && _views.ContainsKey(view)) 
			{
				return _views[view].IsVisible();
			}
			return false;
		}

		#region Privates

		/// <summary>
		/// Returns the newest popup if any are open, otherwise the current screen. This is null
		/// before the first navigation.
		/// </summary>
		protected string GetTopmostViewId()
		{
			int topmostID = _popupList.Count - 1;
			if (topmostID >= 0)
			{
				BackStackItem popupData = _popupList[topmostID];
				return popupData.NavigationKey;
			}

			return CurrentScreenId;
		}

		public GameObject GetComponentFromView(string view, string componentName)
		{	
			if (_views.ContainsKey(view))
			{
				return _views[view].GetComponent(componentName);
			}
			else
			{
				return null;
			}
		}

		public GuiBaseView GetView(string viewId)
		{
			GuiBaseView v = null;
			if (_views.TryGetValue(viewId, out v)) return v;
			
			return null;
		}

		public GuiBaseController GetController(string viewId)
		{
			GuiBaseController c = null;
			if (_controllers.TryGetValue(viewId, out c)) return c;
			
			return null;
		}

		/// <summary>
		/// Same as ShowViewInternal, but the back stack and current screen change before the wait.
		/// ShowGui runs only after animTime seconds.
		/// </summary>
		private IEnumerator ShowViewInternalAnim(
			string viewId, 
			float animTime,
			Dictionary<string, object> param = null,
			bool isFullScreen = true,
			bool ignoreNavigationStack = false,
			bool ignoreBackStack = false)
		{
			if (_controllers.ContainsKey(viewId)) {
				bool success = true;
				if (isFullScreen) {
					HideAllPopups();
					if (_currentBackStackItem == null || _currentBackStackItem.NavigationKey != viewId)
					{
						if (_currentBackStackItem != null)
						{
							HideViewInternal(_currentBackStackItem.NavigationKey);
							if (!ignoreNavigationStack && !_currentBackStackItem.IgnoreBackStack)
							{
								_navigationStack.Push(_currentBackStackItem);
							}
						}
						
						_currentBackStackItem = new BackStackItem(viewId, param, ignoreBackStack);
						RaiseCurrentScreenChanged(EventArgs.Empty);
					}
					else
					{
						success = false;
					}
				}
				yield return new WaitForSeconds(animTime);
				
				_controllers[viewId].ShowGui(param);
				
				if (viewId != "Loading" && viewId != "TextAnims" &&
				    PlayerProfile.PlayerProfile.Instance.Inited && !PlayerProfile.PlayerProfile.Instance.Subscribed)
				{
					AdvertisementModule.Instance.ReloadInterstitial();
					AdvertisementModule.Instance.ShowInterstitial(viewId, InterstitialShowEvents.ScreenShown);
				}
			}
		}
		
		#endregion
	}
}
