/*
 * Popup confirming that a track was added to a playlist. OnInit finds the artist, title, album art
 * and OK button by name and makes OK raise EvOnCloseButtonPressed. UpdateGui fills them from a
 * TrackData under "trackData", and the artwork loads asynchronously by its code into the image
 * callback.
 */
using System.Collections.Generic;
using MELLENIA.Cache;
using UnityEngine;

public class AddedToPlaylistPopupView : MELLENIA.GUI.GuiBaseView
{

    public event System.Action EvOnCloseButtonPressed;

    private UIButton closeButton;
    private UIImage albumArt;
    private UITextbox artistName;
    private UITextbox trackName;

    private TrackData trackRef;


    #region view implementation
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        artistName = container.GetElement<UITextbox>("ArtistName");
        trackName = container.GetElement<UITextbox>("TrackTitle");
        albumArt = container.GetElement<UIImage>("AlbumArt");
        closeButton = container.GetElement<UIButton>("OkButton");

        closeButton.AddListener(() => 
        {
            if (EvOnCloseButtonPressed != null)
                EvOnCloseButtonPressed();
        });
    }

    public override void UpdateGui( Dictionary<string, object> param = null )
    {
        if (param != null && param.ContainsKey("trackData"))
        {
            TrackData track = param["trackData"] as TrackData;
            trackRef = track;
            artistName.SetText(track.author);
            trackName.SetText(track.name);
            MELLENIAContentProvider.Instance.LoadTexture(track.albumArtworkCode, albumArt.SetImageCallback);
        }
    }

    public override void ShowGui( Dictionary<string, object> param = null )
    {
        // Unity's == null also treats a destroyed container as missing, so the view falls back to
        // toggling the GameObject.
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        // Called with no parameters, this changes nothing, so the popup shows whatever the last
        // UpdateGui with "trackData" set.
        UpdateGui();
    }

    public override void HideGui()
    {
        if (container == null)
        {
            gameObject.SetActive(false);
            return;
        }
        container.Hide();
    }
    #endregion
}
