/*
 * Fills a character detail panel from one Npc. UpdateData stores the Npc and writes its name, age,
 * temperature ranges, vision, speed and combat odds into labels. It then feeds five base
 * properties plus potential into a StarofDavid chart created on first use, refreshes the skill
 * list, and rebuilds the tag list from backstories, relationships and features. OnShow subscribes
 * to two events and OnHide removes them. Both handlers act only for the Npc passed to the last
 * UpdateData call: health changes refresh just the skills, and property changes rerun all of
 * UpdateData.
 */
using UnityEngine;
using FairyGUI;
using System.Collections.Generic;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    /// <summary>
    /// 小人详情面板
    /// </summary>
    public class Panel_NpcInfoPanel : Panel_Base
    {
        /// <summary>
        /// Created on the first UpdateData call and reused afterwards, so its GoWrapper is attached
        /// to the graph only once.
        /// </summary>
        private StarofDavid SoDObj;
        private UI_panel_NpcInfo Panel;
        private Npc npc;

        private List<g_emNpcSkillType> WorkNotHave = new List<g_emNpcSkillType>{
            g_emNpcSkillType.Cooking,						//烹饪
            g_emNpcSkillType.Building,						//建築
            g_emNpcSkillType.Farming,						//农业
            g_emNpcSkillType.Mining,						//采矿
            g_emNpcSkillType.DouFa,						//斗法
            g_emNpcSkillType.DanQi,                       //丹器
        };
        public Panel_NpcInfoPanel(UI_panel_NpcInfo p)
        {
            this.Panel = p;
            // Skill items that UpdateSkill hides then take no space in the list layout.
            Panel.m_n98.foldInvisibleItems = true;
        }

        public override void OnShow(object[] objs = null)
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.NpcHealthChanged, OnNpcHealthChanged);
            EventMgr.Instance.RegisterEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);
        }

        /// <summary>
        /// 技能相关
        /// </summary>
        private void OnNpcHealthChanged(Thing t, object[] objs)
        {
            // A Thing that is not an Npc casts to null and is ignored like any other Npc that is
            // not the stored one.
            Npc n = t as Npc ;
            if (n != npc)
                return;
            UpdateSkill();
        }
        private void OnNpcPropertyChange(Thing t, object[] objs)
        {
            Npc n = t as Npc;
            if (n != npc)
                return;
            UpdateData(npc);
        }

        public override void OnHide()
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcHealthChanged, OnNpcHealthChanged);
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);
        }

        string GetTip(GObject gobj, object obj)
        {
            g_emNpcSkillType skill = (g_emNpcSkillType)obj;
            return GameDefine.GetSkillDesc(skill, npc);
        }

        /// <summary>
        /// Row order for characters that are not disciples: list child i shows skills[i].
        /// </summary>
        static g_emNpcSkillType[] skills = {
            g_emNpcSkillType.Mining,
            g_emNpcSkillType.Farming,
            g_emNpcSkillType.Building,
            g_emNpcSkillType.Manual,
            g_emNpcSkillType.SocialContact,
            g_emNpcSkillType.Art,
            g_emNpcSkillType.Cooking,
            g_emNpcSkillType.Medicine,
            g_emNpcSkillType.Fight,
            g_emNpcSkillType.Qi,
            g_emNpcSkillType.DouFa,
            g_emNpcSkillType.DanQi,
            g_emNpcSkillType.Fabao,
            g_emNpcSkillType.FightSkill,
            g_emNpcSkillType.Barrier,
            };
        /// <summary>
        /// Shorter row set used for disciples; any list children past its nine entries are hidden.
        /// </summary>
        static g_emNpcSkillType[] Dskills = {
            g_emNpcSkillType.Fight,                     //战斗
            g_emNpcSkillType.SocialContact,             //交流
            g_emNpcSkillType.Art,                       //艺术
            g_emNpcSkillType.Qi,                        //修气
            g_emNpcSkillType.Manual,                    //手工
            g_emNpcSkillType.Medicine,                  //医疗
            g_emNpcSkillType.Fabao,                     //法宝
            g_emNpcSkillType.FightSkill,                //攻法
            g_emNpcSkillType.Barrier,                   //防护
            };
        private void UpdateSkill()
        {
            // The list is shown only for the Wisdom race, but its items are still filled in below.
            Panel.m_n98.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
            g_emNpcSkillType[] sks = npc.IsDisciple ? Dskills : skills;
            Panel.m_n98.layout = npc.IsDisciple ? ListLayoutType.FlowHorizontal : ListLayoutType.FlowVertical;
            // Loops over the list's existing children, not over the skill array. With 15 children
            // and a disciple, children 9 to 14 are hidden. Skills beyond numItems are never shown.
            for (int i = 0; i < Panel.m_n98.numItems; i++)
            {
                UI_SkillProgressBarDouble pro = Panel.m_n98.GetChildAt(i) as UI_SkillProgressBarDouble;
                if (i >= sks.Length)
                {
                    pro.visible = false;
                    continue;
                }
                g_emNpcSkillType sk = sks[i];
                pro.visible = true;
                // va.x drives the level text and the second bar, and va.y drives the main bar
                // value. For example, va.x = 25 gives bar2 scaleX 0.5 and text "25", while va.x =
                // 60 is clamped to a scale of 1.
                Vector2 va = npc.PropertyMgr.SkillData.GetSkillEvaluate(sk);
                NpcSkillData.NpcSkillUnit tmp = npc.PropertyMgr.SkillData.GetSkill(sk);
                // A missing skill leaves the item visible with whatever it showed before.
                if (tmp == null)
                    continue;
                pro.value = va.y; //等级
                pro.max = 50f;
                pro.m_bar2.scaleX = Mathf.Clamp(va.x / 50f, 0f, 1f);
                pro.SetTooltip(GetTip, sk);
                pro.m_level.text = string.Format("{0:N0}", va.x);
                pro.m_text.text = GameDefine.GetSkillName(sk, npc.IsDisciple);
                pro.m_icon.url = GameDefine.GetSkillIcon(sk, npc.IsDisciple);
                pro.m_Love.SetSelectedIndex(tmp.Love);
                pro.m_Ban.SetSelectedIndex(tmp.Ban ? 1 : 0);
                // A banned skill overrides the values just set: love index 0, bar value 0 and
                // level "-". m_bar2's scale is left as computed.
                if (tmp.Ban)
                {
                    pro.m_Love.SetSelectedIndex(0);
                    pro.value = 0f;
                    pro.m_level.text = "-";
                }
            }
        }

        public void UpdateData(Npc n)
        {
            npc = n;
            RaceDef r = npc.Race;
            // The title comes from the race definition chosen by sex, not from the character's own
            // name.
            string name = npc.Sex == g_emNpcSex.Female? r.FemaleName : r.MaleName;
            Panel.m_n81.title = name;
            Panel.m_n85.title = string.Format("{0:N0}", npc.Age);
            // Shows the floor of the larger of MaxAge and Age, so an Npc aged 90.2 with MaxAge
            // 80.6 shows "90". Characters that are not disciples show "??".
            Panel.m_n87.title = npc.IsDisciple ? Mathf.FloorToInt(Mathf.Max(npc.MaxAge,npc.Age)).ToString() : "??";
            Panel.m_n131.title = npc.IsDisciple ? npc.PropertyMgr.Practice.GetDaoHang().ToString() : "-";
            float CTMin = npc.GetProperty("ComfyTMin");
            float CTMax = npc.GetProperty("ComfyTMax");
            float ToleranceTMin = npc.GetProperty("ToleranceTMin");
            float ToleranceTMax = npc.GetProperty("ToleranceTMax");
            Panel.m_n101.title = string.Format("{0:N0}℃至{1:N0}℃", CTMin, CTMax);
            Panel.m_n116.title = string.Format("{0:N0}℃至{1:N0}℃", ToleranceTMin, ToleranceTMax);
            Panel.m_n119.title = string.Format("{0:N1}米", npc.GetProperty("VisionRadius"));
            Panel.m_n122.title = string.Format("{0:N1}米", npc.PropertyMgr.GetProperty("MoveSpeed", true));
            Panel.m_n125.title = string.Format("{0:P0}", npc.GetProperty("NpcFight_BaseHitChance"));
            Panel.m_n128.title = string.Format("{0:P0}", npc.GetProperty("NpcFight_BaseDodgeChance"));
            // Six chart ratios: slots 0 to 4 are base property values divided by 10, and slot 5 is
            // Potential × 15 / 100. A base value of 7 gives 0.7. Potential 5 gives 0.75, and
            // potential 8 gives 1.2.
            float[] ks = new float[6];
            for (int i = 0; i < 5; i++)
            {
                // Relies on the first five g_emNpcBasePropertyType values being 0 to 4.
                float v = npc.PropertyMgr.BaseData.GetValue((g_emNpcBasePropertyType)i);
                ks[i] = (v) / 10f;
            }
            float p = npc.PropertyMgr.Practice.Potential * 15;
            ks[5] = p / 100;
            UI_TxtFive[] four = new UI_TxtFive[6] {   Panel.m_n89.m_n91, Panel.m_n89.m_n92,
                                                Panel.m_n89.m_n93, Panel.m_n89.m_n94,
                                                Panel.m_n89.m_n95,Panel.m_n89.m_n96 };
            // four.Length - 1 is 5, so only the first five items get property tooltips; the sixth
            // is filled separately below.
            for (int i = 0; i < four.Length-1; i++)
            {
                g_emNpcBasePropertyType tp = (g_emNpcBasePropertyType)i;
                var value = npc.PropertyMgr.BaseData.GetValue(tp);
                four[i].tooltips = string.Format("{1}:{2:F2}\n{0}", GameDefine.BasePDesc[i], GameDefine.GetBasePropertyName(tp),value);
            }
            // Formatted from ks[5] before the clamp below, so this tooltip can show more than 100
            // % while the chart stops at 1.
            four[5].tooltips = string.Format("{1}:{2:P}\n{0}", GameDefine.BasePDesc[5], "潜力",ks[5]);//潜力
            // 画图
            if (SoDObj == null)
            {
                // Built once; later calls only push new ratios.
                SoDObj = StarofDavid.NewView(new Color32(255, 142, 0, 230), 1f);
                SoDObj.transform.localPosition = Vector3.zero;
                SoDObj.transform.localScale = Vector3.one * 60;
                GoWrapper wrapper = new GoWrapper(SoDObj.gameObject);
                Panel.m_n89.m_FiveBase.asGraph.SetNativeObject(wrapper);//SoD成为FairyGUI的NativeObject，插在五边形底图上
            }
            //保证潜力不溢出
            ks[5] = Mathf.Min(1f, ks[5]);
            // Only the potential slot is clamped; base property ratios pass through unchanged.
            SoDObj.UpdateData(ks);

            UpdateSkill();

            //备忘录 标签
            Panel.m_n99.RemoveChildrenToPool();
            //小人背景故事
            foreach (NpcBackstoryData backStory in npc.PropertyMgr.BackStory)
            {
                // Null backstory entries are skipped, so they add no item.
                if (backStory == null)
                    continue;
                //添加故事信息
                UI_FeatureItem i = Panel.m_n99.AddItemFromPool() as UI_FeatureItem;
                i.title = backStory.Name;//背景故事名字
                // 背景故事          
                i.tooltips = GameDefine.GetFixedStory(npc, backStory.Desc, null, null, null) + GameDefine.GetBackStoryLogicDesc(backStory);
                // Tag modes here are 2 for backstories, 1 for relationships and 0 for features.
                // Items are added in that order after the list is cleared.
                i.m_Mode.selectedIndex = 2;
            }

            foreach (var key in npc.PropertyMgr.RelationData.m_mapRelationShips)
            {
                NpcRelationDef def = NpcMgr.Instance.GetRelationDef(key.Key);
                // The relation definition is replaced by its Opposite, and both the Hide check and
                // the displayed relation name use that opposite definition.
                def = NpcMgr.Instance.GetRelationDef(def.Opposite);
                if (def.Hide > 0)
                    continue;
                //添加关系信息
                for (int i = 0; i < key.Value.Count; i++)
                {
                    Npc n1 = key.Value[i];
                    // One tag per related Npc, skipping null entries. The title reads
                    // "<other>的<relation name>", and the tooltip is "<this npc>是" plus that title.
                    if (n1 != null)
                    {
                        UI_FeatureItem s = Panel.m_n99.AddItemFromPool() as UI_FeatureItem;
                        s.title = string.Format("{0}的{1}", n1.GetName(), def.GetRelationName(n1, npc));
                        s.tooltips = string.Format("{0}是{1}", npc.GetName(), s.title);
                        s.m_Mode.selectedIndex = 1;
                    }
                }
            }
            for (int i = 0; i < npc.PropertyMgr.FeatureList.Count; i++)
            {
                NpcFeatureDef def = npc.PropertyMgr.FeatureList[i];

                // Features with HideInUI above zero get no tag.
                if (def.HideInUI > 0)
                    continue;
                //特质
                //添加特质信息
                UI_FeatureItem j = Panel.m_n99.AddItemFromPool() as UI_FeatureItem;
                j.title = def.DisplayName;//描述文字
                j.tooltips = GameDefine.GetFixedStory(npc, def.Desc, null, null, null);
                j.m_Mode.selectedIndex = 0; //按钮形长短
            }
        }
    }
}
