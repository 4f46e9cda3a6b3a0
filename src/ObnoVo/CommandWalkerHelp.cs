/*
 * Help command on an owner npc, optionally bound to one helper by ID. With def.Param 1, OnInit
 * adds one to the school's WaitAccept count and OnFinished takes one away, so each command adds
 * and removes exactly one.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandWalkerHelp : Command
    {

        [JsonProperty]
        public int BindNpc;

        public CommandWalkerHelp()
        {

        }
        protected override bool CheckRemoveAble()
        {
            var vNpc = this.OwnerThing as Npc;
            // Removable as soon as the owner npc can no longer act.
            if (vNpc.CanDoAction == false)
            {
                return true;
            }
            return false;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            if (BindNpc > 0 && npc.ID != BindNpc)
            {
                return false;
            }
            if (npc.CanDoAction == false)
            {
                return false;
            }
            // Only a path result of exactly 0 rejects; after that, the base checks run.
            int vKey = npc.world.map.CheckPath(npc, this.OwnerThing.Key, g_emPathEndMode.Touch);
            if (vKey == 0)
            {
                return false;
            }
            bool vret = base.CouldBeFind(npc);
            if (vret == false)
            {
                return false;
            }
            return true;
        }

        protected override void OnFinished(bool did)
        {
            if (this.def.Param == 1)
            {
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.WaitAccept, -1);
            }
            base.OnFinished(did);
        }

        protected override void OnInit(params object[] objs)
        {
            if (this.def.Param == 1)
            {
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.WaitAccept, 1);
            }
        }
    }
}
