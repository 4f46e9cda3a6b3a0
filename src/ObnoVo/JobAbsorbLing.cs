/*
 * Builds the action list for an NPC absorbing ling, taking the target thing, a grid key and an age
 * from a CommandAbsorbLing. The Free and Stone kinds either seat the worker in the target building
 * or send it to the grid key before ToilAbsorbLing runs. Other kinds walk to the target, which may
 * be locked and later unlocked, and absorb from it directly. Leaving the job finishes the command.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobAbsorbLing : JobBase
    {
        private Thing target;
        /// <summary>
        /// Grid key used for the Free and Stone kinds when the worker does not need to enter the
        /// target building.
        /// </summary>
        private int key;
        private int age;
        public JobAbsorbLing() 
        {

        }

        protected override void OnInit(params object[] objs) 
        {
            CommandAbsorbLing cmd = (CommandAbsorbLing)CMD;
            key = cmd.targetkey;
            target = cmd.target;
            age = cmd.age;
        }
        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            CommandAbsorbLing cmd = (CommandAbsorbLing)CMD;
            key = cmd.targetkey;
            target = cmd.target;
            age = cmd.age;


        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Releases locks this command already holds on the target, so the lock toils below
            // start from a clean state.
            if (target != null)
                target.Lock.UnLockAllByOwner(CMD);
        }
        protected override bool OnCheckFaildCondition()
        {
            if (target != null && !target.IsValid)
                return false;

            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> lis = new List<ToilBase>();
            // In the Free and Stone kinds the target, when set, is cast to BuildingThing, so it
            // must be a building.
            if(CMD.def.Param == (int)g_emAbsorbBigKind.Free|| CMD.def.Param == (int)g_emAbsorbBigKind.Stone)
            {
                int index = 0;
                // If the worker is already inside the target, it just moves to the grid key
                // instead of claiming another work space.
                if (target != null && Worker.InBuilding != target)
                {
                    BuildingThing b = (BuildingThing)target;
                    // The chosen work space index is shared by the lock, the walk and the jump, so
                    // all three use the same seat.
                    index = b.CheckWorkSpace();
                    lis.Add(new ToilLockWorkSpace(b, index));
                    lis.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch, index));
                    lis.Add(new ToilJump2Building(b, index));
                }
                else
                {
                    lis.Add(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos));
                }
                lis.Add(new ToilAbsorbLing());

            }
            else
            {
                // The Steal kind never locks the target, and a worker absorbing from itself does
                // not lock itself.
                if(CMD.def.Param != (int)g_emAbsorbBigKind.Steal && target!=Worker)
                    lis.Add(new ToilLockThing(target));
                lis.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch, 0, true).SetMinDis(1f));
                if (CMD.def.Param==(int)g_emAbsorbBigKind.Steal)
                    lis.Add(new ToilFaceIdle(target.ID, Worker.ID, 99999, "被吸灵", false, "dazuo"));


                lis.Add(new ToilAbsorbLing(target));


                //目标不是自己解锁目标
                if (CMD.def.Param != (int)g_emAbsorbBigKind.Steal && CMD.def.Param != (int)g_emAbsorbBigKind.Wary && target != Worker)
                    lis.Add(new ToilLockThing(target,1,true));
            }



            return lis;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            CMD.FinishCommand();
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        public override string GetDesc()
        {
            MagicDef md = PracticeMgr.Instance.GetMagicDef((string)CMD.WorkParam3);
            return md.DisplayName;
        }
    }
}
