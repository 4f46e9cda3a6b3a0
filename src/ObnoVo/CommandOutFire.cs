/*
 * Command on a burning grid. It becomes removable once the fire spread power at GridKey is zero or
 * less. CouldBeFind also records in WorkParam2 how the finding NPC will fight the fire.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandOutFire : Command
    {

        public CommandOutFire():
            base()
        {
        }

        protected override bool CheckRemoveAble()
        {
            return World.Instance.map.Spread.GetSpreadPower(GridKey, g_emSpreadKind.Fire) <= 0;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            bool res = base.CouldBeFind(npc);
            if (!res)
                return false;

            int k = npc.world.map.CheckPath(npc, OwnerThing.Key);
            if (k == 0)
                return false;

            // Modes are checked in this order. Mode 4 is a Disciple, and mode 3 is the
            // OutFireCount flag. Mode 1 is a Water building within 5, which must hold Item_Water
            // if it is a WaterTank; it is stored in WorkParam1. Mode 2 is water terrain that is
            // not dark, with its key in WorkParam1. Otherwise the mode is 0.
            int mode = 0;
            WorkParam1 = null;

            if (mode == 0 && npc.Rank == g_emNpcRank.Disciple)
                mode = 4;

            if (mode == 0 && npc.CheckSpecialFlag(g_emNpcSpecailFlag.OutFireCount) > 0)
                mode = 3;

            if (mode == 0)
            {
                BuildingThing t = npc.map.Things.FindBuilding(npc, 5, "Water", GridKey, true, true, 0, 9999, bd => { if (bd.def.Name == "WaterTank"){ int watercount = bd.Bag.GetItemCount("Item_Water");if (watercount == 0)return false;}return true; }, null, true);
                if (t != null)
                {
                    mode = 1;
                    WorkParam1 = t;
                }
            }
            if (mode == 0)
            {
                int terrainkey = npc.map.Terrain.FindTerrain(npc.Key, (t, node) => t.IsWater && !World.Instance.map.IsInDark(node));

                if (terrainkey > 0)
                {
                    mode = 2;
                    WorkParam1 = terrainkey;
                }
            }


            // Mode 0 still returns true, with WorkParam1 left null.
            WorkParam2 = mode;
            return true;
        }

        protected override void OnInit(params object[] objs)
        {
        }
    }



}
