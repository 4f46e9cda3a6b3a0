/*
 * Replay record that turns one work behaviour on or off for an NPC, stored as the NPC ID, the work
 * kind and the flag.
 */
using System.IO;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
    //工作状态更改
    public class ReplayCommandNpcJob : ReplayData
    {
        Npc npc;
        g_emBehaviourWorkKind work;
        bool enable;

        public ReplayCommandNpcJob()
        {
        }

        public ReplayCommandNpcJob(Npc n, g_emBehaviourWorkKind w, bool e)
            : base(g_emReplayDataType.NpcJob)
        {
            npc = n;
            work = w;
            enable = e;
        }

        public override void Do()
        {
            npc.JobEngine.ChangeBehaviourEnable(work, enable);
        }

        protected override void OnRead(BinaryReader br)
        {
            // The NPC is resolved by ID when the record is read. ReplayMgr can read a record
            // frames before it runs, so the NPC must already exist at read time.
            int id = br.ReadInt32();
            npc = ThingMgr.Instance.FindThingByID(id) as Npc;
            work = (g_emBehaviourWorkKind)br.ReadInt32();
            enable = br.ReadBoolean();
        }

        protected override void OnWrite(BinaryWriter bw)
        {
            bw.Write(npc.ID);
            bw.Write((int)work);
            bw.Write(enable);
        }
    }
}
