using UnityEngine;
using MELLENIA.Utils;

#if ADS_ANDROID

namespace MELLENIA.Advertisement
{
	public class AdvProviderAndroid : AdProviderIronsource
	{
		public AdvProviderAndroid () : base() {}
	}
}
#endif
