/*
 * Saves map things: full Thing objects in one list, with small plants and hides kept only as
 * name-keyed integer lists, beside hot-key lists and an int per weapon name.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
    //所有实物的存档：大部分小植物只按名字记录位置
    public class SL_Things
    {
        public int MID;
        public List<Thing> Things = new List<Thing>();
        public Dictionary<int, List<int>> HotKeyEx = new Dictionary<int, List<int>>();
        public Dictionary<string, int> NormalWeapons = new Dictionary<string, int>();
        public Dictionary<string, List<int>> SmallPlants = new Dictionary<string, List<int>>();
        public Dictionary<string, List<int>> SmallHides = new Dictionary<string, List<int>>();
    }
}
