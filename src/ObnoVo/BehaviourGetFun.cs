/*
 * Turns a "GetFun" command attached to the NPC into a fun job chosen by the NPC's fun system,
 * using the command's WorkParam0 as the level. An unhealthy NPC is treated as level 3.
 */
namespace ObnoVo
{
    public class BehaviourGetFun : BehaviourBase
    {
        public BehaviourGetFun(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            var c = CommandMgr.Instance.FindCommandAtThing("GetFun", npc, npc);
            if (c == null)
            {
                return jb;
            }
            int p = (int)c.WorkParam0;
            if (npc.HealthState != g_emNpcHealthState.Healthy)
            {
                p = 3;
            }
            FunBase fun;
            // The flag passed is true for level 3 or above. When a job comes back, it is tied to
            // the command and the chosen fun's ID is stored in WorkParam1.
            jb = npc.Fun.GetFun(out fun, p >= 3);
            if (jb != null)
            {
                jb.CMD = c;
                c.WorkParam1 = fun.ID;
            }
            return jb;
        }
    }
}
