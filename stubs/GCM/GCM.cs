// Stands in for the GCM Android push plugin as PushProviderAndriod, MELLENIAContentProvider and SocialProvider call
// it: keeps the callbacks, but no push service is here, so nothing registers; GetDeviceLocalization gives the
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

    public static void Register(params string[] senderIds) =>
        Debug.Log("[GCM stand-in] no push service: not registered for " + string.Join(", ", senderIds));

    public static string GetDeviceLocalization()
    {
        var culture = CultureInfo.CurrentUICulture;
        return culture.Equals(CultureInfo.InvariantCulture) ? "en" : culture.TwoLetterISOLanguageName;
    }

    public static void ShareTextData(string body, string subject) => Debug.Log("[GCM stand-in] share \"" + subject + "\": " + body);
}
