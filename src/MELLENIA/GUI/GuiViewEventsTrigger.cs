/*
 * Relays a GuiBaseView's state changes to four inspector-assignable UnityEvents, one per state.
 * Awake binds to the assigned view or, failing that, the nearest one up the hierarchy. It
 * subscribes one handler to all four of that view's events, then fires the event for the view's
 * current state at once so listeners start in step. The handler rereads the view's state and fires
 * only when it differs from the cached one, so repeated notifications for one state fire once.
 */
using UnityEngine.Events;

namespace MELLENIA.GUI
{
	using UnityEngine;

	public class GuiViewEventsTrigger : MonoBehaviour
	{
		/// <summary>
		/// Last state fired; it keeps the same state from firing twice.
		/// </summary>
		private GuiViewState _currentState;
		
		[SerializeField]
		private GuiBaseView _view;

		public UnityEvent onShowing = new UnityEvent();
		public UnityEvent onShown = new UnityEvent();
		public UnityEvent onHiding = new UnityEvent();
		public UnityEvent onHidden = new UnityEvent();

		void Awake()
		{
			if (_view == null)
			{
				_view = GetComponentInParent<GuiBaseView>();
			}

			if (_view != null)
			{
				_view.onShowing.AddListener(HandleViewStateChanged);
				_view.onShown.AddListener(HandleViewStateChanged);
				_view.onHiding.AddListener(HandleViewStateChanged);
				_view.onHidden.AddListener(HandleViewStateChanged);

				_currentState = _view.CurrentViewState;
				RaiseViewEvent(_currentState);
			}
		}

		void OnDestroy()
		{
			if (_view != null)
			{
				_view.onShowing.RemoveListener(HandleViewStateChanged);
				_view.onShown.RemoveListener(HandleViewStateChanged);
				_view.onHiding.RemoveListener(HandleViewStateChanged);
				_view.onHidden.RemoveListener(HandleViewStateChanged);
			}

			_view = null;
		}

		private void HandleViewStateChanged()
		{
			GuiViewState newState = _view.CurrentViewState;
			if (newState == _currentState)
			{
				return;
			}

			_currentState = newState;
			RaiseViewEvent(_currentState);
		}

		/// <summary>
		/// States other than these four fire nothing.
		/// </summary>
		private void RaiseViewEvent(GuiViewState state)
		{
			switch (state)
			{
				case GuiViewState.Showing:
					RaiseOnShowing();
					break;

				case GuiViewState.Shown:
					RaiseOnShown();
					break;

				case GuiViewState.Hiding:
					RaiseOnHiding();
					break;

				case GuiViewState.Hidden:
					RaiseOnHidden();
					break;
			}
		}

		private void RaiseOnShowing()
		{
			if (onShowing != null)
			{
				onShowing.Invoke();
			}
		}

		private void RaiseOnShown()
		{
			if (onShown != null)
			{
				onShown.Invoke();
			}
		}

		private void RaiseOnHiding()
		{
			if (onHiding != null)
			{
				onHiding.Invoke();
			}
		}

		private void RaiseOnHidden()
		{
			if (onHidden != null)
			{
				onHidden.Invoke();
			}
		}
	}
}
