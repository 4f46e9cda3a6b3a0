/*
 * Picks a job for one of an npc's fun entries. If the def names a building, it looks for that
 * building nearby and plays there; otherwise it looks at the sky, choosing the view from the
 * weather or from FunType.
 */
using System;

namespace ObnoVo
{
    /// <summary>
    /// 人物拥有的一项娱乐：需要建筑的去建筑处玩耍，否则就地观景
    /// </summary>
    public class FunBase
    {
        public int ID;
        public FunDef FunDef;

        public virtual JobBase TryGetJob(Npc npc)
        {
            // Fun types at tiredness 0.8 or above are skipped.
            if (npc.Fun.GetTired(FunDef.FunType) >= 0.8f)
                return null;
            if (!string.IsNullOrEmpty(FunDef.NeedBuilding))
            {
                BuildingThing b = npc.map.Things.FindBuilding(npc, 100, FunDef.NeedBuilding, 0, true, true);
                if (b == null)
                    return null;
                // If the cast fails the result is null, FunID is not set, and null is returned.
                JobPlayWithBuilding job = JobMgr.Instance.CreateJob("JobPlayWithBuilding", null, b) as JobPlayWithBuilding;
                if (job != null)
                    job.FunID = ID;
                return job;
            }
            g_emFunLookSkyType look;
            // Only "LookAtSky" takes its view from the weather; other names parse FunType as a
            // g_emFunLookSkyType name and use None on failure.
            if (FunDef.Name == "LookAtSky")
                look = npc.world.Weather.GetFunLookSkyType();
            else if (!Enum.TryParse(FunDef.FunType, out look))
                look = g_emFunLookSkyType.None;
            JobLookAtSky sky = JobMgr.Instance.CreateJob("JobLookAtSky", null, look) as JobLookAtSky;
            if (sky != null)
                sky.FunID = ID;
            return sky;
        }
    }
}
