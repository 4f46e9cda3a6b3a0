/*
 * Building construction job. An npc qualifies only when the owner building has a walkable grid
 * touching it from the npc's position, and then by the base rules. The command becomes removable
 * only when the building state is Working.
 */
using UnityEngine;

namespace ObnoVo
{
	[Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandBuild:Command
    {
        protected override bool CouldBeFind(Npc npc)
        {
            if ((OwnerThing as BuildingThing).GetWalkAbleTouchGrid(npc.Key, false) == 0) 
            {
                return false;
            }

            return base.CouldBeFind(npc);
        }

        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
        }

        protected override bool CheckRemoveAble()
        {
            if (((BuildingThing)OwnerThing).BuildingState == g_emBuildingState.Working )
            {
                return true;
            }
            return false;
        }

    }
}
