/*
 * A window that shows an NPC's current cultivation bottleneck and lets the player start breaking
 * through it. OnShowUpdate stores the NPC, subscribes to command and practice-change events, and
 * calls UpdateCancelBnt, which caches the neck, clears the picked location and sets up the mode
 * page, buttons and cancel handler. OnUpdate runs every frame. It hides the window once the NPC no
 * longer touches a neck, fills the factor rows for the neck kind, then calls UpdateNeed to list
 * costs and enable or disable the two action buttons. The click handlers either enter a
 * location-picking command mode or begin the breakthrough directly. The command events move the
 * window aside, record the picked location in key, and put the window back afterwards, and OnHide
 * removes every subscription made in OnShowUpdate.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo;

public class Wnd_BrokenNeck : Window
{
	private UI_WindowBrokenNeck UIInfo;

	/// <summary>
	/// Set from the first show argument; UpdateCancelBnt and UpdateNeed dereference it without a
	/// null check.
	/// </summary>
	private Npc npc;

	/// <summary>
	/// Picked location key, where 0 means none. It is cleared by UpdateCancelBnt and
	/// OnIndividualLeave, set from a pending BrokenNeck command or from IndividualUpdate events,
	/// and gates every location-dependent row and the rate text.
	/// </summary>
	private int key;

	/// <summary>
	/// Copy of the NPC's current neck, refreshed only in UpdateCancelBnt; OnUpdate, UpdateNeed and
	/// the click handlers read this cached value.
	/// </summary>
	private GongStageNeck neck;

	/// <summary>
	/// Window position saved when a breakthrough command mode starts and restored when it ends.
	/// </summary>
	private Vector2 oldXy;

	public new static Wnd_BrokenNeck Instance => UILogicMgr.GetWindow<Wnd_BrokenNeck>();

	protected override void OnInit()
	{
		UIInfo = UI_WindowBrokenNeck.CreateInstance();
		base.contentPane = UIInfo;
		base.closeButton = UIInfo.m_frame.m_n5;
		UIInfo.m_n145.onClick.Add(__clickBrokenNeck);
		UIInfo.m_n223.onClick.Add(__clickBrokenGodNeck);
		UIInfo.m_frame.title = string.Empty;
		Center();
	}

	/// <summary>
	/// Maps how far v lies from baseline b onto a controller index from 0 to 10, where 5 means no
	/// effect. The distance is counted in steps of offset, rounded up, capped at 5, and then added
	/// above 5 or subtracted below it. With b=1 and offset=0.1, v=1.25 gives ceil(2.5)=3 and index
	/// 8, v=0.95 gives ceil(0.5)=1 and index 4, and v equal to b gives 5.
	/// </summary>
	private int GetPlusFlag(float v, float b, float offset)
	{
		int num = 0;
		int num2 = 1;
		if (v >= b)
		{
			v -= b;
			num = Mathf.Clamp(Mathf.CeilToInt(v / offset), 0, 5);
		}
		else
		{
			v = b - v;
			num = Mathf.Clamp(Mathf.CeilToInt(v / offset), 0, 5);
			num2 = -1;
		}
		return num * num2 + 5;
	}

	protected override void OnUpdate()
	{
		// Closes the window once the NPC is gone or no longer at a bottleneck, before any cached
		// neck data below is read.
		if (npc == null || !npc.IsValid || !npc.PropertyMgr.Practice.TouchNeck)
		{
			Hide();
			return;
		}
		if (!string.IsNullOrEmpty(neck.Desc) && !World.Instance.IsRealMode)
		{
			UIInfo.m_neckdesc.visible = true;
			UIInfo.m_n175.text = GameDefine.GetFixedStory(null, neck.Desc);
		}
		else
		{
			UIInfo.m_neckdesc.visible = false;
		}
		// The countdown text is shown only while the neck has a timer and the NPC is not flagged
		// as dying in practice.
		if (neck.NeckCountdown > 0f && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_time.text = GameDefine.Time2String(npc.PropertyMgr.Practice.GetNeckCountdown());
		}
		else
		{
			UIInfo.m_time.text = string.Empty;
		}
		if (neck.Kind == g_emGongBottleNeckType.Chance)
		{
			// A success rate needs a location, so a prompt is shown until one is picked; in real
			// mode the rate stays hidden.
			if (key > 0)
			{
				if (World.Instance.IsRealMode)
				{
					UIInfo.m_n153.text = "未知";
				}
				else
				{
					float brokenRate = npc.PropertyMgr.Practice.GetBrokenRate(0, key);
					UIInfo.m_n153.text = GameUlt.GetRateString(brokenRate);
				}
			}
			else
			{
				UIInfo.m_n153.text = "选择地点";
			}
			// Rows are filled by child index: indices 0 to 6 hold the seven factors and any
			// further children are hidden. Mind state and add-ons are compared with baseline 1 and
			// the rest with 0, and each offset sets how much change equals one tick.
			for (int i = 0; i < UIInfo.m_ps.numChildren; i++)
			{
				UI_PracticeSpeedItem uI_PracticeSpeedItem = UIInfo.m_ps.GetChildAt(i) as UI_PracticeSpeedItem;
				uI_PracticeSpeedItem.visible = true;
				switch (i)
				{
				case 0:
					uI_PracticeSpeedItem.title = "经验加成";
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.FailedEffectBroken(1), 0f, 0.1f);
					uI_PracticeSpeedItem.tooltips = "从之前突破失败中获得的成功率加成。失败次数越多，成功率越高。";
					break;
				case 1:
					uI_PracticeSpeedItem.title = "心境加成";
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.MindStateEffectBroken(), 1f, 0.2f);
					uI_PracticeSpeedItem.tooltips = "突破时的心境对突破成功率的影响。";
					break;
				case 2:
					uI_PracticeSpeedItem.title = "附加加成";
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.DanEffectBroken(), 1f, 0.1f);
					uI_PracticeSpeedItem.tooltips = "突破时正在生效成功率造成影响的附加效果，例如丹药、奇遇等等。";
					break;
				case 3:
					uI_PracticeSpeedItem.title = "风水加成";
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.FengshuiEffectBroken(), 0f, 0.02f);
					uI_PracticeSpeedItem.tooltips = "突破时门派风水对突破成功率的影响。";
					break;
				case 4:
					uI_PracticeSpeedItem.title = "天气加成";
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetWeatherEffectBroken(), 0f, 0.02f);
					uI_PracticeSpeedItem.tooltips = "突破时的天气对突破成功率的影响。";
					break;
				case 5:
					uI_PracticeSpeedItem.title = "阴阳加成";
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetLightEffectBroken(), 0f, 0.008f);
					uI_PracticeSpeedItem.tooltips = "突破时的阴阳偏向对突破成功率的影响。\n在五行属性中，火木属阳性，在白天得到加成；金水属阴性，在夜晚得到加成；土则需要阴阳均衡。";
					break;
				case 6:
					uI_PracticeSpeedItem.title = "时节加成";
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetSeasonEffectBroken(), 0f, 0.012f);
					uI_PracticeSpeedItem.tooltips = "突破时时节对突破成功率的影响。\n春属木，夏属火，秋属金，冬属水，土属性则在每季末尾最佳。";
					break;
				default:
					uI_PracticeSpeedItem.visible = false;
					break;
				}
			}
			// Location-dependent rows are filled only after a location is picked; without one they
			// keep whatever state they had before.
			if (key > 0)
			{
				for (int j = 0; j < UIInfo.m_keyps.numChildren; j++)
				{
					UI_PracticeSpeedItem uI_PracticeSpeedItem2 = UIInfo.m_keyps.GetChildAt(j) as UI_PracticeSpeedItem;
					uI_PracticeSpeedItem2.visible = true;
					switch (j)
					{
					case 0:
						uI_PracticeSpeedItem2.title = "五行匹配";
						uI_PracticeSpeedItem2.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.ElementEffectBroken(key), 0f, 0.02f);
						uI_PracticeSpeedItem2.tooltips = "突破地点的五行属性与功法的匹配度对突破成功率的影响。";
						break;
					case 1:
						uI_PracticeSpeedItem2.title = "灵气浓度";
						uI_PracticeSpeedItem2.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.LingEffectBroken(key), 0f, 0.05f);
						uI_PracticeSpeedItem2.tooltips = "突破地点的灵气浓度对突破成功率的影响。";
						break;
					default:
						uI_PracticeSpeedItem2.visible = false;
						break;
					}
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.Gold)
		{
			if (key > 0)
			{
				if (World.Instance.IsRealMode)
				{
					UIInfo.m_n153.text = "未知";
				}
				else
				{
					// The grade scales the location's speed by MaxLing over the base absorb
					// effect, then maps the result through GoldDanLevel to a grade number that is
					// written as a numeral.
					float value = npc.PropertyMgr.Practice.GoldEffectSpeed(key) * (npc.MaxLing / npc.PropertyMgr.Practice.BaseAbsorbEffectGold());
					int value2 = (int)GameDefine.GetValueByMap(GameDefine.GoldDanLevel, value);
					UIInfo.m_n153.text = $"{GameUlt.Num2Chinese(value2)}品";
				}
			}
			else
			{
				UIInfo.m_n153.text = "选择地点";
			}
			for (int k = 0; k < UIInfo.m_ps.numChildren; k++)
			{
				UI_PracticeSpeedItem uI_PracticeSpeedItem3 = UIInfo.m_ps.GetChildAt(k) as UI_PracticeSpeedItem;
				uI_PracticeSpeedItem3.visible = true;
				switch (k)
				{
				case 0:
					uI_PracticeSpeedItem3.title = "心境加成";
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.MindStateEffectGold(), 1f, 0.2f);
					uI_PracticeSpeedItem3.tooltips = "结丹时的心境对丹品的影响。";
					break;
				case 1:
					uI_PracticeSpeedItem3.title = "天气加成";
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.WeatherEffectGold(), 1f, 0.1f);
					uI_PracticeSpeedItem3.tooltips = "结丹时的天气对丹品的影响。";
					break;
				case 2:
					uI_PracticeSpeedItem3.title = "阴阳加成";
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.LightEffectGold(), 1f, 0.04f);
					uI_PracticeSpeedItem3.tooltips = "结丹时的阴阳偏向对丹品的影响。\n在五行属性中，火木属阳性，在白天得到加成；金水属阴性，在夜晚得到加成；土则需要阴阳均衡。";
					break;
				case 3:
					uI_PracticeSpeedItem3.title = "时节加成";
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.SeasonEffectGold(), 1f, 0.06f);
					uI_PracticeSpeedItem3.tooltips = "结丹时时节对丹品的影响。\n春属木，夏属火，秋属金，冬属水，土属性则在每季末尾最佳。";
					break;
				case 4:
					uI_PracticeSpeedItem3.title = "功法匹配";
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetFiveBaseEfficiency(), 1f, 0.1f);
					uI_PracticeSpeedItem3.tooltips = "结丹时自身属性与功法的匹配度对丹品的影响。";
					break;
				default:
					uI_PracticeSpeedItem3.visible = false;
					break;
				}
			}
			if (key > 0)
			{
				for (int l = 0; l < UIInfo.m_keyps.numChildren; l++)
				{
					UI_PracticeSpeedItem uI_PracticeSpeedItem4 = UIInfo.m_keyps.GetChildAt(l) as UI_PracticeSpeedItem;
					uI_PracticeSpeedItem4.visible = true;
					switch (l)
					{
					case 0:
						uI_PracticeSpeedItem4.title = "灵气加成";
						// Location ling is scaled by 3/200 and compared with 1.5, so a ling of 100
						// is neutral and each 0.3 step (20 ling) moves one tick. For example, ling
						// 150 gives 2.25, a distance of 0.75, ceil(2.5)=3, and index 8.
						uI_PracticeSpeedItem4.m_Mode.selectedIndex = GetPlusFlag(npc.map.GetLing(key) / 200f * 3f, 1.5f, 0.3f);
						uI_PracticeSpeedItem4.tooltips = "结丹地点的灵气浓度对结丹效果的影响。";
						break;
					case 1:
						uI_PracticeSpeedItem4.title = "五行匹配";
						uI_PracticeSpeedItem4.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.ElementEffectGold(key), 1f, 0.1f);
						uI_PracticeSpeedItem4.tooltips = "结丹地点的五行属性与功法的匹配度对结丹效果的影响。";
						break;
					default:
						uI_PracticeSpeedItem4.visible = false;
						break;
					}
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.God)
		{
			// God necks show two rows fixed at index 10, the top of the range, with no title or
			// tooltip.
			for (int m = 0; m < UIInfo.m_keyps.numChildren; m++)
			{
				UI_PracticeSpeedItem uI_PracticeSpeedItem5 = UIInfo.m_keyps.GetChildAt(m) as UI_PracticeSpeedItem;
				uI_PracticeSpeedItem5.visible = true;
				switch (m)
				{
				case 0:
					uI_PracticeSpeedItem5.title = string.Empty;
					uI_PracticeSpeedItem5.m_Mode.selectedIndex = 10;
					uI_PracticeSpeedItem5.tooltips = string.Empty;
					break;
				case 1:
					uI_PracticeSpeedItem5.title = string.Empty;
					uI_PracticeSpeedItem5.m_Mode.selectedIndex = 10;
					uI_PracticeSpeedItem5.tooltips = string.Empty;
					break;
				default:
					uI_PracticeSpeedItem5.visible = false;
					break;
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.Explore)
		{
			if (World.Instance.IsRealMode)
			{
				UIInfo.m_n222.visible = false;
			}
			else
			{
				UIInfo.m_n222.visible = true;
				// delta is the explore budget (ExploreValue × 600 × the time-cost coefficient).
				// StoryBroken over delta is the share still left, so the bar shows the percent
				// done, capped at 99. For example, StoryBroken 150 against delta 600 shows 75.
				float delta = npc.PropertyMgr.Practice.CurNeck.ExploreValue * 600f * npc.GetProperty("ExperienceNeckTimeCostCoefficient");
				UIInfo.m_n222.value = Mathf.Min(99f, (1f - npc.PropertyMgr.Practice.StoryBroken / delta) * 100f);
			}
		}
		// Runs every frame after the kind-specific rows, so button state follows current resources
		// and items.
		UpdateNeed();
	}

	/// <summary>
	/// Rebuilds state that only changes on events. It refreshes neck, clears key, picks the mode
	/// page and element hints, and disables both action buttons until UpdateNeed re-enables them on
	/// the next frame. For Chance necks with a pending BrokenNeck command, and finish false, it
	/// shows the cancel button and restores key from the command's target.
	/// </summary>
	private void UpdateCancelBnt(bool finish = false)
	{
		// Leaving the neck, or losing the ability to do magic, hides the window before any neck
		// data is read.
		if (!npc.PropertyMgr.Practice.TouchNeck || !npc.CanDoMagic())
		{
			Hide();
			return;
		}
		neck = npc.PropertyMgr.Practice.CurNeck;
		key = 0;
		if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_Mode.selectedIndex = 6;
		}
		else
		{
			// The mode page index is the neck kind minus one; page 6 is used instead for an NPC
			// flagged as dying.
			UIInfo.m_Mode.selectedIndex = (int)(neck.Kind - 1);
		}
		if (neck.Kind == g_emGongBottleNeckType.Thunder)
		{
			if (World.Instance.IsRealMode)
			{
				UIInfo.m_n217.visible = false;
			}
			else
			{
				UIInfo.m_n217.visible = true;
				if (npc.PropertyMgr.Practice.Gong.ElementKind == g_emElementKind.None)
				{
					UIInfo.m_cloudelement.m_Fouls.selectedIndex = 0;
				}
				else
				{
					// Thunder necks show the element given by ReverseElementContraryMap for the
					// gong's element, or index 0 when the gong has no element.
					UIInfo.m_cloudelement.m_Fouls.selectedIndex = GameDefine.ReverseElementContraryMap[(int)npc.PropertyMgr.Practice.Gong.ElementKind];
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.God)
		{
			UIInfo.m_cloudelement.m_Fouls.selectedIndex = (int)npc.PropertyMgr.Practice.GodElement;
			// The god badge and the second button appear only while GodCount is above zero.
			UIInfo.m_n226.visible = npc.PropertyMgr.Practice.GodCount > 0;
			UIInfo.m_n226.title = npc.PropertyMgr.Practice.GodCount.ToString();
		}
		UIInfo.m_Select.selectedIndex = 0;
		UIInfo.m_element.m_Fouls.selectedIndex = (int)npc.PropertyMgr.Practice.Gong.ElementKind;
		UIInfo.m_neckname.text = $"({npc.GetName()}){neck.DisplayName}";
		UIInfo.m_n145.enabled = false;
		UIInfo.m_n223.enabled = false;
		UIInfo.m_n223.visible = npc.PropertyMgr.Practice.GodCount > 0;
		if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_n145.enabled = false;
			UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
		}
		else if (neck.Kind == g_emGongBottleNeckType.Work)
		{
			UIInfo.m_n145.enabled = !npc.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken) && npc.CanDoMagic();
			UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
		}
		else
		{
			// Kinds other than Work, Chance and a dying NPC stop here, so the cancel button
			// handling below runs only for Chance necks.
			if (neck.Kind != g_emGongBottleNeckType.Chance)
			{
				return;
			}
			// finish, passed in through a practice-change event, skips restoring the pending
			// command so the window returns to the unselected page.
			if (npc.CheckCommandSingle("BrokenNeck") is CommandBrokenNeck commandBrokenNeck && !finish)
			{
				UIInfo.m_Select.selectedIndex = 1;
				UIInfo.m_cancel.enabled = true;
				// Clearing before adding stops repeated refreshes from stacking handlers. The
				// handler removes the command and rebuilds the window.
				UIInfo.m_cancel.onClick.Clear();
				UIInfo.m_cancel.onClick.Add(delegate
				{
					if (!UIInfo.m_cancel.grayed)
					{
						npc.RemoveCommand("BrokenNeck");
						UpdateCancelBnt();
					}
				});
				key = commandBrokenNeck.targetkey;
			}
			else
			{
				UIInfo.m_cancel.enabled = false;
			}
		}
	}

	/// <summary>
	/// Lists the costs and decides whether the action buttons are enabled. Both buttons are
	/// disabled for a Die neck, for an NPC that cannot do magic, or for one flagged as dying.
	/// Otherwise they follow the BrokenNeck flag, and for Chance and Gold necks any unmet ling,
	/// resource or item cost disables them. Unmet text lines are wrapped in red and missing item
	/// rows switch to mode 1.
	/// </summary>
	private void UpdateNeed()
	{
		UIInfo.m_NeedRes.visible = false;
		UIInfo.m_NeedItem.visible = false;
		if (!npc.CanDoMagic() || neck.Kind == g_emGongBottleNeckType.Die || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_n145.enabled = false;
			UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
			return;
		}
		UIInfo.m_n145.enabled = !npc.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck);
		UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
		if (neck.Kind != g_emGongBottleNeckType.Chance && neck.Kind != g_emGongBottleNeckType.Gold)
		{
			return;
		}
		bool num = true;
		string text = string.Empty;
		if (neck.Kind == g_emGongBottleNeckType.Chance || neck.Kind == g_emGongBottleNeckType.Gold)
		{
			// Chance and Gold necks require 99% of MaxLing; with MaxLing 1000 the line shows 990.
			string text2 = $"{GameDefine.PracticeResourcTxts[g_emPracticeResourceType.Ling]}:{npc.MaxLing * 0.99f:N0}\n";
			if (!npc.PropertyMgr.Practice.CheckResource(g_emPracticeResourceType.Ling, npc.MaxLing * 0.99f))
			{
				num = false;
				text2 = $"<font color=#FF0000>{text2}</font>";
			}
			text += text2;
		}
		if (neck.ResourceCost != null)
		{
			foreach (GongStageNeck.BottleNeckCost item in neck.ResourceCost)
			{
				string text3 = $"{GameDefine.PracticeResourcTxts[item.kind]}:{item.value}\n";
				if (!npc.PropertyMgr.Practice.CheckResource(item.kind, item.value))
				{
					num = false;
					text3 = $"<font color=#FF0000>{text3}</font>";
				}
				text += text3;
			}
		}
		UIInfo.m_NeedRes.visible = !string.IsNullOrEmpty(text);
		UIInfo.m_rescost.text = text;
		text = string.Empty;
		// Pooled item rows are returned and rebuilt on every call, which runs once per frame.
		UIInfo.m_itemcost.RemoveChildrenToPool();
		if (neck.ItemCost != null)
		{
			foreach (ItemCostData itemCost in neck.ItemCost)
			{
				string text4 = $"{GameDefine.GetItemCostDataName(itemCost)}x{itemCost.count}\n";
				UI_Lable_icon_text uI_Lable_icon_text = UIInfo.m_itemcost.AddItemFromPool() as UI_Lable_icon_text;
				uI_Lable_icon_text.m_Mode.selectedIndex = 0;
				// An item counts as missing only when the bag lookup and the lookup among things
				// on the map both return null.
				if (npc.Bag.FindItem(itemCost.name, 1, out var _, false, itemCost.tag, itemCost.minlevel, itemCost.maxlevel, 0) == null && npc.map.Things.FindItems(npc, 9999, itemCost.count, itemCost.name, 0, itemCost.tag, itemCost.minlevel, itemCost.maxlevel) == null)
				{
					uI_Lable_icon_text.m_Mode.selectedIndex = 1;
					num = false;
				}
				uI_Lable_icon_text.title = text4;
				ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, itemCost.name);
				uI_Lable_icon_text.icon = def.GetTexPath();
				uI_Lable_icon_text.m_icon.color = def.Color;
				uI_Lable_icon_text.tooltips = def.Desc;
			}
		}
		UIInfo.m_NeedItem.visible = UIInfo.m_itemcost.numItems > 0;
		UIInfo.m_itemcost.text = text;
		// The final state combines every cost check with a fresh CanDoMagic check.
		UIInfo.m_n145.enabled = num && npc.CanDoMagic();
		UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
	}

	/// <summary>
	/// objs[0] must be the Npc. The five events registered here are removed in OnHide, so every
	/// show must be paired with a hide.
	/// </summary>
	protected override void OnShowUpdate(params object[] objs)
	{
		npc = (Npc)objs[0];
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualEnter, OnIndividualEnter);
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualLeave, OnIndividualLeave);
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualUpdate, OnIndividualUpdate);
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualApply, OnIndividualApply);
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcPracticeChange, OnGongUpdate);
		UpdateCancelBnt();
	}

	/// <summary>
	/// Reacts only to the shown NPC; an optional bool first argument is forwarded as finish.
	/// </summary>
	private void OnGongUpdate(Thing t, params object[] objs)
	{
		if (t == npc)
		{
			bool finish = false;
			if (objs.Length != 0)
			{
				finish = (bool)objs[0];
			}
			UpdateCancelBnt(finish);
		}
	}

	/// <summary>
	/// When a breakthrough command mode starts, saves the position and moves the window to the
	/// bottom right. For kinds other than God and Thunder it also switches controller A.
	/// </summary>
	private void OnIndividualEnter(Thing t, params object[] objs)
	{
		g_emIndividualCommandType g_emIndividualCommandType = (g_emIndividualCommandType)objs[0];
		if (g_emIndividualCommandType != g_emIndividualCommandType.BrokenNeck && g_emIndividualCommandType != g_emIndividualCommandType.BrokenGodNeck)
		{
			return;
		}
		oldXy = xy;
		RightBottom();
		if (neck.Kind != g_emGongBottleNeckType.God && neck.Kind != g_emGongBottleNeckType.Thunder)
		{
			UIInfo.m_A.selectedIndex = 1;
		}
	}

	private void OnIndividualApply(Thing t, params object[] objs)
	{
		g_emIndividualCommandType g_emIndividualCommandType = (g_emIndividualCommandType)objs[0];
		if (g_emIndividualCommandType != g_emIndividualCommandType.BrokenNeck && g_emIndividualCommandType != g_emIndividualCommandType.BrokenGodNeck)
		{
			return;
		}
		UpdateCancelBnt();
	}

	/// <summary>
	/// Runs for any command leaving, without checking the type. It clears the selection and key,
	/// rebuilds, and restores the saved position and controller A.
	/// </summary>
	private void OnIndividualLeave(Thing t, params object[] objs)
	{
		UIInfo.m_Select.selectedIndex = 0;
		key = 0;
		UpdateCancelBnt();
		xy = oldXy;
		UIInfo.m_A.selectedIndex = 0;
	}

	private void OnIndividualUpdate(Thing t, params object[] objs)
	{
		g_emIndividualCommandType g_emIndividualCommandType = (g_emIndividualCommandType)objs[0];
		if (g_emIndividualCommandType != g_emIndividualCommandType.BrokenNeck && g_emIndividualCommandType != g_emIndividualCommandType.BrokenGodNeck)
		{
			return;
		}
		// objs[1] is the location currently picked in command mode; OnUpdate uses it on the next
		// frame.
		key = (int)objs[1];
	}

	/// <summary>
	/// Clicks on a grayed button are ignored. Chance, Gold, Thunder and God necks need a location,
	/// so the click enters IndividualCommand mode. Other kinds begin the breakthrough at once and
	/// refresh.
	/// </summary>
	private void __clickBrokenNeck(EventContext context)
	{
		if (UIInfo.m_n145.grayed)
		{
			return;
		}
		Wnd_NpcInfo.Instance.Hide();
		if (neck.Kind != g_emGongBottleNeckType.Thunder && neck.Kind != g_emGongBottleNeckType.God)
		{
			UIInfo.m_Select.selectedIndex = 1;
		}
		else
		{
			UpdateCancelBnt();
		}
		if (neck.Kind == g_emGongBottleNeckType.Chance || neck.Kind == g_emGongBottleNeckType.Gold || neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
		{
			UIMainMenuListDef_Data uIMainMenuListDef_Data = new UIMainMenuListDef_Data
			{
				Icon = "res/ui/flag"
			};
			UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uIMainMenuListDef_Data, npc, g_emIndividualCommandType.BrokenNeck);
		}
		else
		{
			npc.PropertyMgr.Practice.BeginBroken();
			UpdateCancelBnt();
		}
	}

	/// <summary>
	/// Always enters location-picking mode with the BrokenGodNeck command type, whatever the neck
	/// kind.
	/// </summary>
	private void __clickBrokenGodNeck(EventContext context)
	{
		if (UIInfo.m_n223.grayed)
		{
			return;
		}
		Wnd_NpcInfo.Instance.Hide();
		UpdateCancelBnt();
		UIMainMenuListDef_Data uIMainMenuListDef_Data = new UIMainMenuListDef_Data
		{
			Icon = "res/ui/flag"
		};
		UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uIMainMenuListDef_Data, npc, g_emIndividualCommandType.BrokenGodNeck);
	}

	/// <summary>
	/// Resets the selection page and removes the subscriptions made in OnShowUpdate.
	/// </summary>
	protected override void OnHide()
	{
		UIInfo.m_Select.selectedIndex = 0;
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualEnter, OnIndividualEnter);
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualLeave, OnIndividualLeave);
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualUpdate, OnIndividualUpdate);
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualApply, OnIndividualApply);
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcPracticeChange, OnGongUpdate);
	}
}
