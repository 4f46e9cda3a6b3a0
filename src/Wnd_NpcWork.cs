/*
 * Builds a grid for assigning work kinds to worker NPCs, together with a time plan panel. OnInit
 * fills the header m_n23 with the work kinds from OutFire up to, but not including, FightPlant,
 * skipping four kinds. OnShowUpdate adds one row per eligible worker, with a checkbox for each of
 * the same kinds in the same order, so a checkbox's index in its row matches its header item; the
 * hover highlight relies on this. Checkbox clicks enable or disable a behaviour, and the row's
 * combo box sets the NPC's VIP work and rebuilds the grid.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_NpcWork : Window
{
	//*Prop
	//*Var
	public UI_WindowNpcWork UIInfo;

	Panel_TimePlan PanelTime;

	public static Wnd_NpcWork Instance
	{
		get { return UILogicMgr.GetWindow<Wnd_NpcWork>(); }
	}

	protected override void OnInit()
	{
		UIInfo = UI_WindowNpcWork.CreateInstance();
		contentPane = UIInfo;
		closeButton = UIInfo.m_frame.m_n5;

		//*Data
		PanelTime = new Panel_TimePlan(UIInfo.m_n24);

		UIInfo.m_n23.RemoveChildrenToPool();
		// Same range and exclusions as the row loop in OnShowUpdate; if the two differ, header and
		// columns no longer line up.
		for (g_emBehaviourWorkKind ewk = g_emBehaviourWorkKind.OutFire; ewk < g_emBehaviourWorkKind.FightPlant; ewk++)
		{
			if (ewk == g_emBehaviourWorkKind.Xiulian || ewk == g_emBehaviourWorkKind.Rest || ewk == g_emBehaviourWorkKind.Care || ewk == g_emBehaviourWorkKind.Clean)
			{
				continue;
			}
			UI_ItemTextOnlyWork ites = UIInfo.m_n23.AddItemFromPool() as UI_ItemTextOnlyWork;
			ites.title = GameDefine.GetWorkName(ewk, false);
			ites.tooltips = GameDefine.workBehaviourDesc[ewk];
		}
		//*Event

		//*End
		Center();
	}

	void __clickVIP(EventContext context)
	{
		UI_ComboBox ub = context.sender as UI_ComboBox;
		Npc n = ub.data as Npc;
		// Changes are ignored for invalid NPCs and for NPCs whose rank is not Worker.
		if (!n.IsValid || n.Rank != g_emNpcRank.Worker)
		{
			return;
		}
		// Each combo value is a work kind's integer as a string, and index 0 always means None. If
		// SetVipWork succeeds, the whole grid is rebuilt so the VIP markers update.
		g_emBehaviourWorkKind wvip = (g_emBehaviourWorkKind)int.Parse(ub.value);
		if (ub.selectedIndex == 0)
		{
			wvip = g_emBehaviourWorkKind.None;
		}
		if (n.JobEngine.SetVipWork(wvip))
		{
			OnShowUpdate();
		}
	}
	protected override void OnShowUpdate(params object[] objs)
	{
		UILogicMgr.Instance.ShowMiniHelp(5, true);
		List<Npc> lisn = ThingMgr.Instance.NpcList;
		UIInfo.m_n15.RemoveChildrenToPool();
		for (int i = 0; i < lisn.Count; i++)
		{
			Npc n = lisn[i];
			// Only workers that are AtG and are not visitors, puppets or zombies get a row.
			if (!n.AtG || n.Rank != g_emNpcRank.Worker || n.IsVistor || n.IsPuppet || n.IsZombie)
			{
				continue;
			}

			UI_NpcWorkCheckList wordlist = UIInfo.m_n15.AddItemFromPool() as UI_NpcWorkCheckList;
			wordlist.m_n14.text = n.Name;
			// m_Die state 1 marks a dead NPC, 2 one that cannot act, and 0 any other.
			if (n.IsDeath)
			{
				wordlist.m_Die.selectedIndex = 1;
			}
			else if (!n.CanDoAction)
			{
				wordlist.m_Die.selectedIndex = 2;
			}
			else
			{
				wordlist.m_Die.selectedIndex = 0;
			}

			// vipInit is true only while a pooled combo box has no items yet. The items are
			// rebuilt on every show, but the onChanged handler is added only on the first fill, so
			// a reused row does not get it twice.
			bool vipInit = wordlist.m_n17.items.Length == 0;//初始化
			{
				List<string> names = new List<string>() { "无" };
				List<string> values = new List<string>() { "0" };
				// The options are the first entry, then Treat, then each kind from Cooking up to
				// FightPlant that the NPC's BehaviouSetting contains.
				names.Add(GameDefine.GetWork((int)g_emBehaviourWorkKind.Treat));
				values.Add(((int)g_emBehaviourWorkKind.Treat).ToString());
				for (g_emBehaviourWorkKind ewk = g_emBehaviourWorkKind.Cooking; ewk < g_emBehaviourWorkKind.FightPlant; ewk++)
				{
					if (!n.JobEngine.BehaviouSetting.ContainsKey(ewk))
					{
						continue;
					}
					names.Add(GameDefine.GetWork((int)ewk));
					values.Add(((int)ewk).ToString());
				}
				wordlist.m_n17.items = names.ToArray();
				wordlist.m_n17.values = values.ToArray();
				if (vipInit)
				{
					wordlist.m_n17.onChanged.Add(__clickVIP);
				}
			}
			wordlist.m_n17.value = ((int)n.JobEngine.VipWork).ToString();//显示
			wordlist.m_n17.data = n;//存数据
			#region 显示工作
			wordlist.m_n13.RemoveChildrenToPool();
			Dictionary<g_emBehaviourWorkKind, int> lis = n.JobEngine.BehaviouSetting;
			for (g_emBehaviourWorkKind ewk = g_emBehaviourWorkKind.OutFire; ewk < g_emBehaviourWorkKind.FightPlant; ewk++)
			{
				if (ewk == g_emBehaviourWorkKind.Xiulian || ewk == g_emBehaviourWorkKind.Rest || ewk == g_emBehaviourWorkKind.Care || ewk == g_emBehaviourWorkKind.Clean)
				{
					continue;
				}
				// A checkbox is added for every header column, even one that is disabled, so
				// column indices stay aligned.
				UI_NpcWorkCheckbox ctl = wordlist.m_n13.AddItemFromPool() as UI_NpcWorkCheckbox;
				ctl.m_Love.selectedIndex = 0;

				if (!lis.ContainsKey(ewk) || n.JobEngine.CheckBehaviourBan(ewk))
				{
					ctl.enabled = false;
				}
				else
				{
					ctl.enabled = true;
				}

				if (lis.ContainsKey(ewk))
				{
					int d = lis[ewk];
					// A negative setting value shows as unchecked.
					ctl.selected = (d >= 0);
					int hlevel = 0;
					string skilllvstr = string.Empty;
					string tip = GameDefine.GetWorkName(ewk) + "\n";
					if (n.JobEngine.VipWork == ewk)
					{
						tip += "(特别关注)\n";
					}
					if (GameDefine.BehaviourWorkSkilldescDic.ContainsKey(ewk))
					{
						g_emNpcSkillType skt = GameDefine.BehaviourWorkSkilldescDic[ewk];
						tip += string.Format("相关技能:{0}", GameDefine.GetSkillDesc(skt, n));
						// The skill's love level drives m_Love. The level number is the ceiling of
						// the evaluation's x component and is shown only when the behaviour is not
						// banned.
						hlevel = n.PropertyMgr.SkillData.GetSkillLove(skt);
						if (!n.JobEngine.CheckBehaviourBan(ewk))
						{
							skilllvstr = Mathf.CeilToInt(n.PropertyMgr.SkillData.GetSkillEvaluate(skt).x).ToString();
						}
					}
					else
					{
						tip += string.Format("相关技能:无");
					}
					ctl.m_level.text = skilllvstr;
					ctl.m_Love.selectedIndex = hlevel;
					ctl.tooltips = tip + "\n\n" + GameDefine.workBehaviourDesc[ewk];
					// data and data2 carry the NPC and work kind that ClickItem reads back.
					ctl.data = n;
					ctl.data2 = ewk;
					ctl.m_VIP.selectedIndex = n.JobEngine.VipWork == ewk ? 1 : 0;
					ctl.onClick.Add(ClickItem);
					ctl.onRollOver.Add(ItemRoolOver);
					ctl.onRollOut.Add(ItemRoolOut);
				}
			}
			#endregion
		}
		PanelTime.OnShow();
	}

	private void ClickItem(EventContext context)
	{
		UI_NpcWorkCheckbox ctl = context.sender as UI_NpcWorkCheckbox;
		// In TeachMode an uncheck is reverted and no change is sent.
		if (GameMain.Instance.TeachMode && !ctl.selected)
		{
			ctl.selected = true;
			return;
		}
		Npc n = ctl.data as Npc;
		if (!n.IsValid || n.Rank != g_emNpcRank.Worker)
		{
			return;
		}
		g_emBehaviourWorkKind wvip = (g_emBehaviourWorkKind)ctl.data2;
		n.JobEngine.ChangeBehaviourEnable(wvip, ctl.selected);
		// Carry also toggles Clean, which has no column of its own.
		if (wvip == g_emBehaviourWorkKind.Carry)
		{
			n.JobEngine.ChangeBehaviourEnable(g_emBehaviourWorkKind.Clean, ctl.selected);
		}
	}

	private void ItemRoolOver(EventContext context)
	{
		UI_NpcWorkCheckbox ctl = context.sender as UI_NpcWorkCheckbox;
		// The hovered checkbox's column index is used to highlight that column in every row and in
		// the header.
		int index = (ctl.parent as GList).GetChildIndex(ctl);
		foreach (UI_NpcWorkCheckList item in UIInfo.m_n15.GetChildren())
		{
			UI_NpcWorkCheckbox icbox = item.m_n13.GetChildAt(index) as UI_NpcWorkCheckbox;
			if (icbox != null)
			{
				icbox.m_HighLight.selectedIndex = 1;
			}
		}
		UI_ItemTextOnlyWork titem = UIInfo.m_n23.GetChildAt(index) as UI_ItemTextOnlyWork;
		if (titem != null)
		{
			titem.m_HighLight.selectedIndex = 1;
		}
	}

	private void ItemRoolOut(EventContext context)
	{
		UI_NpcWorkCheckbox ctl = context.sender as UI_NpcWorkCheckbox;
		int index = (ctl.parent as GList).GetChildIndex(ctl);
		foreach (UI_NpcWorkCheckList item in UIInfo.m_n15.GetChildren())
		{
			UI_NpcWorkCheckbox icbox = item.m_n13.GetChildAt(index) as UI_NpcWorkCheckbox;
			icbox.m_HighLight.selectedIndex = 0;
		}
		UI_ItemTextOnlyWork titem = UIInfo.m_n23.GetChildAt(index) as UI_ItemTextOnlyWork;
		titem.m_HighLight.selectedIndex = 0;
	}

	protected override void OnHide()
	{
		PanelTime.OnHide();
		// Hiding also clears the current selection in the select mode.
		UILogicMode_Select.Instance.ClearSelect();
	}

	protected override void OnUpdate()
	{
		PanelTime.OnUpdate(Time.deltaTime);
		base.OnUpdate();
	}
}
