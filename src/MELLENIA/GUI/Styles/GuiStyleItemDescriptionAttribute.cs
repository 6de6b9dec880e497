/*
 * Gives a style item class a display name, once per class and not inherited; a null or empty name
 * throws at construction.
 */
using System;

namespace MELLENIA.GUI.Styles
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class GuiStyleItemDescriptionAttribute : Attribute
	{
		private readonly string _name;

		public GuiStyleItemDescriptionAttribute(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("name is null or empty");
			}
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
