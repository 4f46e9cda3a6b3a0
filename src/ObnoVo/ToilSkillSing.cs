/*
 * Waits for a skill's SingTime, then marks itself finished and done, doing no other work on
 * entering or leaving. It exposes the skill's sing animation as ToilAnimation.
 */
using Newtonsoft.Json;
using ObnoVo;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilSkillSing : ToilBase
    {
        /// <summary>
        /// Only the name is saved, and OnAfterLoad looks the definition up again because skilldef
        /// is not serialized.
        /// </summary>
        [JsonProperty] private string skillname;
        private FightSkillDef skilldef;

        public ToilSkillSing() : base()
        {
        }


        public ToilSkillSing(string skill) : base()
        {
            skillname = skill;
            skilldef = FightMgr.Instance.GetSkillDef(skillname);
        }

        public override string ToilAnimation
        {
            get
            {
                return skilldef.SingAni;
            }
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            skilldef = FightMgr.Instance.GetSkillDef(skillname);
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Example: with a SingTime of 2, the toil finishes on the first step where keeptime is
            // at least 2.
            if (unit.keeptime >= skilldef.SingTime)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
        }

        public override string GetDesc()
        {
            return "聚气";
        }
    }
}
