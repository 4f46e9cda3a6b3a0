/*
 * Shows one NPC's details in a window of tabbed panels (mood, properties, relations, health,
 * equipment, practice), plus three toggleable lists: all properties, elixir resistance and all
 * relations. OnInit builds the panels and wires buttons. OnShowUpdate takes the NPC from its first
 * argument and an optional tab index from its second, refreshes every panel and registers three
 * event handlers, which OnHide removes. OnUpdate ticks only the panel that belongs to the current
 * m_Mode index. lisRelationNpcs is kept in the same order as the children of m_n130, so a clicked
 * child's index picks its NPC.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_NpcInfo : Window
{
	//*Prop

	//*Var
	public UI_NpcInfo UIInfo;
	Panel_NpcMood MoodPanel;
	Panel_NpcInfoPanel PropertyPanel;
	Panel_NpcRelation RelationPanel;
	Panel_NpcHealth HealthPanel;
	Panel_Equpt EquptPanel;
	public Panel_NpcPractice PracticePanel;
	Npc npc;

	/// <summary>
	/// Filled by UpdateRelationList with one entry per item added to m_n130, in the same order, so
	/// a child index of m_n130 indexes this list.
	/// </summary>
	List<Npc> lisRelationNpcs = new List<Npc>();
	/// <summary>
	/// Stays -1 until a relation entry is selected, either the first one by default or one the user
	/// clicks.
	/// </summary>
	int relationIndex = -1;

	public static Wnd_NpcInfo Instance
	{
		get { return UILogicMgr.GetWindow<Wnd_NpcInfo>(); }
	}

	protected override void OnInit()
	{
		UIInfo = UI_NpcInfo.CreateInstance();
		contentPane = UIInfo;
		closeButton = UIInfo.m_frame.m_n5;
		//*Data
		MoodPanel = new Panel_NpcMood(UIInfo.m_n116);
		PropertyPanel = new Panel_NpcInfoPanel(UIInfo.m_NpcInfo);
		RelationPanel = new Panel_NpcRelation(UIInfo.m_n121);
		// The memory list renders virtually: its numItems is set in __onModeChanged and every
		// frame in OnUpdate, and each visible row is filled by RenderMemeryListItem.
		RelationPanel.Panel.m_n106.itemRenderer = RenderMemeryListItem;
		HealthPanel = new Panel_NpcHealth(UIInfo.m_Heath);
		EquptPanel = new Panel_Equpt(UIInfo.m_equpt);
		PracticePanel = new Panel_NpcPractice(UIInfo.m_Practice);

		RelationPanel.Panel.m_n130.onClickItem.Add(__clickSelectRelation);

		//*Event
		UIInfo.m_n133.onClick.Add((EventCallback0)(() =>
		{
			// Each toggle rebuilds its list only when it becomes visible; OnShowUpdate also
			// rebuilds whichever lists are open when a new NPC is shown.
			UIInfo.m_AllProperty.visible = !UIInfo.m_AllProperty.visible;
			if (UIInfo.m_AllProperty.visible)
			{
				UpdateAllP();
			}
		}));

		UIInfo.m_n134.onClick.Add((EventCallback0)(() =>
		{
			UIInfo.m_Drug.visible = !UIInfo.m_Drug.visible;
			if (UIInfo.m_Drug.visible)
			{
				UpdateAllDrug();
			}
		}));

		UIInfo.m_n142.onClick.Add((EventCallback0)(() =>
		{
			UIInfo.m_AllRelation.visible = !UIInfo.m_AllRelation.visible;
			if (UIInfo.m_AllRelation.visible)
			{
				UpdateAllRelation();
			}
		}));

		// Folding lets the tab buttons hidden in OnShowUpdate take up no space in the row.
		UIInfo.m_NpcInfoBnts.foldInvisibleItems = true;
		UIInfo.m_Mode.onChanged.Add(__onModeChanged);

		UIInfo.m_n133.opaque = false;
		UIInfo.m_n134.opaque = false;

		//*End
		//position adjust
		LeftBottom();
	}

	private void __clickSelectRelation(EventContext context)
	{
		GButton btn = (GButton)context.data;
		// The child index matches lisRelationNpcs because UpdateRelationList adds exactly one
		// child per list entry.
		int index = RelationPanel.Panel.m_n130.GetChildIndex(btn);
		relationIndex = index;
		RelationPanel.UpdateData(npc, lisRelationNpcs[relationIndex]);
	}
	void __onModeChanged()
	{
		// Mode 1 is the mode whose OnUpdate ticks the mood and relation panels; here the memory
		// list count is refreshed and scrolled back to its first row.
		if (UIInfo.m_Mode.selectedIndex == 1)
		{
			UIInfo.m_SizeMode.selectedIndex = 1;
			if (npc != null)
			{
				RelationPanel.Panel.m_n106.numItems = npc.MemeriesList.Count;
				if (npc.MemeriesList.Count > 0)
				{
					RelationPanel.Panel.m_n106.ScrollToView(0);
				}
			}
		}
		else if (UIInfo.m_Mode.selectedIndex == 3)
		{
			// Size mode 2 is used only for a disciple without the WorkBroken flag; every other NPC
			// gets size mode 0.
			if (!npc.IsDisciple || npc.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
			{
				UIInfo.m_SizeMode.selectedIndex = 0;
			}
			else
			{
				UIInfo.m_SizeMode.selectedIndex = 2;
			}
		}
		else
		{
			UIInfo.m_SizeMode.selectedIndex = 0;
		}

		switch (UIInfo.m_Mode.selectedIndex)
		{
			case 1:
				UILogicMgr.Instance.ShowMiniHelp(13, true);
				break;
			case 2:
				UILogicMgr.Instance.ShowMiniHelp(14, true);
				break;
			case 3:
				UILogicMgr.Instance.ShowMiniHelp(15, true);
				break;
		}

		// Sends the same event and arguments that OnShowUpdate sends, so listeners see every mode
		// change.
		EventMgr.Instance.EventTrigger(g_emEvent.ShowNpcInfoUI, npc,UIInfo.m_NpcInfoBnts.selectedIndex);
	}

	private void UpdateRelationList()
	{
		RelationPanel.Panel.m_n130.RemoveChildrenToPool();
		List<Npc> lisnpc = World.Instance.map.Things.GetPlayerActiveNpcs();
		lisRelationNpcs.Clear();
		for (int i = 0; i < lisnpc.Count; i++)
		{
			Npc n = lisnpc[i];
			// Skips invalid NPCs, those not AtG, and the shown NPC itself.
			if (!n.IsValid || !n.AtG || n == npc)
			{
				continue;
			}

			UI_Bnt_NpcFavour item = RelationPanel.Panel.m_n130.AddItemFromPool() as UI_Bnt_NpcFavour;
			item.title = n.Name;
			NpcRelation.NpcRelationData rd = npc.PropertyMgr.RelationData.GetRelationData(n);
			if (rd != null)
			{
				// The relation value is shifted by 100 before it is shown, so a value of -30
				// displays as 70; an NPC with no relation data displays 100, the same as a value
				// of 0.
				item.m_n89.value = (rd.Value + 100);
			}
			else
			{
				item.m_n89.value = 100;
			}
			item.m_n89.touchable = false;

			lisRelationNpcs.Add(n);
		}
		// Selects the first entry by default; with no other NPCs the panel is given nulls.
		if (lisRelationNpcs.Count > 0)
		{
			RelationPanel.Panel.m_n130.selectedIndex = 0;
			relationIndex = 0;
			RelationPanel.UpdateData(npc, lisRelationNpcs[relationIndex]);
		}
		else
		{
			RelationPanel.UpdateData(null, null);
		}
	}

	private void RenderMemeryListItem(int index, GObject obj)
	{
		try
		{
			// Reverses the order so the last entry of MemeriesList is drawn in row 0: with 5
			// memories, row 0 reads entry 4 and row 4 reads entry 0. The clamp keeps i inside the
			// list's index range.
			int i = Mathf.Clamp(npc.MemeriesList.Count - 1 - index, 0, npc.MemeriesList.Count - 1);
			Npc.NpcMemery memery = npc.MemeriesList[i];
			UI_ItemTextMemery item = obj as UI_ItemTextMemery;
			string txt = memery.Txt;
			// Colour placeholders in the memory text are replaced with hex colour codes before
			// display.
			txt = txt.Replace("MYCOLOR", "#FFFFFF");
			txt = txt.Replace("OBJCOLOR", "#d08033");
			txt = txt.Replace("HECOLOR", "#ffe5a1");
			item.title = txt;
			item.m_n110.text = memery.TimeDesc;
			// Storing the resolved list index lets GetMemeryTip read the same memory as the row.
			item.data = i;
			item.SetTooltip(GetMemeryTip, null);
		}
		catch (Exception)
		{
		}
	}

	private string GetMemeryTip(GObject gobj, object obj)
	{
		Npc.NpcMemery memery = npc.MemeriesList[(int)gobj.data];
		string txt = memery.Txt;
		return string.Format("{0}\n{1}", memery.TimeDesc, txt);
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		// npc is cleared first, so a call with no argument, a null NPC or an invalid NPC hides the
		// window with no NPC kept.
		npc = null;
		if (objs.Length == 0)
		{
			Hide();
			return;
		}
		npc = (Npc)objs[0];
		if (npc == null || !npc.IsValid)
		{
			Hide();
			return;
		}

		modal = false;

		// Tab buttons are matched by name: Info and Equpt need the Wisdom race, Mood also excludes
		// puppets and zombies, Health is always shown, and Parctice needs a player thing or
		// disciple that is neither puppet nor zombie.
		foreach (GObject item in UIInfo.m_NpcInfoBnts.GetChildren())
		{
			switch (item.name)
			{
				case "Info":
					item.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
					break;
				case "Equpt":
					item.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
					break;
				case "Mood":
					item.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom && !npc.IsPuppet && !npc.IsZombie;
					break;
				case "Health":
					item.visible = true;
					break;
				case "Parctice":
					item.visible = (npc.IsPlayerThing || npc.IsDisciple) && !npc.IsPuppet && !npc.IsZombie;
					break;
			}
		}

		UIInfo.m_frame.title = npc.GetName();

		// The current tab is kept unless a second argument supplies an index.
		int selectedIndex = UIInfo.m_NpcInfoBnts.selectedIndex;
		if (objs.Length > 1)
		{
			selectedIndex = (int)objs[1];
		}

		MoodPanel.UpdateData(npc);
		PropertyPanel.UpdateData(npc);
		HealthPanel.UpdateData(npc);
		EquptPanel.UpdateData(npc);
		PracticePanel.UpdateData(npc);
		UpdateRelationList();

		PropertyPanel.OnShow(objs);
		MoodPanel.OnShow(objs);
		RelationPanel.OnShow(objs);
		PracticePanel.OnShow(objs);
		HealthPanel.OnShow(objs);
		EquptPanel.OnShow(objs);

		// The tab index is applied only after every panel has been updated and shown.
		UIInfo.m_NpcInfoBnts.selectedIndex = selectedIndex;

		if (UIInfo.m_AllProperty.visible)
		{
			UpdateAllP();
		}
		if (UIInfo.m_Drug.visible)
		{
			UpdateAllDrug();
		}
		if (UIInfo.m_AllRelation.visible)
		{
			UpdateAllRelation();
		}

		// The reincarnation marker is shown only when the NPC has reincarnation data with a
		// non-empty description, which becomes its tooltip.
		if (npc.Reaincarnate > 0)
		{
			ReincarnateData rd = NpcMgr.Instance.GetReincarnateDataByID(npc.Reaincarnate);
			if (!string.IsNullOrEmpty(rd.Desc))
			{
				UIInfo.m_n144.visible = true;
				UIInfo.m_n144.tooltips = rd.Desc;
			}
			else
			{
				UIInfo.m_n144.visible = false;
			}
		}
		else
		{
			UIInfo.m_n144.visible = false;
		}

		// Registered on every show and removed in OnHide.
		EventMgr.Instance.RegisterEvent(g_emEvent.SelectNpc, OnSelectNpc);
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);

		EventMgr.Instance.EventTrigger(g_emEvent.ShowNpcInfoUI, npc, UIInfo.m_NpcInfoBnts.selectedIndex);
	}

	/// <summary>
	/// Only the all-property list is refreshed, and only for the shown NPC while that list is open.
	/// </summary>
	private void OnNpcPropertyChange(Thing t, params object[] objs)
	{
		if (t != npc)
		{
			return;
		}
		if (UIInfo.m_AllProperty.visible)
		{
			UpdateAllP();
		}
	}

	private void UpdateAllP()
	{
		UIInfo.m_ps.RemoveChildrenToPool();
		// Lists only properties with ShowInUI above 0. Without a DisplayName it shows the raw key
		// and value; otherwise DisplayValue is used as a format string with the value as {0}.
		foreach (KeyValuePair<string, PropertyDef> item in PropertyMgr.Instance.m_mapProperties)
		{
			if (item.Value.ShowInUI <= 0)
			{
				continue;
			}
			UI_ItemTextOnly p = UIInfo.m_ps.AddItemFromPool() as UI_ItemTextOnly;

			if (string.IsNullOrEmpty(item.Value.DisplayName))
			{
				p.text = string.Format("{0} : {1}", item.Key, npc.GetProperty(item.Key));
			}
			else
			{
				p.text = string.Format("{0} : {1}", item.Value.DisplayName, string.Format(item.Value.DisplayValue,npc.GetProperty(item.Key)));
			}

			p.tooltips = item.Value.Desc;
		}
	}

	private void UpdateAllRelation()
	{
		UIInfo.m_rs.RemoveChildrenToPool();

		foreach (NpcRelation.NpcRelationCache rc in npc.PropertyMgr.RelationData.m_mapNameCache)
		{
			UI_RelationItem ri = UIInfo.m_rs.AddItemFromPool() as UI_RelationItem;

			NpcRelationDef rdef = NpcMgr.Instance.GetRelationDef(rc.R);

			Npc on = null;
			// A cache entry whose ID resolves to an Npc uses that NPC's live name and sex.
			// Otherwise the name stored in the cache (PName + SName) and its Sex are used, and
			// rc.Y <= 0 is passed to GetRelationName as a flag.
			if (rc.ID > 0)
			{
				on = ThingMgr.Instance.FindThingByID(rc.ID) as Npc;
			}
			if (on != null)
			{
				Debug.Log(rdef.Name);
				ri.m_rname.text = rdef.GetRelationName(npc,on);
				ri.m_n22.text = on.GetName();
				ri.m_Sex.selectedIndex = on.Sex == g_emNpcSex.Male ? 0 : 1;
			}
			else
			{
				ri.m_rname.text = rdef.GetRelationName(npc, rc.Sex, rc.Y <= 0);
				ri.m_n22.text = rc.PName + rc.SName;
				ri.m_Sex.selectedIndex = rc.Sex == g_emNpcSex.Male ? 0 : 1;
			}
		}
	}
	private void UpdateAllDrug()
	{
		UIInfo.m_drugList.RemoveChildrenToPool();

		// Resistance values are shown as 1 minus the value in percent, so 0.25 displays as 75.00%.
		// Entries whose key has no item definition are skipped.
		foreach (KeyValuePair<string, float> item in npc.ElixirFesistance)
		{
			ThingDef td = ThingMgr.Instance.GetDef(g_emThingType.Item, item.Key);
			if (td == null)
			{
				continue;
			}
			UI_ItemTextWithIcon p = UIInfo.m_drugList.AddItemFromPool() as UI_ItemTextWithIcon;
			p.icon = td.GetTexPath(0);
			p.m_icon.color = td.Color;
			p.title = string.Format("{0}: {1:P2}", td.ThingName, 1f - item.Value);
			p.tooltips = td.Desc;
		}
	}

	private void OnSelectNpc(Thing t, params object[] objs)
	{
		if (!isShowing)
		{
			return;
		}
		// Selecting the NPC already shown does nothing; any other thing reshows the window with
		// it, then reapplies the size mode and mini help for the current mode.
		if (t == npc)
		{
			return;
		}

		ShowOrUpdate(t);
		__onModeChanged();
	}

	private void OnNpcPracticeChange(Thing t, params object[] objs)
	{
		if (!isShowing)
		{
			return;
		}
		Npc mp = t as Npc;
		if (mp != npc)
		{
			return;
		}
		// In mode 3 the size mode here depends on whether a Gong is set, not on IsDisciple as in
		// __onModeChanged.
		if (UIInfo.m_Mode.selectedIndex == 3)
		{
			if (npc.PropertyMgr.Practice.Gong == null || npc.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
			{
				UIInfo.m_SizeMode.selectedIndex = 0;
			}
			else
			{
				UIInfo.m_SizeMode.selectedIndex = 2;
			}
		}
	}

	protected override void OnHide()
	{
		MoodPanel.OnHide();
		RelationPanel.OnHide();
		HealthPanel.OnHide();
		EquptPanel.OnHide();
		PropertyPanel.OnHide();
		PracticePanel.OnHide();
		EventMgr.Instance.RemoveEvent(g_emEvent.SelectNpc, OnSelectNpc);
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);
		base.OnHide();
	}

	protected override void OnUpdate()
	{
		if (!isShowing)
		{
			return;
		}

		// Only the panel of the current mode is ticked. In mode 1 the memory count is reset every
		// frame, so memories added while the window is open appear.
		switch (UIInfo.m_Mode.selectedIndex)
		{
			case 0:
				break;
			case 1:
				MoodPanel.OnUpdate(Time.deltaTime);
				RelationPanel.OnUpdate(Time.deltaTime);
				if (npc != null)
				{
					RelationPanel.Panel.m_n106.numItems = npc.MemeriesList.Count;
				}
				break;
			case 2:
				HealthPanel.OnUpdate(Time.deltaTime);
				break;
			case 3:
				PracticePanel.OnUpdate(Time.deltaTime);
				break;
			case 4:
				EquptPanel.OnUpdate(Time.deltaTime);
				break;
		}
		base.OnUpdate();
	}
}
