// Stand-in for Super Tilemap Editor's Tile (CreativeSpore.SuperTilemapEditor): where the tile sits in its atlas.
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class Tile
    {
        public Rect uv;
    }
}
