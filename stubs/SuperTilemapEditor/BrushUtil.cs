// Stand-in for Super Tilemap Editor's BrushUtil (CreativeSpore.SuperTilemapEditor): the grid cell of a local position.
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public static class BrushUtil
    {
        public static int GetGridX(Vector2 locPosition, Vector2 cellSize)
        {
            return Mathf.FloorToInt((locPosition.x + 0.0001f) / cellSize.x);
        }

        public static int GetGridY(Vector2 locPosition, Vector2 cellSize)
        {
            return Mathf.FloorToInt((locPosition.y + 0.0001f) / cellSize.y);
        }
    }
}
