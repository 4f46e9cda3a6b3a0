/*
 * Turns a Plant command on a space into either a JobPlant job or, when the space holds a plant
 * that has to go first, a JobCutoff job for that plant. An equip job for a sickle may come before
 * either.
 */
using System;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 播种
    /// </summary>
    public class BehaviourPlant : BehaviourBase
    {
        public BehaviourPlant(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase job = null;

            Command item = CommandMgr.Instance.FindCommand("Plant", npc.Key, seachr, npc);
            if (item == null)
                return job;

            // The command's owner is taken to be a SpaceThing inside an AreaPlant; both casts are
            // used without null checks.
            SpaceThing spaceThing = item.OwnerThing as SpaceThing;
            // A space whose current occupant is locked yields null, so the npc takes no job for it
            // this time.
            if (spaceThing.CurThing != null && spaceThing.CurThing.Lock.IsLocked)
                return job;

            // Same tool step as the other behaviours: a fitting sickle found within 9999 gives an
            // equip job now.
            if (npc.Equip.FindTool("Item_SysSickle") == null)
            {
                ItemThing newtool = npc.map.Things.FindItem(npc, 9999, "Item_SysSickle");
                if (newtool != null && npc.CheckEquipCell(newtool) != g_emEquipType.None)
                {
                    Command cmd = npc.AddCommand("EquipItem", new object[] { newtool });
                    job = JobMgr.Instance.CreateJob("JobEquipItem", cmd);

                    return job;
                }
            }

            // The occupant is cut when its def name differs from the area's PlantName, when it is
            // dead, or when its state is past Blossom. Otherwise planting goes ahead, which
            // includes an empty space.
            if (spaceThing.CurThing != null
                && (spaceThing.CurThing.def.Name != (spaceThing.ParentArea as AreaPlant).PlantName
                   || !(spaceThing.CurThing as PlantThing).IsAlive
                   || (spaceThing.CurThing as PlantThing).PlantState > g_emPlantState.Blossom))
            {
                job = JobMgr.Instance.CreateJob("JobCutoff", null, new List<PlantThing>() { spaceThing.CurThing as PlantThing }, true);
            }
            else
            {
                job = JobMgr.Instance.CreateJob("JobPlant", item);
            }

            return job;
        }
    }
}
