/*
 * Displays and refreshes one NPC's cultivation state in a FairyGUI panel. UpdateData(Npc) only
 * stores the NPC, so it must come before OnShow, OnUpdate and the click handlers, all of which
 * read npc. OnShow rebuilds the slower-changing content: toggles, bottleneck markers, secret-art
 * and spell lists, and combat stats. It then subscribes to NpcPracticeChange so the same rebuild
 * runs whenever this NPC's practice changes. OnUpdate runs every frame: it picks a display mode
 * from the NPC's state and refreshes the progress bars, the bottleneck countdown held in ColdDown,
 * and the efficiency indicators. OnHide unsubscribes and drops ColdDown.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ObnoVo;
using ObnoVo.Fight;
using ObnoVo.UI.InGame;

public class Panel_NpcPractice : Panel_Base
{
	private UI_NpcPracticePanel Panel;//修心面板
	private Npc npc;

	private UI_NickItem[] flags;//断针
	/// <summary>
	/// Holds the countdown label of the active bottleneck only while a countdown applies; OnUpdate
	/// rewrites its text every frame, and null means nothing needs ticking.
	/// </summary>
	GObject ColdDown = null;//断针冷却

	public Panel_NpcPractice(UI_NpcPracticePanel p)
	{
		Panel = p;
		Panel.m_n149.onClick.Add(() =>
		{
			// Pending recruits (WaitReceive) count against the cap along with current disciples;
			// for example, with a cap of 10, 8 disciples and 2 waiting, 10 >= 10 shows the message
			// instead of promoting.
			if (SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple) +
				SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitReceive) >= SchoolMgr.Instance.GetDiscipleMax())
			{
				Wnd_Message.Show($"内门弟子数量达到上限:{SchoolMgr.Instance.GetDiscipleMax()}。\n内门弟子数量受门派规模影响。\n你可以扩大门派规模或者将其他弟子踢出门派。");
			}
			else
			{
				SchoolMgr.Instance.UpNpc2Disciple(npc);
				Wnd_NpcInfo.Instance.Hide();
			}
		});
		//断针
		flags = new UI_NickItem[8]{ Panel.m_n106.m_nick1,
										Panel.m_n106.m_nick2,
										Panel.m_n106.m_nick3,
										Panel.m_n106.m_nick4,
										Panel.m_n106.m_nick5,
										Panel.m_n106.m_nick6,
										Panel.m_n106.m_nick7,
										Panel.m_n106.m_nick8 };
		Panel.m_gongname.onClick.Add(ShowGong);
		Panel.m_stagename.onClick.Add(ShowGong);
		Panel.m_n249.onClick.Add(() => { Wnd_SkillTree.Instance.ShowTree(npc); });
		Panel.m_n261.onClick.Add(() =>
		{
			if (npc == null) return;
			// The toggle is inverted: selected means CloseEatP is false, which matches how
			// UpdateData sets selected from !CloseEatP.
			npc.CloseEatP = !Panel.m_n261.selected;
		});
		Panel.m_n262.onClick.Add(() =>
		{
			if (npc == null) return;
			npc.HardZJ = Panel.m_n262.selected;
		});
	}

	private void ShowGong()
	{
		Wnd_SelectGongs2.Instance.Select(npc, null, npc.PropertyMgr.Practice.Gong.Name);
	}

	void OnSelectMaster(List<int> npcids)
	{
		// Only the first id is used; the found thing is cast with as, so a non-Npc id passes null
		// to PreApprentice.
		if (npcids != null && npcids.Count > 0)
		{
			int id = npcids[0];
			npc.PropertyMgr.Practice.PreApprentice(null, ThingMgr.Instance.FindThingByID(id) as Npc);
		}
	}


	/// <summary>
	/// Rebuilds everything that does not need per-frame refresh; it is called from OnShow and on
	/// each NpcPracticeChange event for this NPC.
	/// </summary>
	private	void UpdateData()
	{
		// The eating toggle works only for player-owned NPCs that are not visitors, puppets or
		// zombies, and m_n262 is shown only when that toggle is enabled.
		Panel.m_n261.enabled = npc.IsPlayerThing && !npc.IsVistor && !npc.IsPuppet && !npc.IsZombie;
		Panel.m_n261.selected = !npc.CloseEatP;
		Panel.m_n262.visible = Panel.m_n261.enabled;
		Panel.m_n262.selected = npc.HardZJ;
		Panel.m_canwu.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
		Panel.m_prank.text = GameDefine.GongStageLevelTxt[npc.PropertyMgr.Practice.GongStateLevel];

		// Cleared first so a countdown label from an earlier rebuild stops ticking unless this
		// pass finds an active countdown again.
		ColdDown = null;
		NpcPractice p = npc.PropertyMgr.Practice;
		//断针情况
		if (p.Gong != null)
		{
			Panel.m_gongelement.m_Fouls.selectedIndex = (int)p.Gong.ElementKind;
			Panel.m_gongname.title = p.Gong.DisplayName;
			Panel.m_gongname.tooltips = p.Gong.Desc;
			if (p.CurStage != null)
			{
				for (int i =0;i< flags.Length;i++)
				{
					UI_NickItem item = flags[i];                    
                    item.visible = false;
					// m_Dir picks the label side: index 0 uses the right button, anything else the
					// left. Both sides start grayed and only the active neck's button is ungrayed.
					GButton bnt = item.m_Dir.selectedIndex == 0 ? item.m_right.asButton : item.m_left.asButton;
					item.m_left.grayed = true;
					item.m_right.grayed = true;

					if (i < p.CurStage.Necks.Count)
					{
						item.visible = true;
						GongStageNeck neck = p.CurStage.Necks[i];
						bnt.title = string.Format("{0}", neck.DisplayName);
						// neck.Location is a fraction measured up from the bar's bottom edge; with
						// bar y 100, height 200 and Location 0.25, the marker sits at y = 100 +
						// 200 - 50 = 250.
						item.SetXY(item.x,Panel.m_n106.m_bar_v.y + Panel.m_n106.m_bar_v.height - Panel.m_n106.m_bar_v.height * neck.Location);
						item.tooltips = neck.Desc;
						// This local shadows the field; the field is set explicitly further down
						// only when a countdown should tick.
						GObject ColdDown = bnt.GetChild("ColdDown");
						ColdDown.text = string.Empty;
						// A neck is interactive only when it is the NPC's current neck, the NPC is
						// touching it, can do magic, and is player-owned.
						if (p.NeckIndex == i
                            && p.TouchNeck
                            && npc.CanDoMagic()
                            && npc.IsPlayerThing)
						{
                            bnt.grayed = false;
							// Handlers are cleared before adding so repeated rebuilds do not stack
							// several ShowOrUpdate calls on one click.
							bnt.onClick.Clear();
                            ((FairyGUI.GComponent)bnt).GetTransitionAt(0).Play();
							if (npc.IsPlayerThing && !npc.IsVistor)
							{
								bnt.onClick.Add(() => 
								{
									if (bnt.grayed)
									{
										return;
									}
									Wnd_BrokenNeck.Instance.ShowOrUpdate(npc);
								});
							}
							// The countdown is shown and tracked only while positive and while the
							// NPC lacks FLAG_PRACTICEDIE.
							if (neck.NeckCountdown > 0 && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
							{
                                ColdDown.text = GameDefine.Time2String(p.GetNeckCountdown(), false);
								this.ColdDown = ColdDown;
							}
						}
                        else
                        {
                            ((FairyGUI.GComponent)bnt).GetTransitionAt(0).Stop();
                        }
                    }	
				}
			}
		}
		// Items go back to the pool before the list is refilled, so each rebuild shows the current
		// Magics without duplicates.
		Panel.m_mijis.RemoveChildrenToPool();
		if (npc.PropertyMgr.Practice.Magics != null)
		{
			for (int i = 0; i < npc.PropertyMgr.Practice.Magics.Count; i++)
			{
			   string m = npc.PropertyMgr.Practice.Magics[i];
                MagicDef mdef = PracticeMgr.Instance.GetMagicDef(m); 
                UI_ItemMiji item = Panel.m_mijis.AddItemFromPool() as UI_ItemMiji;
				item.title = mdef.DisplayName;
				item.tooltips = mdef.Desc;
				item.icon = mdef.Icon;
			}
		}
        Panel.m_shufa.RemoveChildrenToPool();
        if (npc.FightBody.Skills.Count > 0)
        {
            foreach (var item in npc.FightBody.Skills)
            {
                var mdef = FightMgr.Instance.GetSkillDef(item.Key);
                // Skills whose definition has ShowInUI at or below zero are left out of the list.
                if (mdef.ShowInUI <= 0) { continue; }
                UI_ItemMiji item1 = Panel.m_shufa.AddItemFromPool() as UI_ItemMiji;
                item1.title = mdef.DisplayName;
                item1.tooltips = FightDefine.GetSkillDesc(mdef.Name, npc);
                item1.icon = mdef.GetIcon();
            }
        }
        //战斗属性列表
        string[] Names = { 
            "法宝战斗强度:{0:N0}",
            "法宝灵气容量:{0:N0}",
            "法宝回灵速度:{0:F1}/秒",
            "法宝攻击间隔:{0:F1}秒",
            "法宝飞行速度:{0:F0}米/秒",
            "法宝转弯速度:{0:F0}度/秒",
            "术法伤害加成:{0:P1}",
            "术法冷却缩短:{0:P1}",
            "术法消耗加成:{0:P1}",
            "护盾强度:{0:N2}点/灵气",
        };
        float value;
        ItemThing fabao = npc.Equip.GetEquip(g_emEquipType.AtkFabao);			
        for (int i = 0;i < Panel.m_FightPs.numChildren;i++)
        {
            GLabel item = Panel.m_FightPs.GetChildAt(i).asLabel;
            value = 0;
            // Without an attack fabao, rows 0–5 read 0, while rows 6–9 depend only on NPC
            // properties.
            if (fabao == null && i >= 0 && i <= 5)
            {
                value = 0;
            }
            else
            {                    
                switch (i)
                {
                    // For example, AttackPower 100 with NpcFight_FabaoPowerAddP 0.2 gives 100 ×
                    // 1.2 = 120, shown as "120".
                    case 0: value = fabao.Fabao.GetProperty(g_emFaBaoP.AttackPower) * (1 + npc.GetProperty("NpcFight_FabaoPowerAddP")); break;
                    case 1: value = fabao.MaxLing; break;
                    case 2: value = fabao.Fabao.GetProperty(g_emFaBaoP.LingRecover) * (1 + npc.GetProperty("NpcFight_FabaoLingRecoverAddP")); break;
                    case 3: value = fabao.Fabao.GetProperty(g_emFaBaoP.AttackRate) * (1 + npc.GetProperty("NpcFight_FabaoCoolDownAddP")); break;
                    case 4: value = fabao.Fabao.GetProperty(g_emFaBaoP.FlySpeed) * (1 + npc.GetProperty("NpcFight_FabaoFlySpeedAddP")); break;
                    case 5: value = fabao.Fabao.GetProperty(g_emFaBaoP.RotSpeed) * (1 + npc.GetProperty("NpcFight_FabaoTurnSpeedAddP")); break;
                    case 6: value = npc.GetProperty("NpcFight_SpellPowerAddP"); break;
                    case 7: value = npc.GetProperty("NpcFight_SpellCoolDownAddP"); break;
                    case 8: value = npc.GetProperty("NpcFight_SpellLingCostAddP"); break;
                    // Shield value = base rate × (1 + percent bonus) + flat equipment bonus; for
                    // example, 2 × 1.5 + 0.5 = 3.50.
                    case 9: value = npc.GetProperty("NpcFight_ShieldConversionRate") * (1 + npc.GetProperty("NpcFight_ShieldConversionRateAddP")) + npc.GetProperty("NpcFight_ShieldConversionEquipAdd"); break;
                }                
            }
            {
                item.title = String.Format(Names[i], value);
                item.tooltips = item.title;
            }
        }
    }

	public override void OnShow(object[] objs = null)
	{
		UpdateData();
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
	}

	void OnNpcPracticeChange(Thing t, object[] objs)
	{
		// The event fires for any thing, so events about other NPCs are ignored.
		if (t != this.npc)
			return;
		UpdateData();
	}

	public override void OnHide()
	{
		ColdDown = null;
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
	}

	public override void OnUpdate(float dt)
	{
		NpcPractice p = npc.PropertyMgr.Practice;
		// Because && binds tighter than ||, mode 1 applies when (a Gong exists and the NPC is not
		// waiting to be received) or the NPC is a disciple. Mode 0 then becomes 3 outside practice
		// mode, and WorkBroken overrides everything with mode 2.
		Panel.m_Mode.selectedIndex = p.Gong != null && !npc.HasSpecialFlag(g_emNpcSpecailFlag.WaitReceive) || npc.IsDisciple ? 1 : 0;
		if (Panel.m_Mode.selectedIndex == 0 && !SchoolMgr.Instance.Practice) //不在修行模式
		{
			Panel.m_Mode.selectedIndex = 3; //打坐
		}

		if (npc.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
		{
			Panel.m_Mode.selectedIndex = 2;
		}

		if (Panel.m_Mode.selectedIndex == 1)
		{
			Panel.m_n251.visible = npc.PropertyMgr.Practice.TreeActived;
			// This is a percentage of the current stage's requirement: 300 of 1200 shows 25.
			Panel.m_n106.value = p.StageValue / p.CurStage.Value * 100;
			Panel.m_n126.text = string.Format("{0:0}/{1}", p.StageValue, p.CurStage.Value);
			Panel.m_stagename.title = p.CurStage.DisplayName;
			Panel.m_stagename.tooltips = p.CurStage.Desc;
			Panel.m_masterrank.text = string.Format("{0}代弟子", GameUlt.Num2Chinese(p.MasterRank + 1));
			if (p.NextStage != null)
			{
				Panel.m_nextstage.title = p.NextStage.DisplayName;
				Panel.m_nextstage.tooltips = p.NextStage.Desc;
			}
			else if (npc.PropertyMgr.Practice.GodCount == 0)
			{
				Panel.m_nextstage.tooltips = String.Empty;
				{
					Panel.m_nextstage.title = "无";
				}
			}
			else
			{
				Panel.m_nextstage.tooltips = "飞升滞留次数";
				Panel.m_nextstage.title = string.Format("滞留{0}次", npc.PropertyMgr.Practice.GodCount);
			}
			Panel.m_n127.value = npc.Needs.GetNeedValue(g_emNeedType.MindState);
			int mindlevel = npc.Needs.GetNeedLevel(g_emNeedType.MindState);
			Panel.m_n119.text = GameDefine.MindState2Txt[mindlevel];
			if (p.Master != null)
			{
				Panel.m_master.visible = true;
				Panel.m_master.text = "师父:" + p.Master.GetName();
			}
			else
			{
				Panel.m_master.visible = false;
			}
			if (p.GoldLevel > 0)
			{
				Panel.m_Gold.visible = true;
				Panel.m_n155.text = string.Format("{0}品", GameUlt.Num2BigString(p.GoldLevel));
				Panel.m_n226.tooltips = string.Format("金丹灵气：{0:N0}\n上品金丹(1-3)：丹成上品，此世有成仙之契机。\n中品金丹(4-6):丹成中品，修成元婴已是极限，若想飞升，倍加艰难。\n下品金丹(7-9):丹成下品，想修成元婴也将阻难重重。", p.GoldLing);
			}
			else
			{
				Panel.m_Gold.visible = false;
				Panel.m_n155.text = string.Empty;
			}

			Panel.m_Neck.selectedIndex = (p.TouchNeck ? 1 : 0);
			if (ColdDown != null)
			{
				ColdDown.text = GameDefine.Time2String(p.GetNeckCountdown(), false);
			}
			//滞留惩罚
			Panel.m_tianqian.text = string.Format("     {0:F0}", npc.PropertyMgr.Practice.GetPenalty());
			//各效率计算
			UpdataSpeed();
		}
		else if (Panel.m_Mode.selectedIndex == 0)
		{
			// Foundation progress is measured against a fixed 25000; for example, 12500 gives 50.
			Panel.m_zhuji.value = p.ZhuJiValue / 25000 * 100;
			Panel.m_n125.text = string.Format("{0:0}/{1}", p.ZhuJiValue, 25000);
			Panel.m_n149.visible = npc.PropertyMgr.Practice.IsZhuJi;
			// The promote button is disabled while the NPC awaits reception or cannot act, and the
			// text then explains whose action is pending.
			Panel.m_n149.enabled = !npc.PropertyMgr.Practice.IsWaitReceive() && npc.CanDoAction;
			if (!Panel.m_n149.enabled)
			{
				Npc m = npc.PropertyMgr.Practice.Master;
				if (m != null)
				{
					string job = "发呆";
					if (m.JobEngine.CurJob != null)
					{
						job = m.JobEngine.CurJob.jobdef.DisplayName;
					}
					Panel.m_n156.text = string.Format("等待师父{1}完成{0}。", job, m.GetName());
				}
				else
				{
					Panel.m_n156.text = "正在感悟天地";
				}   
			}
			else
			{
				Panel.m_n156.text = string.Empty;
			}
		}
		else if (Panel.m_Mode.selectedIndex == 2)
		{
			if (!World.Instance.IsRealMode)
			{
				// Insight is measured against 500: 250 gives 50 on the bar and "50%" in the text.
				// In real mode the value is hidden as unknown.
				Panel.m_broken.value = p.UnderstandV / 500 * 100;
				Panel.m_n163.text = string.Format("{0:P0}", Panel.m_broken.value / 100);
			}
			else
			{
				Panel.m_broken.value = 0;
				Panel.m_n163.text = "未知";
			}
		}
		base.OnUpdate(dt);
	}

	/// <summary>
	/// Each indicator gets an index from GetPlusFlag. The baseline and step differ per factor, for
	/// example 0.3 for location and 0.06 for season.
	/// </summary>
	private void UpdataSpeed()
	{
		float speed = npc.PropertyMgr.Practice.GetFiveBaseEfficiency(); //五行
		Panel.m_n215.m_Mode.selectedIndex = GetPlusFlag(speed, 1f, 0.1f);
		speed = 1f;
		if (npc.PropertyMgr.Practice.Gong.ElementKind != g_emElementKind.None)
		{
			float  el = npc.map.GetElementPower(npc.Key, npc.PropertyMgr.Practice.Gong.ElementKind);
			speed = GameDefine.GetValueByMap(GameDefine.ElementPower2PracticeEfficiency, el);
		}
		Panel.m_n212.m_Mode.selectedIndex = GetPlusFlag(speed, 1f, 0.1f);
		//修行效果
		speed = npc.PropertyMgr.Practice.GetMasterEffect();
		Panel.m_n213.m_Mode.selectedIndex = GetPlusFlag(speed, 1f, 0.1f);

		//场地效率
		speed = 1f;
		if (npc.InBuilding != null)
		{
			speed = npc.InBuilding.PracticeEffectiveness;
		}
		else
		{
			TerrainDef t = npc.map.Terrain.GetTerrain(npc.Key);
			speed = t.PracticeEffectiveness;
		}
		Panel.m_n208.m_Mode.selectedIndex = GetPlusFlag(speed, 1f, 0.3f);

		//灵气浓度
		float ling = npc.map.GetLing(npc.Key);
		// Ling concentration maps linearly: ling 50 gives 1.2, which equals the baseline and so
		// gives index 5.
		speed = 0.2f + ling / 50f;
		Panel.m_n209.m_Mode.selectedIndex = GetPlusFlag(speed, 1.2f, 0.1f);

		//情绪状态效率
		speed = npc.GetProperty("EmotionEfficiency"); //绪状态
		Panel.m_n210.m_Mode.selectedIndex = GetPlusFlag(speed, 0.9f, 0.1f);

		//心境状态效率
		speed = GameDefine.MindState2PracticeSpeed[npc.Needs.GetNeedLevel(g_emNeedType.MindState)];
		Panel.m_n211.m_Mode.selectedIndex = GetPlusFlag(speed, 1f, 0.1f);

		//季节修行
		speed = npc.PropertyMgr.Practice.Season2Practice(g_emElementKind.None);
		Panel.m_n259.m_Mode.selectedIndex = GetPlusFlag(speed, 1f, 0.06f);
	}

	/// <summary>
	/// Maps v to an index from 0 to 10, with 5 meaning v equals b, above 5 meaning better and below
	/// 5 meaning worse, one step per offset and at most five steps each way. For example, v=1.25,
	/// b=1, offset 0.1 gives ceil(2.5)=3, so 8; v=0.85 gives ceil(1.5)=2, so 3.
	/// </summary>
	private int GetPlusFlag(float v, float b, float offset)
	{
		int returnValue = 0;
		int sign = 1;
		if (v >= b)
		{
			v -= b;
			returnValue = Mathf.Clamp(Mathf.CeilToInt(v / offset), 0, 5);
		}
		else
		{
			v = b - v;
			returnValue = Mathf.Clamp(Mathf.CeilToInt(v / offset), 0, 5);
			sign = -1;
		}
		return returnValue * sign + 5;
	}

	/// <summary>
	/// Only stores the NPC without refreshing the panel; OnShow or a practice-change event performs
	/// the rebuild.
	/// </summary>
	public void UpdateData(Npc me)
	{
		npc = me;
	}

}
