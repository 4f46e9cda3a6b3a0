// Stand-in for UnityEngine.Random: a seeded generator (Range: int max exclusive, float max inclusive).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rand = new System.Random(Environment.TickCount);

        public static void InitState(int seed) { s_Rand = new System.Random(seed); }

        public static float value { get { return (float)s_Rand.Next(0, 16777217) / 16777216f; } }

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return s_Rand.Next(min, max);
        }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            Color c = Color.HSVToRGB(Range(hueMin, hueMax), Range(saturationMin, saturationMax), Range(valueMin, valueMax));
            c.a = Range(alphaMin, alphaMax);
            return c;
        }
    }
}
