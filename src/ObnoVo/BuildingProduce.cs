/*
 * Runs a building's production queue: a menu of makeable items built at construction, and an
 * ordered task list in which only the head is worked. Queuing a task gives it a fresh ID from
 * ProduceMID and registers disabled material requests in the building's bag. Step enables the
 * head's requests, then locks the materials it finds and creates a MakeItem command once
 * everything is present. Making is then fed work: its first call consumes the locked materials,
 * and completion drops the products, re-queues looping tasks and calls Step for the next head.
 * FreeTime, the queue and ProduceMID are saved, then restored by OnLoadSaveData and OnAfterLoad.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	public class BuildingProduce
	{
		/// <summary>
		/// One record serves as a menu template and as a queued task. For a task, value is
		/// accumulated work and progress is value divided by the required work. Items holds the
		/// locked material packages, getting marks the head's requests as enabled, and makecmd
		/// refers to the live command.
		/// </summary>
		public class BuildingProduceData
		{
			/// <summary>
			/// -1 repeats forever. Above 1, completion re-queues the task with one less. 0 or 1
			/// runs once.
			/// </summary>
			public int Loop;

			/// <summary>
			/// Menu entries store their position. Queued tasks take a number from ProduceMID, and
			/// every bag request the task makes carries that number as TaskID.
			/// </summary>
			public int ID;

			public int Count;

			public ThingDef thingDef;

			public bool getting;

			public float value;

			public float progress;

			public ExParam makecmd;

			public List<ThingsBag.ItemPackage> Items;

			public string name;

			public ThingDef StuffDef;

			/// <summary>
			/// Sum of each consumed ingredient's LingV times its LingNumberRate (or 1), handed to
			/// the products on completion.
			/// </summary>
			public float templing;

			/// <summary>
			/// Multiplier on WorkToMake, taken from the first consumed material. It stays 0 until
			/// Making consumes materials.
			/// </summary>
			public float buildRate;

			public int Maker;

			public string Param;

			/// <summary>
			/// Menu position this task was created from, used when the task is re-created.
			/// </summary>
			public int MenuId;
		}

		private bool setzz;

		/// <summary>
		/// Next task ID. It is saved with the queue, so IDs keep rising after a load and never
		/// collide with restored tasks.
		/// </summary>
		public int ProduceMID = 1;

		public BuildingThing Building { get; private set; }

		/// <summary>
		/// Idle time. Step adds to it only when the building def's ShowFree is above 0; Making and
		/// index-based AddTask reset it to 0.
		/// </summary>
		public float FreeTime { get; private set; }

		public List<BuildingProduceData> m_lisProduceMenu = new List<BuildingProduceData>();

		public List<BuildingProduceData> m_lisProduceList = new List<BuildingProduceData>();

		/// <summary>
		/// Each menu entry's ID is its list position, so it matches the index passed to AddTask and
		/// the MenuId of tasks made from it. A null Produces leaves the menu empty, and re-queuing
		/// code then copies old tasks instead.
		/// </summary>
		public BuildingProduce(BuildingThing b, List<BuildingProduceMenuData> Produces)
		{
			Building = b;
			if (Produces != null)
			{
				for (int i = 0; i < Produces.Count; i++)
				{
					BuildingProduceMenuData buildingProduceMenuData = Produces[i];
					ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, buildingProduceMenuData.ThingDef);
					m_lisProduceMenu.Add(new BuildingProduceData
					{
						name = def.ThingName,
						Count = buildingProduceMenuData.Count,
						thingDef = def,
						ID = i
					});
				}
			}
		}

		public void OnGetSaveData(SL_Building data)
		{
			SL_BuildingProduce sL_BuildingProduce = new SL_BuildingProduce();
			data.Produce = sL_BuildingProduce;
			sL_BuildingProduce.Free = FreeTime;
			sL_BuildingProduce.Produce = m_lisProduceList;
			sL_BuildingProduce.ProduceMID = ProduceMID;
		}

		/// <summary>
		/// Restores only the counters. The queue itself is assigned later, in OnAfterLoad, and only
		/// when saved Produce data exists.
		/// </summary>
		public void OnLoadSaveData(SL_Building data)
		{
			ProduceMID = data.Produce.ProduceMID;
			FreeTime = data.Produce.Free;
		}

		public void OnAfterLoad(SL_Building data)
		{
			if (data.Produce != null)
			{
				m_lisProduceList = data.Produce.Produce;
			}
		}

		/// <summary>
		/// Copies the definition fields only. StuffDef, MenuId, Loop, progress and Items start
		/// fresh, and the task is appended at the end of the queue.
		/// </summary>
		public BuildingProduceData AddTask(BuildingProduceData old)
		{
			BuildingProduceData buildingProduceData = new BuildingProduceData();
			buildingProduceData.thingDef = old.thingDef;
			buildingProduceData.name = old.name;
			buildingProduceData.Count = old.Count;
			buildingProduceData.Maker = old.Maker;
			buildingProduceData.Param = old.Param;
			AddProduce(buildingProduceData);
			return buildingProduceData;
		}

		/// <summary>
		/// Builds a task from the menu entry at index. A non-null stuff overrides the entry's
		/// StuffDef. The task is inserted at position top, or appended when top is negative. The
		/// building is then marked busy and a BuildingAddTask event is fired.
		/// </summary>
		public BuildingProduceData AddTask(int index, int top = -1, ThingDef stuff = null)
		{
			BuildingProduceData buildingProduceData = m_lisProduceMenu[index];
			BuildingProduceData buildingProduceData2 = new BuildingProduceData
			{
				name = buildingProduceData.name,
				Count = buildingProduceData.Count,
				thingDef = buildingProduceData.thingDef,
				StuffDef = ((stuff != null) ? stuff : buildingProduceData.StuffDef)
			};
			buildingProduceData2.MenuId = index;
			AddProduce(buildingProduceData2, top);
			FreeTime = 0f;
			EventMgr.Instance.EventTrigger(g_emEvent.BuildingAddTask, Building);
			return buildingProduceData2;
		}

		public int GetTaskCount()
		{
			return m_lisProduceList.Count;
		}

		public BuildingProduceData GetTask(int index)
		{
			return m_lisProduceList[index];
		}

		/// <summary>
		/// Rebuilds every task so it gets a new ID and new bag requests, keeping only Loop. Work
		/// progress and gathered Items are discarded. unlock: false skips unlocking the old tasks'
		/// materials while they are removed.
		/// </summary>
		public void UpdateAfterMove()
		{
			List<BuildingProduceData> list = new List<BuildingProduceData>(m_lisProduceList);
			for (int i = 0; i < list.Count; i++)
			{
				// Removing index 0 once per snapshot entry empties the queue, because each removal
				// shifts the rest forward.
				RemoveTask(0, unlock: false);
			}
			for (int j = 0; j < list.Count; j++)
			{
				BuildingProduceData taskdata = list[j];
				// Tasks are re-created from the menu when one exists, otherwise copied from the
				// old task.
				BuildingProduceData buildingProduceData = (m_lisProduceMenu.Count == 0) ? AddTask(taskdata) : AddTask(taskdata.MenuId, -1, taskdata.StuffDef);
				buildingProduceData.Loop = taskdata.Loop;
			}
		}

		/// <summary>
		/// The ID is assigned before the requests are registered, because UpdateTaskBeg tags every
		/// request with task.ID.
		/// </summary>
		public void AddProduce(BuildingProduceData task, int top = -1)
		{
			task.ID = ProduceMID++;
			if (top >= 0)
			{
				m_lisProduceList.Insert(top, task);
			}
			else
			{
				m_lisProduceList.Add(task);
			}
			UpdateTaskBeg(task);
		}

		/// <summary>
		/// Registers the bag requests for the task's stuff and cost items. Each is tagged with the
		/// task ID and created with ActDisable set, so nothing is fetched until EnableTaskBeg
		/// enables them when the task reaches the head.
		/// </summary>
		public void UpdateTaskBeg(BuildingProduceData task)
		{
			Building.Bag.RemoveBeg(ThingsBag.emBegType.None, task.ID);
			List<g_emItemLable> list = null;
			if (task.thingDef.Item.BeMade.StuffCategories != null)
			{
				foreach (StuffData stuffCategory in task.thingDef.Item.BeMade.StuffCategories)
				{
					if (list == null)
					{
						list = new List<g_emItemLable>();
					}
					list.Add(stuffCategory.name);
				}
			}
			// A chosen StuffDef is requested by name, with its count converted through that
			// material's GetCostCount. Without one, any item carrying one of the stuff-category
			// labels can satisfy CostStuffCount.
			if (list != null)
			{
				if (task.StuffDef != null)
				{
					ThingsBag.GetingData getingData = Building.Bag.AddBegItem(task.StuffDef.Name, task.StuffDef.Item.BeMaterial.GetCostCount(task.thingDef.Item.BeMade.CostStuffCount), ThingsBag.emBegType.MakeItem, null, 0, 9999, GameDefine.ProdeceLinkWork[Building.def.Building.ProduceKind]);
					getingData.TaskID = task.ID;
					getingData.cmd.ActDisable = true;
				}
				else
				{
					ThingsBag.GetingData getingData2 = Building.Bag.AddBegItemByLables(list, task.thingDef.Item.BeMade.CostStuffCount, ThingsBag.emBegType.MakeItem, null, null, 0, 9999, GameDefine.ProdeceLinkWork[Building.def.Building.ProduceKind]);
					getingData2.TaskID = task.ID;
					getingData2.cmd.ActDisable = true;
				}
			}
			// One extra request per cost item, limited by its tag and level range.
			if (task.thingDef.Item.BeMade.CostItems != null)
			{
				for (int i = 0; i < task.thingDef.Item.BeMade.CostItems.Count; i++)
				{
					ItemCostData itemCostData = task.thingDef.Item.BeMade.CostItems[i];
					ThingsBag.GetingData getingData3 = Building.Bag.AddBegItem(itemCostData.name, itemCostData.count, ThingsBag.emBegType.MakeItem, itemCostData.tag, itemCostData.minlevel, itemCostData.maxlevel, GameDefine.ProdeceLinkWork[Building.def.Building.ProduceKind]);
					getingData3.TaskID = task.ID;
					getingData3.cmd.ActDisable = true;
				}
			}
		}

		/// <summary>
		/// Runs at most once per task, because getting stays true. It turns on every request in the
		/// bag's getting list whose TaskID matches.
		/// </summary>
		private void EnableTaskBeg(int index)
		{
			BuildingProduceData buildingProduceData = m_lisProduceList[index];
			if (buildingProduceData.getting)
			{
				return;
			}
			foreach (ThingsBag.GetingData m_lisGete in Building.Bag.m_lisGetingList)
			{
				if (m_lisGete.TaskID == buildingProduceData.ID)
				{
					m_lisGete.cmd.ActDisable = false;
				}
			}
			buildingProduceData.getting = true;
		}

		/// <summary>
		/// Matches the menu by definition name and does nothing when there is no match. Unlike the
		/// index overload, it neither resets FreeTime nor fires the add-task event.
		/// </summary>
		public void AddTask(string name)
		{
			BuildingProduceData buildingProduceData = m_lisProduceMenu.Find((BuildingProduceData data) => data.thingDef.Name == name);
			if (buildingProduceData != null)
			{
				BuildingProduceData task = new BuildingProduceData
				{
					name = buildingProduceData.name,
					Count = buildingProduceData.Count,
					thingDef = buildingProduceData.thingDef,
					StuffDef = buildingProduceData.StuffDef,
					MenuId = buildingProduceData.ID
				};
				AddProduce(task);
			}
		}

		/// <summary>
		/// An out-of-range index is ignored. The task's command is finished, and its bag requests
		/// and carried jobs are removed after the task leaves the list.
		/// </summary>
		public void RemoveTask(int index, bool unlock = true)
		{
			if (index < 0 || index >= m_lisProduceList.Count)
			{
				return;
			}
			BuildingProduceData begmake = m_lisProduceList[index];
			if (begmake.makecmd != null)
			{
				Command command = begmake.makecmd.Get<Command>();
				if (command != null)
				{
					command.FinishCommand();
				}
			}
			// value == 0 means Making has not consumed the materials yet, so they are still locked
			// to the building and must be released. After consumption the packages hold names, not
			// things.
			if (unlock && begmake.Items != null && begmake.value == 0f)
			{
				for (int i = 0; i < begmake.Items.Count; i++)
				{
					if (!(begmake.Items[i].Item == null) && begmake.Items[i].Item.GetT() == ExParam.ParamType.THING)
					{
						ItemThing itemThing = begmake.Items[i].Item.Get<ItemThing>();
						if (itemThing != null)
						{
							itemThing.Lock.UnLock(Building, begmake.Items[i].Count);
						}
					}
				}
			}
			m_lisProduceList.Remove(begmake);
			Building.Bag.RemoveBeg(ThingsBag.emBegType.MakeItem, begmake.ID);
			Building.Bag.DropAllTask(begmake.ID);
		}

		/// <summary>
		/// Moves a task to the head. If the current head has started, it is removed and re-created
		/// as a fresh task at position 1, keeping its Loop but losing its progress. Example: [A
		/// started, B, C] with index 2 gives [C, A', B].
		/// </summary>
		public void UpTask(int index)
		{
			if (index == 0)
			{
				return;
			}
			BuildingProduceData begmake = m_lisProduceList[index];
			m_lisProduceList.RemoveAt(index);
			// An untouched head (no progress, requests not yet enabled) can simply be pushed back
			// one place.
			if (m_lisProduceList[0].progress == 0f && !m_lisProduceList[0].getting)
			{
				m_lisProduceList.Insert(0, begmake);
				return;
			}
			BuildingProduceData buildingProduceData = m_lisProduceList[0];
			RemoveTask(0);
			m_lisProduceList.Insert(0, begmake);
			BuildingProduceData buildingProduceData2 = null;
			if (m_lisProduceMenu.Count == 0)
			{
				// This AddTask appends, so the copy is moved into position 1 by hand.
				buildingProduceData2 = AddTask(buildingProduceData);
				m_lisProduceList.Remove(buildingProduceData2);
				m_lisProduceList.Insert(1, buildingProduceData2);
			}
			else
			{
				buildingProduceData2 = AddTask(buildingProduceData.MenuId, 1, buildingProduceData.StuffDef);
			}
			buildingProduceData2.Loop = buildingProduceData.Loop;
		}

		/// <summary>
		/// Out-of-range indexes are ignored. See Loop for what the count means.
		/// </summary>
		public void LoopTask(int index, int count)
		{
			if (index >= 0 && index < m_lisProduceList.Count)
			{
				BuildingProduceData buildingProduceData = m_lisProduceList[index];
				buildingProduceData.Loop = count;
			}
		}

		/// <summary>
		/// Adds value work to the head task; the queue must not be empty. Returns 1 when products
		/// were dropped, -1 when the RandomRate roll failed after the work was done, and otherwise
		/// the progress fraction.
		/// </summary>
		public float Making(float value, Npc npc, g_emProduceKind kind, float rate = 1f, float countfix = 1f)
		{
			FreeTime = 0f;
			BuildingProduceData buildingProduceData = m_lisProduceList[0];
			// On the first work call, the materials Step locked are consumed: each is unlocked and
			// then subtracted from its stack. buildRate is read only while still 0, so in practice
			// it comes from the first item.
			if (buildingProduceData.value == 0f && buildingProduceData.Items != null)
			{
				for (int i = 0; i < buildingProduceData.Items.Count; i++)
				{
					ItemThing itemThing = buildingProduceData.Items[i].Item.Get<ItemThing>();
					if (buildingProduceData.buildRate == 0f)
					{
						buildingProduceData.buildRate = ((itemThing.def.Item.BeMaterial != null) ? itemThing.def.Item.BeMaterial.WorktoBuildRate : 1f);
					}
					itemThing.Lock.UnLock(Building, buildingProduceData.Items[i].Count);
					itemThing.SubCount(buildingProduceData.Items[i].Count);
					buildingProduceData.templing += (float)itemThing.LingV * ((itemThing.def.Item.BeMaterial != null) ? itemThing.def.Item.BeMaterial.LingNumberRate : 1f);
					// The package now holds the def name instead of the item. Later reads use
					// Get<string>(), and RemoveTask no longer sees a lockable thing.
					buildingProduceData.Items[i].Item.Set(itemThing.def.Name);
				}
			}
			buildingProduceData.value += value;
			// Example: WorkToMake 100 with buildRate 1.5 needs 150 work, so 60 accumulated work
			// gives progress 0.4.
			float num = buildingProduceData.thingDef.Item.BeMade.WorkToMake;
			if (buildingProduceData.Items != null)
			{
				num *= buildingProduceData.buildRate;
			}
			if (buildingProduceData.value >= num)
			{
				buildingProduceData.value = 0f;
				buildingProduceData.makecmd = null;
				m_lisProduceList.Remove(buildingProduceData);
				buildingProduceData.progress = 1f;
				// Example: Loop 3 re-queues with 2, then with 1, and then stops. A re-queued task
				// goes to the front, unless the menu is empty, in which case it is appended.
				if (buildingProduceData.Loop == -1 || buildingProduceData.Loop > 1)
				{
					BuildingProduceData buildingProduceData2 = null;
					if (m_lisProduceMenu.Count == 0)
					{
						buildingProduceData2 = AddTask(buildingProduceData);
					}
					else
					{
						buildingProduceData2 = AddTask(buildingProduceData.MenuId, 0, buildingProduceData.StuffDef);
					}
					buildingProduceData2.Loop = ((buildingProduceData.Loop != -1) ? (buildingProduceData.Loop - 1) : (-1));
				}
				if (World.Instance.NewBee && buildingProduceData.thingDef.Name == "Item_Dan_JingYuan")
				{
					TeachMgr.Instance.FinishTask(25);
				}
				// If the roll fails, nothing is dropped and the consumed materials are lost.
				if (World.RandomRate(rate))
				{
					// Count scaled by countfix and floored, but never below 1. Example: Count 3,
					// countfix 0.5 gives 1; Count 1, countfix 0.5 also gives 1.
					List<ItemThing> list = Building.map.DropOriginalItems(buildingProduceData.thingDef.Name, Mathf.Max(1, Mathf.FloorToInt((float)buildingProduceData.Count * countfix)), 0);
					GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.MakeItem, 0f, buildingProduceData.thingDef.Name);
					List<ItemGroup> list2 = new List<ItemGroup>();
					if (buildingProduceData.Items != null)
					{
						for (int j = 0; j < buildingProduceData.Items.Count; j++)
						{
							ThingsBag.ItemPackage itemPackage = buildingProduceData.Items[j];
							// Only packages with Flag 0 are listed as ingredients on the products.
							if (itemPackage.Flag == 0)
							{
								list2.Add(new ItemGroup
								{
									Name = itemPackage.Item.Get<string>(),
									Count = itemPackage.Count
								});
							}
						}
					}
					// Quality weight equals the flat bonus plus the expected quality times a
					// random percentage between the NPC's min and max. Smithing, handwork and
					// sewing add their own skill bonus and a feng shui bonus indexed by the
					// building's FengShui value.
					float customWeight = npc.GetProperty("MadeQualityAddValue") + npc.GetProperty("ManufactureExpectQuality") * World.RandomRange(npc.GetProperty("ManufactureRealQualityPercentMin"), npc.GetProperty("ManufactureRealQualityPercentMax"));
					if (kind == g_emProduceKind.Smithing)
					{
						customWeight += npc.GetProperty("SmithingQualityAddValue") + GameDefine.BuildingFengshui2Q[(int)Building.FengShui];
					}
					else if (kind == g_emProduceKind.Handwork)
					{
						customWeight += npc.GetProperty("HandworkQualityAddValue") + GameDefine.BuildingFengshui2Q[(int)Building.FengShui];
					}
					else if (kind == g_emProduceKind.Sew)
					{
						customWeight += npc.GetProperty("TailoringQualityAddValue") + GameDefine.BuildingFengshui2Q[(int)Building.FengShui];
					}
					for (int k = 0; k < list.Count; k++)
					{
						// Items[0] is the stuff, because Step adds the stuff packages before any
						// cost items, so products inherit from that material and its count.
						if (buildingProduceData.thingDef.Item.BeMade.StuffCategories != null && buildingProduceData.thingDef.Item.BeMade.StuffCategories.Count > 0 && buildingProduceData.Items != null && buildingProduceData.Items.Count > 0)
						{
							list[k].InheritDataFromMade(ThingMgr.Instance.GetDef(g_emThingType.Item, buildingProduceData.Items[0].Item.Get<string>()), buildingProduceData.Items[0].Count, buildingProduceData.templing, list2, customWeight);
						}
						else
						{
							list[k].InheritDataFromMade(null, 0, buildingProduceData.templing, list2, customWeight);
						}
						if (list[k].IsArt)
						{
							list[k].Author = npc.GetName();
						}
						if (kind == g_emProduceKind.RefiningDan)
						{
							SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Danyao, list[k].Count);
							GameWatch.Instance.BuryingPoint(BuryingPointType.AlchemyCreate, new Dictionary<string, object>
							{
								{
									"Name",
									list[k].def.Name
								},
								{
									"Count",
									list[k].Count
								}
							});
							list[k].Author = npc.GetName();
							// Experience is max(1, Rate - 5)^3 * 50. Example: Rate 7 gives 400,
							// and any Rate up to 6 gives 50.
							npc.PropertyMgr.Practice.AddTreeExp(Mathf.Pow(Mathf.Max(1, list[k].Rate - 5), 3f) * 50f);
						}
						npc.map.DropItem(list[k], Building.Key, beFound: true);
						// In HardCore mode, a cooked food counts toward the achievement only the
						// first time AddNewFood accepts its name.
						if (kind == g_emProduceKind.Cooking && World.Instance.GameMode == g_emGameMode.HardCore && list[k].TagData.CheckTag("Food") != 0 && GlobleDataMgr.Instance.AddNewFood(list[k].GetName()))
						{
							GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Food_Count);
						}
						EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, list[k]);
					}
					// Step with zero time starts preparing the next head right away, without
					// adding idle time.
					Step(0f);
					return 1f;
				}
				Step(0f);
				return -1f;
			}
			buildingProduceData.progress = buildingProduceData.value / num;
			return buildingProduceData.progress;
		}

		/// <summary>
		/// Stops the NPCs working on the head's command but leaves the task queued.
		/// </summary>
		public void InterruptCurJob()
		{
			if (m_lisProduceList.Count != 0)
			{
				BuildingProduceData buildingProduceData = m_lisProduceList[0];
				if (buildingProduceData.makecmd != null)
				{
					Command command = buildingProduceData.makecmd.Get<Command>();
					command.StopAllLinkJob();
				}
			}
		}

		/// <summary>
		/// Advances the head task by one stage per call. The first call enables its requests. Later
		/// calls, while no command exists, try to lock all materials and then create the MakeItem
		/// command. Nothing happens while the command is live.
		/// </summary>
		public void Step(float dt)
		{
			if (Building.def.Building.ShowFree > 0)
			{
				FreeTime += dt;
				if (FreeTime >= 600f && !setzz)
				{
					setzz = true;
				}
			}
			if (m_lisProduceList.Count <= 0)
			{
				return;
			}
			BuildingProduceData buildingProduceData = m_lisProduceList[0];
			List<g_emItemLable> list = null;
			if (buildingProduceData.thingDef.Item.BeMade.StuffCategories != null)
			{
				foreach (StuffData stuffCategory in buildingProduceData.thingDef.Item.BeMade.StuffCategories)
				{
					if (list == null)
					{
						list = new List<g_emItemLable>();
					}
					list.Add(stuffCategory.name);
				}
			}
			if (!buildingProduceData.getting)
			{
				EnableTaskBeg(0);
			}
			else
			{
				if (!(buildingProduceData.makecmd == null))
				{
					return;
				}
				List<ThingsBag.ItemPackage> list2 = null;
				if (list != null)
				{
					// Looks only at stuff available to this task ID, preferring StuffDef's name
					// when one is set. No match means waiting for the next call.
					list2 = Building.Bag.FindItemsByLables(list, buildingProduceData.thingDef.Item.BeMade.CostStuffCount, null, null, 0, 9999, 1, buildingProduceData.ID, (buildingProduceData.StuffDef != null) ? buildingProduceData.StuffDef.Name : null);
					if (list2 == null)
					{
						return;
					}
					for (int i = 0; i < list2.Count; i++)
					{
						list2[i].Item.Get<ItemThing>().Lock.Lock(Building, list2[i].Count);
					}
				}
				if (buildingProduceData.thingDef.Item.BeMade.CostItems != null)
				{
					for (int j = 0; j < buildingProduceData.thingDef.Item.BeMade.CostItems.Count; j++)
					{
						ItemCostData itemCostData = buildingProduceData.thingDef.Item.BeMade.CostItems[j];
						int needcount = 0;
						List<ItemThing> list3 = Building.Bag.FindItem(itemCostData.name, itemCostData.count, out needcount, awayreturn: false, null, 0, 9999, buildingProduceData.ID);
						// A missing cost item undoes every lock taken in this pass, both the stuff
						// and earlier cost items, so partial gathering never keeps items reserved.
						if (list3 == null || needcount > 0)
						{
							buildingProduceData.Items = null;
							if (list2 != null)
							{
								for (int k = 0; k < list2.Count; k++)
								{
									list2[k].Item.Get<ItemThing>().Lock.UnLock(Building, list2[k].Count);
								}
							}
							return;
						}
						if (list2 == null)
						{
							list2 = new List<ThingsBag.ItemPackage>();
						}
						// Takes free units stack by stack until the count is met. Example: need 5
						// from stacks with 3 and 4 free gives 3 and then 2.
						int num = itemCostData.count;
						for (int l = 0; l < list3.Count; l++)
						{
							int num2 = Mathf.Min(list3[l].FreeCount, num);
							list2.Add(new ThingsBag.ItemPackage
							{
								Item = ExParam.Create(list3[l]),
								Count = num2
							});
							list3[l].Lock.Lock(Building, num2);
							num -= num2;
							if (num <= 0)
							{
								break;
							}
						}
					}
				}
				if (list2 != null)
				{
					buildingProduceData.Items = list2;
				}
				// AddCommandIfNotExist is used so a repeated Step does not add a second MakeItem
				// command for the building.
				buildingProduceData.makecmd = ExParam.Create(Building.AddCommandIfNotExist("MakeItem", Building.def.Building.ProduceKind));
			}
		}
	}
}
