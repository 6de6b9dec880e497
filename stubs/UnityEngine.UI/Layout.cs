// Stand-in for Unity UI's scroll and layout components (ScrollRect, AspectRatioFitter, layout groups, fitters,
// CanvasScaler), written from the game's callers. They hold their values; a layout group places its active
// children in a row or column when asked (SetLayoutHorizontal/SetLayoutVertical), nothing else is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] bool m_Inertia = true;
        Vector2 m_Velocity;
        /// <summary>
        /// In this stub these hold only what was last set: setting them does not move the content,
        /// and reading them does not track it. Unity's ScrollRect works them out from the content
        /// and viewport bounds, and setting one moves the content.
        /// </summary>
        float m_HorizontalNormalizedPosition;
        float m_VerticalNormalizedPosition;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public float horizontalNormalizedPosition { get => m_HorizontalNormalizedPosition; set => m_HorizontalNormalizedPosition = value; }
        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] float m_AspectRatio = 1f;

        public AspectMode aspectMode { get => m_AspectMode; set => m_AspectMode = value; }
        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }

        // Places the active children one after another along one axis, from the left or the top edge.
        protected void Place(int axis)
        {
            // Unity's layout groups also apply padding and child alignment, can resize children,
            // and reset each child's anchors to the top left. This stub keeps each child's size
            // and anchors, ignores padding and alignment, and sets only anchoredPosition, so that
            // each child's leading edge lands at the running offset.
            var parent = transform as RectTransform;
            if (parent == null) return;
            Rect area = parent.rect;
            float offset = 0;
            for (int i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf) continue;
                Vector2 pos = child.anchoredPosition;
                Rect r = child.rect;
                if (axis == 0)
                {
                    float anchorX = area.xMin + area.width * child.anchorMin.x;
                    pos.x = area.xMin + offset + r.width * child.pivot.x - anchorX;
                    offset += r.width + m_Spacing;
                }
                else
                {
                    float anchorY = area.yMin + area.height * child.anchorMin.y;
                    pos.y = area.yMax - offset - r.height * (1 - child.pivot.y) - anchorY;
                    offset += r.height + m_Spacing;
                }
                child.anchoredPosition = pos;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayoutHorizontal() => Place(0);
        public override void SetLayoutVertical() { }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() => Place(1);
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
    }
}
