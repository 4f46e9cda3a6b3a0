/*
 * Compares textures by their alpha coverage. Each texture is first reduced to a small square copy
 * by blitting it through a temporary RenderTexture and reading the pixels back. The score is the
 * share of pixels, among those visible in either image, whose alphas differ by less than 0.3. The
 * RenderTexture overload also pushes high scores up by a random amount and low scores down.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    class CompareTexture
    {
        public static int GetKey(Texture2D tex)
        {
            Color[] cols = tex.GetPixels();
            string value = string.Empty;

            for(int i = 0; i < cols.Length;i++)
            {
                Color c = cols[i];
                if(c.a>0)
                {
                    value += "1";
                }
                else
                {
                    value += "0";
                }
            }

            value = CompareTexture.StringFix(value, 10);

            int k = int.Parse(value);
            return 0;
        }

        /// <summary>
        /// Splits `s` into `len` chunks of `s.Length / len` characters, dropping any leftover tail,
        /// and counts the '1's in each chunk. A chunk becomes "1" when its count is non-zero and at
        /// least the integer mean. For example, "1100001111" with len 5 gives counts 2,0,0,2,2,
        /// mean 6/5 = 1, and the result "10011".
        /// </summary>
        public static string StringFix(string s,int len)
        {
            string v = string.Empty;

            int tlen = s.Length / len;

            List<int> tns = new List<int>();
            int c = 0;
            int n = 0;

            int t = 0;
            foreach(char ch in s)
            {
                if(ch == '1')
                {
                    n += 1;
                }
                c++;
                if(c == tlen)
                {
                    tns.Add(n);
                    t += n;
                    c = 0;
                    n = 0;
                }
            }
            //对结果
            int m = t / tns.Count;

            foreach(var i in tns)
            {
                if(i >= m && i!=0)
                {
                    v += "1";
                }
                else
                {
                    v += "0";
                }
            }
            return v;
        }

        /// <summary>
        /// Scales `tex` to `size`×`size` via a temporary RenderTexture and restores the previously
        /// active target afterwards; the caller owns the returned texture.
        /// </summary>
        public static Texture2D GetSimple(RenderTexture tex, int size)
        {
            RenderTexture target = RenderTexture.GetTemporary(size, size, 0);
            Texture2D kin = new Texture2D(size,size);
            Graphics.Blit(tex, target);
            RenderTexture current = RenderTexture.active;
            RenderTexture.active = target;
            kin.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            kin.Apply();
            RenderTexture.active = current;
            RenderTexture.ReleaseTemporary(target);
            return kin;
        }

        public static Texture2D GetSimple(Texture2D tex,int size)
        {
            // Can return the input itself, which is why callers destroy the result only when it
            // differs from the texture they passed in.
            if (tex.texelSize.x == size) return tex;
            RenderTexture target = RenderTexture.GetTemporary(size, size, 0);
            Texture2D kin = new Texture2D(size,size);
            Graphics.Blit(tex, target);
            RenderTexture current = RenderTexture.active;
            RenderTexture.active = target;
            kin.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            kin.Apply();
            RenderTexture.active = current;
            RenderTexture.ReleaseTemporary(target);
            return kin;
        }

        public static float Compare(RenderTexture t1, Texture2D t2)
        {
            Texture2D tt = GetSimple(t1, 32);
            Texture2D tt2 = GetSimple(t2, 32);
            int k = 0;
            Color[] tn1 = tt.GetPixels();
            Color[] tn2 = tt2.GetPixels();
            Object.Destroy(tt);
            if (tt2 != t2) Object.Destroy(tt2);

            int len = 0;
            for(int i = 0; i < tn1.Length;i++)
            {
                Color a = tn1[i];
                Color b = tn2[i];
                // Pixels that are transparent in both images are skipped, so empty background does
                // not count toward the score.
                if (a.a == 0 && b.a == 0) continue;
                len += 1;

                if(Mathf.Abs(a.a - b.a)<0.3f)
                {
                    k += 1;
                }
            }
            // Example: 756 matches out of 900 counted pixels gives 0.84, which is above 0.8, so a
            // random 0.05–0.1 is added, capped at 0.999. A score under 0.5 drops by 0.1, floored
            // at 0.
            float vv = k * 1f / len;
            if(vv>0.8f)
            {
                //把这个建筑的特征值变大一些
                vv = Mathf.Clamp(vv + World.RandomRange(0.05f, 0.1f), 0, 0.999f);
            }

            if(vv < 0.5f)
            {
                //说明基本上是完全不同的
                vv = Mathf.Clamp(vv - 0.1f, 0, 1);

            }
            return vv;
        }

        /// <summary>
        /// Same alpha-match score at 128×128 resolution, with no random adjustment.
        /// </summary>
        public static float Compare(Texture2D t1, Texture2D t2)
        {
            Texture2D tt = GetSimple(t1, 128);
            Texture2D tt2 = GetSimple(t2, 128);
            int k = 0;
            Color[] tn1 = tt.GetPixels();
            Color[] tn2 = tt2.GetPixels();
            if (tt != t1) Object.Destroy(tt);
            if (tt2 != t2) Object.Destroy(tt2);

            int len = 0;
            for (int i = 0; i < tn1.Length; i++)
            {
                Color a = tn1[i];
                Color b = tn2[i];
                if (a.a == 0 && b.a == 0) continue;
                len += 1;

                if (Mathf.Abs(a.a - b.a) < 0.3f)
                {
                    k += 1;
                }
            }
            float vv = k * 1f / len;

            return vv;
        }
    }
}
