/*
 * Save container for character relations. It holds string-keyed lists of integer IDs for
 * relationships and received favour, interaction and relation data keyed by integer, and a cache
 * list.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
    //Npc关系存档：关系与好感以Npc的ID记录
    public class SL_NpcRelatiomData
    {
        public Dictionary<string, List<int>> Ships = new Dictionary<string, List<int>>();
        public Dictionary<string, List<int>> BeFavour = new Dictionary<string, List<int>>();
        public Dictionary<int, NpcRelation.NpcInteractiveData> Interactive = new Dictionary<int, NpcRelation.NpcInteractiveData>();
        public Dictionary<int, NpcRelation.NpcRelationData> Relation = new Dictionary<int, NpcRelation.NpcRelationData>();
        public List<NpcRelation.NpcRelationCache> Cache = new List<NpcRelation.NpcRelationCache>();
    }
}
