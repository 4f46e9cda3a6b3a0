/*
 * Turns a BagBegItem command into a job. The command filter restricts bag type and work kind, and
 * a second delegate scores commands whose building is waiting for materials. Build requests first
 * clear the building's footprint: cuttable plants lead to a cutting job, preceded by fetching an
 * axe when one can be equipped, and loose items lead to a carry-out job. Otherwise a positive
 * WorkParam0 chooses JobCarryWater over JobCarry.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    public class BehaviourBagBeg : BehaviourBase
    {
        /// <summary>
        /// The bag type this behaviour serves. None accepts any type, but only commands at least 60
        /// seconds old.
        /// </summary>
        ThingsBag.emBegType m_BagType;

        public BehaviourBagBeg(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind,int MPriority, ThingsBag.emBegType bagType) : base(kind, workkind, MPriority)
        {
            m_BagType = bagType;
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            // 探险队没有空手的不当搬运工
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= (int)g_emNpcSpecailFlagState.Execute)
                return null;
            JobBase job = null;
            CommandBagBegItem cmd = (CommandBagBegItem)CommandMgr.Instance.FindCommand("BagBegItem", npc.Key, seachr, npc, (c) =>
            {
                CommandBagBegItem cbbi = ((CommandBagBegItem)c);
                if (m_BagType == ThingsBag.emBegType.None && World.Instance.TolSecond - cbbi.CreateTime < 60)
                {
                    return false;
                }
                // MakeItem requests tied to a specific work kind go only to behaviours of that
                // kind or to Carry.
                if (cbbi.BegType == ThingsBag.emBegType.MakeItem &&
                    BehaviourWorkKind != g_emBehaviourWorkKind.Carry &&
                    cbbi.Workkind != g_emBehaviourWorkKind.None &&
                    cbbi.Workkind != BehaviourWorkKind)
                {
                    return false;
                }
                return m_BagType == ThingsBag.emBegType.None || cbbi.BegType == m_BagType;
            }, (c) =>
            {
                // Returns -20 for commands whose owner building is waiting for materials and 0 for
                // all others.
                BuildingThing buildingThing = c.OwnerThing as BuildingThing;
                if (buildingThing != null && buildingThing.BuildingState == g_emBuildingState.WaitingMats)
                {
                    return -20;
                }
                return 0;
            }, false, false, true, false);
            if (cmd == null)
                return job;
            if(cmd.BegType == ThingsBag.emBegType.Build)
            {
                BuildingThing buildingThing = cmd.OwnerThing as BuildingThing;
                List<int> keys = buildingThing.GetObstacleKeys();
                List<PlantThing> plants = null;
                List<ItemThing> items  = null;
                for (int i = 0; i < keys.Count; i++)
                {
                    var plant = npc.map.Things.GetThingAtGrid(keys[i], g_emThingType.Plant) as PlantThing;
                    // Plants with exactly one free lock that are not in the Free state are
                    // collected for cutting.
                    if(plant != null && plant.Lock.FreeCount == 1  && plant.PlantState != g_emPlantState.Free)
                    {
                        if (plants == null)
                            plants = new List<PlantThing>();
                        plants.Add(plant);
                        continue;
                    }else if(!buildingThing.IsVirtualBuilding)
                    {
                        ItemThing targetItem = npc.map.Things.GetItemAtGrid(keys[i]);
                        if (targetItem != null)
                        {
                            if (targetItem.FreeCount > 0)
                            {
                                if (items == null)
                                    items = new List<ItemThing>();
                                items.Add(targetItem);
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                    
                }
                // Plants are handled before items, so a footprint holding both cuts first.
                if (plants != null)
                {
                    if (npc.Equip.FindTool("Item_SysAxe") == null)
                    {
                        // 找工具
                        var targetAxe = npc.map.Things.FindItem(npc, 9999, "Item_SysAxe");
                        // An axe is fetched only when one is found and the NPC has a cell for it.
                        // Otherwise the cutting job is created without an axe.
                        if(targetAxe != null && npc.CheckEquipCell(targetAxe) != g_emEquipType.None)
                        {
                            var cmdequip = npc.AddCommand("EquipItem", targetAxe);
                            job = JobMgr.Instance.CreateJob("JobEquipItem", cmdequip);
                            return job;
                        }
                    }
                    job = JobMgr.Instance.CreateJob("JobCutoff", null, plants, true);
                    return job;
                }
                else if(items != null)
                {
                    // 建筑搬运
                    job = JobMgr.Instance.CreateJob("JobCarryOut", null,items);
                    return job;
                }
            }
            // Requests that need no footprint clearing, or whose footprint is already clear,
            // become ordinary carry jobs.
            if (cmd.WorkParam0 != null && (int)cmd.WorkParam0 > 0)
                job = JobMgr.Instance.CreateJob("JobCarryWater", cmd,cmd.getdata);
            else
                job = JobMgr.Instance.CreateJob("JobCarry", cmd,cmd.getdata);
            return job;
        }
    }
}
