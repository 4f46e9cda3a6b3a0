/*
 * Runs the main in-game HUD window. OnInit builds the system popup menu, wires list and button
 * callbacks, and registers for speed, weather, task and warehouse events. OnShowUpdate fills the
 * command bar, weather icons, resource tree and tutorial tasks. OnUpdate then refreshes the NPC
 * heads, clock, hovered-cell info, HUDs, message timers and, when flagged, the resource shortfall
 * list on every frame. A main-menu click drives a two-level list: UpdateMainList(string) sets
 * listKind and fills the tabs from UILogicMgr.MainMenuListDatas, and UpdateList sets listType and
 * fills the entries. The entry and material click handlers later index that same data through
 * listKind and listType, so those two fields must still match what built the list.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_GameMain : Window
{
	public enum g_emMainMsgKind
	{
		Error = 1,//主菜单按钮序号：工作
	}

	/// <summary>
	/// Generated content pane, created in OnInit. Several public methods return early while it is
	/// still null, because other systems can call them before the window has been initialised.
	/// </summary>
	public UI_WindowGameMain UIInfo;

	private static Wnd_GameMain _Instance;

	/// <summary>
	/// Key of the selected tab inside listKind. Together with listKind it indexes
	/// MainMenuListDatas[listKind][listType] in the entry and material click handlers.
	/// </summary>
	public string listType;

	/// <summary>
	/// Name of the main-menu button whose list is open, set by UpdateMainList(string) and cleared
	/// to null by DisSelect.
	/// </summary>
	public string listKind;

	private Panel_ThingInfo PanelThingInfo;

	private Panel_ResTree ResTree;

	public Panel_MiniMap MiniMap;

	/// <summary>
	/// True while the fengshui view is on. __clickFengshui toggles it, and UpdateGridInfo reads it
	/// to decide whether to fill the element bars.
	/// </summary>
	public bool openFengshui;

	/// <summary>
	/// Sky camera colour saved when the fengshui view switches the background to white, and
	/// restored when the view is switched off.
	/// </summary>
	private Color skyoldcolor;

	/// <summary>
	/// World frame in which UpdateNpcs last rebuilt the head list. It limits the rebuild to once
	/// per frame even when the method is called several times.
	/// </summary>
	private int lastnpckey;

	/// <summary>
	/// Name of the material last picked in the material list. UpdateStuffList preselects it when
	/// the same material is offered again.
	/// </summary>
	private string LastStuff;

	/// <summary>
	/// Tab keys shown in m_ListType, in display order. RenderShowListType reads them by item index.
	/// </summary>
	private List<string> ListTypes = new List<string>();

	/// <summary>
	/// Name of the currently open main-menu button, or empty when none is open. Clicking the same
	/// button a second time closes it.
	/// </summary>
	private string curmainname = string.Empty;

	private List<ThingHUD> huds = new List<ThingHUD>();

	/// <summary>
	/// Starts true so the first OnUpdate builds the shortfall list. The WarehouseItemChange handler
	/// sets it again, and OnUpdate clears it after the rebuild, so the rebuild happens at most once
	/// per frame and only after a change.
	/// </summary>
	private bool WillUpdateNeed = true;

	private PopupMenu MainMenu = new PopupMenu {};

	/// <summary>
	/// Header texts indexed by the tutorial level 0 to 2 in UpdateTask. That method hides the panel
	/// for level 3 and above, so the index stays in range.
	/// </summary>
	private string[] TaskTitle = new string[]
	{
		"生存目标",
		"门派建设",
		"修行进阶"
	};

	/// <summary>
	/// World frame in which UpdateClock last ran, used to skip repeat calls within the same frame.
	/// </summary>
	private int UpdateClockFrame = -1;

	/// <summary>
	/// Resolved through UILogicMgr on every access rather than read from a stored field.
	/// </summary>
	public static Wnd_GameMain Instance
	{
		get
		{
			return UILogicMgr.GetWindow<Wnd_GameMain>();
		}
	}

	/// <summary>
	/// The popup is suppressed while the topmost window's type name is Wnd_StorySelect. Otherwise
	/// it opens anchored to child 4 of the main menu bar.
	/// </summary>
	public void ShowMainMenu()
	{
		Window topWindow = GRoot.inst.GetTopWindow();

		if (topWindow != null && topWindow.GetType().Name == "Wnd_StorySelect")
		{
			return;
		}

		this.MainMenu.Show(this.UIInfo.m_MainMenu.GetChildAt(4));
	}

	/// <summary>
	/// The popup entries depend on the game mode at the time of init and are added only once, so a
	/// later mode change does not alter the menu.
	/// </summary>
	protected override void OnInit()
	{
		this.MainMenu.AddItem("问题上报", delegate
		{
			 Wnd_Bug.Instance.Show();
		});

		// The manual save entry exists only in the Trial and Build modes.
		if (World.Instance.GameMode == g_emGameMode.Trial || World.Instance.GameMode == g_emGameMode.Build)
		{
			this.MainMenu.AddItem("存档", delegate
			{
				 Wnd_Save.Instance.ShowOrUpdate();
			});
		}

		this.MainMenu.AddItem("系统设置", delegate
		{
			 Wnd_Setting.Instance.ShowOrUpdate();
		});

		// Outside HardCore mode, leaving goes through a two-button confirmation dialog, and only
		// the result "1" carries out the action.
		if (World.Instance.GameMode != g_emGameMode.HardCore)
		{
			this.MainMenu.AddItem("返回主菜单", delegate
			{
				Wnd_Message.Show("返回主菜单将会丢失所有未保存的进度，确定要返回吗？", 2, delegate(string r)
				{
					if (r == "1")
					{
						GameWatch.Instance.Back2Menu();
					}
				});
			});

			this.MainMenu.AddItem("退出游戏", delegate
			{
				Wnd_Message.Show("退出将会丢失所有未保存的进度，确定要退出吗？", 2, delegate(string r)
				{
					if (r == "1")
					{
						Application.Quit();
					}
				});
			});

		}
		else
		{
			// In HardCore mode the plain return and quit entries are replaced by autosave calls
			// carrying the AutoBack or AutoExit type, plus an achievements entry.
			this.MainMenu.AddItem("存档并返回", delegate
			{
				MainManager.Instance.DoAutoSave((int)g_emAutoSaveType.AutoBack);
			});

			this.MainMenu.AddItem("存档并退出", delegate
			{
				MainManager.Instance.DoAutoSave((int)g_emAutoSaveType.AutoExit);
			});

			this.MainMenu.AddItem("数据与成就", delegate
			{
				Wnd_Achievement.ShowWnd();
			});
		}

		// Builds a full-screen content pane with a size relation to GRoot, so the window follows
		// the screen when it is resized.
		this.bringToFontOnClick = false;
		this.UIInfo = UI_WindowGameMain.CreateInstance();
		this.contentPane = this.UIInfo;
		this.MakeFullScreen();
		this.AddRelation(GRoot.inst, RelationType.Size);
		this.UIInfo.m_MainMenu.onClickItem.Add(new EventCallback1(this.__clickSelectMenu));
		this.UIInfo.m_TopMenu.onClickItem.Add(new EventCallback1(this.__clickSelectTopMenu));
		// The tab list is driven by an item renderer. Setting its numItems re-renders the tabs
		// through RenderShowListType, while the other lists are filled manually from their pools.
		this.UIInfo.m_MainList.m_ListType.itemRenderer = new ListItemRenderer(this.RenderShowListType);
		this.UIInfo.m_MainList.m_ListType.onClickItem.Add(new EventCallback1(this.__clickSelectType));
		// With opaque set to false, the empty areas of these lists and panels do not catch clicks,
		// so input there reaches the world underneath.
		this.UIInfo.m_MainList.m_ListType.opaque = false;
		this.UIInfo.m_MainList.m_List.onClickItem.Add(new EventCallback1(this.__clickSelectList));
		this.UIInfo.m_MainList.m_List.opaque = false;
		this.UIInfo.m_ResNeed.opaque = false;
		this.UIInfo.m_weathers.opaque = false;
		this.UIInfo.m_ResNeed.m_n77.opaque = false;
		this.UIInfo.m_resfull.opaque = false;
		this.UIInfo.m_resfull.m_n76.opaque = false;
		this.UIInfo.m_task.opaque = false;
		this.PanelThingInfo = new Panel_ThingInfo(this.UIInfo.m_thinginfo);
				// Empties any design-time children so UpdateNpcs can start from a clean pooled
				// list.
				this.UIInfo.m_lisNpcs.RemoveChildrenToPool();
		this.UIInfo.m_gameplay.onClickItem.Add(new EventCallback1(this.__clickGamePlayMenu));
		// Selects the 1x speed button at start, matching the normal play speed.
		this.UIInfo.m_gameplay.AddSelection(1, false);
		this.UIInfo.m_msg.RemoveChildrenToPool();
		this.UIInfo.m_msg.onClickItem.Add(new EventCallback1(this.__clickMsg));
		// Left and right clicks share one handler, and __clickMsg forwards which mouse button was
		// used.
		this.UIInfo.m_msg.onRightClickItem.Add(new EventCallback1(this.__clickMsg));
		this.UIInfo.m_msg.opaque = false;
		this.UIInfo.m_lisNpcs.opaque = false;
		this.UIInfo.m_guanxing.onClick.Add(new EventCallback1(this.__clickFengshui));

		// m_n103 toggles m_n102, which is also the root of the minimap panel. OnUpdate ticks the
		// minimap only while m_n102 is visible.
		this.UIInfo.m_n103.onClick.Add(delegate ()
		{
			 this.UIInfo.m_n102.visible = !this.UIInfo.m_n102.visible;
		});

		EventMgr.Instance.RegisterEvent(g_emEvent.GameSpeedChange, new EventMgr.EventHandler(this.OnGameSpeedChange));
		EventMgr.Instance.RegisterEvent(g_emEvent.WeatherUpdate, new EventMgr.EventHandler(this.OnWeatherChange));
		EventMgr.Instance.RegisterEvent(g_emEvent.TaskUpdate, new EventMgr.EventHandler(this.UpdateTask));
		// Warehouse changes only set the flag; the list itself is rebuilt later in OnUpdate.
		EventMgr.Instance.RegisterEvent(g_emEvent.WarehouseItemChange, delegate (Thing t, object[] obs)
		{
			this.WillUpdateNeed = true;
		});
		// Computed each time the tooltip shows. Placeholder {1} is the season text indexed by
		// GetSeason, and {0} is the number of days left in the season.
		this.UIInfo.m_sesson.SetTooltip((GObject obj, object o) =>
		{
			int temp = World.Instance.Weather.GetSeasonDays();
			return string.Format("{1}季\n剩余{0}天", temp, GameDefine.sessontxt[(int)World.Instance.Weather.GetSeason()]);
		});

		// The build button hides the thing panel and opens the "Builds" list kind directly,
		// without going through __clickSelectMenu or setting curmainname.
		this.UIInfo.m_buildbnt.onClick.Add(delegate ()
		{
			this.PanelThingInfo.Hide();
			this.UpdateMainList("Builds");
			UILogicMgr.Instance.ShowMiniHelp(8, true);
		});

		this.ResTree = new Panel_ResTree(this.UIInfo.m_resfull);

		this.UIInfo.m_ShowElement.onClick.Add(delegate ()
		{
			 this.UIInfo.m_n79.visible = !this.UIInfo.m_n79.visible;
		});
		// Gives the four speed buttons their tooltips by position. The fourth button's text is
		// computed on demand because the MaxSpeed setting can change; for example, MaxSpeed 2
		// shows "5倍速", the same speed the "fast2" button applies.
		for (int i = 0; i < this.UIInfo.m_gameplay.numItems; i++)
		{
			GObject childAt = this.UIInfo.m_gameplay.GetChildAt(i);
			switch(i)
			{
				case 0:
					childAt.tooltips = "暂停游戏\n快捷键(Space)";
					break;
				case 1:
					childAt.tooltips = "1倍速\n快捷键(Q减少E增加)";
					break;
				case 2:
					childAt.tooltips = "2倍速\n快捷键(Q减少E增加)";
					break;
				case 3:
					childAt.SetTooltip((GObject o, object obj) =>
					{
						return string.Format("{0}倍速\n快捷键(Q减少E增加)", GlobleDataMgr.Instance.GetInt("MaxSpeed", 0) + 3);
					});
					break;
			}
		}

		this.MiniMap = new Panel_MiniMap(this.UIInfo.m_n102);
		MsgMgr.Instance.ShowAll();
	}

	/// <summary>
	/// Toggles the fengshui view. The building loop runs before the flag flips, so it reads the old
	/// value: when the view was off it shows each building's overlay, and when it was on it closes
	/// them.
	/// </summary>
	private void __clickFengshui(EventContext context)
	{
		List<Thing> thingList = ThingMgr.Instance.GetThingList(g_emThingType.Building);

		if (thingList != null)
		{
			foreach (Thing thing in thingList)
			{
				// The cast assumes that every thing listed under the Building type is a
				// BuildingThing; an entry of another type would throw here.
				BuildingThing buildingThing = (BuildingThing)thing;
				if (buildingThing.IsValid && buildingThing.AtG && buildingThing.View != null)
				{
					if (!this.openFengshui)
					{
						buildingThing.View.ShowFengshui();
					}
					else
					{
						buildingThing.View.CloseShowFengshui();
					}
				}
			}
		}

		this.openFengshui = !this.openFengshui;

		// Switching on hides the roof tilemap, pauses the game, turns off the sun and sets a white
		// sky. Switching off restores each of these, including the saved sky colour.
		if (this.openFengshui)
		{
			MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingRoof).IsVisible = false;
			MainManager.Instance.Pause(true);
			this.UIInfo.m_guanxing.selected = true;
			MapRender.Instance.SunLight.enabled = false;
			// The current colour must be saved before it is overwritten, because the off branch
			// restores it from this field.
			this.skyoldcolor = MapRender.Instance.SkyCamera.backgroundColor;
			MapRender.Instance.SkyCamera.backgroundColor = Color.white;
			this.UIInfo.m_ElementShow.visible = true;
		}
		else
		{
			MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingRoof).IsVisible = true;
			MainManager.Instance.Play(0f, true);
			this.UIInfo.m_guanxing.selected = false;
			MapRender.Instance.SunLight.enabled = true;
			MapRender.Instance.SkyCamera.backgroundColor = this.skyoldcolor;
			this.UIInfo.m_ElementShow.visible = false;
		}
	}

	/// <summary>
	/// Last mouse grid key handled by UpdateGridInfo. It lets that method skip frames where the
	/// cursor stays on the same cell.
	/// </summary>
	private int lastkey;

	private void OnWeatherChange(Thing t, object[] objs)
	{
		this.UpdateWeathers();
	}

	/// <summary>
	/// FireClick gives the button its pressed look, and onClick.Call dispatches the handler
	/// registered in OnInit. Both are needed to behave like a real click.
	/// </summary>
	public void OpenBuild()
	{
		this.UIInfo.m_buildbnt.FireClick(true);
		this.UIInfo.m_buildbnt.onClick.Call();
	}

	/// <summary>
	/// Reflects the new speed in the buttons. objs[0] holds the speed as a float: -1 selects pause,
	/// 1 and 2 select their buttons, and any other value (3, 5, or even 0) selects the fastest
	/// button. Nothing runs while GameMain is being destroyed.
	/// </summary>
	private void OnGameSpeedChange(Thing t, object[] objs)
	{
		if (GameMain.Instance.Destorying)
		{
			return;
		}

		float s = (float)objs[0];

		switch ((int)s)
		{
			case -1:
				this.UIInfo.m_gameplay.selectedIndex = 0;
				break;
			case 1:
				this.UIInfo.m_gameplay.selectedIndex = 1;
				break;
			case 2:
				this.UIInfo.m_gameplay.selectedIndex = 2;
				break;
			default:
				this.UIInfo.m_gameplay.selectedIndex = 3;
				break;
		}

		// The pause icon shows only for the -1 pause value.
		if ((int)s == -1)
		{
			this.UIInfo.m_pauseicon.visible = true;
		}
		else
		{
			this.UIInfo.m_pauseicon.visible = false;
		}
	}

	/// <summary>
	/// The button's data holds the MsgData stored by AddMsg. The input event's mouse button tells
	/// MsgMgr whether this was a left or a right click.
	/// </summary>
	private void __clickMsg(EventContext context)
	{
		GButton button = (GButton)context.data;
		MsgMgr.Instance.ClickItem(button.data as MsgMgr.MsgData, context.inputEvent.button);
	}

	/// <summary>
	/// Speed buttons are told apart by name. "pause" acts only while the game is running, and
	/// "fast2" uses MaxSpeed + 3, the same value its tooltip shows.
	/// </summary>
	private void __clickGamePlayMenu(EventContext context)
	{
		GButton button = (GButton)context.data;
		if (button.name == "pause")
		{
			if (MainManager.Instance.Runing)
			{
				MainManager.Instance.Pause(false);
			}
			return;
		}
		if (button.name == "play")
		{
			MainManager.Instance.Play(1f, false);
			return;
		}
		if (button.name == "fast1")
		{
			MainManager.Instance.Play(2f, false);
			return;
		}
		if (button.name == "fast2")
		{
			MainManager.Instance.Play((float)(GlobleDataMgr.Instance.GetInt("MaxSpeed", 0) + 3), false);
			return;
		}
	}

	/// <summary>
	/// Moves one speed button to the left, clamped to 0..3. At index 0 it re-clicks pause. The
	/// simulated click leaves the speed change to __clickGamePlayMenu, and it relies on the child
	/// order matching the selection index.
	/// </summary>
	public void SpeedP()
	{
		int time = this.UIInfo.m_gameplay.selectedIndex;

		time = Mathf.Clamp(time - 1, 0, 3);

		GButton comp = this.UIInfo.m_gameplay.GetChildAt(time) as GButton;

		comp.FireClick(true);
		comp.onClick.Call();
	}

	/// <summary>
	/// Moves one speed button to the right, clamped to 0..3, so at the fastest button it simply
	/// re-clicks that button.
	/// </summary>
	public void SpeedN()
	{
		int time = this.UIInfo.m_gameplay.selectedIndex;

		time = Mathf.Clamp(time + 1, 0, 3);

		GButton comp = this.UIInfo.m_gameplay.GetChildAt(time) as GButton;

		comp.FireClick(true);
		comp.onClick.Call();
	}

	/// <summary>
	/// Clears both selection panels and resets the material page. Because curmainname is emptied
	/// first, DisSelect(null) falls into its default branch: it clears the list panel but leaves
	/// open side windows such as Wnd_NpcWork alone.
	/// </summary>
	public void CancelSelect()
	{
		if (this.UIInfo == null)
			return;

		this.ShowThings(null);
		this.ShowThingInfo(null, null);
		this.UIInfo.m_MainList.m_Stuff.selectedIndex = 0;
		this.curmainname = string.Empty;
		this.DisSelect(null);
	}

	/// <summary>
	/// Each HUD is registered in huds so that UpdateHUD drives it every frame. Callers must release
	/// it through RemoveHUD, which disposes it and unregisters it.
	/// </summary>
	public ThingHUD CreateThingHUD(Thing t = null, AreaBase a = null)
	{
		ThingHUD thingHUD = new ThingHUD(t, a);

		thingHUD.Show();

		this.huds.Add(thingHUD);

		return thingHUD;
	}

	public void RemoveHUD(ThingHUD hud)
	{
		hud.Dispose();
		this.huds.Remove(hud);
	}

	/// <summary>
	/// Each HUD decides its own visibility through CheckShow, and hidden HUDs are not updated.
	/// </summary>
	private void UpdateHUD()
	{
		foreach (ThingHUD thingHUD in this.huds)
		{
			if (thingHUD.CheckShow())
			{
				thingHUD.Show();
				thingHUD.Update();
			}
			else
			{
				thingHUD.Hide();
			}
		}
	}

	/// <summary>
	/// Sets the tab title to the raw key. __clickSelectType reads the title back as the key, so the
	/// two must stay identical.
	/// </summary>
	private void RenderShowListType(int index, GObject obj)
	{
		GButton button = (GButton)obj;

		string type = this.ListTypes[index];

		button.title = type;
	}

	/// <summary>
	/// When both arguments are null, it unlocks the camera and empties the panel. Otherwise
	/// CancelSelect runs first; it re-enters this method and ShowThings only with null, so there is
	/// no recursion. The panel then shows the thing or area.
	/// </summary>
	public void ShowThingInfo(Thing t = null, AreaBase a = null)
	{
		if (this.UIInfo == null)
			return;

		if (t == null && a == null)
		{
			if (MapCamera.Instance != null)
			{
				MapCamera.Instance.LockAtThing(null);
			}

			if (this.PanelThingInfo != null)
			{
				this.PanelThingInfo.ShowThing(null, null);
			}

			return;
		}

		this.CancelSelect();
		this.PanelThingInfo.ShowThing(t, a);
	}

	/// <summary>
	/// Same flow as ShowThingInfo, for a group of things. A null or empty list counts as clearing
	/// the selection.
	/// </summary>
	public void ShowThings(List<Thing> things)
	{
		if (this.UIInfo == null)
			return;

		if (things == null || things.Count == 0)
		{
			if (MapCamera.Instance != null)
			{
				MapCamera.Instance.LockAtThing(null);
			}

			if (this.PanelThingInfo != null)
			{
				this.PanelThingInfo.ShowThing(null, null);
			}

			return;
		}

		this.CancelSelect();
		this.PanelThingInfo.ShowThings(things);
	}

	/// <summary>
	/// Toggles a top page. "Npcs" refreshes the heads and then shows page 1, and clicking it again
	/// returns to page 0. "Test" opens the GM window and leaves the index at 0, so it also closes
	/// whichever top page was open.
	/// </summary>
	private void __clickSelectTopMenu(EventContext context)
	{
		GButton button = (GButton)context.data;

		int index = 0;
		Action todo = null;
		switch (button.name)
		{
			case "Npcs":
				index = 1;
				todo = new Action(this.UpdateNpcs);
				break;
			case "Test":
				Wnd_GM.Instance.ShowGM(null);
				break;
		}

		if (this.UIInfo.m_TopShow.selectedIndex == index)
		{
			this.UIInfo.m_TopShow.selectedIndex = 0;
		}
		else
		{
			if (todo != null)
			{
				todo();
			}
			this.UIInfo.m_TopShow.selectedIndex = index;
		}
	}

	/// <summary>
	/// A non-empty message becomes the button's tooltip and sets the message icon to state 1.
	/// Passing null or an empty string clears both.
	/// </summary>
	public void SetMainBntMsg(int index, string msg = null)
	{
		if (this.UIInfo == null || this.UIInfo.m_MainMenu == null)
			return;

		UI_WndBnt_Menu item = this.UIInfo.m_MainMenu.GetChildAt(index) as UI_WndBnt_Menu;

		if (item == null)
			return;

		item.tooltips = msg;
		item.m_MsgIcon.selectedIndex = (string.IsNullOrEmpty(msg) ? 0 : 1);
	}

	/// <summary>
	/// Encodes the NPC's message counts as bit flags: 1 when the first count is above zero and 2
	/// when the second is. Both give 3, which serves directly as the head's m_MsgInfo state.
	/// </summary>
	private int CheckNpcHasProblem(Npc npc)
	{
		int result = 0;

		int[] array = MsgMgr.Instance.CheckNpcMsgCount(npc);

		if(array != null)
		{
			if (array[0] > 0)
			{
				result++;
			}
			if (array[1] > 0)
			{
				result += 2;
			}
		}

		return result;
	}

	/// <summary>
	/// Nothing runs in teach mode or when no map is loaded. The frame check stops OnUpdate and the
	/// NPC tab from rebuilding the list twice in the same frame.
	/// </summary>
	public void UpdateNpcs()
	{
		if (GameMain.Instance.TeachMode || WorldMgr.Instance == null || WorldMgr.Instance.curWorld == null || WorldMgr.Instance.curWorld.map == null)
			return;

		if (this.lastnpckey == World.Instance.FrameCount)
			return;

		this.lastnpckey = World.Instance.FrameCount;
		List<Npc> list = WorldMgr.Instance.curWorld.map.Things.GetPlayerActiveNpcs();

		// Sorts disciples first, then by ascending ID. For example, a disciple with ID 5 has key
		// 899999995 and a non-disciple with ID 3 has key -3. The comparison puts higher keys
		// first. This split holds while IDs stay below 900000000.
		list.Sort(delegate (Npc n1, Npc n2)
		{
			int v2 = (n2.IsDisciple ? 900000000 : 0) - n2.ID;
			int v3 = (n1.IsDisciple ? 900000000 : 0) - n1.ID;
			return v2.CompareTo(v3);
		});
		for (int i = 0; i < list.Count; i++)
		{
			Npc npc = list[i];
			UI_Bnt_NpcHead ui_Bnt_NpcHead = null;
			// Reuses the existing head at position i, and takes one from the pool only when the
			// list is shorter.
			if (this.UIInfo.m_lisNpcs.numItems > i)
			{
				ui_Bnt_NpcHead = (this.UIInfo.m_lisNpcs.GetChildAt(i) as UI_Bnt_NpcHead);
			}
			if (ui_Bnt_NpcHead == null)
			{
				ui_Bnt_NpcHead = (this.UIInfo.m_lisNpcs.AddItemFromPool() as UI_Bnt_NpcHead);
			}
			UpdateNpcHead(ui_Bnt_NpcHead, npc);
			if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.jobdef != null)
			{
				// State 2 means the NPC is on JobFree, 1 means any other job, and 0 means no job.
				// The bar shows the remaining progress: a progress of 0.25 gives scaleX 0.75, and
				// a progress of zero leaves the bar full.
				ui_Bnt_NpcHead.m_Tip.selectedIndex = ((npc.JobEngine.CurJob.jobdef.Name == "JobFree") ? 2 : 1);
				ui_Bnt_NpcHead.m_n11.text = npc.JobEngine.CurJob.GetDesc();
				ToilBase curToil = npc.JobEngine.CurJob.GetCurToil();
				if (curToil != null && curToil.Progress > 0f)
				{
                    ui_Bnt_NpcHead.m_TipP.scaleX = 1f - curToil.Progress;
				}
				else
				{
                    ui_Bnt_NpcHead.m_TipP.scaleX = 1f;
				}
			}
			else
			{
				ui_Bnt_NpcHead.m_Tip.selectedIndex = 0;
			}

			// Heads are reused, so old handlers are cleared first; otherwise every frame would
			// stack another pair of handlers.
			ui_Bnt_NpcHead.onClick.Clear();
			ui_Bnt_NpcHead.onRightClick.Clear();
			ui_Bnt_NpcHead.SetTooltip(new Func<GObject, object, string>(this.GetNpcHeadTip), npc);

			ui_Bnt_NpcHead.onClick.Add(delegate()
			{
				// Ctrl-click adds the NPC through SelectNpc. If that is not possible, clicking an
				// NPC that is already selected unlocks the camera and moves it to the NPC's cell,
				// and clicking any other NPC selects it.
				if (!Input.GetKey(KeyCode.LeftControl) || !UILogicMode_Select.Instance.SelectNpc(npc))
				{
					if (UILogicMode_Select.Instance.CurSelectThing == npc)
					{
						MapCamera.Instance.LockAtThing(null);
						MapCamera.Instance.LookKey(npc.Key);
						return;
					}
					UILogicMode_Select.Instance.SelectThing(npc);
				}
			});
			// A right click selects the NPC and keeps the camera following it.
			ui_Bnt_NpcHead.onRightClick.Add(delegate()
			{
                UILogicMode_Select.Instance.SelectThing(npc);
                MapCamera.Instance.LockAtThing(npc);
            });

			int info = CheckNpcHasProblem(npc);
            ui_Bnt_NpcHead.m_MsgInfo.selectedIndex = info;
		}
		// Returns surplus heads to the pool, from the last child down to list.Count, so that the
		// indices of the remaining heads stay valid.
		if (this.UIInfo.m_lisNpcs.numItems > list.Count)
		{
			int num = this.UIInfo.m_lisNpcs.numChildren - 1;
            while (num >= list.Count)
			{
                this.UIInfo.m_lisNpcs.RemoveChildToPoolAt(num);
				num--;
			}
		}
	}

	/// <summary>
	/// Static so that other windows can fill the same head widget. The spirit bar is shown only in
	/// state 1 (disciples, or NPCs with the WorkBroken flag). A MaxLing of zero gives an empty bar
	/// instead of dividing by zero.
	/// </summary>
	public static void UpdateNpcHead(UI_Bnt_NpcHead item, Npc npc)
	{
		item.title = npc.Name;
		item.m_Sex.selectedIndex = ((npc.Sex == g_emNpcSex.Male) ? 0 : 1);
		item.m_n9.value = (double)(npc.HealthValue * 100f);
        item.m_Nei.selectedIndex = ((npc.Rank == g_emNpcRank.Disciple || npc.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken)) ? 1 : 0);
        // Resets the job progress bar. UpdateNpcs sets it again afterwards when the NPC has a
        // current job.
        item.m_TipP.scaleX = 0f;
		if(item.m_Nei.selectedIndex == 1)
		{
			item.m_plus.visible = npc.PropertyMgr.Practice.TreeActived;
            if (npc.MaxLing > 0f)
			{
				item.m_ling.scaleX = Mathf.Clamp(npc.LingV / npc.MaxLing, 0f, 1f);
			} 
			else
			{
				item.m_ling.scaleX = 0;
			}
			
		}
		item.m_Mood.value = (double)npc.PropertyMgr.MoodData.RealMoodValue;
		item.m_Vistor.selectedIndex = (npc.IsVistor ? 1 : 0);
	}

	/// <summary>
	/// Builds the NPC's tooltip when it is shown. It also has side effects: it adds a hot point for
	/// player NPCs, and at the end it marks the NPC's messages as read through LookAllMsg. Food and
	/// water are capped at 100, and health uses P0, so 0.85 shows as "85%".
	/// </summary>
	private string GetNpcHeadTip(GObject gobj, object obj)
	{
		string tip = null;
		Npc npc = obj as Npc;

		if(npc.IsPlayerThing)
		{
			NpcMgr.Instance.AddNpcHotPoint(npc.ID, 1);
		}
		if (npc.Rank != g_emNpcRank.Disciple)
		{
			tip = string.Format("{0}{6}\n健康:{1:P0}\n饥饿:{2:N0}\n口渴:{3:N0}\n精力:{4:N0}\n情绪:{5:N0}", new object[]
			{
			npc.GetName(),
			npc.PropertyMgr.BodyData.HealthValue,
			Mathf.Min(100, npc.Needs.GetNeedValue(g_emNeedType.Food)),
			Mathf.Min(100, npc.Needs.GetNeedValue(g_emNeedType.Water)),
			npc.Needs.GetNeedValue(g_emNeedType.Rest),
			npc.PropertyMgr.MoodData.RealMoodValue,
			npc.IsVistor ? "(访客)" : string.Empty
			});
		}
		else
		{
			// Disciples flagged MapExploring get a fixed text and return early, which skips the
			// mood, message and LookAllMsg steps below.
			if(npc.HasSpecialFlag(g_emNpcSpecailFlag.MapExploring))
			{
				return "历练中";
			}
			tip = string.Format("{0}[{7}]\n灵气:{8:N0}\n健康:{1:P0}\n心境:{6:N0}\n饥饿:{2:N0}\n口渴:{3:N0}\n精力:{4:N0}\n情绪:{5:N0}", new object[]
			{
			npc.GetName(),
			npc.PropertyMgr.BodyData.HealthValue,
			Mathf.Min(100, npc.Needs.GetNeedValue(g_emNeedType.Food)),
			Mathf.Min(100, npc.Needs.GetNeedValue(g_emNeedType.Water)),
			npc.Needs.GetNeedValue(g_emNeedType.Rest),
			npc.PropertyMgr.MoodData.RealMoodValue,
			npc.Needs.GetNeedValue(g_emNeedType.MindState),
			GameDefine.GongStageLevelTxt[npc.PropertyMgr.Practice.GongStateLevel],
			npc.LingV,
			npc.IsVistor ? "(访客)" : string.Empty
			});
		}

		// Lists each mood whose total is -10 or lower. The flag makes the heading appear once, and
		// only when at least one such mood exists.
		bool flag = false;

		foreach (KeyValuePair<string, float> keyValuePair in npc.PropertyMgr.MoodData.MoodValueTol)
		{
			if (keyValuePair.Value <= -10f)
			{
				if (!flag)
				{
					flag = true;
					tip += "\n重要情绪:";
				}

				NpcMoodDef moodDef = NpcMgr.Instance.GetMoodDef(keyValuePair.Key);

				tip += string.Format("\n[color=#651919][{0}]</color>", moodDef.DisplayName);
			}
		}

		// Appends the NPC's message text only when CheckNpcHasProblem reports at least one message
		// kind.
		int info = CheckNpcHasProblem(npc);

		if (info != 0)
		{
			tip += "\n\n" + MsgMgr.Instance.GetNpcMsgs(npc);
		}

		MsgMgr.Instance.LookAllMsg(npc);
		return tip;
	}

	/// <summary>
	/// Any main-menu click first resets the material page. "System" opens the popup. Clicking a
	/// different button closes the previous one and opens the new one. Clicking the open button
	/// again closes it and returns to Select mode.
	/// </summary>
	private void __clickSelectMenu(EventContext context)
	{
		this.UIInfo.m_MainList.m_Stuff.selectedIndex = 0;
		GButton button = (GButton)context.data;
		if (button.name == "System")
		{
			this.ShowMainMenu();
			return;
		}
		if (this.curmainname != button.name)
		{
			if (!string.IsNullOrEmpty(this.curmainname))
			{
				this.DisSelect(this.curmainname);
			}
			this.UpdateMainList(button.name);
			this.curmainname = button.name;
			return;
		}
		this.DisSelect(button.name);
		this.curmainname = string.Empty;
		UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select, null, new object[0]);
	}

	/// <summary>
	/// Stores the base text so that ChangeHeadMsg can fall back to it when it is given an empty
	/// string.
	/// </summary>
	public void BeginHeadMsg(string basetxt)
	{
		this.UIInfo.m_HeadMsg.visible = true;
		this.HeadMsgBase = basetxt;
		this.UIInfo.m_HeadMsg.title = this.HeadMsgBase;
	}

	public void ChangeHeadMsg(string txt = null)
	{
		if (string.IsNullOrEmpty(txt))
		{
			this.UIInfo.m_HeadMsg.title = this.HeadMsgBase;
			return;
		}
		this.UIInfo.m_HeadMsg.title = txt;
	}

	/// <summary>
	/// Unlike the other head-message methods, this one tolerates an uninitialised window.
	/// </summary>
	public void EndHeadMsg()
	{
		if (this.UIInfo == null || this.UIInfo.m_HeadMsg == null)
			return;

		this.UIInfo.m_HeadMsg.visible = false;
	}

	private string HeadMsgBase;

	/// <summary>
	/// Replays the "Update" transition on every call, so a new tutorial step animates even while
	/// the panel is already visible.
	/// </summary>
	public void ShowTeachPanel(string title, string desc = null)
	{
		this.UIInfo.m_TeachPanel.visible = true;
		this.UIInfo.m_TeachPanel.title = title;
		this.UIInfo.m_TeachPanel.m_desc.text = desc;
		this.UIInfo.m_TeachPanel.GetTransition("Update").Play();
	}

	public void HideTeachPanel()
	{
		this.UIInfo.m_TeachPanel.visible = false;
	}

	/// <summary>
	/// The button title is the tab key itself, as set by RenderShowListType.
	/// </summary>
	private void __clickSelectType(EventContext context)
	{
		GButton button = (GButton)context.data;

		this.UpdateList(button.title);
		this.UIInfo.m_MainList.m_Stuff.selectedIndex = 0;
	}

	/// <summary>
	/// A grayed entry returns to Select mode and empties the material list. Otherwise button.data
	/// holds the entry's index in the full data list rather than its position, because
	/// UpdateMainList skips locked entries. Enum.Parse throws if ObjName is not a g_emUICommandType
	/// name.
	/// </summary>
	private void __clickSelectList(EventContext context)
	{
		GButton button = (GButton)context.data;

		if (button.grayed)
		{
			UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select, null, new object[0]);
			this.UIInfo.m_MainList.m_StuffList.RemoveChildrenToPool();
			return;
		}

		List<UIMainMenuListDef_Data> list = UILogicMgr.Instance.MainMenuListDatas[this.listKind][this.listType];

		int index = (int)button.data;

		UIMainMenuListDef_Data data = list[index];

		this.UIInfo.m_MainList.m_Stuff.selectedIndex = 0;

		string cMDType = data.CMDType;

		switch(cMDType)
		{
			case "Build":
				this.UpdateStuffList(data);
				break;
			case "Area":
				UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Area, data, new object[] { (g_emUICommandType)Enum.Parse(typeof(g_emUICommandType), data.ObjName) });
				break;
			case "Command":
				UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Command, data, new object[] { (g_emUICommandType)Enum.Parse(typeof(g_emUICommandType), data.ObjName) });
				break;
		}
	}

	/// <summary>
	/// Opens the material page for a building entry. Candidates come from the warehouse, or from
	/// every allowed material when QuickBuild is on. The sort key is ElementKind*10 + Rate: kind 1
	/// with rate 9 gives 19 and sorts before kind 2 with rate 3, which gives 23. The kinds stay
	/// grouped only while Rate is below 10.
	/// </summary>
	private void UpdateStuffList(UIMainMenuListDef_Data data)
	{
		this.UIInfo.m_MainList.m_Stuff.selectedIndex = 1;
		this.UIInfo.m_MainList.m_StuffList.opaque = false;
		this.UIInfo.m_MainList.m_StuffList.RemoveChildrenToPool();
		ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Building, data.ObjName);
		List<ThingDef> list = WorldMgr.Instance.curWorld.Warehouse.FindMadeItemDefByThingDef(def, false);

		if (GameMain.Instance.QuickBuild)
		{
			list = ThingMgr.Instance.GetBuildingAllStuff(def.Name);
		}
		if (list != null && list.Count > 0)
		{
			list.Sort(delegate (ThingDef def1, ThingDef def2)
			{
				int rate1 = (int)def1.ElementKind * 10 + def1.Rate;
				int value = rate1.CompareTo((int)def2.ElementKind * 10 + def2.Rate);

				return value;
			});
			int index = 0;
			int num = 0;
			ThingDef thingDef = null;

			foreach (ThingDef stuffDef in list)
			{
				UI_Bnt_Stuff item = this.UIInfo.m_MainList.m_StuffList.AddItemFromPool() as UI_Bnt_Stuff;

				string text = stuffDef.Item.BeMaterial.NamePrefix;
				if (string.IsNullOrEmpty(text))
				{
					text = stuffDef.ThingName;
				}
				// The first material is the default, and a match with LastStuff overrides it, so a
				// previous choice is kept when it is offered again.
				if (num == 0)
				{
					thingDef = stuffDef;
				}
				if (this.LastStuff == stuffDef.Name)
				{
					index = num;
					thingDef = stuffDef;
				}
				item.title = stuffDef.ThingName;
				item.icon = string.Format("thing://{0},{1},{2}", (int)stuffDef.Type, stuffDef.Name, null);
				var color = stuffDef.Item.BeMaterial.ColorWhenBeMain;
				item.m_icon.color = color;
				item.onClick.Add(new EventCallback1(this.__clickSelectStuffList));
				item.data = stuffDef;
				int itemCount = World.Instance.Warehouse.GetItemCount(stuffDef.Name);
				// Cost is derived from the building's base stuff count for this material. The
				// count turns red when the warehouse holds fewer than that.
				int costCount = stuffDef.Item.BeMaterial.GetCostCount((def.Building.BeMade.CostStuffCount));
				item.m_count.text = "x" + costCount;
				item.m_icon.tooltips = string.Format("{1} {0} ({2})\n", stuffDef.ThingName, item.m_count.text, itemCount);
				if (costCount <= itemCount)
				{
					item.m_count.color = Color.white;
				}
				else
				{
					item.m_count.color = Color.red;
				}
				item.title = stuffDef.ThingName;
				item.m_n16.RemoveChildrenToPool();
				item.m_Fouls.m_Fouls.selectedIndex = (int)stuffDef.ElementKind;
				item.m_Fouls.visible = (stuffDef.ElementKind != g_emElementKind.None || stuffDef.NoElementKind > 0);
				item.m_Mode.selectedIndex = 0;
				// Extra cost items get their own rows. A named item shows its name and count, with
				// mode 1 when stock is short. A tag-based cost shows only the count and the tag's
				// level range in its tooltip.
				if (def.Building.BeMade.CostItems != null && def.Building.BeMade.CostItems.Count > 0)
				{
					for (int i = 0; i < def.Building.BeMade.CostItems.Count; i++)
					{
						ItemCostData costData = def.Building.BeMade.CostItems[i];
						UI_Lable_icon_text ui_Lable_icon_text = item.m_n16.AddItemFromPool() as UI_Lable_icon_text;
						if (!string.IsNullOrEmpty(costData.name))
						{
							ThingDef def2 = ThingMgr.Instance.GetDef(g_emThingType.Item, costData.name);
							ui_Lable_icon_text.title = string.Format("{0}x{1}", def2.ThingName, costData.count);
							itemCount = World.Instance.Warehouse.GetItemCount(costData.name);
							ui_Lable_icon_text.m_Mode.selectedIndex = ((costData.count <= itemCount) ? 0 : 1);
							ui_Lable_icon_text.icon = def2.GetTexPath(-1);
							ui_Lable_icon_text.m_icon.color = def2.Color;
							itemCount = World.Instance.Warehouse.GetItemCount(costData.name);
							ui_Lable_icon_text.tooltips = string.Format("{1} {0} ({2})\n", def2.ThingName, costData.count, itemCount);
						}
						else
						{
							ui_Lable_icon_text.icon = null;
							ui_Lable_icon_text.title = "x" + costData.count;
							ui_Lable_icon_text.tooltips = string.Format("Tag:{0}({1}-{2})", costData.tag, costData.minlevel, costData.maxlevel);
						}
					}
					item.m_Mode.selectedIndex = 1;
				}
				num++;
			}
			// Selects the remembered material and puts it in the icon of the selected building
			// entry. This relies on m_List.selectedIndex still pointing at the entry that was just
			// clicked. Build mode then receives the object name and the material.
			this.UIInfo.m_MainList.m_StuffList.AddSelection(index, true);
			UI_bnt_building ui_bnt_building = this.UIInfo.m_MainList.m_List.GetChildAt(this.UIInfo.m_MainList.m_List.selectedIndex) as UI_bnt_building;
			ThingDef def3 = ThingMgr.Instance.GetDef(g_emThingType.Building, data.ObjName);
			ui_bnt_building.icon = string.Format("thing://{0},{1},{2}", (int)def3.Type, def3.Name, thingDef.Name);

            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, data, new object[]
			{
				data.ObjName,
				thingDef
			});
		}
		else
		{
			// With no materials available, Build mode starts with a null material.
			UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, data, new object[]
			{
				data.ObjName,
				null
			});
		}
	}

	/// <summary>
	/// Remembers the chosen material, then recovers the building data through the selected entry's
	/// stored index, and re-enters Build mode with the new material.
	/// </summary>
	private void __clickSelectStuffList(EventContext context)
	{
		UI_Bnt_Stuff ui_Bnt_Stuff = (UI_Bnt_Stuff)context.sender;
		ThingDef thingDef = (ThingDef)ui_Bnt_Stuff.data;
		this.LastStuff = thingDef.Name;

		List<UIMainMenuListDef_Data> list = UILogicMgr.Instance.MainMenuListDatas[this.listKind][this.listType];
		int selectedIndex = this.UIInfo.m_MainList.m_List.selectedIndex;
		GObject childAt = this.UIInfo.m_MainList.m_List.GetChildAt(selectedIndex);
		UIMainMenuListDef_Data data = list[(int)childAt.data];
		UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, data, new object[]
		{
			data.ObjName,
			thingDef
		});
		UI_bnt_building ui_bnt_building = this.UIInfo.m_MainList.m_List.GetChildAt(selectedIndex) as UI_bnt_building;
		ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Building, data.ObjName);
		ui_bnt_building.icon = string.Format("thing://{0},{1},{2}", (int)def.Type, def.Name, thingDef.Name);
	}

	/// <summary>
	/// Wood-labelled materials try the texture name with "_Wood" appended, for example "Wall"
	/// becomes "Wall_Wood", and fall back to the plain name when RenderPool has no such texture.
	/// </summary>
	public string GetBaseSprPath(ThingDef stuff, string name)
	{
		if (stuff.Item.Lable == g_emItemLable.Wood)
		{
			string text = name + "_Wood";
			Texture2D texture2D = RenderPool.Instance.GetTexture2D(text);
			if (texture2D != null)
			{
				return text;
			}
		}
		return name;
	}

	/// <summary>
	/// Rebuilds the shortfall list. Items are shown only where value [1] exceeds value [0], and
	/// water items are skipped. For example, [0]=3 and [1]=10 gives the title "-7". The index
	/// counts the rows shown, and rows after it are returned to the pool; with nothing to show the
	/// index stays -1, so every row is removed.
	/// </summary>
	private void UpdateNeed()
	{
		int index = -1;
		GList needList = this.UIInfo.m_ResNeed.m_n77;
		foreach (KeyValuePair<string, int[]> keyValuePair in World.Instance.Warehouse.m_mapItemsAtGround)
		{
			if (keyValuePair.Value[1] <= keyValuePair.Value[0])
			{
				continue;
			}

			ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, keyValuePair.Key);
			if (def.Item.IsWater > 0)
			{
				continue;
			}
			index++;
			UI_bnt_resneed ui_bnt_resneed;
			if (needList.numChildren <= index && def.Name != "Item_Water")
			{
				ui_bnt_resneed = (needList.AddItemFromPool() as UI_bnt_resneed);
			}
			else
			{
				ui_bnt_resneed = (needList.GetChildAt(index) as UI_bnt_resneed);
			}
			ui_bnt_resneed.title = "-" + (keyValuePair.Value[1] - keyValuePair.Value[0]);
			ui_bnt_resneed.icon = string.Format("thing://{0},{1},{2}", (int)def.Type, def.Name, null);
			ui_bnt_resneed.m_icon.color = def.Color;
			ui_bnt_resneed.tooltips = string.Format("{0}:{1}[color=#ff0000](-{2})[/color]", def.ThingName, keyValuePair.Value[0], keyValuePair.Value[1]);
		}
		if (needList.numChildren > index + 1)
		{
			for (int i = needList.numChildren - 1; i >= index + 1; i--)
			{
				needList.RemoveChildToPoolAt(i);
			}
		}
	}

	private void SelectStuff(EventContext context)
	{
		UI_bnt_building button = context.sender as UI_bnt_building;
		int childIndex = this.UIInfo.m_MainList.m_List.GetChildIndex(button);

		List<UIMainMenuListDef_Data> list = UILogicMgr.Instance.MainMenuListDatas[this.listKind][this.listType];

		UIMainMenuListDef_Data data = list[childIndex];

		Wnd_SelectStuff.Instance.Select(ThingMgr.Instance.GetDef(g_emThingType.Building, data.ObjName), delegate (ThingDef def)
		{
			if (def != null)
			{
				((GObject)button).icon = def.GetTexPath(-1);

				data.Def = def;

				UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, data, new object[]
				{
					data.ObjName,
					data.Def
				});
				return;
			}
			data.Def = null;
			((GObject)button).icon = "res/Sprs/ui/icon_anything";
		});
	}

	/// <summary>
	/// listType is set even when the lookup fails, and a missing kind or type returns silently,
	/// leaving the previous entries in place.
	/// </summary>
	private void UpdateList(string type)
	{
		this.listType = type;

		Dictionary<string, List<UIMainMenuListDef_Data>> dictionary = null;

		UILogicMgr.Instance.MainMenuListDatas.TryGetValue(this.listKind, out dictionary);

		if (dictionary == null)
			return;

		List<UIMainMenuListDef_Data> list = null;

		if (!dictionary.TryGetValue(this.listType, out list))
			return;

		this.UpdateMainList(list);
	}

	/// <summary>
	/// Rebuilds the entry list. Entries above the unlock level are skipped, and build entries must
	/// also be auto-unlocked or on the unlock list; QuickBuild bypasses both checks. Each button
	/// stores its original index i, which the click handlers use to find its data.
	/// </summary>
	private void UpdateMainList(List<UIMainMenuListDef_Data> datas)
	{
		GList list = this.UIInfo.m_MainList.m_List;
		list.RemoveChildrenToPool();
		for (int i = 0; i < datas.Count; i++)
		{
			UIMainMenuListDef_Data data = datas[i];
			if (data.Unlock > SchoolMgr.Instance.UnLockLevel && !GameMain.Instance.QuickBuild)
			{
				continue;
			}
			if (data.CMDType == "Build")
			{
				ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Building, data.ObjName);
				if (def.Building.AutoUnLock <= 0 && !SchoolMgr.Instance.IsBuildingInUnLockList(data.ObjName) && !GameMain.Instance.QuickBuild)
				{
					continue;
				}
			}
			UI_bnt_building ui_bnt_building = list.AddItemFromPool() as UI_bnt_building;
			ui_bnt_building.data = i;
			// Pooled buttons keep their previous state, so every field is reset before the entry's
			// own values are applied.
			ui_bnt_building.icon = string.Empty;
			ui_bnt_building.title = "Error";
			ui_bnt_building.m_Need.selectedIndex = 0;
			ui_bnt_building.grayed = false;
			ui_bnt_building.icon = ((data.Def == null) ? string.Empty : data.Def.GetTexPath(-1));
			ui_bnt_building.onRightClick.Remove(new EventCallback1(this.SelectStuff));
			ui_bnt_building.tooltips = string.Empty;
			ui_bnt_building.m_Element.m_Fouls.selectedIndex = 0;
			ui_bnt_building.m_Element.visible = false;
			ui_bnt_building.m_wegame.visible = false;
			switch (data.CMDType)
			{
				case "Build":
				{
					ThingDef def2 = ThingMgr.Instance.GetDef(g_emThingType.Building, data.ObjName);
					ui_bnt_building.title = def2.ThingName;
					ui_bnt_building.m_wegame.visible = (GameWatch.Instance.WG_P && !string.IsNullOrEmpty(data.ExName));
					string text = def2.Desc;
					// The fengshui tag appears only when the building takes part in fengshui and
					// the world has fengshui enabled.
					if (def2.Building.NoFengshui <= 0 && World.Instance.Fengshui)
					{
						text += "\n[color=#009600]风水建筑[/color]";
					}
					text = text + "\n" + GameDefine.GetBeMadeTip(def2.Building.BeMade);
					// Output names are listed until the first leftover-material output, which adds
					// a single line and ends the list.
					if (def2.Building.Produces != null && def2.Building.Produces.Count > 0)
					{
						text += "\n[color=#B65704]产出:[/color]";
						foreach (BuildingProduceMenuData buildingProduceMenuData in def2.Building.Produces)
						{
							ThingDef produceDef = ThingMgr.Instance.GetDef(g_emThingType.Item, buildingProduceMenuData.ThingDef);
							if (produceDef.Item.Lable != g_emItemLable.LeftoverMaterial)
							{
								text = text + "\n" + produceDef.ThingName;
							}
							else
							{
								text += "\n角料";
								break;
							}
						}
					}
					ui_bnt_building.tooltips = text;
					List<ThingDef> list2 = WorldMgr.Instance.curWorld.Warehouse.FindMadeItemDefByThingDef(def2, false);
					// A null material list grays the entry, which __clickSelectList treats as a
					// cancel. An empty but non-null list is not grayed. QuickBuild never grays
					// entries.
					if (list2 == null && !GameMain.Instance.QuickBuild)
					{
						ui_bnt_building.m_Need.selectedIndex = 1;
						ui_bnt_building.grayed = true;
					}
					else
					{
						ui_bnt_building.m_Need.selectedIndex = 0;
						ui_bnt_building.grayed = false;
					}
					// The icon URL carries type, name and material. Floors and roofs always use
					// Item_Wood, other buildings use the first available material, and the
					// material is empty when none is available.
					ui_bnt_building.icon = string.Format("thing://{0},{1},{2}", (int)def2.Type, def2.Name, (def2.Building.IsFloor > 0 || def2.Building.IsRoof > 0) ? "Item_Wood" : ((list2 != null && list2.Count > 0) ? list2[0].Name : string.Empty));
					if (def2.ElementKind != g_emElementKind.None)
					{
						ui_bnt_building.m_Element.m_Fouls.selectedIndex = (int)def2.ElementKind;
					}
					ui_bnt_building.m_Element.visible = (def2.ElementKind != g_emElementKind.None || def2.NoElementKind > 0);
					break;
				}
				case "Area":
					ui_bnt_building.title = data.ObjName;
					break;
				case "Command":
					ui_bnt_building.title = data.ObjName;
					break;
			}
			// Title precedence: the object name fills an empty title, and a non-empty Display
			// replaces any title. Non-empty Icon and Desc fields likewise override the values set
			// above.
			if (string.IsNullOrEmpty(ui_bnt_building.title))
			{
				ui_bnt_building.title = data.ObjName;
			}
			if (!string.IsNullOrEmpty(data.Display))
			{
				ui_bnt_building.title = data.Display;
			}
			if (!string.IsNullOrEmpty(data.Icon))
			{
				ui_bnt_building.icon = data.Icon;
			}
			if (!string.IsNullOrEmpty(data.Desc))
			{
				ui_bnt_building.tooltips = data.Desc;
			}
		}
	}

	/// <summary>
	/// The name defaults to the open button. Four names own separate windows, which are hidden;
	/// "Works" stays open in teach mode. Any other name clears the list panel and its tab state. In
	/// every case the menu selection and curmainname are reset.
	/// </summary>
	public void DisSelect(string name = null)
	{

		if (string.IsNullOrEmpty(name))
		{
			name = this.curmainname;
		}
		if(name == "Works")
		{
			if(Wnd_NpcWork.Instance.isShowing && !GameMain.Instance.TeachMode)
			{
				Wnd_NpcWork.Instance.Hide();
			}
		}
		else if(name == "School")
		{
			if(Wnd_School.Instance.isShowing)
			{
				Wnd_School.Instance.Hide();
			}
		}
		else if (name == "World")
		{
			if (Wnd_World.Instance.isShowing)
			{
				Wnd_World.Instance.Hide();
			}
		}
		else if (name == "Help")
		{
			if (Wnd_Help.Instance.isShowing)
			{
				Wnd_Help.Instance.Hide();
			}
		}
		else
		{
			this.UIInfo.m_MainList.m_ListType.numItems = 0;
			this.UIInfo.m_MainList.m_List.numItems = 0;
			this.ListTypes.Clear();
			this.listType = null;
			this.listKind = null;
			this.UIInfo.m_MainList.m_Mode.SetSelectedPage("None");
		}
		this.UIInfo.m_MainMenu.selectedIndex = -1;
		this.curmainname = string.Empty;
	}

	/// <summary>
	/// Four names open their own windows instead of a list. Any other name becomes listKind, and
	/// its tabs are filled with the keys that are unlocked, or with all keys under QuickBuild. The
	/// first tab then loads, which needs at least one key, because ListTypes[0] throws on an empty
	/// list.
	/// </summary>
	private void UpdateMainList(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}

		if (name == "Works")
		{
			Wnd_NpcWork.Instance.ShowOrUpdate();
			return;
		}
		else if (name == "School")
		{
			Wnd_School.Instance.ShowOrUpdate();
			return;
		}
		else if (name == "World")
		{
			Wnd_World.Instance.ShowOrUpdate();
			return;
		}
		else if (name == "Help")
		{
			Wnd_Help.Instance.ShowOrUpdate();
			return;
		}
		
		this.listKind = name;
		this.UIInfo.m_MainList.m_ListType.numItems = 0;
		this.UIInfo.m_MainList.m_List.numItems = 0;
		Dictionary<string, List<UIMainMenuListDef_Data>> dictionary = null;

		UILogicMgr.Instance.MainMenuListDatas.TryGetValue(this.listKind, out dictionary);

		if (dictionary == null)
			return;

		this.ListTypes.Clear();

		foreach (string key in dictionary.Keys)
		{
			if (GameMain.Instance.QuickBuild || UILogicMgr.Instance.CheckBuildKindUnlock(this.listKind, key))
			{
				this.ListTypes.Add(key);
			}
		}

		this.UIInfo.m_MainList.m_Mode.SetSelectedPage("ObjSelectWithType");

		this.UIInfo.m_MainList.m_ListType.numItems = this.ListTypes.Count;
		this.UpdateList(this.ListTypes[0]);
		this.UIInfo.m_MainList.m_ListType.ResizeToFit(this.ListTypes.Count, 4);
	}

	/// <summary>
	/// Runs every time the window is shown, so the commands, weather, resource tree and tasks
	/// reflect the current world.
	/// </summary>
	protected override void OnShowUpdate(object[] objs)
	{
		this.UpdateCMDS();
		this.UpdateWeathers();
		this.ResTree.Init();
		this.ResTree.OnShow(null);
		this.UpdateTask(null, null);
	}

	/// <summary>
	/// Tasks show only in worlds flagged NewBee and below tutorial level 3. A level selects keys
	/// strictly between level*10 and level*10+10; for example, level 1 shows keys 11 to 19.
	/// Value[0] is the text, Value[1] the tooltip, and mode 1 marks a completed task.
	/// </summary>
	private void UpdateTask(Thing t, object[] objs)
	{
		if (!World.Instance.NewBee)
		{
			this.UIInfo.m_n94.visible = false;
			return;
		}
		this.UIInfo.m_task.RemoveChildrenToPool();
		int level = TeachMgr.Instance.GetLevel();
		if (level >= 3)
		{
			this.UIInfo.m_n94.visible = false;
			return;
		}
		this.UIInfo.m_n94.visible = true;
		this.UIInfo.m_n98.text = this.TaskTitle[level];
		using (Dictionary<int, string[]>.Enumerator enumerator = TeachMgr.Instance.Tasks.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<int, string[]> keyValuePair = enumerator.Current;
				if (keyValuePair.Key < level * 10 + 10 && keyValuePair.Key > level * 10)
				{
					UI_TaskItem ui_TaskItem = this.UIInfo.m_task.AddItemFromPool() as UI_TaskItem;
					ui_TaskItem.text = keyValuePair.Value[0];
					ui_TaskItem.tooltips = keyValuePair.Value[1];
					ui_TaskItem.m_Mode.selectedIndex = (TeachMgr.Instance.CheckTask(keyValuePair.Key) ? 1 : 0);
				}
			}
		}
	}

	private void UpdateClock()
	{
		if(this.UpdateClockFrame == World.Instance.FrameCount)
		{
			return;
		}

		// The real-time clock shows only when the ShowTime setting is positive; otherwise the text
		// is cleared.
		if (GlobleDataMgr.Instance.GetInt("ShowTime", 0) > 0)
		{
			this.UIInfo.m_n100.text = DateTime.Now.ToString("HH:mm");
		}
		else
		{
			this.UIInfo.m_n100.text = null;
		}

		this.UpdateClockFrame = World.Instance.FrameCount;

	    // The season icon index is GetSeason minus one. During the first 0.3 of a season the two
	    // layers cross-fade; for example, a seasonV of 0.15 gives alpha 0.5 to each layer.
	    this.UIInfo.m_sesson.m_sesson.selectedIndex = (int)World.Instance.Weather.GetSeason() - 1;
	    float seasonV = World.Instance.Weather.GetSeasonV();
	    if (seasonV < 0.3f)
	    {
	        float alpha = seasonV / 0.3f;
	        this.UIInfo.m_sesson.m_sesson_2.alpha = alpha;
	        this.UIInfo.m_sesson.m_sessonbg.alpha = 1 - alpha;
	    }
	    else
	    {
	        this.UIInfo.m_sesson.m_sesson_2.alpha = 1;
	        this.UIInfo.m_sesson.m_sessonbg.alpha = 0;
	    }

	    this.UIInfo.m_n90.text = $"{World.Instance.map.GetGlobleTemperature():N0}℃"; 
	    
		// The minutes come from the hour fraction, so a DayHour of 13.75 shows as 13:45. The day
		// number starts at 1.
		int num = Mathf.FloorToInt(World.Instance.DayHour);
		this.UIInfo.m_n43.text = string.Format("第{0}天 {1:D2}:{2:D2} {3}", new object[]
		{
			World.Instance.DayCount + 1,
			num,
			(int)((World.Instance.DayHour - (float)num) * 60f),
			GameDefine.TimePlanTxt[SchoolMgr.Instance.GetTimePlanning()]
		});

		// The displayed year is YearCount offset by 246.
		this.UIInfo.m_n99.text = string.Format("天苍{0}年", World.Instance.YearCount + 246);

		// 更新时间指针
		float dayHour = World.Instance.DayHour;
		// Hours 3 to 24 move the pointer linearly from -16 to -600; for example, 13.5 gives -308.
		// Hours 0 to 3 continue from -600 to -685; for example, 1.5 gives -642.5.
		if (dayHour > 3 && dayHour <= 24)
			this.UIInfo.m_Clock.m_n47.m_n47.x = Mathf.Lerp(-16f, -600, (dayHour - 3) / 21);
		else
			this.UIInfo.m_Clock.m_n47.m_n47.x = Mathf.Lerp(-600f, -685,  dayHour / 3);

		// 更新时间图标模式
		if (World.Instance.Weather.GetLight() < 30)
	        this.UIInfo.m_Clock.m_ms.m_Mode.selectedIndex = 0;
	    else
	        this.UIInfo.m_Clock.m_ms.m_Mode.selectedIndex = 1;
	}

	/// <summary>
	/// Rebuilt on every WeatherUpdate event. Weathers without an icon are skipped, and each
	/// remaining icon keeps its weather data for the tooltip callback.
	/// </summary>
	private void UpdateWeathers()
	{
		this.UIInfo.m_weathers.RemoveChildrenToPool();
		foreach (WeatherMapData.WeatherData weatherData in World.Instance.Weather.Weathers)
		{
			WeatherDef def = GameEventMgr.Instance.GeWeatherDef(weatherData.Name);
			if (string.IsNullOrEmpty(def.Icon))
			{
				continue;
			}
			UI_Com_Weather ui_Com_Weather = this.UIInfo.m_weathers.AddItemFromPool() as UI_Com_Weather;
			ui_Com_Weather.SetTooltip(new Func<GObject, object, string>(this.GetWeatherTip), weatherData);
			ui_Com_Weather.tooltips = def.DisplayName;
			ui_Com_Weather.icon = def.Icon;
		}
	}

	/// <summary>
	/// The remaining time is the weather's end time minus the world's total seconds, formatted by
	/// GameDefine.
	/// </summary>
	private string GetWeatherTip(GObject gobj, object obj)
	{
		WeatherMapData.WeatherData weatherData = obj as WeatherMapData.WeatherData;
		WeatherDef def = GameEventMgr.Instance.GeWeatherDef(weatherData.Name);
		return string.Format("{0}\n剩余：{1}", def.DisplayName, GameDefine.Time2String(weatherData.EndTime - World.Instance.TolSecond, false));
	}

	public void InitResTree()
	{
		this.ResTree.Init();
	}

	/// <summary>
	/// The fengshui button appears only outside teach mode and while at least one "FengShui"
	/// building exists. The per-frame refreshes below follow, and the shortfall list is rebuilt
	/// only when it has been flagged.
	/// </summary>
	protected override void OnUpdate()
	{
		this.UIInfo.m_guanxing.visible = (!GameMain.Instance.TeachMode && World.Instance.Warehouse.GetBuildingCount("FengShui") > 0);
		if(this.UIInfo.m_guanxing.visible)
		{
			this.UIInfo.m_guanxing.m_Fs.selectedIndex = (int)SchoolMgr.Instance.FengShui;
			this.UIInfo.m_guanxing.tooltips = $"门派风水：{GameDefine.SchoolFengshuiTxts[SchoolMgr.Instance.FengShui]}";
		}

		this.UpdateNpcs();
		this.UpdateClock();

		this.UpdateGridInfo();
		this.UpdateHUD();
		this.UpdateMsg();
		if (this.WillUpdateNeed)
		{
			this.UpdateNeed();
			this.WillUpdateNeed = false;
		}
		if (this.ResTree != null)
		{
			this.ResTree.OnUpdate(Time.deltaTime);
		}
		if (this.MiniMap != null && this.UIInfo.m_n102.visible)
		{
			this.MiniMap.OnUpdate(Time.deltaTime);
		}
		// The speed buttons stop taking input while a system pause is active.
		this.UIInfo.m_gameplay.touchable = (MainManager.Instance.syspause <= 0);
		this.PanelThingInfo.OnUpdate(Time.deltaTime);
		base.OnUpdate();
	}

	/// <summary>
	/// Refreshes the hovered-cell text only when the mouse moves to another grid key. Invalid keys
	/// and cells in the dark both show the unexplored text.
	/// </summary>
	private void UpdateGridInfo()
	{
		if (UI_WorldLayer.Instance == null)
			return;

		int num = UI_WorldLayer.Instance.MouseGridKey;
		if (this.lastkey == num)
		{
			return;
		}
		this.lastkey = num;

		Map map = WorldMgr.Instance.curWorld.map;
		if (GridMgr.Inst.KeyVaild(num))
		{
			if (!map.IsInDark(num, true))
			{
				float temperature = map.GetTemperature(num);
				string terrainName = map.Terrain.GetTerrainName(num, true);
				var terrain = map.Terrain.GetTerrain(num);

				// Format slots {8} and {6} append an ice marker and a terrain name after the
				// terrain name. {5} marks a room cell, and {7} gives the temperature with one
				// decimal. The ice marker needs water terrain with snow of at least 200.
				this.UIInfo.m_n32.text = string.Format("{0}{8}{6}\n{1}\n{2}\n{4}\n{3}{5}({7:f1}℃)", new object[]
				{
				map.Terrain.GetTerrainName(num, false),
				GameDefine.GetValueByMap<string>(GameDefine.FertilityDesc, map.GetFertility(num)),
				GameDefine.GetValueByMap<string>(GameDefine.BeautyDesc, map.GetBeauty(num, true)),
				GameDefine.GetValueByMap<string>(GameDefine.TemperatureDesc, temperature),
				GameDefine.GetValueByMap<string>(GameDefine.LightDesc, map.GetLight(num)),
				(AreaMgr.Instance.CheckArea(num, "Room") != null) ? "(室)" : string.Empty,
				string.IsNullOrEmpty(terrainName) ? string.Empty : ("(" + terrainName + ")"),
                temperature,
                (terrain.IsWater && map.Snow.GetSnow(num) >= 200) ? "(冰)" : string.Empty
				});
			}
			else
			{
				this.UIInfo.m_n32.text = "未探索";
			}
		}
		else
		{
			this.UIInfo.m_n32.text = "未探索";
		}

		// 风水界面
		if (this.openFengshui && GridMgr.Inst.KeyVaild(num))
		{
			var e = map.GetElementProportion(num);
			for (int i = 1; i < e.Length - 1; i++)
			{
				this.UIInfo.m_ElementShow.GetChild("E" + (i - 1)).asProgress.value = e[i] * 100f;
			}
		}
	}

	/// <summary>
	/// On-screen messages, keyed by the message tid followed by its def Type. A second message with
	/// the same key replaces the first.
	/// </summary>
	private Dictionary<string, UI_Button_GlobleMsg> MsgPool = new Dictionary<string, UI_Button_GlobleMsg>();

	/// <summary>
	/// Timers pause while the game is not running. For auto-remove messages, data2 holds the
	/// seconds left, starting at 30 from AddMsg. The loop breaks after one removal because changing
	/// the dictionary during foreach would throw, so at most one message expires per frame.
	/// </summary>
	private void UpdateMsg()
	{
		if (!MainManager.Instance.Runing)
		{
			return;
		}

		foreach (KeyValuePair<string, UI_Button_GlobleMsg> keyValuePair in this.MsgPool)
		{
			MsgMgr.MsgData msgData = keyValuePair.Value.data as MsgMgr.MsgData;
			MsgMgr.MsgDef msgDef = MsgMgr.Instance.GetMsgDef(msgData.id);
			if (msgDef.AutoRemove)
			{
				keyValuePair.Value.data2 = (float)keyValuePair.Value.data2 - Time.deltaTime;
				if ((float)keyValuePair.Value.data2 <= 0f)
				{
					this.UIInfo.m_msg.RemoveChildToPool(keyValuePair.Value);
					this.MsgPool.Remove(keyValuePair.Key);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Replaces any message with the same key, so each key has at most one button. Kind 1 becomes 1
	/// for auto-remove defs and 2 otherwise; other kinds pass through. A positive tid plays
	/// "enter", and any other tid plays "enter2". The list then scrolls to the newest item.
	/// </summary>
	public void AddMsg(MsgMgr.MsgData data)
	{
		if (this.UIInfo == null)
			return;

		MsgMgr.MsgDef msgDef = MsgMgr.Instance.GetMsgDef(data.id);
		string text = data.tid + msgDef.Type;
		if (this.MsgPool.ContainsKey(text))
		{
			this.UIInfo.m_msg.RemoveChildToPool(this.MsgPool[text]);
			this.MsgPool.Remove(text);
		}
		UI_Button_GlobleMsg ui_Button_GlobleMsg = this.UIInfo.m_msg.AddItemFromPool() as UI_Button_GlobleMsg;
		string desc = data.GetDesc(false);
		ui_Button_GlobleMsg.tooltips = (string)data.GetDesc(true);
		ui_Button_GlobleMsg.data = data;
		ui_Button_GlobleMsg.title = desc;
		ui_Button_GlobleMsg.data2 = 30f;
		int kind = msgDef.Kind;
		if (kind == 1)
		{
			kind = (msgDef.AutoRemove ? 1 : 2);
		}
		ui_Button_GlobleMsg.m_n6.m_Kind.selectedIndex = (kind);
		if (data.tid > 0)
		{
			ui_Button_GlobleMsg.GetTransition("enter").Play();
		}
		else
		{
			ui_Button_GlobleMsg.GetTransition("enter2").Play();
		}
		this.MsgPool[text] = ui_Button_GlobleMsg;
		if (this.UIInfo.m_msg.numItems > 0)
		{
			this.UIInfo.m_msg.ScrollToView(this.UIInfo.m_msg.numItems - 1);
		}
	}

	/// <summary>
	/// Does nothing when no message with that key is on screen.
	/// </summary>
	public void RemoveMsg(MsgMgr.MsgData data)
	{
		MsgMgr.MsgDef msgDef = MsgMgr.Instance.GetMsgDef(data.id);
		string key = data.tid + msgDef.Type;
		if (this.MsgPool.ContainsKey(key))
		{
			this.UIInfo.m_msg.RemoveChildToPool(this.MsgPool[key]);
			this.MsgPool.Remove(key);
		}
	}

	/// <summary>
	/// An existing message restarts its "enter" transition and resets its 30-second timer. A new
	/// one goes through AddMsg.
	/// </summary>
	public void UpdateMsg(MsgMgr.MsgData data)
	{
		MsgMgr.MsgDef msgDef = MsgMgr.Instance.GetMsgDef(data.id);
		string key = data.tid + msgDef.Type;
		if (this.MsgPool.ContainsKey(key))
		{
			this.MsgPool[key].GetTransition("enter2").Stop(true, true);
			this.MsgPool[key].GetTransition("enter").Stop(true, true);
			this.MsgPool[key].GetTransition("enter").Play(0, 0f, null);
			this.MsgPool[key].data2 = 30f;
			if (this.UIInfo.m_msg.numItems > 0)
			{
				this.UIInfo.m_msg.ScrollToView(this.UIInfo.m_msg.numItems - 1);
			}
			return;
		}
		this.AddMsg(data);
	}

	/// <summary>
	/// Rebuilds the command bar from the "Commands"/"Main" data. Locked commands are disabled
	/// unless QuickBuild is on. Handlers are cleared first because icons come from the pool, and
	/// data is declared inside the loop, so each handler captures its own entry.
	/// </summary>
	public void UpdateCMDS()
	{
		List<UIMainMenuListDef_Data> list = UILogicMgr.Instance.MainMenuListDatas["Commands"]["Main"];
		this.UIInfo.m_cmds.RemoveChildrenToPool();
		using (List<UIMainMenuListDef_Data>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				UIMainMenuListDef_Data data = enumerator.Current;
				UI_cmd_icon ui_cmd_icon = this.UIInfo.m_cmds.AddItemFromPool() as UI_cmd_icon;
				if (data.Unlock > SchoolMgr.Instance.UnLockLevel && !GameMain.Instance.QuickBuild)
				{
					ui_cmd_icon.enabled = false;
				}
				else
				{
					ui_cmd_icon.enabled = true;
				}
				ui_cmd_icon.title = data.Display;
				ui_cmd_icon.tooltips = data.Desc;
				ui_cmd_icon.icon = data.Icon;

				ui_cmd_icon.onClick.Clear();
				ui_cmd_icon.onClick.Add(delegate ()
				{
					UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Command, data, new object[]
					{
						(g_emUICommandType)Enum.Parse(typeof(g_emUICommandType), data.ObjName)
					});
				});
			}
		}
	}

	/// <summary>
	/// Finds a command by object name and enters Command mode with it. An unknown name does
	/// nothing.
	/// </summary>
	public void SelectCMD(string name)
	{
		List<UIMainMenuListDef_Data> list = UILogicMgr.Instance.MainMenuListDatas["Commands"]["Main"];

		UIMainMenuListDef_Data data = list.Find((UIMainMenuListDef_Data d) => d.ObjName == name);

		if (data != null)
		{
			UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Command, data, new object[]
			{
			(g_emUICommandType)Enum.Parse(typeof(g_emUICommandType), data.ObjName)
			});
		}
	}
}
