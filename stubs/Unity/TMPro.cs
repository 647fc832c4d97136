// Stands in for TextMesh Pro (TMPro): texts with colour and font style, and the input field with its
// select and end-edit events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, LowerCase = 8, UpperCase = 16 }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;

        public string text { get => m_text; set => m_text = value ?? string.Empty; }
        public FontStyles fontStyle { set => m_fontStyle = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? string.Empty;
            }
        }

        /// <summary>Raised with the text when editing ends (the host's "type" command, the keyboard's Enter).</summary>
        public SubmitEvent onEndEdit { get => m_OnEndEdit; }

        /// <summary>Raised with the text when the event system selects the field.</summary>
        public SelectionEvent onSelect { get => m_OnSelect; }

        internal void OnSelect() => m_OnSelect.Invoke(m_Text);

        /// <summary>No caret is kept.</summary>
        public void MoveToEndOfLine(bool shift, bool ctrl) { }
    }
}
