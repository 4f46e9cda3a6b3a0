/*
 * Shows a sect management window. Before a sect exists it only offers creation, which is enabled
 * once there are disciples. After creation it shows prestige, good and evil leaning, feng shui,
 * statistics, relations with other sects and a tree of members. OnShowUpdate builds the member
 * tree, the relation list and the statistics, and the UpdateSchool handler reruns it. OnUpdate
 * refreshes the prestige panel every frame. The handler is registered in OnShown and removed in
 * OnHide, which also writes the food choice and auto-cook toggle back to SchoolMgr.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_School : Window
    {
        private UI_WindowSchool UIInfo;

        /// <summary>
        /// Tree over list m_n46. UpdateNpcs rebuilds it in full, and RenderTreeNode draws each cell
        /// from that node's data (NPC ID or null) and data2 (display text).
        /// </summary>
        private TreeView _treeView;
        public static Wnd_School Instance
        {
            get
            {
                return UILogicMgr.GetWindow<Wnd_School>();
            }
        }
        protected override void OnInit()
        {
            UIInfo = UI_WindowSchool.CreateInstance();
            this.contentPane = UIInfo;
            closeButton = UIInfo.m_frame.m_n5.asButton;
            UIInfo.m_n103.onClick.Add(() => { Wnd_SelectGongs2.Instance.Select(null, null, null, null); });
            UIInfo.m_create.onClick.Add(SchoolMgr.Instance.CreateSchool);
            UIInfo.m_n114.onClick.Add(() => { SchoolMgr.Instance.SelectSchoolName(); });

            _treeView = new TreeView(UIInfo.m_n46);
            // Every cell, folder or member, is drawn through RenderTreeNode, so that method has to
            // handle both kinds of node.
            _treeView.treeNodeRender = RenderTreeNode;
            // Toggling m_n115 rebuilds the tree, because UpdateNpcs reads this checkbox to decide
            // whether dead members are listed.
            UIInfo.m_n115.onChanged.Add(UpdateNpcs);

            Center();
        }
        /// <summary>
        /// Double-clicking a folder node flips its expansion. Single clicks and double clicks on
        /// member rows do nothing here.
        /// </summary>
        private void __clickNode(EventContext context)
        {
            TreeNode node = (TreeNode)context.data;
            if (context.inputEvent.isDoubleClick)
            {
                if (node.isFolder)
                    node.expanded = !node.expanded;
            }
        }
              
        protected override void OnUpdate()
        {
            // The panel is refreshed every frame only in the created-sect mode (index 1, set by
            // OnShowUpdate) and only while the first tab (Show index 0) is active.
            if (UIInfo.m_Mode.selectedIndex == 1)
            {
                if (UIInfo.m_Show.selectedIndex == 0)
                {
                    UpdateBaseData();
                }
            }
        }
        private void UpdateBaseData()
        {
            float score = SchoolMgr.Instance.Score;
            // F0 rounds to a whole number, so a score of 499.6 is shown as "500".
            UIInfo.m_n97.text = $"{score:F0}";
            UIInfo.m_n98.tooltips = $"门派声望：{score:F0}\n声望来自于门派各个方面的行为。\n声望会影响来袭敌人的强度。\n声望会影响门派规模:\n山寨: 0\n门派: 500\n洞天: 2000";

            // The looked-up value is truncated to int and used directly as an index into
            // SchoolScoreLevelTxts, so it must fall inside that array.
            int enemylvl = (int)GameDefine.GetValueByMap<float>(GameDefine.SchoolScore2EnemeyLevel, SchoolMgr.Instance.Score);
            UIInfo.m_n95.text = GameDefine.SchoolScoreLevelTxts[enemylvl];


            // Each bar is the share of its score in the sum. For example, Bad 30 and Good 90 give
            // fills of 0.25 and 0.75. A zero sum or a non-positive prestige gives empty bars, so
            // there is no division by zero.
            if (score > 0)
            {
                if (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore > 0)
                    UIInfo.m_n81.m_bad.fillAmount = SchoolMgr.Instance.BadScore / (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore);
                else
                    UIInfo.m_n81.m_bad.fillAmount = 0;
                if (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore > 0)
                    UIInfo.m_n81.m_good.fillAmount = SchoolMgr.Instance.GoodScore / (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore);
                else
                    UIInfo.m_n81.m_good.fillAmount = 0;
            }
            else
            {
                UIInfo.m_n81.m_bad.fillAmount = 0;
                UIInfo.m_n81.m_good.fillAmount = 0;
            }
            UIInfo.m_n81.tooltips = $"正邪倾向:\n正 {SchoolMgr.Instance.GoodScore:F0}  邪 {SchoolMgr.Instance.BadScore:F0}\n正邪倾向会影响事件的选择和发展方向";

            UIInfo.m_n110.title = GameDefine.PrestigeTxts[SchoolMgr.Instance.PrestigeRank];


            // FengShui serves both as the controller page index and as the key into
            // SchoolFengshuiTxts, so the two must line up.
            UIInfo.m_n87.m_Fs.selectedIndex = (int)SchoolMgr.Instance.FengShui;
            UIInfo.m_n94.title = GameDefine.SchoolFengshuiTxts[SchoolMgr.Instance.FengShui];
            UIInfo.m_n87.tooltips = "门派风水\n风水会影响整个门派方方面面";
        }

        private void UpdateData()
        {
            // Each child position has a fixed statistic. Positions past 15 keep whatever they
            // showed before, and a list with fewer than 16 children never shows the later
            // statistics.
            for (int i = 0; i < UIInfo.m_FightPs.numItems; ++i)
            {
                UI_FightInfoLable label = UIInfo.m_FightPs.GetChildAt(i) as UI_FightInfoLable;
                switch (i)
                {
                    case 0:
                        {
                            label.title = string.Format("规模：{0}", GameDefine.SchoolLevelTxts[SchoolMgr.Instance.Level]);
                            label.tooltips = "门派规模会影响门派的人数上限。\n山寨: 12个\n门派: 24个\n洞天: 36个";
                        }
                        break;
                    case 1:
                        {
                            Npc master = null;
                            // The master is looked up only for a positive ID. Otherwise, or if the
                            // lookup does not yield an Npc, the label shows "无" (none).
                            if (SchoolMgr.Instance.MasterID>0)
                            {
                                master = ThingMgr.Instance.FindThingByID(SchoolMgr.Instance.MasterID) as Npc;
                            }
                            label.title = string.Format("掌门：{0}", master != null ? master.GetName() : "无");
                            label.tooltips = "门派掌门";
                        }
                        break;
                    case 2:
                        // The shown total is outer plus inner disciples, set against the cap for
                        // the current level. For example, 5 + 3 at a cap of 12 shows "8/12".
                        label.title = string.Format("弟子数量：{0}/{1}", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumWorker) + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple),
                            GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level));
                        label.tooltips = "门派弟子总数\n人数上限受门派规模影响：\n山寨: 12个\n门派: 24个\n洞天: 36个";
                        break;
                    case 3:
                        label.title = string.Format("外门弟子：{0}", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumWorker));
                        label.tooltips = "门派外门弟子总数";
                        break;
                    case 4:
                        label.title = string.Format("内门弟子：{0}", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple));
                        label.tooltips = "门派内门弟子总数";
                        break;
                    case 5:
                        label.title = string.Format("死亡弟子：{0}", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDie));
                        label.tooltips = "门派已死亡弟子个数";
                        break;
                    case 6:
                        label.title = string.Format("击败普通人：{0}个", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.KillNormal));
                        label.tooltips = "在战斗中击败普通敌人的数量";
                        break;
                    case 7:
                        label.title = string.Format("击败修行者：{0}个", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.KillDisciple));
                        label.tooltips = "在战斗中击败修行敌人的数量";
                        break;
                    case 8:
                        label.title = string.Format("提供帮助：{0}次", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Help));
                        label.tooltips= "给路人提供帮助的次数";
                        break;
                    case 9:
                        label.title = string.Format("历练次数：{0}次", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Explore));
                        label.tooltips = "派遣内门弟子历练的次数";
                        break;
                    case 10:
                        label.title = string.Format("发现地点：{0}个", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.FoundPlace));
                        label.tooltips = "在世界发现新地点的个数";
                        break;
                    case 11:
                        label.title = string.Format("发现秘籍：{0}本", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.FoundEsoterica));
                        label.tooltips = "发现并练习新秘籍的数量";
                        break;
                    case 12:
                        label.title = string.Format("炼制法宝：{0}件", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Fabao));
                        label.tooltips = "炼制成功的法宝数量";
                        break;
                    case 13:
                        label.title = string.Format("炼制丹药：{0}颗", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Danyao));
                        label.tooltips = "炼制成功的丹药数量";
                        break;
                    case 14:
                        label.title = string.Format("绘制符咒：{0}张", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Fu));
                        label.tooltips = "绘制符咒的张数";
                        break;
                    case 15:
                        label.title = string.Format("施展神通：{0}次", SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Magic));
                        label.tooltips = "施展神通的次数";
                        break;
                }
            }
        }
       private void RenderTreeNode(TreeNode node)
        {
            // The cast requires the tree's cell template to be UI_NpcTreeNode.
            UI_NpcTreeNode tnode = (UI_NpcTreeNode)node.cell;
            tnode.text = (string)node.data2;
            // Cleared before anything else so that a cell drawn again does not keep earlier click
            // handlers.
            tnode.onClick.Clear();
            // A non-null data means a member row holding an NPC ID. Null means one of the two
            // folder rows.
            if (node.data != null)
            {
                Npc npc = ThingMgr.Instance.FindThingByID((int)node.data) as Npc;
                
                tnode.m_Sex.selectedIndex = npc.Sex == g_emNpcSex.Male ? 0 : 1;
                // Corpses, the dead, puppets and zombies are greyed out and lose the kick button.
                // Only living members can be expelled.
                tnode.grayed = npc.IsCorpse || npc.IsDeath || npc.IsPuppet || npc.IsZombie;
                tnode.m_n11.visible = !tnode.grayed;
                tnode.m_Mode.selectedIndex = npc.IsDisciple ? 1 : 0;
                if (tnode.grayed)
                {
                    // Age is formatted with N0, so a fractional age such as 63.7 is rounded to
                    // "64".
                    tnode.tooltips = $"{npc.GetName()}\n已死亡\n享年{npc.Age:N0}岁";
                }
                else
                {
                    tnode.tooltips = $"{npc.GetName()}\n{(npc.Sex == g_emNpcSex.Female ? npc.Race.FemaleName : npc.Race.MaleName)}\n{npc.Age:N0}岁";
                }
                
                if (tnode.m_n11.visible)
                {
                    // The ID is captured so the confirm callback expels the NPC that was rendered
                    // here.
                    int id = npc.ID;
                    tnode.m_n11.onClick.Clear();
                    // Cleared first because this row may already have had a kick handler from an
                    // earlier render.
                    tnode.m_n11.onClick.Add(() =>
                    {
                        Wnd_Message.Show($"要将{npc.GetName()}驱逐出门派么？这将影响其他角色的情绪。", 2,
                            (rs) =>
                            {
                                // Only the "1" result from the message box expels the NPC. Any
                                // other result leaves it in the sect.
                                if (rs == "1")
                                {
                                    SchoolMgr.Instance.KickNpc(id);
                                }
                            }, true, "驱逐", 0, 0, string.Empty);
                    });
                }
            }
            else
            {
                // Folder rows reset every member-specific property explicitly, so nothing from a
                // member drawn earlier in this cell carries over.
                tnode.tooltips = null;
                tnode.grayed = false;
                tnode.m_n11.visible = false;
                // The folder's mode comes from its label text. "内门" (inner) uses mode 1, and every
                // other folder uses mode 0.
                if ((string)node.data2 == "内门")
                {
                    tnode.m_Mode.selectedIndex = 1;
                }
                else
                {
                    tnode.m_Mode.selectedIndex = 0;
                }
            }

        }
        protected override void OnShowUpdate(params object[] objs)
        {
            UILogicMgr.Instance.ShowMiniHelp(6);            
            // The technique group is shown only when the sect has at least one entry in GongList.
            UIInfo.m_gongGroup.visible = SchoolMgr.Instance.GongList.Count > 0;
            UIInfo.m_Mode.selectedIndex = SchoolMgr.Instance.Created ? 1 : 0;
            // Without a sect, the window stops after setting up the create button. The tree,
            // relations and statistics are not built, and creation is allowed only with at least
            // one disciple.
            if (!SchoolMgr.Instance.Created)
            {
                UIInfo.m_create.enabled = SchoolMgr.Instance.DiscipleCount > 0;
                UIInfo.m_createtip.visible = SchoolMgr.Instance.DiscipleCount == 0;                
                return;
            }
            if (SchoolMgr.Instance.Created)
            {
                UIInfo.m_frame.title = SchoolMgr.Instance.Name;
            }

            UIInfo.m_n32.selected = SchoolMgr.Instance.AutoCook;
            // Restores the saved food choice as the list selection. OnHide reads it back.
            UIInfo.m_n31.AddSelection(SchoolMgr.Instance.FoodIndex);

            UpdateNpcs();
            UpdateSchoolRelation();
            UpdateData();
        }
        private void UpdateNpcs()
        {
            // The tree is rebuilt from nothing each time, with the inner folder first and the
            // outer folder second.
            _treeView.root.RemoveChildren();
            TreeNode OutNode;
            TreeNode InNode;
            InNode = new TreeNode(true);
            InNode.data2 = "内门";
            InNode.data = null;
            OutNode = new TreeNode(true);
            OutNode.data2 = "外门";
            OutNode.data = null;
            _treeView.root.AddChild(InNode);
            _treeView.root.AddChild(OutNode);

            // Disciples are collected first and attached in a second pass, because a master may
            // come after its apprentice in NpcList.
            Dictionary<Npc, TreeNode> allDiscles = new Dictionary<Npc, TreeNode>();
            foreach (Npc npc in ThingMgr.Instance.NpcList)
            {
                // Only the player's own NPCs are listed, and visitors are excluded.
                if (!npc.IsPlayerThing || npc.IsVistor)
                {
                    continue;
                }
                // When m_n115 is unchecked, dead NPCs without an apprentice list, puppets and
                // zombies are hidden. When it is checked, they are all listed.
                if (!UIInfo.m_n115.selected)
                {
                    if (npc.IsDeath && npc.PropertyMgr.Practice.ApprenticeList == null || npc.IsPuppet || npc.IsZombie)
                    {
                        continue;
                    }
                }
                if (!npc.IsDisciple)
                {
                    // Non-disciples go under the outer folder, except NPCs whose race type is
                    // Puppet, which are never listed there.
                    if (npc.Race.RaceType != g_emNpcRaceType.Puppet)
                    {
                        OutNode.AddChild(new TreeNode(false) { data2 = npc.GetName(), data = npc.ID });
                    }
                }
                else
                {
                    // A disciple's node is a folder only if it has at least one apprentice, so
                    // that apprentices can be nested under it.
                    TreeNode xNode = new TreeNode(npc.PropertyMgr.Practice.ApprenticeList != null && npc.PropertyMgr.Practice.ApprenticeList.Count > 0) { data2 = npc.GetName(), data = npc.ID };
                    allDiscles[npc] = xNode;
                }
            }
            foreach (var kv in allDiscles)
            {
                // Disciples with no master, or flagged WaitReceive, sit directly under the inner
                // folder.
                if (kv.Key.PropertyMgr.Practice.Master == null || kv.Key.HasSpecialFlag(g_emNpcSpecailFlag.WaitReceive))
                {
                    InNode.AddChild(kv.Value);
                }
                else if (kv.Key.PropertyMgr.Practice.Master != null)
                {
                    TreeNode mn = null;
                    // The master's node is found only if the master was collected as a listed
                    // disciple. Otherwise the apprentice goes under the inner folder, as the
                    // comments say.
                    if (allDiscles.TryGetValue(kv.Key.PropertyMgr.Practice.Master, out mn))
                    {
                        if (mn != null)
                        {
                            mn.AddChild(kv.Value);
                        }
                        else
                        {//找不到师傅，成为大师兄
                            InNode.AddChild(kv.Value);
                        }
                    }
                    else
                    {//找不到师傅，成为大师兄
                        InNode.AddChild(kv.Value);
                    }
                }
            }
            // Everything is expanded after each rebuild, so earlier collapse states are not kept.
            _treeView.ExpandAll(_treeView.root);

        }

        private void UpdateSchoolRelation()
        {
            // Slider items go back to the pool and are taken again for each relation entry.
            UIInfo.m_relation.RemoveChildrenToPool();
            if (SchoolMgr.Instance.SchoolRelation != null)
            {
                foreach (KeyValuePair<int, float> kv in SchoolMgr.Instance.SchoolRelation)
                {
                    // Relations whose sect ID has no global data are skipped.
                    SchoolData sd = SchoolGlobleMgr.Instance.GetSchoolData(kv.Key);
                    if (sd != null)
                    {
                        UI_SchoolSlider ss = UIInfo.m_relation.AddItemFromPool() as UI_SchoolSlider;
                        ss.touchable = false;
                        ss.m_schoolname.text = sd.Name;
                        // Maps a relation of -1200..1200 onto a 0..100 slider. For example, 0
                        // becomes 50, 600 becomes 75 and -1200 becomes 0.
                        ss.value = (kv.Value + 1200f) / 2400f * 100f;
                        ss.m_value.text = kv.Value.ToString();
                        ss.tooltips = $"与{sd.Name}的好感度为:{kv.Value:N0}";
                    }
                }
            }
        }

        protected override void OnHide()
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.UpdateSchool, OnUpdateSchool);
            // The list selection is clamped to 0..2 before it is stored, so having no selection
            // (-1) is saved as 0.
            SchoolMgr.Instance.FoodIndex = Mathf.Clamp(UIInfo.m_n31.selectedIndex, 0, 2);
            SchoolMgr.Instance.AutoCook = UIInfo.m_n32.selected;
            UILogicMode_Select.Instance.ClearSelect();
        }

        private void OnUpdateSchool(Thing t, params object[] objs)
        {
            // Any UpdateSchool event redraws the whole window through the same path as showing it.
            OnShowUpdate();
        }

        protected override void OnShown(params object[] objs)
        {
            // Paired with the RemoveEvent in OnHide, so the handler is only active while the
            // window is shown.
            EventMgr.Instance.RegisterEvent(g_emEvent.UpdateSchool, OnUpdateSchool);
        }
    }
}
