// Stand-in for InkPainter's canvas (Es.InkPainter): the textures painted on, by material name. Headless no mouse
// paints, so they stay blank and Painted false until something paints.
using System.Collections.Generic;
using UnityEngine;

namespace Es.InkPainter
{
    public class InkCanvas : MonoBehaviour
    {
        public bool Painted;
        Dictionary<string, RenderTexture> m_Textures = new Dictionary<string, RenderTexture>();

        void Awake()
        {
            m_Textures = new Dictionary<string, RenderTexture>(); // not shared with the original of a copy
        }

        public RenderTexture GetPaintMainTexture(string materialName)
        {
            RenderTexture rt;
            if (!m_Textures.TryGetValue(materialName, out rt))
            {
                rt = new RenderTexture(256, 256, 0);
                m_Textures[materialName] = rt;
            }
            return rt;
        }

        // back to blank textures
        public void ResetPaint()
        {
            m_Textures.Clear();
            Painted = false;
        }
    }
}
