using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
    /// <summary>
    /// About once a second at night, an occupied tomb whose fengshui rank compares at or above Bad
    /// may turn one of its occupants into a zombie. Bad, VeryBad and Worst give per-check chances
    /// of 0.0001, 0.002 and 0.005; any other qualifying rank leaves the rate at 0.
    /// </summary>
    public class BuildingHelperTomb : BuildingHelperBase
    {
        public BuildingHelperTomb()
        {
        }

        public override void OnNpcJumpIn(Npc npc)
        {
        }

        public override void OnNpcJumpOut(Npc npc)
        {
        }

        float tt = 0;

        public override void OnStep(float dt)
        {
            base.OnStep(dt);
            tt += dt;
            // tt resets to 0 rather than subtracting 1, so any time beyond a full second is
            // dropped; dt 1.3 gives one check and carries nothing over.
            if (tt >= 1)
            {
                tt = 0;
                if (Building.FengShui >= g_emFengshuiRank.Bad && World.Instance.IsNight() && Building.Owners != null && Building.Owners.Count > 0)
                {
                    float rate = 0;
                    var fengshui = Building.FengShui;
                    if (fengshui == g_emFengshuiRank.Bad)
                    {
                        rate = 0.0001f;
                    }
                    else if (fengshui == g_emFengshuiRank.VeryBad)
                    {
                        rate = 0.002f;
                    }
                    else if (fengshui == g_emFengshuiRank.Worst)
                    {
                        rate = 0.005f;
                    }

                    if (World.RandomRate(rate))
                    {
                        // Only the first occupant that is Wisdom race and not already a zombie is
                        // taken. It leaves the building and the owner list, becomes a zombie on
                        // the tomb's tile, and the SimpleAction command is removed.
                        foreach (var item in Building.Owners)
                        {
                            if (item.Race.RaceType == g_emNpcRaceType.Wisdom && !item.IsZombie)
                            {
                                item.JumpOutFromBuilding(false);
                                Building.RemoveOwner(item);
                                item.InTomb = false;
                                item.Change2Zombie();
                                item.SetPostion(Building.Key, false, true);
                                Building.RemoveCommand("SimpleAction");
                                // The break right after RemoveOwner stops enumerating the Owners
                                // collection that was just changed.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
