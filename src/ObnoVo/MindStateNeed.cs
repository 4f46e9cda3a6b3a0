/*
 * Disciple mind state: stored between 0 and 100 from a start of 60, read through RealValue with
 * MindStateBaseValue added, and mapped to levels 0 to 7. Each awake step moves it by a table rate
 * chosen by level and behaviour kind, adjusted by the current event driver's mood property. Level
 * drops post a message, and crossing below 50 shows a mini help.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ObnoVo
{
    public class MindStateNeed : NeedBase
    {
        public MindStateNeed(Npc n) : base(g_emNeedType.MindState, n)
        {
            this.Value = 60;
            this.Range.x = 0;
        }

        /// <summary>
        /// Levels and GetNeedValue use this shifted value, while saving stores the unshifted Value.
        /// </summary>
        public override float RealValue { get { return Value + npc.GetProperty("MindStateBaseValue"); } }

        protected override float GetSubValue()
        {
            // 仅弟子存在心境
            if (npc.Rank != g_emNpcRank.Disciple)
            {
                return 0;
            }

            if (npc.IsSleeping)
            {
                return 0;
            }

            int l = GetLevel();
            // Rows are indexed by the level itself, not level minus one, so the table needs rows 0
            // to 7.
            float v = GameDefine.MindStateChangeSpeeds[l][(int)npc.PropertyMgr.Practice.BehaviourKind] * npc.GetProperty("SpeedOfMindStateCoefficient");

            if (v > 0)
            {
                v *= (1 + npc.GetProperty(GameEventMgr.Instance.GetCurDriver().MindStateMoods));
            }
            else
            {
                // Negative rates are damped by at most 25%: with property 0.5, -0.2 becomes -0.15,
                // while a positive 0.2 becomes 0.3.
                v *= (1 - Mathf.Min(0.25f, npc.GetProperty(GameEventMgr.Instance.GetCurDriver().MindStateMoods)));
            }

            // Negated because Step subtracts, so a positive table rate raises the mind state.
            return -v;
        }

        public override int GetLevel()
        {
            if (RealValue >= 100)
            {
                return 7;
            }
            else if (RealValue >= 95 && RealValue < 100)
            {
                return 6;
            }
            else if (RealValue >= 85 && RealValue < 95)
            {
                return 5;
            }
            else if (RealValue >= 70 && RealValue < 85)
            {
                return 4;
            }
            else if (RealValue >= 50 && RealValue < 70)
            {
                return 3;
            }
            else if (RealValue >= 30 && RealValue < 50)
            {
                return 2;
            }
            else if (RealValue >= 0 && RealValue < 30)
            {
                return 1;
            }
            // Reached only when RealValue is below 0, which the 0 floor allows only through a
            // negative base property.
            return 0;
        }
        protected override void OnLevelChange(int level, int old)
        {
            if (npc.Rank != g_emNpcRank.Disciple)
            {
                return;
            }
            if (World.Instance.NewBee && npc.IsPlayerThing && !npc.IsVistor)
            {
                if (level >= 4)
                {
                    TeachMgr.Instance.FinishTask(21);
                }
            }
            if (old > level && level <= 2 && npc.IsPlayerThing && !npc.IsVistor)
            {
                MsgMgr.Instance.AddMsg(6, npc);
            }
        }

        protected override void OnValueChange(float value, float old)
        {
            if (npc.IsPlayerThing)
            {
                if (value < 50 && old >= 50)
                {
                    UILogicMgr.Instance.ShowMiniHelp(31, true);//弟子心境归零时弹出小提示
                }
            }
        }
    }
}
