/*
 * Command that works on an ItemThing. OnInit takes the item and a charm item ID, locks the item
 * and saves both IDs; OnAfterLoad restores the item from ItemId. OnFinished unlocks the item and,
 * when the work was not done, removes the charm thing. The command becomes removable once the item
 * reference is null. CouldBeFind requires a living owner npc and a touching path to the item.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 书写真言命令
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandPaintCharm : Command
    {
        [JsonProperty]
        public int ItemId;

        [JsonProperty]
        public int CharmItemId;

        private ItemThing item;

        public CommandPaintCharm()
        {
        }

        public override int GridKey 
        { 
            get 
            {
                if (this.item != null)
                {
                    return this.item.Key;
                }
                return base.GridKey;
            } 
        }


        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
            // objs[0] must be an ItemThing, because its ID is read and it is locked at once.
            // objs[1] is the charm's thing ID.
            this.item = objs[0] as ItemThing;
            this.CharmItemId = (int)objs[1];
            this.ItemId = this.item.ID;
            this.item.Lock.Lock(this);
        }

        public override void OnAfterLoad()
        {
            this.item = ThingMgr.Instance.FindThingByID(this.ItemId) as ItemThing;
        }


        protected override void OnFinished(bool did)
        {
            //解锁对象 
            if (this.item != null)
            {
                this.item.Lock.UnLockAllByOwner(this);
            }

            if (did==false)
            {
                //废弃
                var vCharm = ThingMgr.Instance.FindThingByID(this.CharmItemId) as ItemThing;
                // The charm is discarded only on an undone finish; a completed run keeps it.
                ThingMgr.Instance.RemoveThing(vCharm);
            }
        }

        protected override bool CheckRemoveAble()
        {
            if (this.item == null)
            {
                return true;
            }
            return false;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            //确认目标状态
            var vnpc = this.OwnerThing as Npc;
            if (vnpc.IsCorpse || vnpc.IsDeath)
            {
                return false;
            }

            if (base.CouldBeFind(npc) == false)
            {
                return false;
            }

            //确认道印物品状态
            if (this.item == null)
            {
                return false;
            }
            int vKey = npc.map.CheckPath(npc, this.item.Key, g_emPathEndMode.Touch);
            if (vKey <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
