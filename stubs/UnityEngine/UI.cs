// Stands in for the Unity engine (UnityEngine.UI: graphics keep their values, no layout pass but a vertical group's and a content size fitter's; ScrollRect moves its content).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>Its own blank material when none was set.</summary>
        public virtual Material material { get => m_Material ??= new Material((Shader)null); set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public class Image : Graphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        /// <summary>The sprite's size in canvas units (100 per unit).</summary>
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite ?? sprite;
            if (s is null || rectTransform is null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = s.rect.size * (100f / s.pixelsPerUnit);
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);

        /// <summary>
        /// Sizes are not rounded here, where Unity rounds each side to a whole number; a 16-wide
        /// texture with a uvRect width of 0.33 gives 5.28 here.
        /// </summary>
        public override void SetNativeSize()
        {
            if (texture is null || rectTransform is null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    /// <summary>Measures text as if every glyph were half the font size wide; nothing is drawn.</summary>
    public class Text : Graphic
    {
        string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get; set; } = 14;

        float GlyphWidth => fontSize * 0.5f;

        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform?.rect.width ?? 0;
                int lines = 0;
                foreach (var line in m_Text.Split('\n'))
                    lines += width > 0 ? Math.Max(1, (int)Math.Ceiling(line.Length * GlyphWidth / width)) : 1;
                return lines * fontSize * 1.15f;
            }
        }
    }

    /// <summary>
    /// Nothing is clipped here, where Unity's Mask hides the parts of its children that fall
    /// outside its graphic.
    /// </summary>
    public class Mask : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public virtual float minHeight { get; set; } = -1;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
        /// <summary>
        /// Empty here, where Unity gathers its children's horizontal sizes.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public int constraintCount { get; set; } = 2;
    }

    /// <summary>Each frame stacks its active children from its top down (their own sizes), placed across by childAlignment,
    /// as Unity's layout pass does; it sizes neither them nor itself.</summary>
    public class VerticalLayoutGroup : LayoutGroup
    {
        void LateUpdate() => SetLayout();

        internal void SetLayout()
        {
            Rect r = ((RectTransform)transform).rect;
            // Only the column of childAlignment is used: MiddleRight, 5, gives 5 % 3 * 0.5 = 1,
            // flush right. The stack always starts at the top, where Unity moves it down for
            // middle and lower alignments when the children are shorter than the group.
            float across = (int)childAlignment % 3 * 0.5f, y = r.yMax - padding.top;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!(transform.GetChild(i) is RectTransform c) || !c.gameObject.activeSelf) continue;
                Rect cr = c.rect;
                float x = r.xMin + padding.left + (r.width - padding.left - padding.right - cr.width) * across;
                c.localPosition = new Vector3(x - cr.xMin, y - cr.yMax, c.localPosition.z);
                y -= cr.height;
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }

        internal float ScaleFor(float w, float h)
        {
            // ConstantPhysicalSize falls back to the plain scaleFactor here, where Unity derives
            // the scale from the screen's DPI.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0 || referenceResolution.y <= 0) return scaleFactor;
            float sx = w / referenceResolution.x, sy = h / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Math.Min(sx, sy);
                case ScreenMatchMode.Shrink: return Math.Max(sx, sy);
                default: return (float)Math.Pow(2, Mathf.Lerp((float)Math.Log(sx, 2), (float)Math.Log(sy, 2), matchWidthOrHeight));
            }
        }
    }

    /// <summary>Each frame sets its height to its vertical group's preferred height: the padding and its active
    /// children's heights, at least its layout element's minimum height.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode verticalFit { get; set; }

        void LateUpdate() => SetLayout();

        internal void SetLayout()
        {
            // Only a vertical group is measured and MinSize is handled as PreferredSize, where
            // Unity takes any layout source, such as a Text, and uses the minimum height for
            // MinSize.
            if (verticalFit == FitMode.Unconstrained || !(GetComponent<VerticalLayoutGroup>() is VerticalLayoutGroup g)) return;
            float h = g.padding.top + g.padding.bottom;
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i) is RectTransform c && c.gameObject.activeSelf) h += c.rect.height;
            RectTransform r = (RectTransform)transform;
            r.sizeDelta = new Vector2(r.sizeDelta.x, Math.Max(h, GetComponent<LayoutElement>()?.minHeight ?? 0));
        }
    }

    /// <summary>
    /// Drags move the content (screen pixels over the canvas scale factor), with inertia afterwards; the content
    /// is held inside the view on the axes it scrolls (no elastic bounce). LateUpdate first lays the content out (its
    /// size, then its children's places), as Unity rebuilds the layout before it, then fires onValueChanged when the
    /// content moved.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public enum MovementType { Unrestricted, Elastic, Clamped }

        Vector2 m_Velocity, m_PointerStart;
        Vector3 m_ContentStart, m_PrevPosition;
        Rect m_PrevContentBounds;
        bool m_Dragging;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        /// <summary>
        /// Never read here, since there is no scroll-wheel handler, where Unity scrolls the content
        /// by this amount.
        /// </summary>
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        RectTransform ViewRect => viewport ?? transform as RectTransform;

        Rect ViewBounds => ViewRect.rect;

        Rect ContentBounds
        {
            get
            {
                var c = new Vector3[4];
                content.GetWorldCorners(c);
                Vector3 a = ViewRect.InverseTransformPoint(c[0]), b = ViewRect.InverseTransformPoint(c[2]);
                return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            }
        }

        float GetNormalized(int axis)
        {
            if (content is null) return 0;
            Rect cb = ContentBounds, vb = ViewBounds;
            float hidden = axis == 0 ? cb.width - vb.width : cb.height - vb.height;
            float vMin = axis == 0 ? vb.xMin : vb.yMin, cMin = axis == 0 ? cb.xMin : cb.yMin;
            if (hidden <= 0.0001f) return vMin > cMin ? 1 : 0;
            return (vMin - cMin) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (content is null) return;
            Rect cb = ContentBounds, vb = ViewBounds;
            float hidden = axis == 0 ? cb.width - vb.width : cb.height - vb.height;
            float target = (axis == 0 ? vb.xMin : vb.yMin) - value * hidden;
            Vector3 p = content.localPosition;
            float np = p[axis] + target - (axis == 0 ? cb.xMin : cb.yMin);
            if (Math.Abs(p[axis] - np) <= 0.01f) return;
            p[axis] = np;
            content.localPosition = p;
            m_Velocity[axis == 0 ? 0 : 1] = 0;
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        float CanvasScale => GetComponentInParent<Canvas>()?.scaleFactor ?? 1f;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (content is null || !isActiveAndEnabled) return;
            m_Dragging = true;
            m_Velocity = Vector2.zero;
            m_PointerStart = eventData.position;
            m_ContentStart = content.localPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || content is null || !isActiveAndEnabled) return;
            Vector2 d = (eventData.position - m_PointerStart) / CanvasScale;
            MoveTo(m_ContentStart + (Vector3)d);
        }

        public virtual void OnEndDrag(PointerEventData eventData) => m_Dragging = false;

        void MoveTo(Vector3 p)
        {
            Vector3 cur = content.localPosition;
            if (!horizontal) p.x = cur.x;
            if (!vertical) p.y = cur.y;
            content.localPosition = p;
            if (movementType == MovementType.Unrestricted) return;
            Rect cb = ContentBounds, vb = ViewBounds;
            for (int i = 0; i < 2; i++)
            {
                if (!(i == 0 ? horizontal : vertical)) continue;
                float cMin = i == 0 ? cb.xMin : cb.yMin, cMax = i == 0 ? cb.xMax : cb.yMax;
                float vMin = i == 0 ? vb.xMin : vb.yMin, vMax = i == 0 ? vb.xMax : vb.yMax;
                float off = vMin - cMin < -0.001f ? vMin - cMin : vMax - cMax > 0.001f ? vMax - cMax : 0;
                p[i] += off;
                if (off != 0 && !m_Dragging) m_Velocity[i] = 0;
            }
            content.localPosition = p;
        }

        void LateUpdate()
        {
            if (content is null) return;
            content.GetComponent<ContentSizeFitter>()?.SetLayout();
            content.GetComponent<VerticalLayoutGroup>()?.SetLayout();
            float dt = Time.unscaledDeltaTime;
            Vector3 pos = content.localPosition;
            if (m_Dragging && inertia)
                m_Velocity = Vector2.Lerp(m_Velocity, ((Vector2)pos - (Vector2)m_PrevPosition) / dt, dt * 10);
            else if (!m_Dragging && m_Velocity != Vector2.zero)
            {
                for (int i = 0; i < 2; i++)
                {
                    m_Velocity[i] *= inertia ? (float)Math.Pow(decelerationRate, dt) : 0;
                    if (Math.Abs(m_Velocity[i]) < 1) m_Velocity[i] = 0;
                    pos[i] += m_Velocity[i] * dt;
                }
                MoveTo(pos);
            }
            Rect cb = ContentBounds;
            if (content.localPosition != m_PrevPosition || cb != m_PrevContentBounds)
            {
                m_PrevPosition = content.localPosition;
                m_PrevContentBounds = cb;
                onValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
