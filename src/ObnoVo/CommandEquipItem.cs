/*
 * Job to equip one given item. The item is locked at init and unlocked on finish, and its id is
 * saved and resolved after load. GridKey follows the item, and the job is removable once the item
 * is missing or not AtG, or the owner is dead. Unlike the eat-item job, any other npc may serve
 * the owner, with no FLAG_TREATSLEEP test.
 */
namespace ObnoVo
{
    /// <summary>
    /// 装备物品
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandEquipItem : Command
    {

        [Newtonsoft.Json.JsonProperty]
        public int ItemId;

        private ItemThing item;
        public override int GridKey
        {
            get
            {
                if (item != null)
                {
                    return item.Key;
                }
                return base.GridKey;
            }
        }

        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
            // objs[0] must be an ItemThing, since its id and lock are used at once.
            item = objs[0] as ItemThing;
            ItemId = item.ID;
            item.Lock.Lock(this);
        }

        protected override bool CheckRemoveAble()
        {
            if (item == null || !item.AtG || ((OwnerThing as Npc).IsDeath)) return true;
            return false;
        }


        public override void OnAfterLoad()
        {
            item = ThingMgr.Instance.FindThingByID(ItemId) as ItemThing;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            Npc npc1 = OwnerThing as Npc;

            if (npc1.IsCorpse || npc1.IsDeath) return false;

            bool b = base.CouldBeFind(npc);
            if (!b) return false;

            if (npc == OwnerThing && !npc1.CanDoAction) return false;

            if (item == null || !item.IsValid)
            {
                return false;
            }

            // The npc needs a touch path to the item; only a positive result counts.
            return npc.map.CheckPath(npc, item.Key, g_emPathEndMode.Touch, false) > 0;
        }

        protected override void OnFinished(bool did)
        {
            if (item != null)
            {
                item.Lock.UnLockAllByOwner(this);
            }
        }
    }
}
