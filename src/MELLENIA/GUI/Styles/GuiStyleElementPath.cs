/*
 * Tags an object with a lookup key for style target searches.
 */
namespace MELLENIA.GUI.Styles
{
	using UnityEngine;

	public class GuiStyleElementPath : MonoBehaviour
	{
		[SerializeField]
		private string _path;

		public string Path
		{
			get { return _path; }
		}
	}
}
