/*
 * Shows a popup for subscribers with one OK button that raises EvOnOkButtonPressed. UpdateGui does
 * nothing, so the title and message keep whatever text the container already holds.
 */
using System;
using System.Collections.Generic;
using MELLENIA.PlayerProfile;

public class SubscriberPopupView : MELLENIA.GUI.GuiBaseView
{
  public event Action EvOnOkButtonPressed;

  UITextbox title;
  UITextbox message;
  UIButton okButton;

  public override void OnInit()
  {
    container = GetComponent<UIContainer>();
    container.Initialise();

    title = container.GetElement<UITextbox>("Title");
    message = container.GetElement<UITextbox>("Message");
    okButton = container.GetElement<UIButton>("OkButton");
    okButton.AddListener(()=>
    {
      if(EvOnOkButtonPressed != null)
      {
        EvOnOkButtonPressed();
      }
    });
  }

  /// <summary>
  /// Left empty because the text is static; ShowGui still calls it.
  /// </summary>
  public override void UpdateGui(Dictionary<string, object> param = null) { }

  public override void ShowGui(Dictionary<string, object> param = null)
  {
    // A temporary way to make sure these views display ok
    if(container == null)
    {
      gameObject.SetActive(true);
        return;
    }

    container.Show();
    UpdateGui();
  }

  public override void HideGui()
  {
    if(container == null)
    {
      // Matches ShowGui's fallback, deactivating the GameObject when no container exists.
      gameObject.SetActive(false);
      return;
    }

    container.Hide();
  }
}
