// Stands in for the NativeShare plugin (the phone's share sheet) as AddFriendsPopupController and NewProfileController
// call it: logs the text shared.
using UnityEngine;

public class NativeShare
{
    string _text;

    public NativeShare SetText(string text) { _text = text; return this; }
    public void Share() => Debug.Log("[NativeShare stand-in] share: " + _text);
}
