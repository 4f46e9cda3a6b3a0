// Stand-in for FoW's blur: a box blur of a texture into a texture of its own.
using UnityEngine;

namespace FoW
{
    public class FogOfWarBlur
    {
        Texture2D m_Texture;

        // amount: cells on each side averaged; iterations: times blurred
        public Texture Apply(Texture2D texture, Vector2i resolution, int amount, int iterations, FogOfWarBlurType type)
        {
            // type is ignored: every call gets this box blur, whereas FoW picks its blur by type.
            int w = resolution.x, h = resolution.y;
            Color[] src = texture.GetPixels();
            Color[] dst = new Color[src.Length];
            for (int it = 0; it < iterations; it++)
            {
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color sum = new Color(0, 0, 0, 0);
                        int n = 0;
                        for (int yy = Mathf.Max(0, y - amount); yy <= Mathf.Min(h - 1, y + amount); yy++)
                        {
                            for (int xx = Mathf.Max(0, x - amount); xx <= Mathf.Min(w - 1, x + amount); xx++)
                            {
                                sum += src[yy * w + xx];
                                n++;
                            }
                        }
                        dst[y * w + x] = sum / n;
                    }
                }
                Color[] t = src;
                src = dst;
                dst = t;
            }
            if (m_Texture == null || m_Texture.width != w || m_Texture.height != h)
                m_Texture = new Texture2D(w, h, texture.format, false);
            m_Texture.SetPixels(src);
            m_Texture.Apply();
            return m_Texture;
        }
    }
}
