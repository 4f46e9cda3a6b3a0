/*
 * Gives an NPC with an "IamDemon" command on itself a random demon job, taken from the list for
 * the command's level in WorkParam0. Level 0 gives no job; levels 1, 2 and 3 offer two, three and
 * four choices. Player-owned NPCs also raise a message.
 */
using System;

using System.Collections.Generic;

namespace ObnoVo
{
    public class BehaviourIamDemon : BehaviourBase
    {
        /// <summary>
        /// Job names for each demon level; each higher level adds more possible jobs.
        /// </summary>
        static Dictionary<int,List<string>> DemonJobs=new Dictionary<int, List<string>>(){
            {1,new List<string>(){"JobDemonClaustrophobia","JobDemonBlank"}},
            {2,new List<string>(){"JobDemonLoseSoul", "JobDemonClaustrophobia","JobDemonBlank"}},
            {3,new List<string>(){"JobDemonLoseSoul", "JobDemonClaustrophobia","JobDemonWail","JobDemonBlank"}},
        };
        public BehaviourIamDemon(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
            : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;
            var c = CommandMgr.Instance.FindCommandAtThing("IamDemon", npc, npc);
            if (c == null)
            {
                return jb;
            }
            int level = (int)c.WorkParam0;
            if (level == 0)
            {
                return null;
            }
            var va = DemonJobs[level];
            if (va.Count == 0)
            {
                return null;
            }
            // One name is picked at random from the level's list; level 2, for example, chooses
            // among three names.
            jb = JobMgr.Instance.CreateJob(va[World.RandomRange(0, va.Count)], c);

            if (npc.IsPlayerThing)
            {
                //心魔来袭
                MsgMgr.Instance.AddMsg(1, npc, null, 0);
            }

            return jb;
        }
    }
}
