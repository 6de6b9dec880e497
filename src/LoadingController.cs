/*
 * Passes UpdateGui parameters on to its view, and does nothing when no view is attached; its other
 * hooks are empty.
 */
using System.Collections.Generic;

using MELLENIA.GUI;
public class LoadingController:GuiBaseController
{
	public LoadingController():base()
	{
	}

	#region impl
	public override void OnInit()
	{
	}

	public override void OnGuiShown(Dictionary<string, object> param = null)
	{
	}

	public override void OnGuiHidden()
	{
	}
	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		// The null check lets UpdateGui be called before a view exists without throwing.
		if(_view!=null)
			_view.UpdateGui(param);
	}
	#endregion

	#region ViewEvents
	public override void SubscribeViewEvents()
	{
	}

	public override void UnsubscribeViewEvents()
	{
		
	}
	#endregion

	#region AppEvents
	public override void SubscribeAppEvents()
	{
		
	}
	public override void UnsubscribeAppEvents()
	{
		
	}
	#endregion
}
