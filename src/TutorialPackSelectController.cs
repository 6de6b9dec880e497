/*
 * Controller for the tutorial pack selection: it passes parameters to its view. A pressed pack
 * records its bundle id as the tutorial's chosen pack and then opens LockedPackPopup with that id
 * under "bundle".
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.GUI;
using DG.Tweening;

public class TutorialPackSelectController : MELLENIA.GUI.GuiBaseController
{

	#region
	public TutorialPackSelectController()
	{

	}

	public override void OnInit()
	{
		
	}

	public override void UpdateGui( Dictionary<string, object> param = null )
	{
		// There is no null check here, so _view must be set before UpdateGui or OnGuiShown runs.
		_view.UpdateGui( param );
	}

	public override void OnGuiShown( Dictionary<string, object> param = null )
	{
		UpdateGui( param );
	}

	#endregion

	#region View Events
	public override void SubscribeViewEvents()
	{
		(_view as TutorialPackSelectView).EvOnPackPressed += OnPackPressed;
	}

	public override void UnsubscribeViewEvents()
	{
		(_view as TutorialPackSelectView).EvOnPackPressed -= OnPackPressed;
	}

	#endregion

	public override void SubscribeAppEvents()
	{
		
	}

	public override void UnsubscribeAppEvents()
	{
		
	}

	public override void OnGuiHidden()
	{
		
	}

	void OnPackPressed( MusicBundle bundle )
	{
		// Only the id string is kept and passed on, not the MusicBundle itself.
		TutorialManager.Instance.TutorialPackChosen = bundle.bundleId;

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("bundle", bundle.bundleId);
        GUISystem.Instance.ShowPopup("LockedPackPopup", dict);			
	}
}
