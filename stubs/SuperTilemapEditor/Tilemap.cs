// Stand-in for Super Tilemap Editor's tilemap (CreativeSpore.SuperTilemapEditor): holds the tile data and colours
// the game sets and reads back; nothing is drawn. Tile data: tile id in the low 16 bits, brush id in the next 12,
// flags in the top 4.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class Tilemap : MonoBehaviour
    {
        public const uint k_TileDataMask_TileId = 0x0000FFFF;
        public const uint k_TileDataMask_BrushId = 0x0FFF0000;

        public Vector2 CellSize = Vector2.one;
        public int MaxGridX;
        public int MaxGridY;
        public bool AllowPaintingOutOfBounds = true;
        public bool IsBurshMode;
        public bool IsVisible = true;
        public int SortMapY;
        public Tileset Tileset;
        public Material Material;

        Dictionary<int, uint> m_TileData = new Dictionary<int, uint>();
        Dictionary<int, Color> m_TileColor = new Dictionary<int, Color>();

        void Awake()
        {
            // a copy made by Instantiate starts with the tiles of its original, in maps of its own
            m_TileData = new Dictionary<int, uint>(m_TileData);
            m_TileColor = new Dictionary<int, Color>(m_TileColor);
            if (Material == null)
                Material = new Material(Shader.Find("Sprites/Default"));
            if (Tileset == null)
                Tileset = new Tileset();
        }

        static int Key(int x, int y)
        {
            return (y << 16) | (x & 0xFFFF);
        }

        bool InBounds(int x, int y)
        {
            return AllowPaintingOutOfBounds || (x >= 0 && y >= 0 && x <= MaxGridX && y <= MaxGridY);
        }

        // painting keeps to MaxGridX/MaxGridY as they are set, so there is nothing to recompute
        public void RecalculateMapBounds()
        {
        }

        public void SetTileData(int gridX, int gridY, uint tileData)
        {
            if (!InBounds(gridX, gridY))
                return;
            if (tileData == 0xFFFFFFFF)
                m_TileData.Remove(Key(gridX, gridY));
            else
                m_TileData[Key(gridX, gridY)] = tileData;
        }

        public void SetTileData(int gridX, int gridY, int tileId, int brushId, eTileFlags flags)
        {
            SetTileData(gridX, gridY, ((uint)tileId & k_TileDataMask_TileId) | (((uint)brushId << 16) & k_TileDataMask_BrushId) | (uint)flags);
        }

        // 0xFFFFFFFF where no tile is
        public uint GetTileData(int gridX, int gridY)
        {
            uint data;
            return m_TileData.TryGetValue(Key(gridX, gridY), out data) ? data : 0xFFFFFFFF;
        }

        public void SetTileColor(int gridX, int gridY, Color color)
        {
            if (!InBounds(gridX, gridY))
                return;
            if (color == Color.white)
                m_TileColor.Remove(Key(gridX, gridY));
            else
                m_TileColor[Key(gridX, gridY)] = color;
        }

        public void Erase(int gridX, int gridY)
        {
            m_TileData.Remove(Key(gridX, gridY));
            m_TileColor.Remove(Key(gridX, gridY));
        }

        public void ClearMap()
        {
            m_TileData.Clear();
            m_TileColor.Clear();
        }

        // the meshes would be rebuilt from the tile data; nothing is drawn headless
        public void UpdateMesh()
        {
        }
    }
}
