/*
 * Handles cutting work. "Log" commands are preferred and become tree-felling jobs, and "Cutoff"
 * commands are used only when no log command is found. An NPC with no system axe equipped may
 * first be sent to equip one found on the map.
 */
namespace ObnoVo
{
    //砍树
    public class BehaviourCutoff : BehaviourBase
    {
        public BehaviourCutoff(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;

            // Records which search succeeded, because the two command kinds lead to different
            // jobs.
            bool bLog = true;
            var c = CommandMgr.Instance.FindCommand("Log", npc.Key, seachr, npc);
            if (c == null)
            {
                c = CommandMgr.Instance.FindCommand("Cutoff", npc.Key, seachr, npc);
                bLog = false;
            }

            if (c == null)
            {
                return jb;
            }
            if (bLog)
            {
                var ew = npc.Equip.FindTool("Item_SysAxe");
                if (ew == null)
                {
                    var item = npc.map.Things.FindItem(npc,9999,"Item_SysAxe");
                    // A nonzero CheckEquipCell result means the axe can be equipped. The equip job
                    // is returned now, so felling waits for a later check.
                    if (item != null && npc.CheckEquipCell(item) != 0)
                    {
                        var cExchangeCell = npc.AddCommand("EquipItem", item);
                        jb = JobMgr.Instance.CreateJob("JobEquipItem", cExchangeCell);
                        return jb;
                    }
                }
               
                // Also reached when no axe is equipped and none can be found or equipped, so
                // felling goes ahead without one.
                jb = JobMgr.Instance.CreateJob("JobCutoffTree", c);
            }
            else
            {
                jb = JobMgr.Instance.CreateJob("JobCutoff", c);
            }

            return jb;
        }
    }
}
