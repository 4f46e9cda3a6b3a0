/*
 * Chooses what an NPC does in free time. A player-owned Wisdom NPC first tries to equip an
 * umbrella found within 50 when the weather value is not 0. A player NPC that is allowed to
 * practice and is not a visitor, a puppet or a disciple sometimes gets base practice and otherwise
 * free time. All other NPCs get free time, with puppets rarely getting an idle job instead.
 */
namespace ObnoVo
{
    public class BehaviourFree : BehaviourBase
    {
        public BehaviourFree(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) 
            : base(kind, workkind, MPriority) 
        {
        }

        public override JobBase Check(Npc npc,int seachr = 10000, bool tryfind = false)
        {
            JobBase jb = null;

            if (npc.IsPlayerThing && npc.Race.RaceType == g_emNpcRaceType.Wisdom&&
                (int)npc.world.Weather.CurWeather != 0)
            {
                //下雨天，需要穿戴雨具
                var equipNpc = npc.Equip.FindTool("Item_Umbrella");
                if (equipNpc == null)
                {
                    // If the NPC can equip the umbrella found, an equip command is added and its
                    // job is returned at once.
                    var equipItems = npc.map.Things.FindItem(npc, (int)(
                        50),
                        "Item_Umbrella");

                    
                    if (equipItems != null)
                    {
                        if (npc.CheckEquipCell(equipItems) != 0)
                        {
                            var cExchangeCell = npc.AddCommand("EquipItem", equipItems);
                            return JobMgr.Instance.CreateJob("JobEquipItem", cExchangeCell);
                        }
                    }
                }
            }

            //非场景Npc，且启用修炼
            if (npc.IsPlayerThing && SchoolMgr.Instance.Practice && !npc.IsVistor && !npc.IsPuppet
                && npc.Rank != g_emNpcRank.Disciple && npc.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Xiulian))
            {
                // HardZJ NPCs always practice and zombies always take free time. All others take
                // free time 80% of the time and practice 20% of the time.
                if (npc.HardZJ)
                {
                    jb = JobMgr.Instance.CreateJob("JobBasePractice", null, true);
                }
                else if (npc.IsZombie || World.RandomRate(0.8f))
                {
                    jb = JobMgr.Instance.CreateJob("JobFree");
                }
                else
                {
                    jb = JobMgr.Instance.CreateJob("JobBasePractice", null, true);
                }
            }
            else
            {
                // A puppet has a 0.001 chance on each check to get an idle job with the arguments
                // shown.
                if (npc.IsPuppet && World.RandomRate(0.001f))
                {
                    jb = JobMgr.Instance.CreateJob("JobIdle", null, 10.0f, "Bodybuilding", "重新激活");
                }
                else
                    jb = JobMgr.Instance.CreateJob("JobFree");
            }
            return jb;
        }
    }
}
