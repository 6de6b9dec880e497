// Stands in for the UniClipboard plugin (the phone's clipboard) as AddFriendsPopupController calls it: keeps and logs
// the text copied.
using UnityEngine;

public static class UniClipboard
{
    static string _text = string.Empty;

    public static void SetText(string text)
    {
        _text = text;
        Debug.Log("[UniClipboard stand-in] copied: " + text);
    }
}
