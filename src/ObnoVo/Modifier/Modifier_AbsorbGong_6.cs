/*
 * Once per change of world day count, moves the owner's (Mgr.me) whole ZhuJiValue into the
 * practice and tree experience of the NPC in npcid. It then adds a mood to the owner and
 * "Gong_HunTin_Self" to that NPC. The modifier ends when that NPC is missing, dead, not AtG or not
 * a disciple, or when the owner has Disciple rank.
 */
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonObjectAttribute = Newtonsoft.Json.JsonObjectAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using MemberSerialization = Newtonsoft.Json.MemberSerialization;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_AbsorbGong_6 : ModifierBase
    {
        [JsonProperty]
        public int npcid;

        [JsonProperty]
        public int day;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            // The first step only records the day, so nothing is transferred on the day the
            // modifier starts.
            if (day == 0)
            {
                day = Mgr.me.world.DayCount;
            }
            else if (day != Mgr.me.world.DayCount)
            {
                day = Mgr.me.world.DayCount;

                Npc npc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
                if (npc == null || npc.IsDeath || npc.AtG == false || npc.IsDisciple == false || Mgr.me.Rank == g_emNpcRank.Disciple)//罪魁祸首解决了，功法应该结束
                {
                    this.IsVaild = false; //结束
                    return;
                }
                
                // The day has already been consumed by this point, so a day on which the target is
                // hidden is skipped, not deferred.
                if (npc.IsHide == false)//因为凡人施展时会隐藏施展者,这时候就无法增加熟练度了,避免施展过程中被批评导致无效
                {
                    // Both grants read ZhuJiValue before AddZhuJi subtracts it. A value of 50
                    // gives the target 50 of each and calls AddZhuJi(-50) on the owner.
                    npc.PropertyMgr.Practice.AddPractice(Mgr.me.PropertyMgr.Practice.ZhuJiValue);//直接给功法添加熟练度
                    npc.PropertyMgr.Practice.AddTreeExp(Mgr.me.PropertyMgr.Practice.ZhuJiValue);
                    Mgr.me.PropertyMgr.Practice.AddZhuJi(-Mgr.me.PropertyMgr.Practice.ZhuJiValue);
                    Mgr.me.AddMood("AfterAbsorbGong_6", string.Empty);

                    npc.AddModifier("Gong_HunTin_Self");
                }
            }
        }
    }
}
