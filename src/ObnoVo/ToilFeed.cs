/*
 * Feeds whatever the NPC holds to a target NPC over a three-second timer. Entry and every step
 * abort if there is no target or the hand is empty. On success the target eats the held item and
 * its count drops by one. The target is saved by ID in nP1 and found again on load.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 把手中的食物或水喂给对方
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilFeed : ToilBase
    {
        Npc target;

        const float FeedTime = 3f;

        public ToilFeed()
        {
        }

        public ToilFeed(Npc target)
        {
            this.target = target;
        }

        public override string ToilAnimation
        {
            get { return "gain"; }
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (target != null)
                data.nP1 = target.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            target = ThingMgr.Instance.FindThingByID(data.nP1) as Npc;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (target == null || npc.ItemInHand == null)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            npc.view.Face2Pos(target.ViewPos);
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Rechecked each step because the hand can empty or the target can become invalid
            // while waiting.
            if (!target.IsValid || npc.ItemInHand == null)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            // Progress runs from 0 to 1 over FeedTime. For example, a keeptime of 1.5 shows 0.5.
            SetProgress(unit.keeptime / FeedTime);
            if (unit.keeptime < FeedTime)
                return;
            m_bDid = true;
            unit.IsFinished = true;
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (!m_bDid)
                return;
            // The hand is read again at leave time, so the item fed is the one held at the end,
            // not one cached at entry.
            ItemThing item = npc.ItemInHand;
            target.EatItem(item);
            item.SubCount(1);
        }

        public override string GetDesc()
        {
            return string.Format("喂食:{0}", target != null ? target.GetName() : string.Empty);
        }

        public override string GetToilKey()
        {
            return "feed";
        }
    }
}
