/*
 * Picks a practice job for an NPC, or returns null when the NPC is unhealthy or practice does not
 * apply. A non-disciple needs school practice switched on and the time plan set to practice, and
 * then gets a base practice job. A disciple gets practice, skill practice or a fun job, chosen by
 * a weighted random draw. The weights come from GameDefine.MindState2Job for the chosen practice
 * mode and the NPC's mind-state need level.
 */
namespace ObnoVo
{
    public class BehaviourBasePractice : BehaviourBase
    {
        public BehaviourBasePractice(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority)
      : base(kind, workkind, MPriority)
        {
        }
        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            // A non-disciple stops here when school-wide practice is off; a disciple goes on
            // either way.
            if (npc.Rank != g_emNpcRank.Disciple && !SchoolMgr.Instance.Practice)
            {
                return null;
            }

            if (npc.HealthState != g_emNpcHealthState.Healthy)
            {
                return null;
            }

            if (npc.Rank != g_emNpcRank.Disciple &&
                SchoolMgr.Instance.GetTimePlanning() != g_emTimePlanning.Practice)
            {
                return null;
            }

            JobBase jb = null;
            if (npc.Rank != g_emNpcRank.Disciple)
            {
                jb = JobMgr.Instance.CreateJob("JobBasePractice");
            }

            if (npc.Rank == g_emNpcRank.Disciple)
            {
                // The disciple's stored mode is only the starting point: the next two checks can
                // override it, and the second one wins.
                var mode = npc.PropertyMgr.Practice.PracticeMode;
                if (!npc.CanDoMagic() || npc.Needs.GetNeedLevel(g_emNeedType.Practice) >= 3)
                {
                    mode = g_emPracticeBehaviourKind.Quiet;
                }

                if (npc.PropertyMgr.Practice.GodCount > 0 ||
                    npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISTEACHER))
                {
                    mode = g_emPracticeBehaviourKind.Practice;
                    // Unlike the quiet override above, this override is written back to the NPC's
                    // practice settings.
                    npc.PropertyMgr.Practice.ChangeMode(g_emPracticeBehaviourKind.Practice);
                }

                // Holds three weights, one for each outcome row from 0 to 2, all read from the
                // column for the current mind-state need level.
                float[] v = new float[] {
                    GameDefine.MindState2Job[(int)mode][0,npc.Needs.GetNeedLevel(g_emNeedType.MindState)],
                    GameDefine.MindState2Job[(int)mode][1,npc.Needs.GetNeedLevel(g_emNeedType.MindState)],
                    GameDefine.MindState2Job[(int)mode][2,npc.Needs.GetNeedLevel(g_emNeedType.MindState)],
                    };

                var v3 = World.RandomRange(0, 1.0f);
                float rtotal = 0;
                // Roulette pick over the running total. With weights 0.5, 0.3 and 0.2 and a draw
                // of 0.6, the total is 0.5 after the first entry, which is too small, and 0.8
                // after the second, which reaches 0.6, so index 1 gives a skill practice job.
                for (int i = 0; i < v.Length; i++)
                {
                    rtotal += v[i];
                    if (rtotal >= v3)
                    {
                        switch (i)
                        {
                            case 0:
                                jb = JobMgr.Instance.CreateJob("JobPractice");
                                break;
                            case 1:
                                jb = JobMgr.Instance.CreateJob("JobPracticeSkill");
                                break;
                            case 2:
                                FunBase fun;
                                // The fun system returns both the job and the fun it came from;
                                // for the two job types below, the fun's ID must be copied onto
                                // the job.
                                jb = npc.Fun.GetFun(out fun);
                                if (jb is JobLookAtSky)
                                {
                                    ((JobLookAtSky)jb).FunID = fun.ID;
                                }
                                else if (jb is JobPlayWithBuilding)
                                {
                                    ((JobPlayWithBuilding)jb).FunID = fun.ID;
                                }
                                break;
                        }

                        break;
                    }
                }

                // Fires if the draw went past the summed weights or the fun system returned no
                // job.
                GException.G_Assert(jb != null, null);
            }
            return jb;
        }
    }
}
