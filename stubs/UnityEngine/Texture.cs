// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: textures with a real pixel buffer
// (Get/SetPixel(s), Apply, EncodeToPNG, LoadRawTextureData, ReadPixels from the active RenderTexture).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Each texture keeps its pixels in one Color32 array, indexed as y * width + x with row 0 at
    /// the bottom (EncodeToPNG writes the last row first, so the PNG reads top-down). The array is
    /// rebuilt empty whenever width times height no longer matches its length. Texture2D fills that
    /// array through Store, LoadRawTextureData and ReadPixels. ReadPixels copies from whichever
    /// RenderTexture is set as active, and EncodeToPNG compresses the array into 8-bit RGBA PNG
    /// bytes.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        R8 = 63
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        internal Color32[] m_Pixels;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public Vector2 texelSize { get { return new Vector2(1f / Mathf.Max(1, m_Width), 1f / Mathf.Max(1, m_Height)); } }

        internal Color32[] Pixels
        {
            get
            {
                if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[m_Width * m_Height];
                return m_Pixels;
            }
        }

        internal override Object CloneObject()
        {
            Texture copy = (Texture)base.CloneObject();
            if (m_Pixels != null) copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }
    }

    public class Texture2D : Texture
    {
        TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            filterMode = FilterMode.Bilinear;
            Color32 init = new Color32(205, 205, 205, 205);
            if (textureFormat == TextureFormat.Alpha8) init = new Color32(255, 255, 255, 205);
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = init;
        }

        public TextureFormat format { get { return m_Format; } }

        /// <summary>
        /// Store forces only the channels a format drops, and every channel keeps 8 bits. In Unity,
        /// RGB565 and ARGB4444 keep fewer bits per channel and R16 keeps 16, so values read back
        /// here can be more or less precise than in the engine.
        /// </summary>
        Color32 Store(Color c)
        {
            Color32 v = c;
            if (m_Format == TextureFormat.Alpha8) { v.r = 255; v.g = 255; v.b = 255; }
            else if (m_Format == TextureFormat.RGB24 || m_Format == TextureFormat.RGB565) v.a = 255;
            else if (m_Format == TextureFormat.R8 || m_Format == TextureFormat.R16) { v.g = 0; v.b = 0; v.a = 255; }
            return v;
        }

        int Index(int x, int y)
        {
            x = wrapMode == TextureWrapMode.Repeat ? ((x % m_Width) + m_Width) % m_Width : Mathf.Clamp(x, 0, m_Width - 1);
            y = wrapMode == TextureWrapMode.Repeat ? ((y % m_Height) + m_Height) % m_Height : Mathf.Clamp(y, 0, m_Height - 1);
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            return Pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = Store(color);
        }

        public Color[] GetPixels()
        {
            Color32[] p = Pixels;
            Color[] r = new Color[p.Length];
            for (int i = 0; i < p.Length; i++) r[i] = p[i];
            return r;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = Pixels[(y + j) * m_Width + x + i];
            return r;
        }


        public void SetPixels(Color[] colors)
        {
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = Store(colors[i]);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        // Nothing to upload: the pixels are kept here.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel();
            Color32[] p = Pixels;
            if (data.Length < p.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < p.Length; i++)
            {
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: p[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: p[i] = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.RGB24: p[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: p[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    default: p[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        /// <summary>
        /// RGB565, ARGB4444 and R16 fall to the default of 4 bytes here, so LoadRawTextureData
        /// reads them as RGBA32. In Unity these formats take 2 bytes per pixel, so raw data sized
        /// for them fails the length check or is decoded wrongly.
        /// </summary>
        int BytesPerPixel()
        {
            switch (m_Format)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.R8: return 1;
                case TextureFormat.RGB24: return 3;
                default: return 4;
            }
        }

        // Copies the rectangle 'source' of the active RenderTexture (nothing is drawn on the screen: black) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j;
                    Color c = Color.black;
                    if (rt != null && sx >= 0 && sy >= 0 && sx < rt.m_Width && sy < rt.m_Height) c = rt.Pixels[sy * rt.m_Width + sx];
                    SetPixel(destX + i, destY + j, c);
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixels(source, destX, destY); }

        public byte[] EncodeToPNG()
        {
            Color32[] p = Pixels;
            MemoryStream raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = p[y * m_Width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                raw.WriteTo(zs);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)m_Width);
            WriteBE(ihdr, 4, (uint)m_Height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xffffffff;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            byte[] tail = new byte[4];
            WriteBE(tail, 0, crc ^ 0xffffffff);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }

    // A render target: it holds the pixels Graphics.Blit copies into it; nothing else draws on it.
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }

        /// <summary>
        /// Every call builds a new RenderTexture, and ReleaseTemporary does nothing. In Unity,
        /// released temporaries go back to a pool, and later GetTemporary calls with matching
        /// settings reuse them.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }

        public static void ReleaseTemporary(RenderTexture temp) { }

        public bool Create() { return true; }

    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
