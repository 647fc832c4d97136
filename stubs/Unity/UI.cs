// Stands in for the engine's UnityEngine.UI: graphics (Image, RawImage), the scroll view, the layout
// rebuilder (nothing to compute here), the content size fitter and the colour block of selectables.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public Color color { get => m_Color; set => m_Color = value; }
        public Material material { get => m_Material; set => m_Material = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class ScrollRect : MonoBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        /// <summary>Raised with the scroll position, from (0, 0) bottom left to (1, 1) top right, when it changes.</summary>
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; }

        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set
            {
                if (value == m_NormalizedPosition.y) return;
                m_NormalizedPosition.y = value;
                m_OnValueChanged.Invoke(m_NormalizedPosition);
            }
        }
    }

    /// <summary>Each frame makes its rect as tall as its active children stacked.</summary>
    public class ContentSizeFitter : MonoBehaviour
    {
        private void Update()
        {
            float height = 0f;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform child && child.gameObject.activeSelf) height += child.rect.height;
            }
            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_DisabledColor;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
    }
}
