// Stand-in for UnityEngine.UI (no engine on this machine; graphics keep their state only).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps only the state of graphics and controls and draws or lays out nothing. Layout
    /// rebuilds, SetNativeSize, dirty marks and mesh population do nothing here, unlike Unity's
    /// classes, which resize, rebuild or redraw.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultUIMaterial;
        private Material graphicMaterial;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (defaultUIMaterial == null) defaultUIMaterial = new Material { name = "Default UI Material" };
                return defaultUIMaterial;
            }
        }

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual Material material
        {
            get { return graphicMaterial != null ? graphicMaterial : defaultGraphicMaterial; }
            set { graphicMaterial = value; }
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }

        public void SetNativeSize()
        {
        }
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string content = "";

        public string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;

        /// <summary>
        /// Unity measures text with its font, while this stub estimates half the font size per
        /// character. Width for "abc" at size 14 is 3 × 14 × 0.5 = 21, and height is lines × size ×
        /// spacing.
        /// </summary>
        public float preferredWidth { get { return content.Length * fontSize * 0.5f; } }
        public float preferredHeight { get { return content.Split('\n').Length * fontSize * lineSpacing; } }
    }

    public class Selectable : UIBehaviour
    {
    }

    public class Slider : Selectable
    {
        private float minimum;
        private float maximum = 1f;
        private float current;

        public float minValue
        {
            get { return minimum; }
            set { minimum = value; this.value = current; }
        }

        public float maxValue
        {
            get { return maximum; }
            set { maximum = value; this.value = current; }
        }

        public float value
        {
            get { return current; }
            set
            {
                float next = Mathf.Clamp(value, minimum, maximum);
                if (next == current) return;
                current = next;
                onValueChanged.Invoke(current);
            }
        }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public class SliderEvent : UnityEngine.Events.UnityEvent<float>
        {
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
        public void CalculateLayoutInputVertical()
        {
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class VertexHelper : IDisposable
    {
        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
