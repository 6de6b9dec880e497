/*
 * Holds the current style sheet and raises StyleSheetChanged on every SetStyleSheet call, even
 * when the sheet is null or unchanged, so subscribers reapply their styles.
 */
using System;
using MELLENIA.Utils;

namespace MELLENIA.GUI.Styles
{
	public class GuiStyleManager : Singleton<GuiStyleManager>
	{
		private GuiStyleSheet _styleSheet;


		public event EventHandler StyleSheetChanged;

		public GuiStyleSheet StyleSheet
		{
			get { return _styleSheet; }
		}

		private void OnStyleSheetChanged()
		{
			if (StyleSheetChanged != null)
			{
				StyleSheetChanged(this, EventArgs.Empty);
			}
		}

		public void SetStyleSheet(GuiStyleSheet styleSheet)
		{
			_styleSheet = styleSheet;
			OnStyleSheetChanged();
		}
	}
}
