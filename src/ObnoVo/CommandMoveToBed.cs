/*
 * Command on an NPC that chooses a bed for it. It uses the owner's own valid bed, or else a Sleep
 * building within 1000 that has a free owner slot and can be shared. The chosen bed goes in
 * WorkParam0. Corpses and owners with FLAG_MAGIC are refused.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandMoveToBed : Command
    {
        public CommandMoveToBed():
            base()
        {
        }

        protected override bool CouldBeFind(Npc npc)
        {
            bool res = base.CouldBeFind(npc);
            if (!res)
                return false;

            Npc me = OwnerThing as Npc;
            if (me.IsCorpse || me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))
                return false;

            // The owner takes this command itself only while it can act. Any other NPC takes it
            // only while the owner cannot act.
            if (npc == me && !me.CanDoAction)
                return false;

            if (npc != me && me.CanDoAction)
                return false;

            // Refused when the owner is already inside its own bed.
            if (me.InBuilding == me.MyBed && me.MyBed != null)
                return false;

            if (npc.map.CheckPath(npc, me.Key, g_emPathEndMode.Touch, false, true) == 0)
                return false;

            Thing t = null;
            if (me.MyBed != null && me.MyBed.IsValid)
            {
                t = me.MyBed;

                // An owned bed that the owner is not inside gets FixBed before the work-space and
                // touch-grid checks.
                if (t != null && me.InBuilding != t)
                {
                    BuildingThing tmpbt = t as BuildingThing;
                    tmpbt.FixBed();
                }
            }
            else
                t = me.map.Things.FindBuilding(me, 1000, "Sleep", 0, true, true, 0, 9999, bed => {
                    if (!bed.HaveFreeOwner())
                        return false;
                    return GameDefine.CanShareThisBed(bed, me) > 0;
                });

            if (t == null)
                return false;

            if ((t as BuildingThing).CheckWorkSpace() <= 0 || (t as BuildingThing).GetWalkAbleTouchGrid(npc.Key) <= 0)
                return false;

            WorkParam0 = t;
            return true;
        }

    }

}
