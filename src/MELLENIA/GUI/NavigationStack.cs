/*
 * Keeps the history of full-screen views as a last-in, first-out list of BackStackItem entries,
 * each holding a view key, its arguments and a flag. Push appends on top, and duplicates are
 * allowed. Pop takes from the top and returns null when the list is empty.
 */
using System;
using System.Collections.Generic;

namespace MELLENIA.GUI
{
	public class BackStackItem
	{
		private readonly string _navigationKey;
		private readonly object _navigationArgs;
		private readonly bool _ignoreBackStack;

		public BackStackItem(string navigationKey, object navigationArgs = null, bool ignoreBackStack = false)
		{
			// A key is required; null or empty throws, so every stored item has a usable key.
			if (string.IsNullOrEmpty(navigationKey))
			{
				throw new ArgumentException("navigationKey is null or empty");
			}

			_navigationKey = navigationKey;
			_navigationArgs = navigationArgs;
			_ignoreBackStack = ignoreBackStack;
		}

		public string NavigationKey
		{
			get { return _navigationKey; }
		}

		public object NavigationArgs
		{
			get { return _navigationArgs; }
		}

		public bool IgnoreBackStack { get { return _ignoreBackStack; } }
	}

	public class NavigationStack
	{
		private readonly List<BackStackItem> _backStack = new List<BackStackItem>();

		public BackStackItem Pop()
		{
			BackStackItem item = null;
			int itemIndex = _backStack.Count - 1;
			if (itemIndex >= 0) {
				item = _backStack[itemIndex];
				_backStack.RemoveAt(itemIndex);
			}
			return item;
		}
        
		public void Push(BackStackItem item)
		{
			_backStack.Add(item);
		}
        
       
		/// <summary>
		/// Scans from the top and removes only the most recent entry with this key, so older
		/// duplicates stay. Returns false if none matches.
		/// </summary>
		public bool Remove(string navigationKey)
		{
			for (int i = _backStack.Count - 1; i >= 0; i--)
			{
				BackStackItem item = _backStack[i];
				if (item.NavigationKey == navigationKey)
				{
					_backStack.RemoveAt(i);
					return true;
				}
			}
			return false;
		}
        
		public void Clear()
		{
			_backStack.Clear();
		}

		public override string ToString()
		{
			string log = string.Empty;
			for (int i = 0; i < _backStack.Count; i++)
			{
				log += string.Format("BackStack[{0}] - '{1}'\n", i, _backStack[i].NavigationKey);
			}

			return log;
		}
	}
}
