/*
 * Carries a dead NPC to a tomb building and buries it. GetToilList reserves a tomb slot, walks to
 * the corpse and picks it up, then carries it to the slot. _OnToilDo runs there: it writes the
 * tomb's name and epitaph and moves the body. The NPC is then put down, and a ten-second "Bury"
 * idle follows. When that idle finishes, OnToilFinish places the body in the building. OnLeaveJob
 * clears messages, can queue a worship action, and finishes the command. The chosen slot key is
 * carried between these steps in the saved tombkey field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
    public class JobBuryHim : JobBase
    {
        /// <summary>
        /// Saved with the job so that OnToilFinish can still find the reserved slot after a load.
        /// </summary>
        [JsonProperty]
        int tombkey;

        public JobBuryHim()
			: base()
        {

        }

        override protected void OnInit(params object[] objs)
        {
        }

        override protected bool OnCheckFaildCondition()
        {
            return true;
        }

        override protected List<ToilBase> GetToilList()
        {
            var list = new List<ToilBase>();

            var building = CMD.WorkParam as BuildingThing;
            // The slot key from CheckWorkSpace is reused by the lock, the walk, _OnToilDo and the
            // final placement, so all of them target the same slot.
            tombkey = building.CheckWorkSpace();
            list.Add(new ToilLockWorkSpace(building, tombkey));

            list.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, true));
            list.Add(new ToilPickUpNpc(CMD.OwnerThing as Npc));
            list.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, tombkey));
            // _OnToilDo is static and cannot see the tombkey field. The slot key and the building
            // ID are therefore passed in P1 and P2, and the building is looked up again by ID.
            list.Add(new ToilDo("_OnToilDo") { P1 = ExParam.Create(tombkey), P2 = ExParam.Create(building.ID) });
            list.Add(new ToilPickUpNpc(null, true));
            list.Add(new ToilIdle(10f, false, "埋葬","wakeng").SetFlag("Bury"));

            return list;
        }

        override protected void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // The "Bury" flag marks the final idle toil, so the placement runs only once, after
            // the full ten seconds.
            if (toil.Flag == "Bury")
            {
                var him = CMD.OwnerThing as Npc;
                BuildingThing building = CMD.WorkParam as BuildingThing;
                building.LockWorkSpace(Worker, tombkey, true);

                him.JumpInBuilding(building, tombkey, true);
                building.AddOwner(him);
                him.PickUp();
                him.InTomb = true;
                building.View.SendViewMessage("SetTitle", building.GetName());
            }
        }

        /// <summary>
        /// For any NPC that is not a Puppet, adds 0.2 fertility to each grid that DoAroundKey
        /// visits with radius 2 around the body. The body is then moved onto the slot. The building
        /// is named "{name}之墓" and given an epitaph: the name, the age with N0 formatting (for
        /// example 63.7 becomes "64"), and the death cause. The cause is replaced by "未知" when it
        /// is empty.
        /// </summary>
        public static void _OnToilDo(ToilDo data, bool did)
        {
            Npc him = data.Job.CMD.OwnerThing as Npc;
            int tombkey = data.P1.Get<int>();
            BuildingThing building = ThingMgr.Instance.FindThingByID(data.P2.Get<int>()) as BuildingThing;
            if (him.Race.RaceType != g_emNpcRaceType.Puppet)
            {
                GridMgr.Inst.DoAroundKey(him.Key, 2, (int i, int k) =>
                {
                    him.map.AddFertilityAddtion(k, 0.2f);
                    return true;
                });
            }

            him.SetPostion(tombkey, false, true);
            building.SetName(string.Format("{0}之墓", him.GetName()));
            string desc = string.Format("{0}\n享年{1:N0}岁\n死因:{2}", him.GetName(), him.Age, string.IsNullOrEmpty(him.DieCause) ? "未知" : him.DieCause);
            building.SetDesc(desc);

            // A non-player Wisdom NPC adds 20 to SchoolMgr.GoodScore.
            if (!him.IsPlayerThing)
            {
                if (him.Race.RaceType == g_emNpcRaceType.Wisdom)
                    SchoolMgr.Instance.GoodScore += 20f;
            }
            // Releases every lock this command holds on the building, including the slot reserved
            // by ToilLockWorkSpace.
            building.Lock.UnLockAllByOwner(data.Job.CMD);
        }

        override protected void OnLeaveJob(KStateQUnit unit)
        {
            // This block runs only for a completed job with a command, so an interrupted burial
            // keeps its messages and command.
            if (Did && CMD != null)
            {
                var him = CMD.OwnerThing as Npc;
                MsgMgr.Instance.RemoveMsgByThing(him);

                if (him.IsPlayerThing)
                {
                    // A worship action is queued for a player Wisdom NPC that is neither a puppet
                    // nor a zombie. It is also queued when the NPC's PuppetFrom flag equals 1. The
                    // action carries the dead NPC's ID in P1.
                    if (him.Race.RaceType == g_emNpcRaceType.Wisdom && ((!him.IsPuppet && !him.IsZombie) || him.CheckSpecialFlag(g_emNpcSpecailFlag.PuppetFrom) == 1))
                    {
                        var building = CMD.WorkParam as BuildingThing;
                        building.AddSimpleActionCommand(15f, null, "祭拜", "Bury", 600).P1 = ExParam.Create(him.ID);
                    }
                }

                CMD.FinishCommand(false);
            }
        }
    }
}
