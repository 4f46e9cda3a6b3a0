/*
 * Turns a material item into a charm for a CommandPaintCharm. The worker locks the material, walks
 * to it, picks it up and destroys it, then spends ten seconds painting, paying 200 ling when
 * painting begins. On leave, a finished job puts the charm item (CharmItemId) into the world with
 * rewards and stats; an unfinished one deletes it. Leave always finishes the command and clears
 * anything still carried.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPaintCharm : JobBase
    {
        public JobPaintCharm() : base() { }

        protected override void OnInit(params object[] objs)
        {

        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Releases every lock the command holds on the material, so the job's own
            // ToilLockThing steps can take it.
            ItemThing thing = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).ItemId) as ItemThing;
            if (thing != null)
            {
                thing.Lock.UnLockAllByOwner(CMD);
            }
        }

        protected override System.Collections.Generic.List<ToilBase> GetToilList()
        {
            var thing = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).ItemId) as ItemThing;
            return new System.Collections.Generic.List<ToilBase>
            {
               new ToilLockThing(thing, 1),
               ToilGoto.GotoGrid(thing.Key, g_emPathEndMode.Touch),
               new ToilLockThing(thing,1,true), new ToilPickUp(thing,1).SetFlag("Pick"),
                new ToilIdle(10, false, "绘制", "shuhua1", false).SetFlag("Doing"),
            };
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

            // When pickup succeeds, the carried material is removed from the world, so it is
            // consumed as painting starts.
            if (toil.Flag == "Pick" && state == g_emJobToilState.Succeeded)
            {
                ItemThing itemThing = Worker.PutDownItem();
                ThingMgr.Instance.RemoveThing(itemThing);
            }
        }
        protected override void OnToilBegin(ToilBase toil)
        {
            if (toil.Flag == "Doing")
            {
                // The 200 ling is taken when the Doing toil starts, whatever the outcome.
                Worker.AddLing(-200);

                ItemThing thing = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).CharmItemId) as ItemThing;

                NpcMgr.Instance.TriggerNpcStory("PaintCharm", Worker, null, thing.GetName());

            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            ItemThing thing = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).CharmItemId) as ItemThing;

            if (Did)
            {
                thing.NeedClick = true;
                // Quality above 0.95 unlocks achievement 2002.
                if(thing.GetQuality() > 0.95f)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2002);
                }
                Worker.Bag.DropItem(thing);

                // Tree experience scales with the charm's Rate. For example, Rate 2 gives 100.
                Worker.PropertyMgr.Practice.AddTreeExp(thing.Rate * 50);

                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Fu, 1);
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Fu_Count, 1);
                NpcMgr.Instance.TriggerNpcStory("PaintCharmSucceed", Worker, null, thing.GetName());
            }
            else
            {
                // A failed charm still in a bag is dropped first and then removed from the world.
                if (thing.InWhoseBag > 0)
                {
                    Worker.Bag.DropItem(thing);
                }
                ThingMgr.Instance.RemoveThing(thing);

            }

            if (CMD != null)
            {
                CMD.FinishCommand();
            }

            // Clears any material left in hand when the job stops before the Pick step finished.
            var item = Worker.PutDownItem();
            if (item != null)
            {
                ThingMgr.Instance.RemoveThing(item);
            }

        }

    }
}
