/*
 * Equips one item after a one-second timer and fails early if the item is missing or invalid. The
 * result of npc.EquipItem becomes the outcome, so the toil can finish without equipping anything.
 * The item is saved by ID in nP1 and found again on load.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 拿起物品并装备
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilEquipItem : ToilBase
    {
        ItemThing item;

        const float EquipTime = 1f;

        public ToilEquipItem()
        {
        }

        public ToilEquipItem(ItemThing item)
        {
            this.item = item;
        }

        public override string ToilAnimation
        {
            get { return "gain"; }
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (item != null)
                data.nP1 = item.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            item = ThingMgr.Instance.FindThingByID(data.nP1) as ItemThing;
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Checked every step, before the timer, so an item that disappears mid-wait ends the
            // toil at once.
            if (item == null || !item.IsValid)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            SetProgress(unit.keeptime / EquipTime);
            if (unit.keeptime < EquipTime)
                return;
            // A refused equip still ends the unit but reports failure through m_bDid.
            m_bDid = npc.EquipItem(item);
            unit.IsFinished = true;
        }

        public override string GetDesc()
        {
            return string.Format("装备:{0}", item != null ? item.GetName() : string.Empty);
        }

        public override string GetToilKey()
        {
            return "equip";
        }
    }
}
