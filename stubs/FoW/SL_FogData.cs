// Stand-in for the fog of war's save (FoW): the cells unfogged, the lights of rooms on cells, and when units
// last saw the cells still lit by their sight.
using System.Collections.Generic;

namespace FoW
{
    public class SL_FogData
    {
        public int Width;
        public int Height;
        // per cell, row by row: 255 fogged, 0 unfogged
        public byte[] Fog;
        public Dictionary<int, int> Lights = new Dictionary<int, int>();
        public Dictionary<int, float> Seen = new Dictionary<int, float>();
    }
}
