/*
 * Serializable description of a purchasable good. Catalogue fields such as shortCode, the store
 * ids and currency1Cost come with the good, while purchase providers fill the price fields from
 * store details. ToString lists most fields on several lines for logging.
 */
using System;

namespace MELLENIA.Purchases
{
	[Serializable]
	public class VirtualGood 
	{
		public int currency1Cost;
		public string description; 
		public string iosAppStoreProductId; 
		public string googlePlayProductId; 
		public string name;
		public string shortCode;
		public string type;
		
		/// <summary>
		/// Display price text, while priceValue holds the numeric amount as a string.
		/// </summary>
		public string price; 
		public string priceValue; 
		public string priceCurrencyCode; 
		public string priceCurrencySymbol;
		
		public string tags;
		
		public VirtualGoodProperty propertySet;

		public override string ToString()
		{
			return string.Format ("[VirtualGood: \n currency1Cost={0},\n description={1},\n iosAppStoreProductId={2},\n googlePlayProductId={3},\n name={4},\n shortCode={5},\n type={6},\n price={7},\n priceValue={8}, priceCurrencyCode={9}, priceCurrencySymbol={10}]", currency1Cost, description, iosAppStoreProductId, googlePlayProductId, name, shortCode, type, price, priceValue, priceCurrencyCode, priceCurrencySymbol);
		}
	}

	[Serializable]
	public class VirtualGoodProperty
	{
		public VirtualGoodPropertyItem item;
	}

	[Serializable]	
	public class VirtualGoodPropertyItem
	{
		public string key;
		public int count;
	}
}
