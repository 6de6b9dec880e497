/*
 * Applies named styles from the shared style sheet to chosen objects, once in Awake and again
 * whenever the manager reports a new sheet. Each option looks its style up by name. A null sheet,
 * an unknown name or a missing target leaves that object untouched, so it keeps whatever was
 * applied before.
 */
using System;
using MELLENIA.Utils;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{
	public class GuiStyleElement : MonoBehaviour
	{
		private GuiStyleManager _styleManager;

		[SerializeField]
		private StyleOptions[] _options;

		private void Awake()
		{
			_styleManager = Singleton<GuiStyleManager>.Instance;
			_styleManager.StyleSheetChanged += HandleStyleSheetChanged;

			ApplyStyle(_styleManager.StyleSheet);
		}

		/// <summary>
		/// Unsubscribes so the manager no longer calls into a destroyed object.
		/// </summary>
		private void OnDestroy()
		{
			_styleManager.StyleSheetChanged -= HandleStyleSheetChanged;
			_styleManager = null;
		}

		private void HandleStyleSheetChanged(object sender, EventArgs e)
		{
			ApplyStyle(_styleManager.StyleSheet);
		}

		private void ApplyStyle(GuiStyleSheet styleSheet)
		{
			foreach (StyleOptions option in _options)
			{
				option.ApplyStyle(styleSheet);
			}
		}

		[Serializable]
		public class StyleOptions
		{
			[SerializeField]
			private string _styleName;

			[SerializeField]
			private GameObject _target;

			public void ApplyStyle(GuiStyleSheet styleSheet)
			{
				GuiStyle style = null;
				if (styleSheet != null)
				{
					style = styleSheet.FindStyle(_styleName);
				}

				ApplyStyle(style);
			}

			private void ApplyStyle(GuiStyle style)
			{
				if (style != null && _target != null)
				{
					style.Apply(_target);
				}
			}
		}
	}
}
