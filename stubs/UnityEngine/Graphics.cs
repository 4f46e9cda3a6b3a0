// Stand-in for UnityEngine.GL and Graphics: immediate drawing that draws nothing; Blit copies pixels (scaled) into a RenderTexture.
namespace UnityEngine
{
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null || source.width == 0 || source.height == 0) return;
            Color32[] src = source.Pixels, dst = dest.Pixels;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dst[y * dest.width + x] = src[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }

        /// <summary>
        /// The material is ignored in this stub, so the copy is the same plain scaled copy as the
        /// two-argument Blit; Unity renders the copy through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest); }
    }
}
