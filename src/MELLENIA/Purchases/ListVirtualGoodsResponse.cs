/*
 * Serializable container for the list of virtual goods in a listing response.
 */
using System;
using System.Collections.Generic;

namespace MELLENIA.Purchases
{
	[Serializable]
	public class ListVirtualGoodsResponse
	{
		public List<VirtualGood> virtualGoods;
	}
}
