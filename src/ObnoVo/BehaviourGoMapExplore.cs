/*
 * Turns a "GoMapExplore" command that the npc placed on itself into a JobLeave2Explore job
 * carrying that command; with no such command, Check returns no job.
 */
namespace ObnoVo
{
    //历练：自身的"GoMapExplore"命令，离开地图前往大地图某处
    public class BehaviourGoMapExplore : BehaviourBase
    {
        public BehaviourGoMapExplore(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("GoMapExplore", npc, npc);
            if (cmd == null)
                return null;
            return JobMgr.Instance.CreateJob("JobLeave2Explore", cmd);
        }
    }
}
