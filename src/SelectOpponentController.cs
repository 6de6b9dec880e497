using MELLENIA.GUI;
using System.Collections.Generic;

/// <summary>
/// Controller for the opponent list: a battle button opens the pack selection against that
/// friend, as the battle tab does; back returns to the previous screen.
/// </summary>
public class SelectOpponentController : GuiBaseController
{
    public override void OnInit()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (_view == null)
        {
            return;
        }
        _view.UpdateGui(param);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(param);
    }

    public override void SubscribeViewEvents()
    {
        (_view as SelectOpponentView).EvBattleButtonPressed += OnBattleButtonPressed;
        (_view as SelectOpponentView).EvBackButtonPressed += OnBackPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SelectOpponentView).EvBattleButtonPressed -= OnBattleButtonPressed;
        (_view as SelectOpponentView).EvBackButtonPressed -= OnBackPressed;
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    public override void OnGuiHidden()
    {
    }

    private void OnBattleButtonPressed(string uid)
    {
        Dictionary<string, object> paramDict = new Dictionary<string, object>();
        paramDict.Add("otherPlayer", uid);
        GUISystem.Instance.NavigateAnim("PackSelect", paramDict);
    }
}
