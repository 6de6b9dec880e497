/*
 * Loading screen with a progress bar and a status line. UpdateGui records a target progress and
 * sets the text, and Update eases the slider toward that target every frame, so the bar moves
 * smoothly between reported values.
 */
using MELLENIA.GUI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingView : MELLENIA.GUI.GuiBaseView
{
    #region Member Variables

    private Slider loadingBar;

    private float targetProgress = 0f;

    private UITextbox textLoading;

    #endregion

    #region Overridden Methods

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();
        
        textLoading = container.GetElement<UITextbox>("LoadingText");
        UIElement LoadingBar = container.GetElement("LoadingBarSlider");
        loadingBar = LoadingBar.GetComponent<Slider>();
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null) {
            gameObject.SetActive(true);
            return;
        }

        container.Show();

        // Showing also opens the "TextAnims" view in its default mode and asks the engine to
        // unload assets no longer referenced.
        GUISystem.Instance.ShowView("TextAnims", new Dictionary<string, object> { { "Default", true } });

        Resources.UnloadUnusedAssets();
    }

    public override void HideGui()
    {
        if (container == null) {
            gameObject.SetActive(false);
            return;
        }
        container.Hide();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // progress bar value
        if (param != null && param.ContainsKey("progress")) {
            targetProgress = (float)param["progress"];
        }
        
        // Loading text
        if (param != null && param.ContainsKey("loadingText"))
        {
            if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                textLoading.ResetLocalisationTokens();
                // Each token's index in GUIParams.LoadingTokens is cast to
                // UILocalisation.TokenType, so that array's order has to match the enum's. Tokens
                // absent from param are skipped.
                for (int i = 0; i < GUIParams.LoadingTokens.Length; i++)
                {
                    if (param.ContainsKey(GUIParams.LoadingTokens[i]))
                    {
                        textLoading.SetLocalisationToken((UILocalisation.TokenType)i, param[GUIParams.LoadingTokens[i]].ToString(), false);
                    }
                }
                textLoading.SetLocalisationKey(param["loadingText"] as string);
                textLoading.Localise();
            }
            else
            {
                textLoading.SetText(param["loadingText"] as string);
            }
        }
    }

    #endregion

    #region Public Methods

    public void Update()
    {
        // Covers 30% of the remaining gap each frame. Going from 0 toward a target of 1, the bar
        // reads 0.3, then 0.51, then 0.657, closing in without overshooting.
        loadingBar.value = Mathf.Lerp(loadingBar.value, targetProgress, 0.3f);
    }

    #endregion
}
