/*
 * Turns the first self-targeted absorption or cultivation command pending on an npc into a
 * JobAbsorbGong job. Check asks CommandMgr for commands placed on the npc itself, one name at a
 * time in a fixed order, and stops at the first hit. The order of the lookups is therefore the
 * priority among these commands: a name probed earlier always wins over one probed later. When
 * none of the names has a pending command, null is returned and this behaviour offers no job.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 修炼神火后吸收    
    /// </summary>
    public class BehaviourAbsorbGong : BehaviourBase
    {
        public BehaviourAbsorbGong(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        /// <summary>
        /// Probes up to 25 command names, each with npc as both the thing searched and the seeker.
        /// The seachr and tryfind arguments are not used, because FindCommandAtThing only looks at
        /// the npc's own commands.
        /// </summary>
        public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
        {
            JobBase ret = null;
            Command command = null;

            // command is still null here, so this first lookup always runs; each later lookup runs
            // only while every earlier one has missed.
            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_9", npc, npc); //改命

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("BuildBody", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("SeachSoul", npc, npc); //搜魂

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("MakePuppet", npc, npc); //炼成傀儡

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_16", npc, npc); //神化

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("Healing_Damage", npc, npc); //神骨

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("Healing_Physique", npc, npc); //神体

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("Healing_Intelligence", npc, npc); //神脑

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("Healing_Charisma", npc, npc); //神魂

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("Healing_Perception", npc, npc); //神识

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_8", npc, npc); //育婴内丹

            // The numbered AbsorbGong names are not probed in numeric order: 9, 16 and 8 come
            // earlier, then 1 to 7, then 10 to 15. For example, with both AbsorbGong_1 and
            // AbsorbGong_10 pending, AbsorbGong_1 is chosen.
            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_1", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_2", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_3", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_4", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_5", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_6", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_7", npc, npc); //药修

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_10", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_11", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_12", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_13", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_14", npc, npc);

            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_15", npc, npc);

            // Probed last, so MakeSoulCrystal is used only when none of the 24 names above is
            // pending.
            if (command == null)
                command = CommandMgr.Instance.FindCommandAtThing("MakeSoulCrystal", npc, npc); //孕育魂晶

            if (command == null)
                return ret;

            // Every name above leads to the same job kind; the command passed in is the only thing
            // that differs between the cases.
            ret = JobMgr.Instance.CreateJob("JobAbsorbGong", command);
            return ret;
        }
    }
}
