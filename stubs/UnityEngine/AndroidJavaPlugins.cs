// Stands in for the Java side of the Android plugins that src reaches through AndroidJavaObject/AndroidJavaClass:
// the Google billing plugin (com.zalnevia.billing.BillingService), the games service plugin
// (com.zalnevia.games.GamesService) and Amazon Device Messaging (com.welsanix.beattheintro.AdmManager).
// Answers go back as the plugins' UnitySendMessage would: to a method (one string argument) of the listener
// GameObject named by setListener, on a later frame.
// Billing: connects, lists the products asked for (one price tier per requested id, in request order: 0.99, 1.99 ...
// USD), and answers every purchase as not paid (responseCode 1, user cancelled). Only a test may set
// BillingPlugin.PurchasesPaid = true; purchases then answer paid (responseCode 0, one purchase of the id asked for).
// The store's receipt check (what the game server asks of the store) is BillingPlugin.Issued: true only for a paid
// purchase this stand-in issued in this process, so no other receipt passes.
// Games service: connect signs in as $GOOGLE_ACCOUNT. ADM: nothing registers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;
using UnityEngine;

namespace AndroidPlugins
{
    public abstract class JavaPlugin
    {
        internal static JavaPlugin Create(string className)
        {
            switch (className)
            {
                case "com.zalnevia.billing.BillingService": return new BillingPlugin();
                case "com.zalnevia.games.GamesService": return new GamesServicePlugin();
                case "com.welsanix.beattheintro.AdmManager": return new AdmPlugin();
                default: throw new Exception("java.lang.ClassNotFoundException: " + className);
            }
        }

        internal abstract object Invoke(string method, object[] args);

        protected Exception NoSuchMethod(string method) => new Exception("java.lang.NoSuchMethodError: " + GetType().Name + "." + method);

        // UnitySendMessage(objectName, methodName, message), delivered on the next frame.
        protected static void SendMessage(string objectName, string methodName, string message)
        {
            ServicePump.Later(1, () =>
            {
                var target = GameObject.Find(objectName);
                if (target == null)
                {
                    Debug.LogWarning("UnitySendMessage: no GameObject named " + objectName);
                    return;
                }
                foreach (var component in target.GetComponents<MonoBehaviour>())
                {
                    var m = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                    if (m != null) { m.Invoke(component, new object[] { message }); return; }
                }
                Debug.LogWarning("UnitySendMessage: " + objectName + " has no method " + methodName);
            });
        }
    }

    public sealed class BillingPlugin : JavaPlugin
    {
        // Test switch: false (the default) answers every purchase as not paid; only a test's own code sets it.
        public static bool PurchasesPaid;
        static readonly Dictionary<string, string> IssuedReceipts = new Dictionary<string, string>();

        /// <summary>The store's receipt check: whether this signature was issued by this stand-in for this purchase data.</summary>
        public static bool Issued(string signedData, string signature)
        {
            lock (IssuedReceipts)
                return signature != null && IssuedReceipts.TryGetValue(signature, out var data) && data == signedData;
        }

        const int OK = 0, UserCanceled = 1;
        string _listener;
        bool _connected;
        int _orders;

        internal override object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "setListener": _listener = (string)args[0]; return null;
                case "isConnected": return _connected;
                case "startConnection":
                    _connected = true;
                    SendMessage(_listener, "OnBillingSetupFinished", Answer(OK).ToString(Formatting.None));
                    return null;
                case "endConnection": _connected = false; return null;
                case "querySkuDetails": QuerySkuDetails((string)args[0]); return null;
                case "launchBillingFlow": return LaunchBillingFlow((string)args[0], (string)args[1]);
                default: throw NoSuchMethod(method);
            }
        }

        static JObject Answer(int code) => new JObject { ["responseCode"] = code };

        void QuerySkuDetails(string json)
        {
            var request = JObject.Parse(json);
            var type = (string)request["skuType"];
            var items = new JArray();
            var ids = (JArray)request["skuList"];
            for (int i = 0; i < ids.Count; i++)
            {
                var id = (string)ids[i];
                long micros = (i + 1) * 1000000L - 10000L;
                items.Add(new JObject
                {
                    ["productId"] = id,
                    ["type"] = type,
                    ["price"] = "$" + (micros / 1000000.0).ToString("0.00", CultureInfo.InvariantCulture),
                    ["price_amount_micros"] = micros,
                    ["price_currency_code"] = "USD",
                    ["title"] = id,
                    ["description"] = id
                });
            }
            var answer = Answer(OK);
            answer["items"] = items;
            SendMessage(_listener, "OnSkuDetailsResponse", answer.ToString(Formatting.None));
        }

        int LaunchBillingFlow(string skuId, string skuType)
        {
            Debug.Log("[billing stand-in] purchase flow for " + skuId + " (" + skuType + "): " + (PurchasesPaid ? "paid" : "cancelled by the user"));
            if (!PurchasesPaid)
            {
                SendMessage(_listener, "OnPurchasesUpdated", Answer(UserCanceled).ToString(Formatting.None));
                return OK;
            }
            var token = "standin-purchase-" + Guid.NewGuid().ToString("N");
            var purchase = new JObject
            {
                ["orderId"] = "standin-order." + (++_orders),
                ["productId"] = skuId,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = token
            };
            var data = purchase.ToString(Formatting.None);
            var signature = "standin-signature-" + Guid.NewGuid().ToString("N");
            lock (IssuedReceipts) IssuedReceipts[signature] = data;
            var answer = Answer(OK);
            answer["purchases"] = new JArray { new JObject { ["data"] = data, ["signature"] = signature } };
            SendMessage(_listener, "OnPurchasesUpdated", answer.ToString(Formatting.None));
            return OK;
        }
    }

    internal sealed class GamesServicePlugin : JavaPlugin
    {
        string _listener;
        bool _connected;

        internal override object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "setListener": _listener = (string)args[0]; return null;
                case "isConnected": return _connected;
                case "connect":
                    GooglePlayGames.GoogleAccount.SignIn();
                    _connected = true;
                    SendMessage(_listener, "OnConnected", GooglePlayGames.GoogleAccount.Name);
                    return null;
                case "disconnect": _connected = false; return null;
                case "getDisplayName": return _connected ? GooglePlayGames.GoogleAccount.Name : null;
                default: throw NoSuchMethod(method);
            }
        }
    }

    internal sealed class AdmPlugin : JavaPlugin
    {
        internal override object Invoke(string method, object[] args)
        {
            switch (method)
            {
                case "setLogEnabled":
                case "setAndroidNotificationEnabled":
                case "unregister": return null;
                case "getMessageReceiver": return "ADMMessageReceiver";
                case "init": Debug.Log("[ADM stand-in] no messaging service: the device is not registered"); return null;
                case "isRegistered": return false;
                case "getRegistrationId": return null;
                default: throw NoSuchMethod(method);
            }
        }
    }
}
