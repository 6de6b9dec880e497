/*
 * Style item, listed as "Color", whose value is a serialized Color that defaults to white.
 */
using System;
using UnityEngine;

namespace MELLENIA.GUI.Styles
{
	[Serializable]
	[GuiStyleItemDescription("Color")]
	public class GuiColorPropertyStyleItem : GuiPropertyStyleItem
	{
		[SerializeField]
		private Color _value = Color.white;

		protected override object GetValue()
		{
			return _value;
		}
	}
}
