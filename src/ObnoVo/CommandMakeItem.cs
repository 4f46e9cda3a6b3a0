
/*
 * Production job. For a building owner, an npc qualifies only when any drive machine is running, a
 * work slot is free, for RefiningDan the first queued order names this npc as maker, and a
 * walkable touching grid exists. Any other owner needs only a nonzero on-position path. The base
 * check is not called here. ProduceKind comes from objs[0] at init and is saved.
 */
namespace ObnoVo
{
    /// <summary>
    /// 制造物品
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandMakeItem : Command
    {
        [Newtonsoft.Json.JsonProperty]
        public g_emProduceKind ProduceKind;

        protected override bool CouldBeFind(Npc npc)
        {
            if(OwnerThing.ThingType == g_emThingType.Building)
            {
                BuildingThing building = (BuildingThing)OwnerThing;
                // 如果是驱动配方，那么要检查驱动器的状态
                if (building.DriveMachine != null && !building.DriveMachine.Driving)
                {
                    return false;
                }
                // 工作格子的数量有限
                if (building.CheckWorkSpace(true) <= 0)
                {
                    return false;
                }


                if(ProduceKind == g_emProduceKind.RefiningDan)
                {
                    // RefiningDan assumes the produce list has at least one entry, since index 0
                    // is read directly.
                    if (building.ProduceMachine.m_lisProduceList[0].Maker != npc.ID)
                    {
                        return false;
                    }
                }

                if (building.GetWalkAbleTouchGrid(npc.Key, false) == 0)
                {
                    return false;
                }
            }
            else
            {
                if (npc.map.CheckPath(npc,OwnerThing.Key,g_emPathEndMode.OnPos,false) == 0) return false;
            }

            return true;
        }

        protected override void OnInit(params object[] objs)
        {
            // The assert requires at least one argument before objs[0] is cast to the produce
            // kind.
            GException.G_Assert(objs.Length > 0);
            ProduceKind = (g_emProduceKind)objs[0];
        }
    }
}
