/*
 * Screen that lists music bundles in up to 16 rows, each built from the public row and tile
 * prefabs. OnInit creates the row pool once and routes every row's press event into this view's
 * EvPackButtonPressed. UpdateGui reads a parameter dictionary: mode keys are passed on to the
 * "TextAnims" view, and a "bundles" map fills one row per entry and hides the rest. ShowGui and
 * HideGui slide the view horizontally with a tween, and showing clears GUISystem's IsNavigating
 * flag once the slide ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.GUI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using MELLENIA.Utils;
using System.Linq;

public class PackSelectView : GuiBaseView
{

    #region Public Vars
    public PackSelectRow packRowPrefab;
    public PackSelectItem packItemPrefab;
    #endregion
    #region Private vars
    const string RowNameFormat = "PackSelectRow{0}";

    const int MaxRows = 16;

    UIContainer rowContainer;

    Vector2 RowDefaultPos;

    PackSelectRow[] rows;
    #endregion
    public event Action<string> EvPackButtonPressed;

    public override void OnInit()
    {
        // Fills the inherited container field, which ShowGui and HideGui check to tell whether
        // OnInit has run.
        container = GetComponent<UIContainer>();
        container.Initialise();

        rowContainer = container.GetContainer("Rows");
        RowDefaultPos = rowContainer.GetComponent<RectTransform>().anchoredPosition; 

        rows = new PackSelectRow[MaxRows];

        for (int i = 0; i < MaxRows; i++)
        {
            // Rows are named and parented before rowContainer.Initialise, then each row looks
            // itself up by that same name in the second loop.
            PackSelectRow rowCopy = Instantiate(packRowPrefab) as PackSelectRow;
            rowCopy.name = string.Format(RowNameFormat, i);
            rowCopy.transform.SetParent(rowContainer.transform);
            rowCopy.transform.localScale = Vector3.one;

            rowCopy.EvPackButtonPressed += OnPackButtonPressed;

            rows[i] = rowCopy;
        }

        rowContainer.Initialise();

        for (int i = 0; i < MaxRows; i++)
        {
            rows[i].Init(rowContainer, string.Format(RowNameFormat, i), packItemPrefab);
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // If the container is not set yet, only the GameObject is activated and no slide plays.
        if (!container)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        IEnumerator onAnimC = CustomStartAnim();
        StartCoroutine(onAnimC);
    }
    private IEnumerator CustomStartAnim()
    {
        // Jumps to newXPos first so each show slides from the same start to defaultXPos over
        // animInTime.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(newXPos, GetComponent<RectTransform>().anchoredPosition.y);
        var myTween = GetComponent<RectTransform>().DOAnchorPosX(defaultXPos, animInTime, false);
        myTween.Play();

        UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.packInfoSlideIn, 1.0f);
        yield return myTween.WaitForCompletion();

        // Cleared only after the slide has completed.
        GUISystem.Instance.IsNavigating = false;
    }

    public override void HideGui()
    {
        IEnumerator onAnimC = CustomExitAnim();
        StartCoroutine(onAnimC);
    }
    private IEnumerator CustomExitAnim()
    {
        // Without a container the object is simply deactivated. Otherwise container.Hide runs only
        // after the slide back to newXPos completes.
        if (container != null)
        {
            var myTween = GetComponent<RectTransform>().DOAnchorPosX(newXPos, animOutTime, false);
            myTween.Play();

            UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.packInfoSlideIn, 1.0f);
            yield return myTween.WaitForCompletion();
        }
        else
        {
            gameObject.SetActive(false);

            yield break;
        }
        container.Hide();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Battle is checked first, so if both keys are present only BattleMode is sent.
        if (param != null && param.ContainsKey("Battle"))
        {
            Dictionary<string, object> parambattle = new Dictionary<string, object>();
            parambattle.Add("BattleMode", true);
            GUISystem.Instance.UpdateView("TextAnims", parambattle);
        }
        else if (param != null && param.ContainsKey("Solo"))
        {
            Dictionary<string, object> paramsolo = new Dictionary<string, object>();
            paramsolo.Add("SoloMode", true);
            GUISystem.Instance.UpdateView("TextAnims", paramsolo);
        }

        if (param != null && param.ContainsKey("bundles"))
        {
            // Each key becomes a row's title or localisation key and each value that row's
            // bundles. Rows follow the dictionary's enumeration order, and entries past the
            // sixteenth are dropped.
            Dictionary<string, List<MusicBundle>> bundles = param["bundles"] as Dictionary<string, List<MusicBundle>>;

            int count = Mathf.Min(MaxRows, bundles.Count);

            int i = 0;
            foreach (var b in bundles)
            {
                if (i >= count)
                    break;
                rows[i].SetData(b.Key, b.Value);
                rows[i].Show();
                i++;
            }

            // Continues from the first unused index, so with 3 entries rows 3 to 15 are hidden.
            for (; i < MaxRows; i++)
            {
                rows[i].Hide();
            }
        }

        // Reset on every update, even when no bundles were passed.
        rowContainer.GetComponent<RectTransform>().anchoredPosition = RowDefaultPos;
    }

    void OnPackButtonPressed(string bundleId)
    {
        if (EvPackButtonPressed != null)
        {
            EvPackButtonPressed(bundleId);
        }
    }

}
