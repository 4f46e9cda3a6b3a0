/*
 * Builds the action list for an NPC absorbing gong from a target NPC named by a CommandAbsorbGong.
 * The target is read from the command on init and again after load. The worker walks up to the
 * target, the target is held in a facing idle, and ToilAbsorbGong does the absorbing. The idle's
 * animation depends on the command's Param and on the target's sex flags, and leaving the job
 * finishes the command.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobAbsorbGong : JobBase
    {
        /// <summary>
        /// Not serialized; OnInit and OnAfterLoad both re-read it from the command.
        /// </summary>
        private Npc target;
        public JobAbsorbGong()            {

        }

        protected override void OnInit(params object[] objs) 
        {
            CommandAbsorbGong cmd = (CommandAbsorbGong)CMD;
            target = cmd.target;
        }
        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            CommandAbsorbGong cmd = (CommandAbsorbGong)CMD;
            target = cmd.target;
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Releases every lock that this command holds on the target before the toils run.
            if (target != null)
                target.Lock.UnLockAllByOwner(CMD);
        }
        protected override bool OnCheckFaildCondition()
        {
            // Returns false only when a target is set but no longer valid; a null target passes.
            if (target != null && !target.IsValid)
                return false;

            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> lis = new List<ToilBase>();
            // When the worker is its own target, the walk and facing idle are skipped and only the
            // absorb toil is queued.
            if (target != null && target != Worker)
            {
                lis.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch,0,true).SetMinDis(1f));
                string desc = "dazuo";
                if(CMD.def.Param==(int)g_emPassOnKind.Sex)
                {
                    bool f = false;
                    // A female target with the female flag gets "Bodybuilding", otherwise
                    // "ksShowme@F". For a male target the two are swapped on the male flag.
                    if(target.Sex == g_emNpcSex.Female)
                    {
                        f = target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_F);
                        desc = f ? "Bodybuilding" : "ksShowme@F";
                    }
                    else
                    {
                        f = target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M);
                        desc = f ? "ksShowme@F" : "Bodybuilding";
                    }
                }
                // Checked after the sex branch, so the Bone kind always ends with its own
                // animation.
                if (CMD.def.Param == (int)g_emPassOnKind.Bone)
                    desc = "kszdbeiji";

                // The long duration keeps the target facing the worker until the following absorb
                // toil ends it.
                lis.Add(new ToilFaceIdle(target.ID, Worker.ID, 99999, "被施法", false, desc));
            }
            lis.Add(new ToilAbsorbGong(target));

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
            // Shows the display name of the magic whose id the command carries in WorkParam3.
            return md.DisplayName;
        }
    }
}
