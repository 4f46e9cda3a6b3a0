/*
 * Stores an NPC's skills as units keyed by skill type and serialises them to JSON; only members
 * marked JsonProperty are persisted. A unit's effective Level is its base level plus a bonus,
 * clamped to 0..20, and its experience bar grows with level. Base and bonus changes rescale Exp so
 * the filled fraction of the bar is kept. Init must supply the owning NpcPropertyMgr before
 * experience or evaluation calls, since both read through it. FixSkillData re-clamps the stored
 * values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class NpcSkillData
    {
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class NpcSkillUnit
        {
            [JsonProperty]
            public g_emNpcSkillType Type;
            [JsonProperty]
            public int BaseLevel;
            [JsonProperty]
            public int Love;
            [JsonProperty]
            public float Exp;
            [JsonProperty]
            public bool Ban;
            [JsonProperty]
            public int Addv;
            

            /// <summary>
            /// Addv can raise or lower the base level, but the sum is held to 0..20; for example
            /// BaseLevel 18 with Addv 5 gives 20.
            /// </summary>
            public int Level
            {
                get
                {
                    return Mathf.Clamp(BaseLevel + Addv, 0, 20);
                }
            }

            public float MaxExp
            {
                get
                {
                    return GetMaxExp(Level);
                }
            }

            /// <summary>
            /// The bar is (l+1)*1000, doubled at every fifth step: l=3 gives 4000, l=4 gives 10000
            /// and l=19 gives 40000. Its smallest value is 1000 at l=0, so it is never zero for
            /// non-negative levels.
            /// </summary>
            public static float GetMaxExp(int l)
            {
                float v = (l + 1) * 1000;

                if ((l + 1) % 5 == 0)
                    v *= 2;

                return v;
            }

            /// <summary>
            /// Keeps the filled fraction across the change. At level 2 with 1500 of 3000 Exp,
            /// adding 1 moves to level 3 and Exp becomes 2000 of 4000. BaseLevel is clamped to
            /// 0..20 and Addv is left as it is.
            /// </summary>
            public void AddBase(int v)
            {
                float p = Exp / MaxExp;
                BaseLevel = Mathf.Clamp(BaseLevel += v, 0, 20);
                Exp = p * MaxExp;
            }

            /// <summary>
            /// Applies the same fraction-keeping rescale as AddBase, but to the bonus. Addv itself
            /// has no clamp; only Level clamps the sum.
            /// </summary>
            public void Addion(int v)
            {
                float p = Exp / MaxExp;
                
                    Addv += v;
                
                
                 Exp = p * MaxExp;
            }

            /// <summary>
            /// Gains nothing at effective level 20. It adds at most one level per call by
            /// subtracting the current bar and raising BaseLevel by one, so a large gain can leave
            /// Exp above the next bar: 5000 at level 0 leaves 4000 toward a 2000 bar. Returns true
            /// only when a level was gained.
            /// </summary>
            public bool AddExp(float v)
            {
                if (Level >= 20)
                    return false;

                Exp += v;

                if (Exp >= MaxExp)
                {
                    Exp -= MaxExp;
                    BaseLevel++;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The owner's property manager, set by Init. It is not serialised, so it must be set again
        /// after loading.
        /// </summary>
        private NpcPropertyMgr Mgr;

        [JsonProperty]
        private Dictionary<g_emNpcSkillType, NpcSkillUnit> m_mapSkills = new Dictionary<g_emNpcSkillType, NpcSkillUnit>();

        public NpcSkillData()
        {

        }

        public void Init(NpcPropertyMgr mgr)
        {
            Mgr = mgr;
        }

        /// <summary>
        /// The fraction is taken before clamping, so the rescaled Exp fits the clamped level's bar.
        /// Love is held to 0..2.
        /// </summary>
        public void FixSkillData()
        {
            foreach(var s in m_mapSkills)
            {
                float exprcnt = s.Value.Exp / s.Value.MaxExp;

                s.Value.BaseLevel = Mathf.Clamp(s.Value.BaseLevel, 0, 20);
                s.Value.Love = Mathf.Clamp(s.Value.Love, 0, 2);
                s.Value.Exp = exprcnt * s.Value.MaxExp;
            }
        }

        public NpcSkillUnit GetSkill(g_emNpcSkillType type)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
                return null;
            return unit;
        }

        /// <summary>
        /// A missing skill and a banned skill both read as level 0, and GetSkillLove below does the
        /// same.
        /// </summary>
        public int GetSkillLevel(g_emNpcSkillType type)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
                return 0;

            if (unit.Ban)
                return 0;

            return unit.Level;
        }

        public int GetSkillLove(g_emNpcSkillType type)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
                return 0;

            if (unit.Ban)
                return 0;

            return unit.Love;

        }

        /// <summary>
        /// Creates the unit on first use. During creation Love is left unclamped so several
        /// additions can sum freely; otherwise it is held to 0..2.
        /// </summary>
        public void AddSkillLove(g_emNpcSkillType type, int v, bool oncreate = false)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
            {
                unit = new NpcSkillUnit();
                unit.Type = type;
                m_mapSkills[type] = unit;
            }

            unit.Love += v;

            if (!oncreate)
                unit.Love = Mathf.Clamp(unit.Love, 0, 2);
        }

        /// <summary>
        /// On creation the base level is added and clamped directly. Later calls first lift a
        /// negative effective level to zero by raising Addv, so BaseLevel 3 with Addv -5 sets Addv
        /// to -3. AddBase then applies v and keeps the Exp fraction.
        /// </summary>
        public void AddSkillBaseLevel(g_emNpcSkillType type, int v, bool oncreate = false)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
            {
                unit = new NpcSkillUnit();
                unit.Type = type;
                m_mapSkills[type] = unit;
            }

            if (oncreate)
            {
                unit.BaseLevel += v;
                unit.BaseLevel = Mathf.Clamp(unit.BaseLevel, 0, 20);
            }
            else
            {
                int addv = 0;

                if (unit.BaseLevel + unit.Addv < 0)
                    unit.Addv += -(unit.BaseLevel + unit.Addv);

                unit.AddBase(v + addv);
            }
        }

        public void AddSkillLevelAddion(g_emNpcSkillType type, int v)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
            {
                unit = new NpcSkillUnit();
                unit.Type = type;
                m_mapSkills[type] = unit;
            }

            unit.Addion(v);
        }

        public void BanSkill(g_emNpcSkillType type, bool b = true)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
                return;

            unit.Ban = b;
        }

        /// <summary>
        /// Ignored for missing or banned skills and for a zero gain. Love scales the gain by 1, 1.4
        /// or 3.0 for 0, 1 or 2, times the owner's IntelligenceSkillEXPConstant, so 100 with Love 1
        /// and a constant of 1 adds 140. A level-up posts a message for player things, and
        /// disciples who are not visitors also get an achievement check with the new level.
        /// </summary>
        public void AddSkillExp(g_emNpcSkillType type, float v)
        {
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit))
                return;

            if (unit.Ban)
                return;

            if (v == 0)
                return;
            float vv = 1;
            if (unit.Love == 1)
                vv = 1.4f;
            if (unit.Love == 2)
                vv = 3.0f;

            vv *= Mgr.GetProperty("IntelligenceSkillEXPConstant");

            if (unit.AddExp(v* vv) && Mgr.me.IsPlayerThing)
            {
                MsgMgr.Instance.AddMsg((int)MsgBox.emType.Skill_LevelUp, Mgr.me, GameDefine.GetSkillName(type, Mgr.me.Rank == g_emNpcRank.Disciple));
                if (Mgr.me.IsDisciple && Mgr.me.IsPlayerThing && !Mgr.me.IsVistor)
                    GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.DSkillLevel, GetSkillLevel(type), type.ToString());

            }
        }

        //技艺评价
        public Vector2 GetSkillEvaluate(g_emNpcSkillType type)
        {
            // Returns zero for missing or banned skills. Otherwise x is the current ability and y
            // the maximum, both read from owner properties named after the skill type's enum name.
            NpcSkillUnit unit;
            if (!m_mapSkills.TryGetValue(type, out unit) || unit.Ban)
                return Vector2.zero;

            string r_max = string.Format("MaxSkillAbility_{0}", type);
            string r_cur = string.Format("SkillAbility_{0}", type);

            return new Vector2(Mgr.GetProperty(r_cur), Mgr.GetProperty(r_max));
        }
    }
}
