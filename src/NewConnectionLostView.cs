/*
 * A connection-lost dialog with two layouts: one holding a single retry button, the other holding
 * retry and back buttons. Both retry buttons raise the same EvRetryButtonPressed, and the back
 * button raises EvBackButtonPressed. UpdateGui chooses which layout is visible; ShowGui does not
 * call it, so the caller must.
 */
using System.Collections.Generic;
using MELLENIA.GUI;
using System;
using UnityEngine;
using UnityEngine.UI;

public class NewConnectionLostView : GuiBaseView
{
    private UIContainer soleRetryContainer;
    private UIContainer retryBackContainer;
    private UIButton soleRetryButton;
    private UIButton retryButton;
    private UIButton backButton;
    public event Action EvRetryButtonPressed;
    public event Action EvBackButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        // Each layout has an element named "RetryButton", looked up inside its own container so
        // the two do not clash.
        soleRetryContainer = container.GetContainer("RetryOnly");
        soleRetryButton = soleRetryContainer.GetElement<UIButton>("RetryButton");
        soleRetryButton.AddListener(() =>
        {
            if (EvRetryButtonPressed != null)
            {
                EvRetryButtonPressed();
            }
        });

        retryBackContainer = container.GetContainer("RetryBack");
        retryButton = retryBackContainer.GetElement<UIButton>("RetryButton");
        retryButton.AddListener(() =>
        {
            if (EvRetryButtonPressed != null)
            {
                EvRetryButtonPressed();
            }
        });

        backButton = retryBackContainer.GetElement<UIButton>("BackButton");
        backButton.AddListener(() =>
        {
            if (EvBackButtonPressed != null)
            {
                EvBackButtonPressed();
            }
        });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Only the presence of the key counts; its value is never read, so even false shows the
        // back button.
        bool showBackButton = param != null && param.ContainsKey("showBackButton");
        soleRetryContainer.ShowHide(!showBackButton);
        retryBackContainer.ShowHide(showBackButton);
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Unity's implicit bool check on the component; a destroyed container also counts as
        // absent.
        if (container)
        {
            container.Show();
            return;
        }

        gameObject.SetActive(true);
    }

    public override void HideGui()
    {
        if (container)
        {
            container.Hide();
            return;
        }

        gameObject.SetActive(false);
    }
}
