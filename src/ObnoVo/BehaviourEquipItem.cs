/*
 * Gives a healthy NPC an equip job from an "EquipItem" command attached to itself; otherwise
 * returns null.
 */
namespace ObnoVo
{
    public class BehaviourEquipItem : BehaviourBase
    {
        public BehaviourEquipItem(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }
        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            if (npc.HealthState != g_emNpcHealthState.Healthy)
            {
                return null;
            }
            JobBase jb = null;
            // Only the NPC's own command counts, such as one added by another behaviour before an
            // equip.
            Command c = CommandMgr.Instance.FindCommandAtThing("EquipItem", npc, npc);
            if (c == null)
                return jb;

            jb = JobMgr.Instance.CreateJob("JobEquipItem", c);

            return jb;
        }
    }
}
