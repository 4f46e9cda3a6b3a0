/*
 * Chooses a hauling job from the first command found, trying "ZhenCarry", then "PutCarry", then
 * ordinary "Carry". Only the ordinary carry search is filtered and scored, using the two static
 * helpers. The chosen item must still have free units. The command's MaybeCarryOut flag then picks
 * a normal carry job or a carry-out job.
 */
namespace ObnoVo
{
    public class BehaviourCarry : BehaviourBase
    {
        public BehaviourCarry(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
                    : base(kind, workkind, MPriority)
        {
        }

        /// <summary>
        /// Scores ordinary carry commands. Items in a room, older commands and items with Rate 4 or
        /// more all get lower values. Example: an item in a room, 10 seconds old, with Rate 5
        /// scores -200000 - 20 - 500000 = -720000.
        /// </summary>
        static int SqrCheck(Command c)
        {
            if (c.OwnerThing == null)
            {
                return 0;
            }

            int rr = 0;
            if (c.OwnerThing.AtRoom != null)
            {
                rr -= 200000;
            }
            rr -= UnityEngine.Mathf.CeilToInt((World.Instance.TolSecond - c.CreateTime) * 2);
            int ra = c.OwnerThing.Rate;
            if (ra >= 4)
                rr -= 100000 * ra;
            return rr;
        }

        /// <summary>
        /// Filter that drops carry commands that have no owner or whose item has no free units
        /// left.
        /// </summary>
        static bool Check(Command c)
        {
            if (c.OwnerThing == null)
                return false;
            if (((ItemThing)c.OwnerThing).FreeCount <= 0)
                return false;
            return true;
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            // Two or more LostHand flags block all hauling.
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return null;
            }

            JobBase jb = null;
            var c = (CommandCarry)CommandMgr.Instance.FindCommand("ZhenCarry", npc.Key, seachr, npc);
                if (c == null)
                    c = (CommandCarry)CommandMgr.Instance.FindCommand("PutCarry", npc.Key, seachr, npc);
                if (c == null)
                    c = (CommandCarry)CommandMgr.Instance.FindCommand("Carry", npc.Key, seachr,

                        npc, Check, SqrCheck);
                if (c == null)
                {
                    return jb;
                }

                ItemThing item = (ItemThing)c.OwnerThing;
                // Checked again on the command that was chosen, because the first two searches do
                // not use the free-unit filter.
                if (item == null || item.FreeCount == 0)
                {
                    return jb;
                }

                if (!c.MaybeCarryOut)
                { 
                    jb = JobMgr.Instance.CreateJob("JobCarry", c);
                }
                else
                {
                    jb = JobMgr.Instance.CreateJob("JobCarryOut", c);
                }

            return jb;
        }
    }
}
