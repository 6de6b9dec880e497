/*
 * Finds a style by exact asset name, and the first match wins. Returns null when the list is
 * missing or nothing matches.
 */
using System;
using System.Linq;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{
	[Serializable]
	public class GuiStyleSheet : ScriptableObject
	{
		[SerializeField]
		private GuiStyle[] _styles;

		public GuiStyle FindStyle(string name)
		{
			if (_styles == null)
			{
				return null;
			}

			return _styles.FirstOrDefault(x => x.name == name);
		}
	}
}
