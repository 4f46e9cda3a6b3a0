// Stand-in for UnityEngine.UI, the UGUI elements the window code uses (Text, ScrollRect): they hold values, nothing is drawn.
// Only these types are defined, so that files importing both UnityEngine.UI and FairyGUI meet no clash of names.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Graphic()
        {
            color = Color.white;
            raycastTarget = true;
        }

        public Color color { get; set; }
        public bool raycastTarget { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public Text()
        {
            text = "";
            fontSize = 14;
        }

        public string text { get; set; }
        public int fontSize { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : Events.UnityEvent<Vector2>
        {
        }

        protected Bounds m_ContentBounds;
        protected Bounds m_ViewBounds;
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; }
        public bool vertical { get; set; }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 normalizedPosition { get; set; }
    }
}
