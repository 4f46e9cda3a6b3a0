/*
 * Command aimed at an Npc target that other npcs can watch. OnInit takes the target, saves its ID
 * and, unless the target is the owner, locks it and sets FLAG_MAGIC; OnFinished undoes both under
 * the same condition. OnAfterLoad rebuilds the target from the saved ID. CouldBeFind adds three
 * checks: the target exists, it lacks BrokenNeck, and the finder can reach it.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 嗜血玄功
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandAbsorbGong : CommandCanSeeBase
    {
        [JsonProperty]
        public int thingId;

        public Npc target;

        public CommandAbsorbGong()
        {
        }

        public override int GridKey 
        { 
            get 
            {
                if (target != null)
                {
                    return target.Key;
                }
                return base.GridKey;
            } 
        }

        public override void OnAfterLoad()
        {
            if (this.thingId > 0)
            {
                this.target = ThingMgr.Instance.FindThingByID(this.thingId) as Npc;
            }
        }

        protected override void OnInit(params object[] objs)
        {
            // objs[0] must be an Npc, because its ID is read at once for saving.
            this.target = (Npc)objs[0];

            this.thingId = this.target.ID;
            //锁定吸取的对象，防止与其他单位交互
            if (this.target != null && this.target != this.OwnerThing)
            {
                // The lock and the flag are set only when the owner condition holds, and
                // OnFinished tests the same condition, so exactly what was set here is released
                // there.
                this.target.Lock.Lock(this);
                this.target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC);
            }
        }

        protected override void OnSee(Npc npc)
        {
            PracticeMgr.Instance.AddMagicLookMood((string)this.WorkParam3, this.target, npc, this.Caster);
        }

        //销毁命令，解除锁定
        protected override void OnFinished(bool did)
        {
            if (this.target != null && this.target != this.OwnerThing)
            {
                this.target.Lock.UnLockAllByOwner(this);
                this.target.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC);
            }
        }

        protected override bool CouldBeFind(Npc npc)
        {
            if (base.CouldBeFind(npc) == false)
            {
                return false;
            }
            if (this.target == null || this.target.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))
            {
                return false;
            }
            // CheckPath with Touch returns a grid key; a result of zero or less means no reachable
            // touching spot, so the finder is refused.
            int vKey = npc.map.CheckPath(npc, this.target.Key, g_emPathEndMode.Touch);
            if (vKey <= 0)
            {
                return false;
            }
            return true;
        }
    }

}
