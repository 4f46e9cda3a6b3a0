/*
 * Non-visitor NPCs look for an Alarmbell command within range 9999 of their position and turn it
 * into a JobAlarmbell job. The result is null for visitors or when no command is found.
 */
namespace ObnoVo
{
    public class BehaviourAlarmbell : BehaviourBase
    {
        public BehaviourAlarmbell(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind,int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 50,bool tryfind = false)
        {
            if (npc.IsVistor)
                return null;
            JobBase job = null;
            var cmd = CommandMgr.Instance.FindCommand("Alarmbell", npc.Key, 9999, npc);
            if (cmd == null)
                return job;
            job = JobMgr.Instance.CreateJob("JobAlarmbell", cmd);
            return job;
        }
    }
}
