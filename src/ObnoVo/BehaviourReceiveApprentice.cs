/*
 * Turns a "ReceiveApprentice" command placed on the npc itself into a JobReceiveApprentice job
 * carrying that command; with no such command, Check returns null.
 */
namespace ObnoVo
{
    //收徒：师父身上的"ReceiveApprentice"命令
    public class BehaviourReceiveApprentice : BehaviourBase
    {
        public BehaviourReceiveApprentice(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("ReceiveApprentice", npc, npc);
            if (cmd == null)
                return null;
            return JobMgr.Instance.CreateJob("JobReceiveApprentice", cmd);
        }
    }
}
