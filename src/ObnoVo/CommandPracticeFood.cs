/*
 * Command on a living NPC that can act and whose Practice need is at least Weak. An NPC that
 * passes the base checks and can find a PracticeFood item takes it, and the item is stored in
 * WorkParam1.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandPracticeFood : Command
    {
        public CommandPracticeFood():
            base()
        {
        }

  

        protected override bool CouldBeFind(Npc npc)
        {
            Npc me = OwnerThing as Npc;
            if (me.IsCorpse || me.IsDeath || !me.CanDoAction)
                return false;

            int needlv = me.Needs.GetNeedLevel(g_emNeedType.Practice);
            if (needlv < (int)g_PracticeLevel.Weak)
                return false;

            bool res = base.CouldBeFind(npc);
            if (!res)
                return false;

            // Mode 1 means the item came from the finder's bag. Mode 0 means it was found on the
            // map within 9999. The mode is stored in WorkParam2.
            int mode = 1;
            ItemThing it = npc.Bag.FindItemByTag("PracticeFood");
            if(it == null)
            {
                it = npc.map.Things.FindItem(npc, 9999, null, 0, true, "PracticeFood");
                mode = 0;
            }
            if(it==null)
                return false;
            if(mode!=2)
                WorkParam1 = it;
            WorkParam2 = mode;
            return true;
        }

    }

}
