/*
 * Wraps the DeltaDNA SDK. It starts the SDK in Awake with only error logging, sends named events
 * with an immediate upload, and turns a purchased virtual good into a DeltaDNA transaction.
 */
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;
using MELLENIA.Utils;
using MELLENIA.BackendConnection;
using MELLENIA.Purchases;

using MELLENIA.ABTests;
using MELLENIA.PlayerProfile;

public class DeltaDNAAnalytics : MonoBehaviour {
	void Awake() {
        // Configure DDSA Singleton
        DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.ERROR);

        //Start DDSA Singleton
        DDNA.Instance.StartSDK();
    }

	public void RecordEvent(string key, Dictionary<string,object> parameters)
	{
		DDNA.Instance.RecordEvent(key, parameters);
		DDNA.Instance.Upload();
	}

	public void RecordTransactionEvent(VirtualGood good) {

		// The real-currency amount is sent in hundredths, so a priceValue of "2.50" becomes 250.
		Transaction transaction = new Transaction(good.shortCode, "PURCHASE", new Product().AddItem(good.name, good.name, good.currency1Cost), new Product().SetRealCurrency(good.priceCurrencyCode, ((int)(float.Parse(good.priceValue) * 100))));
		DDNA.Instance.RecordEvent(transaction);
    }
}
