/*
 * Command on a space thing to plant PlantName there. An NPC finds it through a path ending on the
 * grid itself, with end mode OnPos.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandPlant : Command
    {
        [JsonProperty]
        public string PlantName;
        public CommandPlant()
            : base()
        {
        }


        protected override bool CouldBeFind(Npc npc)
        {
            ThingDef tDef = ThingMgr.Instance.GetDef(g_emThingType.Plant, PlantName);
            SpaceThing t = OwnerThing as SpaceThing;
            // Refused while the space already holds that same plant in a state at or before
            // Mature, in enum order.
            if (t.CurThing != null && t.CurThing.def == tDef && (t.CurThing as PlantThing).PlantState <= g_emPlantState.Mature)
                return false;

            int k = npc.world.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.OnPos);
            if (k == 0)
                return false;


            bool res = base.CouldBeFind(npc);
            if (!res)
                return false;

            return true;
        }

        protected override void OnInit(params object[] objs)
        {
        }

    }

}
