using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// Command on an ItemThing with a label kind. OnInit takes the kind and the item, locks the
    /// item and saves its ID. OnAfterLoad restores the item and OnFinished unlocks it. CouldBeFind
    /// needs a living owner npc, a touching path to the item and a Refining building, and it stores
    /// that building's ID in WorkParam.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandRefiningFabao : Command
    {
        [JsonProperty]
        public int ItemId;

        [JsonProperty]
        public g_emItemLable kind;

        private ItemThing item;

        public CommandRefiningFabao()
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
            // Argument order: objs[0] is the label kind and objs[1] the ItemThing. The item must
            // be set, because its ID is read and it is locked at once.
            this.kind= (g_emItemLable)objs[0];
            this.item = objs[1] as ItemThing;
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
        }

        protected override bool CheckRemoveAble()
        {
            // Removable once the item reference is null, for example when OnAfterLoad finds no
            // thing with ItemId.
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

            //确认工作台
            var vtarget = npc.map.Things.FindBuilding(npc, 9999, "Refining", 0, true, false, 0, 9999, null, null, true);
            if (vtarget == null)
            {
                return false;
            }
            this.WorkParam = vtarget.ID;
            return true;
        }
    }
}
