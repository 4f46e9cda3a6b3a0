// Stand-in for FoW's fog drawer: per cell of the map (cell x, y at index y * width + x, the game's grid key),
// whether it is unfogged, how many room lights and lasting unit sights light it, and when a unit last saw it.
using System.Collections.Generic;

namespace FoW
{
    public class FogOfWarDrawer
    {
        public const byte Fogged = 255;
        int m_Width;
        int m_Height;
        byte[] m_Fog;
        int[] m_Lights;
        int[] m_UnitLights;
        float[] m_Seen;
        // cells unfogged since the fog's texture was last drawn
        internal List<int> m_Unfogged = new List<int>();

        FogOfWar m_Owner;

        public FogOfWarDrawer(FogOfWar owner, Vector2i resolution)
        {
            m_Owner = owner;
            m_Width = resolution.x;
            m_Height = resolution.y;
            int n = m_Width * m_Height;
            m_Fog = new byte[n];
            m_Lights = new int[n];
            m_UnitLights = new int[n];
            m_Seen = new float[n];
            for (int i = 0; i < n; i++)
            {
                m_Fog[i] = Fogged;
                m_Seen[i] = float.NegativeInfinity;
            }
        }

        public int Width { get { return m_Width; } }
        public int Height { get { return m_Height; } }

        // -1 outside the map
        public int Index(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
                return -1;
            return y * m_Width + x;
        }

        bool Valid(int i)
        {
            return i >= 0 && i < m_Fog.Length;
        }

        public void Unfog(int i)
        {
            if (Valid(i) && m_Fog[i] != 0)
            {
                m_Fog[i] = 0;
                m_Unfogged.Add(i);
            }
        }

        public void AddLight(int i, int n)
        {
            if (!Valid(i))
                return;
            m_Lights[i] += n;
            if (n > 0)
                Unfog(i);
        }

        public void AddUnitLight(int i, int n)
        {
            if (!Valid(i))
                return;
            m_UnitLights[i] += n;
            if (n > 0)
                Unfog(i);
        }

        public void See(int i, float time)
        {
            if (!Valid(i))
                return;
            m_Seen[i] = time;
            Unfog(i);
        }

        public bool IsFogged(int i)
        {
            return !Valid(i) || m_Fog[i] != 0;
        }

        // lit by a room or a lasting sight, or seen by a unit less than freezeTime ago
        public bool IsLit(int i, float time, float freezeTime)
        {
            if (!Valid(i))
                return false;
            return m_Lights[i] > 0 || m_UnitLights[i] > 0 || time - m_Seen[i] <= freezeTime;
        }

        public byte GetFog(int i)
        {
            return Valid(i) ? m_Fog[i] : Fogged;
        }

        public SL_FogData GetSaveData()
        {
            SL_FogData data = new SL_FogData();
            data.Width = m_Width;
            data.Height = m_Height;
            data.Fog = (byte[])m_Fog.Clone();
            for (int i = 0; i < m_Fog.Length; i++)
            {
                if (m_Lights[i] != 0)
                    data.Lights[i] = m_Lights[i];
                if (m_Owner.GetTime() - m_Seen[i] <= m_Owner.FreezeTime)
                    data.Seen[i] = m_Seen[i];
            }
            return data;
        }

        // the unfogged cells of a save (as the map is drawn again)
        public void Load(SL_FogData data)
        {
            if (data == null || data.Fog == null || data.Width != m_Width || data.Height != m_Height)
                return;
            for (int i = 0; i < m_Fog.Length && i < data.Fog.Length; i++)
            {
                if (data.Fog[i] == 0)
                    Unfog(i);
            }
        }

        // the room lights and sights of a save (after the things are loaded)
        public void LoadSaveData(SL_FogData data)
        {
            if (data == null || data.Width != m_Width || data.Height != m_Height)
                return;
            foreach (KeyValuePair<int, int> l in data.Lights)
            {
                if (Valid(l.Key))
                    m_Lights[l.Key] = l.Value;
            }
            foreach (KeyValuePair<int, float> s in data.Seen)
            {
                if (Valid(s.Key))
                    m_Seen[s.Key] = s.Value;
            }
        }
    }
}
