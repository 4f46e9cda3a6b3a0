/*
 * Finds a MakeItem command of one produce kind within seachr of the npc and hands it to a
 * JobMakeItem job. Building-owned commands get an ordering key scaled from the building's
 * ProducePriority. When no command matches, null is returned.
 */
using System;

namespace ObnoVo
{
    public class BehaviourMakeItem : BehaviourBase
    {
        /// <summary>
        /// Produce kind fixed at construction. Only MakeItem commands whose ProduceKind equals it
        /// pass the filter.
        /// </summary>
        private g_emProduceKind Kind;
        public BehaviourMakeItem(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority,
            g_emProduceKind makekind) : base(kind, workkind, MPriority)
        {
            this.Kind = makekind;
        }
        public override JobBase Check(Npc npc, Int32 seachr = 10000, bool tryfind = false)
        {
            JobBase job = null;

            Command item = CommandMgr.Instance.FindCommand("MakeItem", npc.Key, seachr, npc,
                (c) =>
                {
                    // Relies on every MakeItem command being a CommandMakeItem, because the cast
                    // result is dereferenced without a null check.
                    CommandMakeItem cmditem = c as CommandMakeItem;
                    return cmditem.ProduceKind == this.Kind;
                },
                (Command c) =>
                {
                    if (c.OwnerThing != null && c.OwnerThing.ThingType == g_emThingType.Building)
                    {
                        BuildingThing building = c.OwnerThing as BuildingThing;
                        // Ordering key passed to FindCommand: ProducePriority times -10000. A
                        // building with priority 3 gives -30000 and one with priority 1 gives
                        // -10000, while commands whose owner is not a building give 0.
                        return building.def.Building.ProducePriority * (-10000);
                    }
                    return 0;
                });

            if (item == null)
                return job;

            job = JobMgr.Instance.CreateJob("JobMakeItem", item);

            return job;
        }
    }
}
