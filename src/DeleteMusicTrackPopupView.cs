/*
 * Confirms deleting a music track. UpdateGui stores the track from the Track parameter, YES raises
 * EvYesButtonPressed with that track, and NO raises EvNoButtonPressed. ShowGui ignores its
 * parameters, so the track has to be supplied through UpdateGui.
 */
using MELLENIA.Cache;
using MELLENIA.GUI;
using System;
using System.Collections.Generic;
public class DeleteMusicTrackPopupView : MELLENIA.GUI.GuiBaseView
{
    public event Action<TrackData> EvYesButtonPressed;
    public event Action EvNoButtonPressed;
    private TrackData trackData;
    private UIButton YesButton;
    private UIButton NoButton;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        YesButton = container.GetElement<UIButton>("YES-BUTTON");
        YesButton.AddListener(() =>
        {
            if (EvYesButtonPressed != null)
            {
                EvYesButtonPressed(trackData);
            }
        });
        NoButton = container.GetElement<UIButton>("NO-BUTTON");
        NoButton.AddListener(() =>
        {
            if (EvNoButtonPressed != null)
            {
                EvNoButtonPressed();
            }
        });
    }


    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if(param!= null &&param.ContainsKey("Track"))
        {
            // The as cast yields null for a value that is not TrackData. When the key is absent,
            // the previously stored track is kept and is what YES sends.
            trackData = param["Track"] as TrackData;
        }
    } 
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container)
        {
            container.Show();
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public override void HideGui()
    {
        if (container)
        {
            container.Hide();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
