// Stand-in for Super Tilemap Editor's Tileset (CreativeSpore.SuperTilemapEditor): tiles cut in a grid from its
// atlas, numbered by rows from the top left, and its animated brushes.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class Tileset
    {
        public Texture2D AtlasTexture;
        public Vector2 TilePxSize = new Vector2(32, 32);
        public List<TilesetBrush> Brushes = new List<TilesetBrush>();

        public Tile GetTile(int tileId)
        {
            float w = AtlasTexture != null ? AtlasTexture.width : TilePxSize.x;
            float h = AtlasTexture != null ? AtlasTexture.height : TilePxSize.y;
            int columns = Mathf.Max(1, (int)(w / TilePxSize.x));
            int col = tileId % columns;
            int row = tileId / columns;
            Tile tile = new Tile();
            tile.uv = new Rect(col * TilePxSize.x / w, 1f - (row + 1) * TilePxSize.y / h, TilePxSize.x / w, TilePxSize.y / h);
            return tile;
        }

        // a brush the scene doesn't describe is made, without frames, when first asked for
        public TilesetBrush FindBrush(int brushId)
        {
            foreach (TilesetBrush b in Brushes)
            {
                if (b.Id == brushId)
                    return b;
            }
            TilesetBrush brush = new TilesetBrush();
            brush.Id = brushId;
            brush.Tileset = this;
            Brushes.Add(brush);
            return brush;
        }
    }
}
