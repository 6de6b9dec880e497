/*
 * Base for one style setting; GuiStyle calls Apply on each.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{
	[Serializable]
	public abstract class GuiStyleItem : ScriptableObject
	{
		public abstract void Apply(GameObject target);
	}
}
