/*
 * Named asset holding an ordered list of style items; Apply runs each one on the target in array
 * order.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{
	[Serializable]
	public class GuiStyle : ScriptableObject
	{
		[SerializeField]
		private GuiStyleItem[] _items;

		public void Apply(GameObject target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			if (_items != null)
			{
				foreach (GuiStyleItem item in _items)
				{
					item.Apply(target);
				}
			}
		}
	}
}
