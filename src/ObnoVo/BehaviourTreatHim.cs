/*
 * Turns a TreatHim command into a JobTreatHim job. It first detours to an equip job when the npc
 * lacks an acupuncture tool and a fitting one is found on the map. A disciple healer only takes
 * commands whose owner is a disciple or that are at least 60 seconds old.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 治疗等
    /// </summary>
    public class BehaviourTreatHim : BehaviourBase
    {
        public BehaviourTreatHim(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase job = null;

            Func<Command, bool> func = (Command c) =>
            {
                // The owner is cast to Npc and dereferenced, so TreatHim commands are expected to
                // belong to npcs.
                if ((c.OwnerThing as Npc).Rank == g_emNpcRank.Disciple) // 弟子急呀
                    return true;

                // For example, a command created at TolSecond 200 becomes eligible for a disciple
                // healer at 260.
                return World.Instance.TolSecond - c.CreateTime >= 60;
            };

            Command item = CommandMgr.Instance.FindCommand("TreatHim", npc.Key, seachr, npc,
                npc.Rank == g_emNpcRank.Disciple ? func : null, null, true);

            if (item == null)
                return job;

            // Same tool step as mining and planting: a tool found within 9999 that fits an equip
            // cell gives an equip job now instead of treatment.
            if (npc.Equip.FindTool("Item_SysAcupuncture") == null)
            {
                ItemThing newtool = npc.map.Things.FindItem(npc, 9999, "Item_SysAcupuncture");
                if (newtool != null && npc.CheckEquipCell(newtool) != g_emEquipType.None)
                {
                    Command cmd = npc.AddCommand("EquipItem", new object[] { newtool });
                    job = JobMgr.Instance.CreateJob("JobEquipItem", cmd);

                    return job;
                }
            }
            job = JobMgr.Instance.CreateJob("JobTreatHim", item);

            return job;
        }
    }
}
