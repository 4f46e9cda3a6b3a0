/*
 * Turns a "TeachHim" command that the npc placed on itself into a JobTeachHim job carrying the
 * command; otherwise Check returns null.
 */
namespace ObnoVo
{
    //传授：师父身上的"TeachHim"命令
    public class BehaviourTeachHim : BehaviourBase
    {
        public BehaviourTeachHim(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("TeachHim", npc, npc);
            if (cmd == null)
                return null;
            return JobMgr.Instance.CreateJob("JobTeachHim", cmd);
        }
    }
}
