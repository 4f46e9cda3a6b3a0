/*
 * Every six seconds of step time, takes effect 100005 from EffectPool at the owner's (Mgr.me)
 * position, passing 5 as the third argument.
 */
using UnityEngine;

namespace ObnoVo.Modifier
{
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class Modifier_SysNewYear : ModifierBase
    {
        /// <summary>
        /// Not serialized, so the count restarts at 0 after a load.
        /// </summary>
        private float dd = 0;
        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            dd += dt;
            if (dd >= 6)
            {
                EffectPool.Instance.GetEffect(100005, Mgr.me.Pos, 5);
                dd = 0f;
            }
        }
    }
}
