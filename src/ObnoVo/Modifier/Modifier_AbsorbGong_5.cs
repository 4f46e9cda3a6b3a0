/*
 * Every second of accumulated step time, checks the NPC whose ID is in npcid and ends the modifier
 * once that NPC is missing, dead, not AtG or not a disciple, or once the owner (Mgr.me) has
 * Disciple rank. Otherwise an unhidden target gains practice from the owner's charisma and mood.
 * On every change of day count the target also gets "Gong_TaHua_Self1".
 */
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_AbsorbGong_5 : ModifierBase
    {
        [JsonProperty]
        public int npcid;
        [JsonProperty]
        public int day;

        /// <summary>
        /// Not serialized and starting at 1, so the first step runs the checks at once, and so does
        /// the first step after a load.
        /// </summary>
        float t = 1;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            t+=dt;
            if (t >= 1f)
            {
                t = 0f;

                Npc npc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
                if (npc == null || npc.IsDeath || npc.AtG == false || npc.IsDisciple == false || Mgr.me.Rank == g_emNpcRank.Disciple)//罪魁祸首解决了，功法应该结束
                {
                    this.IsVaild = false; //结束
                    return;
                }
                
                if (npc.IsHide == false)//因为凡人施展时会隐藏施展者,这时候就无法增加熟练度了,避免施展过程中被批评导致无效
                {
                    // The mood factor grows outside the 60 to 160 band and is at least 1. Charisma
                    // 10 with mood 200 gives max(40,-140,1)=40, so p=2.8; mood 100 gives 1, so
                    // p=0.07.
                    float p = Mgr.me.PropertyMgr.Charisma
                        * Mathf.Max(Mgr.me.PropertyMgr.MoodData.RealMoodValue - 160f, 60f - Mgr.me.PropertyMgr.MoodData.RealMoodValue, 1)
                        * 0.007f;
                    npc.PropertyMgr.Practice.AddPractice(p);//直接给功法添加熟练度
                    npc.PropertyMgr.Practice.AddTreeExp(p);
                }
                
                if (day == 0)
                {
                    day = Mgr.me.world.DayCount;
                }
                else if (day != Mgr.me.world.DayCount)
                {
                    day = Mgr.me.world.DayCount;
                    npc.AddModifier("Gong_TaHua_Self1", 1, false);
                }
            }
        }
    }
}
