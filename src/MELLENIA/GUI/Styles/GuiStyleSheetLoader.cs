/*
 * In Awake loads a style sheet from Resources by the configured path and installs it; an empty
 * path installs null.
 */
using MELLENIA.Utils;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{
	public class GuiStyleSheetLoader : MonoBehaviour
	{
		[SerializeField]
		private string path;

		private void Awake()
		{
			GuiStyleSheet value = null;
			if (!string.IsNullOrEmpty(path))
			{
				value = Resources.Load<GuiStyleSheet>(PathProvider.GetAbsoluteEmbeddedResourcePath(path));
			}

			Singleton<GuiStyleManager>.Instance.SetStyleSheet(value);
		}
	}
}
