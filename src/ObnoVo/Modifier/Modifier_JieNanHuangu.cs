/*
 * Every 300 seconds of accumulated step time, deals 0.1 to 0.5 "JieNanHuangu" damage to a random
 * bone part of the owner (Mgr.me), and does nothing once no bone part is left.
 */
using UnityEngine;

namespace ObnoVo.Modifier
{
    [Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class Modifier_JieNanHuangu : ModifierBase
    {
        [Newtonsoft.Json.JsonProperty]
        private float t = 999999;
        protected override void OnStep(float dt)
        {
            t+=dt;
            if (t >= 5 * 60) // 游戏时间每5分钟对骨头造成0.1~0.5的伤害
            {
                t = 0;
                NpcBodyData.NpcBodyPart part = Mgr.me.PropertyMgr.BodyData.RandomPart(g_emBodyPartKind.Bone);
                if (part != null) // 骨头没了就，不致伤了
                {
                    Mgr.me.PropertyMgr.BodyData.AddDamage(part, "JieNanHuangu", World.RandomRange(0.1f, 0.5f));
                }
            }
        }

        protected override void OnEnter()
        {

        }

        protected override void OnLeave()
        {

        }

    }

}
