/*
 * Saves terrain as maps from a name, or for Dir a direction, to a list of integer cells, with the
 * integer Size stored alongside.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
    //地形存档：按地形名记录格子
    public class SL_TerrainData
    {
        public int Size;
        public Dictionary<string, List<int>> Top = new Dictionary<string, List<int>>();
        public Dictionary<string, List<int>> Under = new Dictionary<string, List<int>>();
        public Dictionary<string, List<int>> Stuff = new Dictionary<string, List<int>>();
        public Dictionary<g_emThingDir, List<int>> Dir = new Dictionary<g_emThingDir, List<int>>();
    }
}
