/*
 * Abstract base for GUI screens: Start registers the view with GUISystem and records its anchored
 * position, and subclasses implement OnInit, ShowGui, HideGui and UpdateGui using one of four
 * transition styles. These are instant activation, a horizontal slide through the Move coroutines
 * (x 2000 → 0 → -2000), animator states "Enter"/"Exit", or a DOTween vertical slide from newY. The
 * RaiseOn* methods track GuiViewState and fire their UnityEvent only when the state changes.
 * Animator and tween entrances clear GUISystem.IsNavigating when finished, and their exits call
 * container.Hide() when a container is set or otherwise just deactivate the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using MELLENIA.Utils;

namespace MELLENIA.GUI
{
    public abstract class GuiBaseView : MonoBehaviour
    {
        #region Animation
        /// <summary>
        /// State names played on the Animator by InitAnim and ExitAnim; the controller must contain
        /// states with these exact names.
        /// </summary>
        private const string animInState = "Enter";
        private const string animOutState = "Exit";
        #endregion

        public string ViewKey;
        private GuiViewState _currentViewState;

        private float CurrentTime;

        public float defaultXPos;
        public float defaultYPos;
        public const float newXPos = 2033;
        /// <summary>
        /// Off-screen Y: DefaultStartUpAnim snaps the view here before sliding up, and
        /// DefaultExitAnim slides back down to it.
        /// </summary>
        private const float newY = -2455;
        public UnityEvent onShowing = new UnityEvent();
        public UnityEvent onShown = new UnityEvent();
        public UnityEvent onHiding = new UnityEvent();
        public UnityEvent onHidden = new UnityEvent();
        public float animInTime = 0.65f;
        public float animOutTime = 0.5f;
        private bool isAnimating = false;
        /// <summary>
        /// MoveToScreen writes this field directly, which bypasses the property setter, so
        /// OnAnimationEnded is not raised by the slide transitions.
        /// </summary>
        [HideInInspector] public bool isAnimationEnd = true;
        public event System.Action OnAnimationEnded;

        public Animator anim;
        protected string transitionInAnimName;
        protected string transitionOutAnimName;

        #region legacyAnimations
        [SerializeField]
        private bool areBothAnimsSame;
        [SerializeField]
        private bool usingOldAnim;
        private float AnimInSpeed;
        private float AnimOutSpeed;
        #endregion

        protected UIContainer container;

        public GuiViewState CurrentViewState
        {
            get { return _currentViewState; }
        }

        public float AnimInLength { get; private set; }
        public float AnimOutLength { get; private set; }

        public bool IsAnimationEnd
        {
            get { return isAnimationEnd; }
            // The event fires before the new value is stored, so a handler that reads
            // IsAnimationEnd during the callback still sees the old value (false when going from
            // false to true).
            set
            {
                if (value)
                    OnAnimationEnded?.Invoke();
                isAnimationEnd = value;
            }
        }

        /// <summary>
        /// Each RaiseOn* pair sets the state and then invokes its UnityEvent, so listeners can read
        /// CurrentViewState already updated.
        /// </summary>
        protected void RaiseOnShowing()
        {
            // Check so that this method event doesn't get spammed by other scripts' Coroutine call
            if (_currentViewState == GuiViewState.Showing)
                return;

            _currentViewState = GuiViewState.Showing;

            onShowing?.Invoke();
        }

        protected void RaiseOnShown()
        {
			// Check so that this method event doesn't get spammed by other scripts' Coroutine call
			if (_currentViewState == GuiViewState.Shown)
				return;

            _currentViewState = GuiViewState.Shown;

            onShown?.Invoke();
        }

        protected void RaiseOnHiding()
        {
			// Check so that this method event doesn't get spammed by other scripts' Coroutine call
			if (_currentViewState == GuiViewState.Hiding)
				return;

            _currentViewState = GuiViewState.Hiding;

            onHiding?.Invoke();
        }

        protected void RaiseOnHidden()
        {
			// Check so that this method event doesn't get spammed by other scripts' Coroutine call
			if (_currentViewState == GuiViewState.Hidden)
				return;

			_currentViewState = GuiViewState.Hidden;

            onHidden?.Invoke();
        }

        #region animations
        public void Start()
        {
            // Registration happens in Start, so a view that has never been active is unknown to
            // GUISystem.
            GUISystem.Instance.RegisterView(this);
            // Captured once here; DefaultAnimIn slides back to defaultYPos, so later changes to
            // the layout position are not picked up.
            defaultXPos = GetComponent<RectTransform>().anchoredPosition.x;
            defaultYPos = GetComponent<RectTransform>().anchoredPosition.y;

            if (usingOldAnim)
            {
                // A zero speed is treated as 1 so the clip-length divisions below cannot divide by
                // zero.
                if (AnimInSpeed == 0)
                    AnimInSpeed = 1;
                if (AnimOutSpeed == 0)
                    AnimOutSpeed = 1;

                if (areBothAnimsSame)
                {
                    // For an object named "Popup" this gives "PopupAnim" for both directions;
                    // otherwise "PopupAnimIn" and "PopupAnimOut".
                    string baseAnimName = string.Format("{0}Anim", gameObject.name);
                    transitionInAnimName = baseAnimName;
                    transitionOutAnimName = baseAnimName;
                }
                else
                {
                    transitionInAnimName = string.Format("{0}AnimIn", gameObject.name);
                    transitionOutAnimName = string.Format("{0}AnimOut", gameObject.name);
                }

                anim = GetComponent<Animator>();

                // With no Animator, or no clip with a matching name, AnimInLength and
                // AnimOutLength stay 0.
                if (anim != null)
                {
                    var clipCollection = anim.runtimeAnimatorController;
                    for (int i = 0; i < clipCollection.animationClips.Length; i++)
                    {
                        if (clipCollection.animationClips[i].name == transitionInAnimName)
                            AnimInLength = clipCollection.animationClips[i].length / Mathf.Abs(AnimInSpeed);
                        if (clipCollection.animationClips[i].name == transitionOutAnimName)
                            AnimOutLength = clipCollection.animationClips[i].length / Mathf.Abs(AnimOutSpeed);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// A string lookup through this method returns null unless a derived view overrides it.
        /// </summary>
        public virtual GameObject GetComponent(string bname)
        {
            return null;
        }

        #region basic control functions
        public virtual bool IsVisible()
        {
            return gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Fires Showing and then Shown in the same call, with no animation and no change to
        /// isAnimationEnd.
        /// </summary>
        protected void ShowImmediately(Transform tr)
        {
            RaiseOnShowing();
            tr.gameObject.SetActive(true);
            ViewShown();
        }

        protected void HideImmediately(Transform tr)
        {
            RaiseOnHiding();
            tr.gameObject.SetActive(false);
            ViewHidden();
        }

        protected void StartupAnim()
        {
            // Stopping first keeps a running exit coroutine from deactivating the view after it
            // has started showing again.
            StopAllCoroutines();
            StartCoroutine(InitAnim());
        }

        protected void CloseDownAnim()
        {
            StopAllCoroutines();
            StartCoroutine(ExitAnim());
        }

        // New Animations
        protected void DefaultStartUpAnim()
        {
            StopAllCoroutines();
            // Only Y is reset; X is kept, so the view rises vertically from newY to defaultYPos.
            GetComponent<RectTransform>().anchoredPosition = new Vector2(GetComponent<RectTransform>().anchoredPosition.x, newY);
            IEnumerator co = DefaultAnimIn();
            StartCoroutine(co);
        }

        protected void DefaultCloseDownAnim()
        {
            CurrentTime = 0;
            StopAllCoroutines();
            IEnumerator co = DefaultExitAnim();
            StartCoroutine(co);
        }

        private IEnumerator DefaultExitAnim()
        {
            // Without a container the view is switched off at once, with no tween and no sound.
            if (container != null)
            {
                var myTween = GetComponent<RectTransform>().DOAnchorPosY(newY, animOutTime);
                myTween.Play();
                SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.genericScreenSlideDown);
                yield return myTween.WaitForCompletion();

			}
            else
            {
                gameObject.SetActive(false);
                yield break;
            }
            // Runs only after the slide-down tween completes, so the container hides a view that
            // is already off screen.
            container.Hide();
        }

        private IEnumerator DefaultAnimIn()
        {
            var myTween = GetComponent<RectTransform>().DOAnchorPosY(defaultYPos, animInTime);
            myTween.Play();
            SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.genericScreenSlideIn);
            yield return myTween.WaitForCompletion();

            // Navigation is released only when the entrance finishes; an entrance interrupted by
            // StopAllCoroutines never clears it here.
            GUISystem.Instance.IsNavigating = false;
        }

        // Animation Controller
        private IEnumerator InitAnim()
        {
            anim.Play(animInState);
            // Waits one frame so the Animator has entered the new state before its length is read
            // from layer 0.
            yield return null;
            yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
            GUISystem.Instance.IsNavigating = false;
        }

        private IEnumerator ExitAnim()
        {
			if (container != null)
            {
                anim.Play(animOutState);
                yield return null;
                yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
            }
            else
            {
                gameObject.SetActive(false);
                yield break;
            }
			// Hides the container only after the exit state has played for its full length.
			container.Hide();	
        }

        protected void ShowAnimated(Transform tr, bool shouldStopOthers = false, float delay = 0)
        {
            RaiseOnShowing();

            // A view that is not yet active is first placed at x = 2000 so it slides in from the
            // right; an active one slides from wherever it currently is.
            if (!tr.gameObject.activeSelf) // not active yet
            {
                tr.localPosition = new Vector3(2000, tr.localPosition.y, tr.localPosition.z);
                tr.gameObject.SetActive(true);
            }

            if (shouldStopOthers)
                StopAllCoroutines();

            StartCoroutine(MoveToScreen(tr, delay));
        }

        protected void HideAnimated(Transform tr, bool shouldTurnOff = false, bool shouldStopOthers = false, float delay = 0)
        {
            RaiseOnHiding();

            if (shouldStopOthers)
                StopAllCoroutines();

            // Before GUISystem is initialised, the slide is skipped: tr jumps to x = -2000 and is
            // switched off at once.
            if (GUISystem.Instance.GuiInited)
            {
                // An inactive tr starts no coroutine, so ViewHidden is never called and the state
                // stays Hiding.
                if (tr.gameObject.activeInHierarchy) // only miving if active
                {
                    StartCoroutine(MoveFromScreen(tr, shouldTurnOff, delay));
                }
            }
            else
            {
                tr.localPosition = new Vector3(-2000, tr.localPosition.y, tr.localPosition.z);
                tr.gameObject.SetActive(false);
                if (shouldTurnOff)
                    gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves at a fixed speed in local units per second, using Time.time between frames. At
        /// speed 10000 and 0.016 s per frame that is 160 units per frame, so 2000 → 0 takes about
        /// 13 frames.
        /// </summary>
        private IEnumerator Move(Transform tr, Vector3 pos, float speed)
        {
            bool completed = false;
            float prevTime = Time.time;
            while (!completed)
            {
                Vector3 currentPos = tr.localPosition;
                float currentTime = Time.time;
                float deltaTime = currentTime - prevTime;
                prevTime = currentTime;
                float delta = speed * deltaTime;
                float distance = Vector3.Distance(currentPos, pos);
                // The last step is clamped to the remaining distance, so the loop ends exactly at
                // the target rather than overshooting.
                if (delta >= distance)
                {
                    delta = distance;
                    completed = true;
                }

                Vector3 dir = (pos - currentPos).normalized;

                currentPos += dir * delta;
                tr.localPosition = currentPos;
                yield return new WaitForEndOfFrame();
            }

            // Sets the exact target so any rounding from the normalised steps is removed.
            tr.localPosition = pos;
        }

        private IEnumerator MoveToScreen(Transform tr, float delay = 0)
        {
            isAnimationEnd = false;
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            // x = 0 is the on-screen position in the parent's local space.
            Vector3 endPositiontion = new Vector3(000, tr.localPosition.y, tr.localPosition.z);
            yield return Move(tr, endPositiontion, 10000);
            isAnimationEnd = true;
            ViewShown();
        }

        public virtual void ViewShown()
        {
            RaiseOnShown();
        }

        private IEnumerator MoveFromScreen(Transform tr, bool shouldTurnOff, float delay = 0)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            Vector3 endPositiontion = new Vector3(-2000, tr.localPosition.y, tr.localPosition.z);
            yield return Move(tr, endPositiontion, 10000);
            // tr is deactivated before ViewHidden fires, so Hidden listeners see it already off;
            // shouldTurnOff also switches off the view's own object.
            tr.gameObject.SetActive(false);
            ViewHidden();
            if (shouldTurnOff)
                gameObject.SetActive(false);

        }

        public virtual void ViewHidden()
        {
            RaiseOnHidden();
        }
        #endregion

        #region gui override functions

        /// <summary>
        /// Subclasses implement the screen-specific setup and content; ShowGui and UpdateGui accept
        /// a null param dictionary by default.
        /// </summary>
        public abstract void OnInit();

        public abstract void ShowGui(Dictionary<string, object> param = null);

        public abstract void HideGui();

        public abstract void UpdateGui(Dictionary<string, object> param = null);
        #endregion
    }
}
