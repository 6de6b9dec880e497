/*
 * Wraps a received push message's dictionary and exposes it through the getter-only Data property.
 */
using System.Collections;

namespace MELLENIA.PushServices
{
	public class MessageReceivedEventArgs
	{

		private readonly IDictionary _data;

		public MessageReceivedEventArgs(IDictionary data)
		{
			_data = data;
		}

		public IDictionary Data
		{
			get { return _data; }
		}

	}

}
