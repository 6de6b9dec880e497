// Stands in for the AppsFlyer attribution SDK as AppsFlyerAnalytics calls it: logs the key, app id and start.
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) => Debug.Log("[AppsFlyer stand-in] key " + key);
    public static void setAppID(string appId) => Debug.Log("[AppsFlyer stand-in] app id " + appId);
    public static void init(string devKey, string callbackObject) => Debug.Log("[AppsFlyer stand-in] init " + devKey + ", callbacks to " + callbackObject);
}
