// Stands in for the GCM Android push plugin as PushProviderAndriod, MELLENIAContentProvider and SocialProvider call
// it: keeps the callbacks; Register answers a registration id made from the install and the senders (no push service is
// here, so no message ever arrives); GetDeviceLocalization gives the
// device's language ("en", "de" ...) from the current UI culture ("en" when none is set); ShareTextData logs the text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class GCM
{
    static Action<string> _onError, _onRegistered, _onUnregistered;
    static Action<Dictionary<string, object>> _onMessage;
    static Action<int> _onDeleteMessages;

    public static void Initialize() { }
    public static void SetErrorCallback(Action<string> onError) => _onError = onError;
    public static void SetMessageCallback(Action<Dictionary<string, object>> onMessage) => _onMessage = onMessage;
    public static void SetRegisteredCallback(Action<string> onRegistered) => _onRegistered = onRegistered;
    public static void SetUnregisteredCallback(Action<string> onUnregistered) => _onUnregistered = onUnregistered;
    public static void SetDeleteMessagesCallback(Action<int> onDeleteMessages) => _onDeleteMessages = onDeleteMessages;

    /// <summary>Registers this install for the senders: on a later frame the registered callback gets a registration id,
    /// the same one for the same install (its data folder) and senders.</summary>
    public static void Register(params string[] senderIds)
    {
        string id;
        using (var sha = System.Security.Cryptography.SHA1.Create())
            id = "gcm-" + BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(
                Application.persistentDataPath + "|" + string.Join(",", senderIds)))).Replace("-", "").ToLowerInvariant();
        Debug.Log("[GCM stand-in] registered for " + string.Join(", ", senderIds) + ": " + id);
        StandIns.ServicePump.Later(1, () => _onRegistered?.Invoke(id));
    }

    public static string GetDeviceLocalization()
    {
        var culture = CultureInfo.CurrentUICulture;
        return culture.Equals(CultureInfo.InvariantCulture) ? "en" : culture.TwoLetterISOLanguageName;
    }

    public static void ShareTextData(string body, string subject) => Debug.Log("[GCM stand-in] share \"" + subject + "\": " + body);
}
