/*
 * Shows one NPC's profile, made of name, lead flag, race and age, a radar of base stats, back
 * stories, skill bars, banned jobs, features and relations, and for a lead NPC an editable list of
 * experiences paid for from a point budget. UpdateData is the entry point: it stores the NPC,
 * fills every section, calls UpdateSkill, and for a lead with updateex set it rebuilds the
 * experience list through UpdateExperience. Experience clicks change the NPC's data, adjust the
 * shared EPoint total, refresh the rest of the panel without rebuilding the list, then re-gray
 * buttons in UpdateExperienceState. Between OnShow and OnHide, health and property events for the
 * current NPC redraw the skills or the whole panel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;
using Random = UnityEngine.Random;

public class Panel_NpcPropertyPanel : Panel_Base
{
	/// <summary>
	/// Radar view created on the first UpdateData and reused afterwards; it receives the six values
	/// built there.
	/// </summary>
	private StarofDavid SoDObj;

	private UI_NpcPropertyPanel Panel;

	private Npc npc;

	/// <summary>
	/// Skill types whose bars are hidden when the NPC's rank is Disciple.
	/// </summary>
	private List<g_emNpcSkillType> WorkNotHave = new List<g_emNpcSkillType>
	{
		g_emNpcSkillType.Cooking,
		g_emNpcSkillType.Building,
		g_emNpcSkillType.Farming,
		g_emNpcSkillType.Mining
	};

	/// <summary>
	/// Display order of the skill bars; UpdateSkill treats each run of four as one group, so index
	/// i belongs to group i / 4 (0 to 2) when summing.
	/// </summary>
	private g_emNpcSkillType[] skills = new[]
	{
		//Mining, Farming, Building, Manual, 
		g_emNpcSkillType.Mining,
		g_emNpcSkillType.Farming,
		g_emNpcSkillType.Building,
		g_emNpcSkillType.Manual,

		//SocialContact, Art, Cooking, Medicine,
		g_emNpcSkillType.SocialContact,
		g_emNpcSkillType.Art,
		g_emNpcSkillType.Cooking,
		g_emNpcSkillType.Medicine,

		// Fight, Qi, DouFa, DanQi,
		g_emNpcSkillType.Fight,
		g_emNpcSkillType.Qi,
		g_emNpcSkillType.DouFa,
		g_emNpcSkillType.DanQi,
	};

	public Panel_NpcPropertyPanel(UI_NpcPropertyPanel p)
	{
		Panel = p;
		// The experience-list click handler is attached once here; the list items are rebuilt many
		// times, but this handler stays.
		Panel.m_n143.m_n149.onClickItem.Add(OnClickItem);
	}

	/// <summary>
	/// Optional per-skill values shown as a global marker on each bar; while null the marker is
	/// switched off.
	/// </summary>
	private Dictionary<g_emNpcSkillType, float> GNpcSkillMaxScore;

	public void SetUpdateNpcsMaxSkillScore(Dictionary<g_emNpcSkillType, float> datas)
	{
		GNpcSkillMaxScore = datas;
	}

	public override void OnShow(object[] objs = null)
	{
		// Both handlers ignore events for any NPC other than the one last passed to UpdateData.
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcHealthChanged, OnNpcHealthChanged);
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);
	}

	private void OnNpcHealthChanged(Thing t, object[] objs)
	{
		if (t != npc)
		{
			return;
		}
		UpdateSkill();
	}

	private void OnNpcPropertyChange(Thing t, object[] objs)
	{
		if (t != npc)
		{
			return;
		}

		UpdateData(npc);
	}

	public override void OnHide()
	{
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcHealthChanged, OnNpcHealthChanged);
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);
	}

	private string GetTip(GObject gobj, object obj)
	{
		g_emNpcSkillType sk = (g_emNpcSkillType)obj;
		return GameDefine.GetSkillDesc(sk, npc);
	}


	bool doorani = false;
	/// <summary>
	/// Rebuilds the skill bars and highlights the group with the highest total. A hidden or
	/// skill-less entry adds nothing to its group sum.
	/// </summary>
	void UpdateSkill()
	{
		Panel.m_n11.RemoveChildrenToPool();
		float[] sum = new float[3];

		for (int i = 0; i < skills.Length; i++)
		{
			var type = skills[i];
			var item = Panel.m_n11.AddItemFromPool() as UI_SkillProgressBarDouble;

			if (npc.Rank == g_emNpcRank.Disciple && WorkNotHave.Contains(type))
			{
				// The item is still taken from the pool and only hidden, so each pooled position
				// keeps matching its entry in skills.
				item.visible = false;
				continue;
			}
			item.visible = true;

			Vector2 v = npc.PropertyMgr.SkillData.GetSkillEvaluate(type);
			NpcSkillData.NpcSkillUnit NpcSkill = npc.PropertyMgr.SkillData.GetSkill(type);
			if (NpcSkill == null)
			{
				continue;
			}
			sum[i / 4] += v.y;
			item.max = 50f;
			item.value = v.y;
			// The second bar shows v.x against a 50 maximum, clamped to 0..1: v.x 25 gives 0.5 and
			// v.x 80 gives 1.
			item.m_bar2.scaleX = Mathf.Clamp(v.x / 50f, 0, 1);


			var tip = $"SkillAbility_{type}";
			item.SetTooltip(GetTip, type);

			item.m_level.text = string.Format("{0:N0}", v.x);
			item.m_text.text = GameDefine.GetSkillName(type, npc.Rank == g_emNpcRank.Disciple);
			item.m_Love.SetSelectedIndex(NpcSkill.Love);
			item.m_icon.url = GameDefine.GetSkillIcon(type);
			item.m_Ban.SetSelectedIndex(NpcSkill.Ban ? 1 : 0);
			if (GNpcSkillMaxScore != null)
			{
				item.m_G.selectedIndex = 1;
				// Indexed directly, so the dictionary needs an entry for each type in skills that
				// reaches this line.
				item.m_globle.value = GNpcSkillMaxScore[type];
			}
			else
			{
				item.m_G.selectedIndex = 0;
			}

			// A banned skill overrides the values set above: no love marker, an empty bar and a
			// dash for the level.
			if (NpcSkill.Ban)
			{
				item.m_Love.SetSelectedIndex(0);
				item.value = 0;
				item.m_level.text = "-";
			}
		}

		Panel.m_Gl0.m_Level.selectedIndex = 0;
		Panel.m_Gl1.m_Level.selectedIndex = 0;
		Panel.m_Gl2.m_Level.selectedIndex = 0;
		// Only a strict maximum is highlighted; with sums 10, 10, 4 no group wins and all three
		// stay at index 0.
		if (sum[0] > sum[1] && sum[0] > sum[2])
		{
			Panel.m_Gl0.m_Level.selectedIndex = 1;
		}
		else if (sum[1] > sum[0] && sum[1] > sum[2])
		{
			Panel.m_Gl1.m_Level.selectedIndex = 1;
		}
		else if (sum[2] > sum[0] && sum[2] > sum[1])
		{
			Panel.m_Gl2.m_Level.selectedIndex = 1;
		}
	}


	public void PlayDoorAni(bool reverse = false)
	{
	}

	/// <summary>
	/// Plays the lead-status transition forward, or backward when reverse is true.
	/// </summary>
	public void PlayExpAni(bool reverse = false)
	{
		if (!reverse)
		{
			Panel.GetTransition("ExpAni").Play();
		}
		else
		{
			Panel.GetTransition("ExpAni").PlayReverse();
		}
	}


	/// <summary>
	/// hasname is not read here. updateex false skips rebuilding the experience list, which
	/// OnClickItem relies on.
	/// </summary>
	public void UpdateData(Npc n, bool hasname = true, bool updateex = true)
	{
		var oldNpc = npc;
		npc = n;

		Panel.m_n32.text = npc.Name;
		//改变VIP状态
		Panel.m_VIP.selectedIndex = npc.IsLead ? 1 : 0;

		// Compares old and new lead status: lead to non-lead plays the transition in reverse,
		// non-lead to lead plays it forward, and no change plays nothing. With no previous NPC, a
		// lead plays forward and a non-lead plays in reverse.
		if ((oldNpc == null || oldNpc.IsLead))
		{
			if (!npc.IsLead)
			{
				PlayExpAni(true);
			}
		}
		if (oldNpc == null || !oldNpc.IsLead)
		{
			if (npc.IsLead)
			{
				PlayExpAni();
			}
		}



		var race = npc.Race;
		string sexStr = npc.Sex == g_emNpcSex.Female ? race.FemaleName : race.MaleName;
		Panel.m_n68.text = $"{race.DisplayName}({sexStr})\n{Mathf.FloorToInt(npc.Age)}岁\n寿元:{(npc.Rank == g_emNpcRank.Disciple ? Mathf.FloorToInt(npc.MaxAge).ToString() : "?")}";

		float[] v = new float[6];
		Panel.m_n32.color = !npc.ComeNpc ? GameUlt.HtmlString2Color("#F0ECBD") : GameUlt.HtmlString2Color("#9e6404");

		// The first five base properties are read by casting 0 to 4 to the enum, so those enum
		// values must be the base properties in radar order; each is divided by 10, so 7 becomes
		// 0.7.
		for (int i = 0; i < 5; i++)
		{
			var attr = npc.PropertyMgr.BaseData.GetValue((g_emNpcBasePropertyType)i);
			v[i] = attr / 10f;
		}
		// The sixth radar value comes from potential: 2 becomes 30, then 0.3.
		float lp = npc.PropertyMgr.Practice.Potential * 15f;
		v[5] = lp / 100;

		UI_TxtFive[] fiveTexts =
		{
			Panel.m_n80.m_n91,
			Panel.m_n80.m_n92,
			Panel.m_n80.m_n93,
			Panel.m_n80.m_n94,
			Panel.m_n80.m_n95,
			Panel.m_n80.m_n96
		};

		

		// Stops one short of the array so the first five get base-property tooltips indexed by the
		// same i into BasePDesc, while the sixth shows potential as a percentage.
		for (int i = 0; i < fiveTexts.Length - 1; i++)
		{
			var attrType = (g_emNpcBasePropertyType)i;
			var attr = npc.PropertyMgr.BaseData.GetValue(attrType);
			fiveTexts[i].tooltips = $"{GameDefine.GetBasePropertyName(attrType)}:{attr:F2}\n{GameDefine.BasePDesc[i]}";
		}
		fiveTexts[5].tooltips = $"{"潜力"}:{v[5].ToString("P")}\n{GameDefine.BasePDesc[5]}";

		if (SoDObj == null)
		{
			SoDObj = StarofDavid.NewView(new Color32(255, 142, 0, 230));
			SoDObj.transform.localPosition = Vector3.zero;
			SoDObj.transform.localScale = Vector3.one * 65f;

			GoWrapper goWrapper = new GoWrapper(SoDObj.gameObject);
			Panel.m_n80.m_FiveBase.asGraph.SetNativeObject(goWrapper);
		}

		SoDObj.UpdateData(v);

		// Back-story slots 0 to 2 each fill one label; an empty slot shows a placeholder and no
		// tooltip.
		if (npc.PropertyMgr.BackStory[0] != null)
		{
			Panel.m_n18.text = npc.PropertyMgr.BackStory[0].Name;
			Panel.m_n18.tooltips = GameDefine.GetFixedStory(npc, npc.PropertyMgr.BackStory[0].Desc) + GameDefine.GetBackStoryLogicDesc(npc.PropertyMgr.BackStory[0]);
		}
		else
		{
			Panel.m_n18.text = "无";
			Panel.m_n18.tooltips = string.Empty;
		}

		if (npc.PropertyMgr.BackStory[1] != null)
		{
			Panel.m_n39.text = npc.PropertyMgr.BackStory[1].Name;
			Panel.m_n39.tooltips = GameDefine.GetFixedStory(npc, npc.PropertyMgr.BackStory[1].Desc) + GameDefine.GetBackStoryLogicDesc(npc.PropertyMgr.BackStory[1]);
		}
		else
		{
			Panel.m_n39.text = "无";
			Panel.m_n39.tooltips = string.Empty;
		}

		if (npc.PropertyMgr.BackStory[2] != null)
		{
			Panel.m_n41.text = npc.PropertyMgr.BackStory[2].Name;
			Panel.m_n41.tooltips = GameDefine.GetFixedStory(npc, npc.PropertyMgr.BackStory[2].Desc) + GameDefine.GetBackStoryLogicDesc(npc.PropertyMgr.BackStory[2]);
		}
		else
		{
			Panel.m_n41.text = "无";
			Panel.m_n41.tooltips = string.Empty;
		}

		UpdateSkill();

		bool hasBanJob = false;
		Panel.m_n45.RemoveChildrenToPool();
		// Only jobs with a positive value are listed; the header is visible only if at least one
		// is.
		foreach (var item in npc.PropertyMgr.BanJobMap)
		{
			if (item.Value <= 0)
			{
				continue;
			}
			hasBanJob = true;
			var jobitem = Panel.m_n45.AddItemFromPool() as UI_NpcInfoListItem;
			var bkType = item.Key;
			jobitem.title = GameDefine.GetWorkName(bkType);
			jobitem.tooltips = string.Empty;
		}
		Panel.m_CantDo.visible = hasBanJob;

		// The marker shows only when a reincarnation id is set and its definition has a non-empty
		// description.
		if (npc.Reaincarnate > 0)
		{
			var rdef = NpcMgr.Instance.GetReincarnateDataByID(npc.Reaincarnate);
			if (!string.IsNullOrEmpty(rdef.Desc))
			{
				Panel.m_n152.visible = true;
				Panel.m_n152.tooltips = rdef.Desc;
			}
			else
			{
				Panel.m_n152.visible = false;
			}
		}
		else
		{
			Panel.m_n152.visible = false;
		}

		// One list holds features first (mode 0) and then relations (mode 1); features with
		// HideInUI above zero are skipped.
		Panel.m_n37.RemoveChildrenToPool();
		for (int i = 0; i < npc.PropertyMgr.FeatureList.Count; i++)
		{
			var feature = npc.PropertyMgr.FeatureList[i];
			if (feature.HideInUI > 0)
			{
				continue;
			}
			var item = Panel.m_n37.AddItemFromPool() as UI_FeatureItem;
			item.title = feature.DisplayName;
			item.tooltips = GameDefine.GetFixedStory(npc, feature.Desc);
			item.m_Mode.selectedIndex = 0;
		}

		foreach (var relitem in npc.PropertyMgr.RelationData.m_mapRelationShips)
		{
			var relDef = NpcMgr.Instance.GetRelationDef(relitem.Key);
			// The label uses the opposite relation's definition, so the text describes this NPC
			// from the other NPC's side; that opposite definition's Hide flag decides whether the
			// whole group is skipped.
			relDef = NpcMgr.Instance.GetRelationDef(relDef.Opposite);
			if (relDef.Hide > 0)
			{
				continue;
			}
			for (int i = 0; i < relitem.Value.Count; i++)
			{
				var npcitem = relitem.Value[i];
				if (npcitem == null)
				{
					continue;
				}
				var item = Panel.m_n37.AddItemFromPool() as UI_FeatureItem;
				item.title = string.Format("{0}的{1}", npcitem.GetName(), relDef.GetRelationName(npcitem, npc));
				item.tooltips = npc.GetName() + "是" + item.title;
				item.m_Mode.selectedIndex = 1;
			}
		}

		if (npc.IsLead && updateex)
		{
			UpdateExperience();
		}
	}

	private int GetMaxExpPoint()
	{
		// Point budget: 5 plus the NPC's bonus property, so a bonus of 3 gives 8.
		return 5 + (int)npc.GetProperty("LeadExperienceAddtion");
	}

	/// <summary>
	/// On hover, lights every listed experience sharing this one's Group; an experience with no
	/// group lights nothing. OnExpBntTouchEnd clears the same set.
	/// </summary>
	private void OnExpBntTouchBegin(EventContext context)
	{
		UI_BntExperience localTs = context.sender as UI_BntExperience;
		NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(localTs.data as string);
		if (string.IsNullOrEmpty(def.Group))
			return;
		foreach (var child in Panel.m_n143.m_n149.GetChildren())
		{
			var bk = child as UI_BntExperience;
			NpcExperienceDef bkDef = NpcMgr.Instance.ExperienceMgr.GetDef(bk.data as string);
			if (bkDef.Group == def.Group)
			{
				bk.m_Light.selectedIndex = 1;
			}
		}
	}

	private void OnExpBntTouchEnd(EventContext context)
	{
		UI_BntExperience localTs = context.sender as UI_BntExperience;
		NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(localTs.data as string);
		if (string.IsNullOrEmpty(def.Group))
			return;
		foreach (var child in Panel.m_n143.m_n149.GetChildren())
		{
			var bk = child as UI_BntExperience;
			NpcExperienceDef bkDef = NpcMgr.Instance.ExperienceMgr.GetDef(bk.data as string);
			if (bkDef.Group == def.Group)
			{
				bk.m_Light.selectedIndex = 0;
			}
		}
	}

	/// <summary>
	/// Sum of Point over the NPC's selected experiences; remaining budget is GetMaxExpPoint() minus
	/// this.
	/// </summary>
	int EPoint = 0;

	/// <summary>
	/// Rebuilds the experience buttons from all definitions and recomputes EPoint from scratch
	/// before graying them.
	/// </summary>
	void UpdateExperience()
	{
		EPoint = 0;
		Panel.m_n143.m_n149.RemoveChildrenToPool();

		foreach (var item in NpcMgr.Instance.ExperienceMgr.m_mapcExperienceDefs)
		{
			var bkType = NpcMgr.Instance.ExperienceMgr.GetDef(item.Key);
			// Hidden definitions appear only if the NPC already has them.
			if (bkType.Hide > 0 && !npc.PropertyMgr.ExperienceList.Contains(bkType))
			{
				continue;
			}
			var expitem = Panel.m_n143.m_n149.AddItemFromPool() as UI_BntExperience;
			expitem.onRightClick.Clear();
			expitem.title = bkType.DisplayName;
			expitem.data = bkType.Name;
			// Non-negative costs use mode 1 and red text; negative costs (which give points back)
			// use mode 2 and green text.
			expitem.m_Mode.selectedIndex = bkType.Point >= 0 ? 1 : 2;
			expitem.m_n25.text = string.Format("{0}", bkType.Point);
			expitem.m_n25.color = bkType.Point < 0 ? Color.green : Color.red;
			expitem.m_n48.visible = bkType.Recommend > 0;
			expitem.onRollOver.Add(OnExpBntTouchBegin);
			expitem.onRollOut.Add(OnExpBntTouchEnd);
			string tip = GameDefine.GetFixedStory(npc, bkType.Desc);
			if (bkType.Mutex != null)
			{
				tip += "\n\n[color=#9e6404]不能共存：[/color]";
				foreach (var ckItem in bkType.Mutex)
				{
					tip += "\n" + NpcMgr.Instance.ExperienceMgr.GetDef(ckItem).DisplayName;
				}
			}
			if (bkType.Recommend > 0)
				tip = "[新手推荐]\n" + tip;
			expitem.tooltips = tip;
			if (npc.PropertyMgr.ExperienceList.Contains(bkType))
			{
				EPoint += bkType.Point;
				expitem.selected = true;
			}
		}
		UpdateExperienceState();
	}

	/// <summary>
	/// The list has already toggled the clicked button, so the early exits toggle it back to undo
	/// the click.
	/// </summary>
	private void OnClickItem(EventContext context)
	{
		UI_BntExperience localTs = context.data as UI_BntExperience;
		if (npc.ComeNpc == true)
		{
			localTs.selected = !localTs.selected;
			Wnd_Message.Show("轮回者不能改变经历。", 1, null);
			return;

		}
		if (localTs.grayed)
		{
			localTs.selected = !localTs.selected;
			return;
		}
		var def = NpcMgr.Instance.ExperienceMgr.GetDef(localTs.data as string);
		if (localTs.selected)
		{
			npc.PropertyMgr.AddExperience(localTs.data as string);
			// Adding an experience adds its Point to EPoint and removing subtracts it, keeping
			// EPoint equal to the sum that UpdateExperience would compute.
			EPoint += def.Point;
		}
		else
		{
			npc.PropertyMgr.RemoveExperience(localTs.data as string);
			EPoint -= def.Point;
		}
		// updateex is false so the list being clicked is not rebuilt; UpdateExperienceState then
		// re-grays it against the new total.
		UpdateData(npc, true, false);
		UpdateExperienceState();
		if (def.NpcSlot != 0)
		{
			Wnd_NpcGentrate.Instance.RefreshNpcCount();
		}
	}

	/// <summary>
	/// Grays buttons that cannot be toggled. With a budget of 5 and EPoint 4 (1 left), an unowned
	/// +3 is grayed, and an owned -2 is grayed because removing it would raise EPoint to 6.
	/// </summary>
	private void UpdateExperienceState()
	{
		int maxPoint = GetMaxExpPoint();
		for (int i = 0; i < Panel.m_n143.m_n149.numItems; i++)
		{
			var child = Panel.m_n143.m_n149.GetChildAt(i) as UI_BntExperience;
			var data = child.data as string;
			var def = NpcMgr.Instance.ExperienceMgr.GetDef(data);
			child.grayed = false;
			// Experiences the NPC already has stay clickable even if the validity check fails, so
			// they can still be removed.
			if (!npc.PropertyMgr.CheckExperienceVaild(def.Name) && !npc.PropertyMgr.ExperienceList.Contains(def))
			{
				child.grayed = true;
			}
			else
			{
				child.grayed = false;
			}
			if (!child.grayed && def.Point > 0 && def.Point > maxPoint - EPoint && !npc.PropertyMgr.ExperienceList.Contains(def))
			{
				child.grayed = true;
			}
			if (!child.grayed && def.Point < 0 && -def.Point > maxPoint - EPoint && npc.PropertyMgr.ExperienceList.Contains(def))
			{
				child.grayed = true;
			}
		}

		Panel.m_n143.m_n147.text = (maxPoint - EPoint).ToString();
	}
}
