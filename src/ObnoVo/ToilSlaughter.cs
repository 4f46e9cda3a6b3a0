/*
 * A toil step where the NPC butchers a target NPC. The time it takes depends on work efficiency
 * and butcher speed. The target's slaughter runs only when the step completes. The target is saved
 * as an ID and resolved after loading.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilSlaughter : ToilBase
    {
        Npc target;
        public ToilSlaughter()
        {
        }
        public ToilSlaughter(Npc npc)
        {
            target = npc;
        }

         public override string ToilAnimation
        {
            get
            {
                return "slaughter";
            }
        }
        protected override void OnGetSaveData(SL_Toil data)
        {
            data.nP1 = target.ID;
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
           target = ThingMgr.Instance.FindThingByID(data.nP1) as Npc;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // The duration is 24 / (efficiency × ButcherSpeed), e.g. 1 × 1.5 gives 16.
            float time = 24 / (npc.GetWorkEfficiency(Job) * npc.GetProperty("ButcherSpeed"));
            SetProgress(unit.keeptime / time);

            if (unit.keeptime >= time)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // An interrupted step leaves the target unslaughtered.
            if (m_bDid)
            {
                target.DoSlaughter(npc);
            }
        }
        public override string GetDesc()
        {
            return string.Format("屠宰");

        }
        public override string GetToilKey()
        {

            return "slaughter";
        }
    }
}
