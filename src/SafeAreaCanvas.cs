/*
 * Stretches its RectTransform over the parent, then insets the bottom and top so that only the
 * vertical safe area is covered; the horizontal edges stay at 0. The layout is recomputed on
 * Start, on canvas hierarchy changes and on inspector edits.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MELLENIA.Utils;

public class SafeAreaCanvas : UIBehaviour
{
    public bool useSafeAreaOverride = false;
    public bool useResolutionOverride = false;
    public Vector2 resolutionOverride = new Vector2();
    public Rect safeAreaOverride = new Rect();

    #region reference
    private RectTransform rectTransform;
    public RectTransform RectTransform
    {
        get
        {
            if(rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            return rectTransform;
        }
    }
    #endregion

    public Rect SafeArea
    {
        get
        {
            return Screen.safeArea;
        }
    }

    public Vector2 ScreenResolution
    {
        get
        {
            return new Vector2(Screen.width, Screen.height);
        }
    }

    protected override void Start()
    {
        base.Start();
        UpdateSafeArea();
        // Turns off multi-touch for the whole app, not just this canvas.
        Input.multiTouchEnabled = false;
    }

    protected override void OnCanvasHierarchyChanged()
    {
        UpdateSafeArea();
    }

    private void UpdateSafeArea()
    {
        RectTransform.anchorMin = Vector2.zero;
        RectTransform.anchorMax = Vector2.one;
        // Safe-area edges are converted from screen pixels to this rect's units. Example: with a
        // screen and rect height of 2436, a yMin of 102 gives a bottom offset of 102, and a yMax
        // of 2332 gives a top offset of -104.
        RectTransform.offsetMin = new Vector2(0, (SafeArea.yMin/ScreenResolution.y)*RectTransform.rect.height);
        RectTransform.offsetMax = new Vector2(0, (SafeArea.yMax/ ScreenResolution.y) * RectTransform.rect.height - RectTransform.rect.height);
    }

    private void OnValidate()
    {
        UpdateSafeArea();
    }
}
