/*
 * Holds esoteric-technique data. EsotericaTemplateData is a template whose Kind chooses how an
 * item's level and value become effect text. EsotericaData is a per-item record that finds its
 * template by TID and tracks the experience each NPC has put into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    public class EsotericLearnData
    {
        public string Id;
        public int NeedExp;

    }
    public class EsotericaTemplateData : EsoteriacDef
    {
        public g_emEsotericaUnitKind Kind;
        public string PName;
        public List<float> Values;
        public bool IsAddv;
        public string[] MidNames;
        /// <summary>
        /// Clamps level to the last entry: with Values {1, 2, 3}, level 5 reads index 2 and returns
        /// 3. Null Values gives 0.
        /// </summary>
        public float GetValue(int level) {
            if (Values == null) return 0;
            return Values[Mathf.Min(Values.Count - 1, level)];
        }
        public override bool IsSysEsoteriac{
            get {
                return false;
            }
        }
        /// <summary>
        /// Quantity words for levels 0 to 3; GetEffectDesc indexes this by data.LvL for Property
        /// and SkillExp, so other levels have no entry.
        /// </summary>
        static Dictionary<int, string> ValueDesc = new Dictionary<int, string>() {
            {0,"少量的"},{1,"较多的"},{2,"大量的"},{3,"巨量的"},
        };
        /// <summary>
        /// The text comes from data rather than the template's Values: LvL picks the quantity word,
        /// Value is shown with one decimal for FiveBase, and SValue names the fight skill.
        /// </summary>
        public override string GetEffectDesc(EsotericaData data,Npc npc=null) {
            int lvl = data.LvL;
            float v = data.Value;
            if (Kind == g_emEsotericaUnitKind.Property)
            {
                PropertyDef p = PropertyMgr.Instance.GetDef(PName);
                // The template's Desc replaces the property's DisplayName when set.
                return string.Format("{0}{1}", ValueDesc[lvl], string.IsNullOrEmpty(Desc) ? p.DisplayName : Desc);
            }
            else if (Kind == g_emEsotericaUnitKind.SkillExp)
            {
                // PName must be a member name of the enum, here and for FiveBase, or Enum.Parse
                // throws.
                var nst = (g_emNpcSkillType)Enum.Parse(typeof(g_emNpcSkillType), PName);
                return string.Format("{0}{1}经验", ValueDesc[lvl], GameDefine.GetSkillName(nst));
            }
            else if (Kind == g_emEsotericaUnitKind.Flag)
            {
                return Desc;
            }
            else if (Kind == g_emEsotericaUnitKind.Dan)
            {
                return string.Format("获得配方：{0}", Desc);
            }
            else if (Kind == g_emEsotericaUnitKind.Spell)
            {
                return string.Format("习得符咒：{0}", Desc);
            }
            else if (Kind == g_emEsotericaUnitKind.FiveBase)
            {
                var nst = (g_emNpcBasePropertyType)Enum.Parse(typeof(g_emNpcBasePropertyType), PName);
                return string.Format("{0:F1}点{1}", v, GameDefine.GetBasePropertyName(nst));
            }
            else if (Kind == g_emEsotericaUnitKind.FightSkill)
            {                
                return "(技能)" + ObnoVo.Fight.FightDefine.GetSkillDesc(data.SValue, npc);
            }
            else
            {
                return Desc;
            }
        }
    }
    public class EsotericaData
    { 
        public string Name;
        public string DisplayName;
        public g_emEsotericaType Type;
        public g_emGongStageLevel GLevel= g_emGongStageLevel.Qi;
        public g_emElementKind Element ;
        public int Exp;
        public string TID;//模板id
        public string SValue; //字符串类型值
        public float Value; //浮点类型值
        public int LvL;//等级
        public bool Learned;
        public Dictionary<int, float> NpcExp;
        public int Difficulty = 1;
        public bool IsSys;
        /// <summary>
        /// Not serialized; it is looked up from the template on each read and is null when there is
        /// no TID.
        /// </summary>
        [JsonIgnore]
        public string Desc {
            get {
                if (!string.IsNullOrEmpty(TID))
                {
                    EsoteriacDef d = EsotericaMgr.Instance.GetEsotericaTemplate(TID);
                    return d.Desc;
                }
                return null;
            }
        }
        /// <summary>
        /// Adds experience per NPC id and returns the running total; for example, 5 and then 3 for
        /// the same NPC returns 5 and then 8.
        /// </summary>
        public float NpcLearnIt(int npcid,float exp) {
            if (NpcExp == null) NpcExp = new Dictionary<int, float>();
            if (!NpcExp.ContainsKey(npcid))
            {
                NpcExp[npcid] = exp;
            }
            else
            {
                NpcExp[npcid] += exp;
            }
            return NpcExp[npcid];
        }
        /// <summary>
        /// Returns 0 for an NPC with no recorded experience.
        /// </summary>
        public float GetNpcExp(int npcid) {
            if (NpcExp == null) return 0;
            float e = 0;
            NpcExp.TryGetValue(npcid, out e);
            return e; 
        }
    }
}
