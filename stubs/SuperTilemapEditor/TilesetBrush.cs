// Stand-in for Super Tilemap Editor's animated brush (CreativeSpore.SuperTilemapEditor): tiles shown in turn.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class TilesetBrush
    {
        public int Id;
        public Tileset Tileset;
        public List<int> Frames = new List<int>();
        public float AnimFPS = 4f;

        // the atlas rect of the frame shown now
        public Rect GetAnimUV()
        {
            if (Frames.Count == 0)
                return new Rect(0, 0, 0, 0);
            int frame = (int)(Time.realtimeSinceStartup * AnimFPS) % Frames.Count;
            return Tileset.GetTile(Frames[frame]).uv;
        }
    }
}
