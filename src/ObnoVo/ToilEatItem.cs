/*
 * Eats or drinks over a fixed three-second timer. On entry the target falls back to the item in
 * hand. If there is still none and this is not a drink, an Item_GuanyinMud is added to the bag and
 * picked up. On success a held item is eaten and reduced by one. With no item the NPC drinks
 * directly, gaining water need and, from a dirty source, a chance of AbdominalPain damage.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 吃下手中（或指定）的物品；喝水时没有物品则直接从水源喝
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilEatItem : ToilBase
    {
        /// <summary>
        /// Saved by ID in nP1. It stays null when the NPC drinks straight from a source.
        /// </summary>
        ItemThing item;
        [JsonProperty]
        bool drink;
        //野外水源
        [JsonProperty]
        bool dirty;

        const float EatTime = 3f;

        public ToilEatItem()
        {
        }

        public ToilEatItem(ItemThing item = null, bool drink = false, bool clean = true)
        {
            this.item = item;
            this.drink = drink;
            // Stored inverted, so the default false means clean water.
            dirty = !clean;
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (item != null)
                data.nP1 = item.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            // Only a positive saved ID is looked up, so a drink without an item stays null after
            // loading.
            if (data != null && data.nP1 > 0)
                item = ThingMgr.Instance.FindThingByID(data.nP1) as ItemThing;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (item == null)
                item = npc.ItemInHand;
            if (item == null && !drink)
            {
                //当前位置吃土
                item = npc.Bag.AddItem("Item_GuanyinMud", 1);
                npc.PickItem(item, false);
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Progress runs from 0 to 1 over EatTime. For example, a keeptime of 1.5 shows 0.5.
            SetProgress(unit.keeptime / EatTime);
            if (unit.keeptime < EatTime)
                return;
            // Validity is checked only after the timer runs out. When the item is null, as in
            // direct drinking, the toil always succeeds.
            if (item != null && !item.IsValid)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            m_bDid = true;
            unit.IsFinished = true;
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (!m_bDid)
                return;
            if (item != null)
            {
                npc.EatItem(item);
                item.SubCount(1);
            }
            else
            {
                npc.Needs.AddNeedValue(g_emNeedType.Water, 100f);
                // Only from a dirty source, RandomRate(0.1f) decides whether 0.5 of AbdominalPain
                // damage is applied to TheWholeBody.
                if (dirty && World.RandomRate(0.1f))
                    npc.AddDamage("TheWholeBody", "AbdominalPain", 0.5f);
            }
        }

        public override string GetDesc()
        {
            if (item != null)
                return string.Format(drink ? "喝:{0}" : "吃:{0}", item.GetName());
            return "喝水";
        }

        public override string GetToilKey()
        {
            return drink ? "drink" : "eat";
        }
    }
}
