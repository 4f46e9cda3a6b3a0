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
        }

        public Color color { get; set; }
    }

    public class Text : Graphic
    {
        public Text()
        {
            text = "";
        }

        public string text { get; set; }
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

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

    }
}
