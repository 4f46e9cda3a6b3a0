// Stand-in for the FoW fog of war (a fork of it): keeps which cells of the map have been unfogged and which are
// lit (by rooms, by the sight of units now or less than FreezeTime ago), and answers IsInDrak/IsInLight from
// that, for the game's searches. Units light the cells within their radius each frame while it is enabled and Run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FoW
{
    public class FogOfWar : MonoBehaviour
    {
        public static FogOfWar current { get; private set; }
        // With bSendMessage, the game's fork of FoW tells the game's global events of each cell it unfogs (the
        // cell's key, the OwnerID of the unit that saw it or 0): the game listens here.
        public static event Action<int, int> onUnfogged;

        // world size of the map and its offset
        public float mapSize = 128;
        public Vector2i mapResolution = new Vector2i(128, 128);
        public Vector2 mapOffset;
        public bool bSendMessage;
        public bool multithreaded;
        public bool Run;
        // the game's clock for sights
        public Func<float> FuncGetTime;
        // how long a cell stays lit after a unit saw it
        public float FreezeTime;

        public FogOfWarDrawer Drawer { get; private set; }
        // alpha per cell: 1 fogged, 0 unfogged
        public Texture2D fogTexture { get; private set; }

        void Awake()
        {
            current = this;
            Reinitialize();
        }

        void OnDestroy()
        {
            if (current == this)
                current = null;
        }

        // a fogged map of mapResolution
        public void Reinitialize()
        {
            Drawer = new FogOfWarDrawer(this, mapResolution);
            foreach (FogOfWarUnit unit in FogOfWarUnit.registeredUnits)
            {
                unit.m_LitCells.Clear();
            }
            MakeTex();
        }

        public float GetTime()
        {
            return FuncGetTime != null ? FuncGetTime() : Time.time;
        }

        public void MakeTex()
        {
            if (fogTexture == null || fogTexture.width != Drawer.Width || fogTexture.height != Drawer.Height)
                fogTexture = new Texture2D(Mathf.Max(1, Drawer.Width), Mathf.Max(1, Drawer.Height), TextureFormat.Alpha8, false);
            for (int y = 0; y < Drawer.Height; y++)
            {
                for (int x = 0; x < Drawer.Width; x++)
                {
                    fogTexture.SetPixel(x, y, new Color(0, 0, 0, Drawer.GetFog(Drawer.Index(x, y)) / 255f));
                }
            }
            fogTexture.Apply();
            Drawer.m_Unfogged.Clear();
        }

        public void Unfog(int x, int y)
        {
            int i = Drawer.Index(x, y);
            bool fogged = Drawer.IsFogged(i);
            Drawer.Unfog(i);
            if (fogged && i >= 0 && bSendMessage && onUnfogged != null)
                onUnfogged(i, 0);
        }

        // a room lights the cell
        public void Lightfog(int x, int y)
        {
            Drawer.AddLight(Drawer.Index(x, y), 1);
        }

        public void UnLightfog(int x, int y)
        {
            Drawer.AddLight(Drawer.Index(x, y), -1);
        }

        // key: the game's grid key, y * width + x
        public bool IsInDrak(int key)
        {
            return Drawer.IsFogged(key);
        }

        public bool IsInDrak(Vector3 position)
        {
            Vector2i c = WorldToCell(position);
            return Drawer.IsFogged(Drawer.Index(c.x, c.y));
        }

        public bool IsInLight(int key)
        {
            return Drawer.IsLit(key, GetTime(), FreezeTime);
        }

        public byte GetFogValue(Vector3 position)
        {
            Vector2i c = WorldToCell(position);
            return Drawer.GetFog(Drawer.Index(c.x, c.y));
        }

        // takes back the lasting light of a unit (Once)
        public void CleanLightSharp(FogOfWarUnit unit)
        {
            foreach (int i in unit.m_LitCells)
            {
                Drawer.AddUnitLight(i, -1);
            }
            unit.m_LitCells.Clear();
        }

        Vector2i WorldToCell(Vector3 position)
        {
            float sx = mapResolution.x / mapSize, sy = mapResolution.y / mapSize;
            return new Vector2i(Mathf.FloorToInt((position.x - mapOffset.x) * sx + mapResolution.x * 0.5f),
                Mathf.FloorToInt((position.y - mapOffset.y) * sy + mapResolution.y * 0.5f));
        }

        void Update()
        {
            if (!Run)
                return;
            float now = GetTime();
            foreach (FogOfWarUnit unit in FogOfWarUnit.registeredUnits)
            {
                if (unit == null || !unit.enabled || !unit.gameObject.activeInHierarchy)
                    continue;
                if (unit.Once)
                {
                    if (unit.Drawed <= 0)
                        continue;
                    unit.Drawed--;
                    CleanLightSharp(unit);
                }
                Vector2i c = WorldToCell(unit.transform.position);
                int r = Mathf.CeilToInt(unit.radius * mapResolution.x / mapSize);
                for (int dy = -r; dy <= r; dy++)
                {
                    for (int dx = -r; dx <= r; dx++)
                    {
                        if (dx * dx + dy * dy > r * r)
                            continue;
                        int i = Drawer.Index(c.x + dx, c.y + dy);
                        if (i < 0)
                            continue;
                        bool fogged = Drawer.IsFogged(i);
                        if (unit.Once)
                        {
                            Drawer.AddUnitLight(i, 1);
                            unit.m_LitCells.Add(i);
                        }
                        else
                        {
                            Drawer.See(i, now);
                        }
                        if (fogged && bSendMessage && onUnfogged != null)
                            onUnfogged(i, unit.OwnerID);
                    }
                }
            }
            if (Drawer.m_Unfogged.Count > 0)
            {
                foreach (int i in Drawer.m_Unfogged)
                {
                    fogTexture.SetPixel(i % Drawer.Width, i / Drawer.Width, new Color(0, 0, 0, 0));
                }
                fogTexture.Apply();
                Drawer.m_Unfogged.Clear();
            }
        }
    }
}
