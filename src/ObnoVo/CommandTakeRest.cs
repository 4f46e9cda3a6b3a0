/*
 * Rest command whose CouldBeFind chooses rules by the owner's race type. It reads the finder's
 * rest need level and, for Wisdom owners, the school's time planning.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandTakeRest : Command
    {
        public CommandTakeRest()
        {
        }
        protected override bool CouldBeFind(Npc npc)
        {
            var vOwner = this.OwnerThing as Npc;
            var vLevel = npc.Needs.GetNeedLevel(g_emNeedType.Rest);

            // Wisdom owners are refused while fighting. Below need level 2, only Worker owners
            // qualify, and only at Sleep time with the finder's rest value at most 75. Levels 2
            // and 3 need Sleep or Leisure time. Level 4 and up go straight to the base checks.
            if (vOwner.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                if (vOwner.FightBody.IsFighting)
                {
                    return false;
                }
                if (vLevel < 2)
                {
                    if (vOwner.Rank != g_emNpcRank.Worker)
                    {
                        return false;
                    }
                    else
                    {
                        if (SchoolMgr.Instance.GetTimePlanning() != g_emTimePlanning.Sleep)
                        {
                            return false;
                        }
                        if (npc.Needs.GetNeedValue(g_emNeedType.Rest) > 75)
                        {
                            return false;
                        }
                    }
                }
                else if (vLevel < 4)
                {
                    var vPlanning = SchoolMgr.Instance.GetTimePlanning();
                    if (vPlanning != g_emTimePlanning.Sleep && vPlanning != g_emTimePlanning.Leisure)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Other races skip the base checks. They qualify at need level 2 or more, or when
                // the owner's rest value is under 70 at hour 20 or later or hour 4 or earlier; for
                // example, hour 22 with value 60 passes.
                return vLevel >= 2 || (vOwner.Needs.GetNeedValue(g_emNeedType.Rest)<70 && (vOwner.world.DayHour >= 20 || vOwner.world.DayHour <= 4));
            }
            bool vret = base.CouldBeFind(npc);
            if (vret == false)
            {
                return false;
            }
            return true;
        }

    }
}
