/*
 * Builds two static lookup tables that map each selected-thing category to its list of action
 * buttons: one table for fights, used only for Npcs, and one for normal play, covering buildings,
 * items, plants, storage areas, plant areas and Npcs. Each entry carries a name, description and
 * icon, plus delegates that take the selected Thing and AreaBase: a validity check, optional
 * enable and acted checks, an Act callback and an optional GetTargetPos. Most Act callbacks
 * toggle: if the matching command is not queued they add it or switch the UI into a selection
 * mode, and otherwise they remove or finish it. GetTargetPos reports where the queued command
 * points, or Vector3.zero when nothing is queued. The nested ThingUIActionBntCMD packages that
 * add-or-remove toggle for one named command.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Holds only static tables and a nested button type; it has no instance state of its own.
/// </summary>
public class ThingUICommandDefine
{
	/// <summary>
	/// Fight-time table, with the Npc key only and two entries. Every delegate casts t with `as
	/// Npc` and uses the result directly, so this list must only be evaluated for Npc selections.
	/// </summary>
	public static Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>> sThingUIFightCommands = new Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>>
	{
		{
			g_emSelectThingSort.Npc,
			new List<ThingUIActionBntBase>
			{
				new ThingUIActionBntBase
				{
					Name = "攻击",
					Desc = "选择一个单位,对其发起攻击。",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// A null cast here would throw on the next line; the Npc key is what
						// guarantees t is an Npc.
						Npc npc = t as Npc;
						// Passes only for a living, valid, player-owned npc in the Normal health
						// state. The flee entry below repeats the same test.
						return npc.HealthState == g_emNpcHealthState.Normal && npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// No target is chosen here. The attack target is picked later, in the
						// individual-command mode this switches to.
						Npc attacker = t as Npc;
						// Carries only the flag icon into the new UI mode.
						UIMainMenuListDef_Data uidata = new UIMainMenuListDef_Data
						{
							Icon = "res/Sprs/ui/flag"
						};
						// Hands the attacker and the Attack command type to UILogicMgr, which
						// takes over input until a target is chosen.
						UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uidata, attacker, g_emIndividualCommandType.Attack);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "逃跑",
					Desc = "脱离战斗并尝试逃跑",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Same visibility rule as the attack entry. The separate IsEnable further
						// requires an active fight that the npc is allowed to stop.
						Npc npc = t as Npc;
						// Requires Normal health, player ownership, being alive and being valid.
						return npc.HealthState == g_emNpcHealthState.Normal && npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;
					},
					IsEnable = (Thing t, AreaBase a) => (t as Npc).IsPlayerThing && !(t as Npc).IsDeath && (t as Npc).IsValid && (t as Npc).FightBody.IsFighting && !(t as Npc).FightBody.CantStop,
					Act = delegate(Thing t, AreaBase a)
					{
						// Flee runs in three steps, and the order matters: stop fighting, set the
						// run-away value, then start the run-away job.
						Npc npc = t as Npc;
						// The fight is interrupted first, so the fight body is no longer fighting
						// when the run-away job begins.
						npc.FightBody.InterruptFight();
						// Sets the fight body's RunAway value to 180 before the job starts.
						npc.FightBody.RunAway = 180f;
						// Creates a JobRunAway job through JobMgr and starts it immediately, so it
						// does not wait behind the npc's current job queue.
						npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway", null, true));
					}
				}
			}
		}
	};

	/// <summary>
	/// Main table, keyed by selection category. Within each list the delegates cast t (or a) to the
	/// type that matches the key, for example BuildingThing for Building or ItemThing for Item, and
	/// use the result without a null check.
	/// </summary>
	public static Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>> sThingUICommands = new Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>>
	{
		{
			g_emSelectThingSort.Building,
			new List<ThingUIActionBntBase>
			{
				new ThingUIActionBntBase
				{
					// Cancel-construction entry. It is valid only while BuildingState lies
					// strictly between Unhandled and Working, a test that relies on the enum's
					// numeric order.
					Name = "取消建造",
					Hide = true,
					Icon = "res/Sprs/ui/icon_quxiaojianzao01",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState > g_emBuildingState.Unhandled && (t as BuildingThing).BuildingState < g_emBuildingState.Working,
					Act = delegate(Thing t, AreaBase a)
					{
						// The cast cannot fail for the Building key.
						BuildingThing buildingThing = t as BuildingThing;
						// Removes the unfinished building outright through ThingMgr; no dismantle
						// command is queued.
						ThingMgr.Instance.RemoveThing(buildingThing, true, false);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "指定归属",
					Icon = "res/Sprs/ui/icon_guishu01",
					Desc = "制定归属，如果对象是床也会改变房间所有者。",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState >= g_emBuildingState.Working && t.TagData.CheckTag("Practice") > 0,
					Act = delegate(Thing t, AreaBase a)
					{
						// Assigns owners to a working building tagged Practice. IsBed on the def
						// decides whether the chosen npcs get it as their bed or as their practice
						// place.
						BuildingThing bed = t as BuildingThing;
						// Collects the current owners' IDs so the picker can open with them
						// preselected.
						List<int> list = new List<int>();
						// Owners may be null, in which case the picker starts with an empty
						// preselection.
						if (bed.Owners != null)
						{
							// Only IDs are stored; the Npc objects are looked up again inside the
							// callback.
							foreach (Npc owner in bed.Owners)
							{
								// IDs rather than references are collected.
								list.Add(owner.ID);
							}
						}
						// Re-checks the working state at click time; if the building is no longer
						// working, nothing opens.
						if ((t as BuildingThing).BuildingState >= g_emBuildingState.Working)
						{
							// Opens the npc picker. Beds draw from the Normal rank and other
							// buildings from the Disciple rank, with up to def.Building.OwnerCount
							// picks and the current owners preselected. The callback clears every
							// old owner, then assigns every picked npc. For example, with owners
							// {A, B} and picks {B, C}, A and B are cleared, then B and C are set.
							Wnd_SelectNpc.Instance.Select(delegate(List<int> npcs)
							{
								// Clearing runs whenever there are owners, even if the picker
								// returned null.
								if (bed.Owners != null && bed.Owners.Count > 0)
								{
									// Iterates a copy of Owners, so the loop does not depend on
									// bed.Owners staying unchanged while each owner is cleared.
									Npc[] npcs2 = new Npc[bed.Owners.Count];
									// Fills the array sized to the owner count just checked.
									bed.Owners.CopyTo(npcs2);
									// Each former owner is detached in the same way it would have
									// been attached.
									foreach (Npc npc in npcs2)
									{
										// IsBed decides between the bed slot and the
										// practice-place slot, the same test used for assignment
										// below.
										if (bed.def.Building.IsBed > 0)
										{
											// A null argument clears this npc's bed.
											npc.SetBed(null);
										}
										else
										{
											// A null argument clears this npc's practice place.
											npc.SetPracticePlace(null);
										}
									}
								}
								// A null result leaves the building with no owners, because
								// clearing has already run.
								if (npcs != null)
								{
									// The picked IDs are resolved one at a time.
									foreach (int npcid in npcs)
									{
										// IDs that no longer resolve to an Npc are skipped
										// silently.
										if (ThingMgr.Instance.FindThingByID(npcid) is Npc npc2)
										{
											// Uses the same bed-versus-practice-place split as the
											// clearing loop.
											if (bed.def.Building.IsBed > 0)
											{
												// Makes this building the picked npc's bed.
												npc2.SetBed(bed);
											}
											else
											{
												// Makes this building the picked npc's practice
												// place.
												npc2.SetPracticePlace(bed);
											}
										}
									}
								}
							}, (bed.def.Building.IsBed > 0) ? g_emNpcRank.Normal : g_emNpcRank.Disciple, 0, bed.def.Building.OwnerCount, list, null, null, null, null, true);
						}
					}
				},
				new ThingUIActionBntBase
				{
					Name = "生产",
					Icon = "res/Sprs/ui/icon_shengchan01",
					Desc = "打开生产面板",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Production entry. It needs a ProduceMachine, the Working state or later,
						// and at least one menu entry.
						BuildingThing buildingThing = t as BuildingThing;
						// Checking ProduceMachine for null first keeps the later m_lisProduceMenu
						// access from running on a null machine.
						return buildingThing.ProduceMachine != null && buildingThing.BuildingState >= g_emBuildingState.Working && buildingThing.ProduceMachine.m_lisProduceMenu.Count > 0;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Act re-checks the working state before opening the window.
						if ((t as BuildingThing).BuildingState >= g_emBuildingState.Working)
						{
							// The building is not passed in; the production window is only shown
							// or refreshed.
							Wnd_BuildingProduce.Instance.ShowOrUpdate();
						}
					}
				},
				new ThingUIActionBntBase
				{
					Name = "移动",
					Icon = "res/Sprs/ui/icon_yidong02",
					Desc = "将这个建筑移动到另一个地方，这个命令会在建筑空闲后被执行。",
					WorkKind = g_emBehaviourWorkKind.Build,
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).def.Building.BePackage > 0 && ((t as BuildingThing).BuildingState == g_emBuildingState.Unhandled || (t as BuildingThing).BuildingState >= g_emBuildingState.Working) && !((t as BuildingThing).def.Building.IsFloor > 0),
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("MoveBuilding") != null,
					Act = delegate(Thing t, AreaBase a)
					{
						// Move-building toggle. Only buildings with BePackage > 0 that are not
						// floors, and are either Unhandled or at least Working, qualify. A queued
						// MoveBuilding command is cancelled; otherwise Build mode opens.
						if (t.CheckCommandSingle("MoveBuilding") == null)
						{
							// Enters Build mode with the building's def name, its stuff def and
							// the building itself, so placement works on the existing thing rather
							// than a new one.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, null, t.def.Name, t.StuffDef, t);
						}
						else
						{
							// Cancels the pending move without logging.
							t.RemoveCommand("MoveBuilding", log: false);
						}
					},
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// With no MoveBuilding command queued there is no destination, and
						// Vector3.zero is returned.
						if (!(t.CheckCommandSingle("MoveBuilding") is CommandMoveBuilding commandMoveBuilding))
						{
							// Vector3.zero stands for "no target" here, as in the other
							// GetTargetPos delegates.
							return Vector3.zero;
						}
						// The command stores its destination as a thing ID, which is resolved
						// through ThingMgr.
						Thing thing = ThingMgr.Instance.FindThingByID(commandMoveBuilding.MoveToID);
						// Returns the view position of the destination thing.
						return thing.ViewPos;
					}
				},
				new ThingUIActionBntCMD("Dismantle")
				{
					Name = "拆除",
					Icon = "res/Sprs/ui/icon_chaichu",
					Desc = "拆除这个建筑。",
					WorkKind = g_emBehaviourWorkKind.Build,
					IsVaild = (Thing t, AreaBase a) => ((t as BuildingThing).BuildingState == g_emBuildingState.Unhandled || (t as BuildingThing).BuildingState >= g_emBuildingState.Working) && !((t as BuildingThing).def.Building.IsFloor > 0),
					Act = delegate(Thing t, AreaBase a)
					{
						// This entry is a ThingUIActionBntCMD, but the object initializer runs
						// after the constructor, so this Act replaces DoAct. IsActed stays the
						// constructor's CheckActed for "Dismantle".
						BuildingThing buildingThing = t as BuildingThing;
						// The def's BeMade data decides whether demolition is instant.
						ThingDef def = buildingThing.def;
						// Removes at once if QuickBuild is on, or if building it cost nothing
						// (CostStuffCount <= 0 and CostItems null). Otherwise dismantling is
						// queued as work.
						if (GameMain.Instance.QuickBuild || (def.Building.BeMade.CostStuffCount <= 0 && def.Building.BeMade.CostItems == null))
						{
							// Same instant removal as the cancel-construction entry.
							ThingMgr.Instance.RemoveThing(buildingThing, true, false);
						}
						else
						{
							// Toggle: with no Dismantle command queued one is added, and otherwise
							// the queued one is removed.
							List<Command> source = t.CheckCommand("Dismantle", log: false);
							// Handles both a null result and an empty list as "not queued".
							if (source == null || source.Count == 0)
							{
								// Only a machine whose produce list is empty has its pending
								// MakeItem command cleared before dismantling.
								if (buildingThing.ProduceMachine != null && buildingThing.ProduceMachine.m_lisProduceList.Count == 0)
								{
									// Removes MakeItem with logging, unlike the silent removals
									// elsewhere.
									buildingThing.RemoveCommand("MakeItem", log: true);
									// Fixes the job lock for JobMakeItem after the MakeItem
									// command is removed.
									buildingThing.CMDLock.FixNpcJobLock("JobMakeItem");
								}
								// Adds Dismantle only after any MakeItem cleanup.
								t.AddCommand("Dismantle");
							}
							else
							{
								// A second press cancels the queued dismantle.
								t.RemoveCommand("Dismantle", log: false);
							}
						}
					}
				},
				new ThingUIActionBntBase
				{
					Name = "激活",
					Desc = "激活剑阵,需要一个角色前来操作，剑阵会在战斗结束后自动关闭。",
					Icon = "res/Sprs/ui/icon_shouliu01",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).TagData.CheckTag("Zhen") > 0,
					IsActed = (Thing t, AreaBase a) => ((t as BuildingThing).Helper as BuildingHelperZhen).State >= BuildingHelperZhen.ZhenState.Open,
					Act = delegate(Thing t, AreaBase a)
					{
						// Array activation toggle, valid for a working building tagged Zhen. It
						// assumes the building's Helper is a BuildingHelperZhen.
						BuildingThing buildingThing = t as BuildingThing;
						// A different helper type would give null here; the Zhen tag check in
						// IsVaild is what keeps the cast valid.
						BuildingHelperZhen buildingHelperZhen = buildingThing.Helper as BuildingHelperZhen;
						// Open or any later ZhenState counts as active; IsActed uses the same
						// comparison.
						if (buildingHelperZhen.State >= BuildingHelperZhen.ZhenState.Open)
						{
							// Closes the array when it is already open or beyond.
							buildingHelperZhen.CloseCMD();
						}
						else
						{
							// Otherwise requests opening.
							buildingHelperZhen.OpenCMD();
						}
					}
				},
				new ThingUIActionBntBase
				{
					Name = "法宝归阵",
					Desc = "选择一个法宝，将其归入阵法之中。",
					Hide = false,
					Icon = "res/Sprs/ui/icon_lianbao01",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).TagData.CheckTag("Zhen") > 0,
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("BagCarryItem") != null,
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle for placing a fabao into the array. The pending state is a
						// BagCarryItem command on the building.
						if (t.CheckCommandSingle("BagCarryItem") == null)
						{
							// Switches to individual-command mode with the ItemShelfFabo type,
							// where the fabao is chosen.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, t, g_emIndividualCommandType.ItemShelfFabo);
						}
						else
						{
							// A second press removes the pending carry.
							t.RemoveCommand("BagCarryItem", log: false);
						}
					},
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Returns Vector3.zero when no carry is pending.
						if (!(t.CheckCommandSingle("BagCarryItem") is CommandBagCarryItem commandBagCarryItem))
						{
							return Vector3.zero;
						}
						// Returns the position stored on the carry command.
						return commandBagCarryItem.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "撰写内容",
					Desc = "在这个建筑上撰写内容，只有一次机会。",
					Hide = false,
					Icon = "res/Sprs/ui/icon_chuanshou01",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).TagData.CheckTag("WriteTxt") > 0 && string.IsNullOrEmpty((t as BuildingThing).ExDesc),
					Act = delegate(Thing t, AreaBase a)
					{
						// Valid only while ExDesc is empty, so once text is written this entry no
						// longer qualifies.
						BuildingThing building = t as BuildingThing;
						// Opens an input message box. The callback stores the entered text and
						// pushes it to the view as a title, and the input length is limited to 7.
						Wnd_Message.Show(string.Empty, 1, delegate(string rs)
						{
							// The building was captured when the dialog opened and is checked
							// again when the callback fires.
							if (building != null)
							{
								// An empty reply still sets ExDesc; with ExDesc empty, the entry
								// would qualify again.
								building.ExDesc = rs;
								// Sends SetTitle so the view shows the new text.
								building.View.SendViewMessage("SetTitle", building.ExDesc);
							}
						}, true, "撰写内容", 1).SetInputLength(7);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "敲钟",
					Desc = "敲响警钟,外门弟子会聚集到周围。",
					Hide = false,
					Icon = "res/Sprs/ui/icon_hand",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).TagData.CheckTag("Zhong") > 0,
					Act = delegate(Thing t, AreaBase a)
					{
						// Bell toggle. It works through three cases in order: finish an Alarmbell
						// command if one exists; else finish a SimpleAction flagged Alarmbell;
						// else start a 3-second simple action.
						BuildingThing buildingThing = t as BuildingThing;
						// A dedicated Alarmbell command takes priority over the simple action.
						Command command = buildingThing.CheckCommandSingle("Alarmbell");
						if (command != null)
						{
							// Finishing the command counts as the toggle-off.
							command.FinishCommand(true);
						}
						else if (buildingThing.CheckCommandSingle("SimpleAction") is CommandSimpleAction { Flag: "Alarmbell" } commandSimpleAction)
						{
							// Ends the pending ring action.
							commandSimpleAction.FinishCommand(true);
						}
						else
						{
							// Queues a 3-second simple action flagged Alarmbell, passing
							// AlarmbellAction as the last argument.
							buildingThing.AddSimpleActionCommand(3f, "kszdpugong2", "敲钟", "Alarmbell", 0f, null, 1, null, "AlarmbellAction");
						}
					},
					IsActed = delegate(Thing t, AreaBase a)
					{
						// Reports active when an Alarmbell command exists, or when a command found
						// under AlarmbellAction is a simple action flagged Alarmbell.
						BuildingThing buildingThing = t as BuildingThing;
						// The dedicated command is checked first.
						if (buildingThing.CheckCommandSingle("Alarmbell") != null)
						{
							// Active because an Alarmbell command is queued.
							return true;
						}
						// Only a CommandSimpleAction with the Alarmbell flag counts.
						if (buildingThing.CheckCommandSingle("AlarmbellAction") is CommandSimpleAction commandSimpleAction && commandSimpleAction.Flag == "Alarmbell")
						{
							// Active because of the flagged action.
							return true;
						}
						// Neither form is present.
						return false;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "打水",
					Desc = "从井里打水。",
					Hide = false,
					Icon = "res/Sprs/ui/icon_hand",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).def.Name == "Well",
					Act = delegate(Thing t, AreaBase a)
					{
						// Well toggle, valid only for a working building whose def name is Well. A
						// SimpleAction flagged DrewWater is finished; otherwise a 5-second one is
						// queued.
						BuildingThing buildingThing = t as BuildingThing;
						// The Flag check keeps other simple actions on the building from being
						// treated as this one.
						if (buildingThing.CheckCommandSingle("SimpleAction") is CommandSimpleAction { Flag: "DrewWater" } commandSimpleAction)
						{
							// Finishing ends the pending draw.
							commandSimpleAction.FinishCommand(true);
						}
						else
						{
							// Queues a 5-second simple action flagged DrewWater.
							buildingThing.AddSimpleActionCommand(5f, "assemble", "打水", "DrewWater", 0f, null, 1);
						}
					},
					IsActed = delegate(Thing t, AreaBase a)
					{
						// Active only while a SimpleAction flagged DrewWater is queued.
						if ((t as BuildingThing).CheckCommandSingle("SimpleAction") is CommandSimpleAction commandSimpleAction && commandSimpleAction.Flag == "DrewWater")
						{
							// Active.
							return true;
						}
						// Not active.
						return false;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "点燃",
					Desc = "点燃烟花",
					Hide = false,
					Icon = "res/Sprs/ui/icon_hand",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).TagData.CheckTag("_FIRECRACKER") > 0 && (t as BuildingThing).Helper is BuildingHelperFirecracker { Runing: false },
					Act = delegate(Thing t, AreaBase a)
					{
						// Firecracker toggle. It is valid only when the building's helper is a
						// BuildingHelperFirecracker that is not running, so the entry disappears
						// while it fires.
						BuildingThing buildingThing = t as BuildingThing;
						// Matches only a simple action flagged Firecracker.
						if (buildingThing.CheckCommandSingle("SimpleAction") is CommandSimpleAction { Flag: "Firecracker" } commandSimpleAction)
						{
							// Finishes the pending light action.
							commandSimpleAction.FinishCommand(true);
						}
						else
						{
							// Queues a 5-second simple action flagged Firecracker.
							buildingThing.AddSimpleActionCommand(5f, "assemble", "点燃", "Firecracker", 0f, null, 1);
						}
					},
					IsActed = delegate(Thing t, AreaBase a)
					{
						// Active while a simple action flagged Firecracker is queued.
						if ((t as BuildingThing).CheckCommandSingle("SimpleAction") is CommandSimpleAction commandSimpleAction && commandSimpleAction.Flag == "Firecracker")
						{
							// Active.
							return true;
						}
						// Not active.
						return false;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "放置物品",
					Desc = "选择一个物品，将其放在置物台上。",
					Hide = false,
					Icon = "res/Sprs/ui/icon_fangzhiwupin01",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).TagData.CheckTag("ItemShelf") > 0,
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("BagCarryItem") != null,
					Act = delegate(Thing t, AreaBase a)
					{
						// Shelf-placement toggle. Like the array-fabao entry, it uses
						// BagCarryItem, but with the ItemShelf command type.
						if (t.CheckCommandSingle("BagCarryItem") == null)
						{
							// The item to place is picked in the individual-command mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, t, g_emIndividualCommandType.ItemShelf);
						}
						else
						{
							// Removes the pending carry.
							t.RemoveCommand("BagCarryItem", log: false);
						}
					},
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// No carry means no target.
						if (!(t.CheckCommandSingle("BagCarryItem") is CommandBagCarryItem commandBagCarryItem))
						{
							return Vector3.zero;
						}
						// Position recorded on the carry command.
						return commandBagCarryItem.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "丢下物品",
					Desc = "将置物台上的物品丢下。",
					Hide = false,
					Icon = "res/Sprs/ui/icon_diuxiawupin01",
					IsVaild = (Thing t, AreaBase a) => (t as BuildingThing).BuildingState == g_emBuildingState.Working && (t as BuildingThing).TagData.CheckTag("ItemShelf") > 0 && (t as BuildingThing).Bag.m_lisItems.Count > 0,
					Act = delegate(Thing t, AreaBase a)
					{
						// IsVaild requires at least one item in the bag, so index 0 exists.
						BuildingThing building = t as BuildingThing;
						// Only the first item gets its view restored below; DropAll then empties
						// the whole bag.
						ItemThing itemThing = building.Bag.m_lisItems[0];
						// Re-enables the item's GameObject before it leaves the shelf, if a view
						// exists.
						if (itemThing.View != null)
						{
							// Activates the view object.
							itemThing.View.gameObject.SetActive(value: true);
						}
						// Calls PickUp on the item.
						itemThing.PickUp();
						// Unhides the item.
						itemThing.SetHide(value: false);
						// Empties the shelf's bag after the first item is prepared.
						building.Bag.DropAll();
						// Sends RemoveItem to the shelf's view.
						building.View.SendViewMessage("RemoveItem");
					}
				}
			}
		},
		{
			g_emSelectThingSort.Item,
			new List<ThingUIActionBntBase>
			{
				new ThingUIActionBntBase
				{
					// Give-equipment entry. The item must be valid, have a free count above 0, and
					// be equipment, carry EquptData, or be labelled Esoterica.
					Name = "装备给与",
					Icon = "res/Sprs/ui/icon_zhuangbeidaoju01",
					Hide = false,
					Desc = "将这个装备给与一个角色，角色会自动前来装备。",
					IsVaild = (Thing t, AreaBase a) => (t as ItemThing).IsValid && (t as ItemThing).FreeCount > 0 && ((t as ItemThing).def.Item.Equip != null || (t as ItemThing).EquptData != null || (t as ItemThing).def.Item.Lable == g_emItemLable.Esoterica),
					Act = delegate(Thing t, AreaBase a)
					{
						// The item is captured for use in the picker callback.
						ItemThing item = t as ItemThing;
						// Fabao and Esoterica items limit the picker to the Disciple rank; others
						// use Normal.
						bool flag = t.def.Item.Lable == g_emItemLable.FightFabao || t.def.Item.Lable == g_emItemLable.Esoterica;
						// The picker allows one npc, and only the first returned ID is used.
						Wnd_SelectNpc.Instance.Select(delegate(List<int> npcids)
						{
							// A null or empty pick does nothing.
							if (npcids != null && npcids.Count > 0)
							{
								// The picked ID is resolved to an Npc.
								Npc npc = ThingMgr.Instance.FindThingByID(npcids[0]) as Npc;
								// An esoterica the npc has already learned is refused with a
								// message.
								if ((t as ItemThing).IsEsoterica && npc.PropertyMgr.Practice.LearnedEsoterical((t as ItemThing).EsotericaID))
								{
									// Names the npc in the refusal message.
									Wnd_Message.Show($"{npc.GetName()}已经学过这本秘籍了");
								}
								else if (npc.CheckEquipCell(item) == g_emEquipType.None)
								{
									// A None result from CheckEquipCell means there is no slot for
									// the item, and a message is shown instead.
									Wnd_Message.Show($"{npc.GetName()}没有对应的装备槽位了");
								}
								else
								{
									// Queues EquipItem with the item on the chosen npc, which then
									// comes to equip it.
									ThingMgr.Instance.FindThingByID(npcids[0]).AddCommand("EquipItem", item);
								}
							}
						}, flag ? g_emNpcRank.Disciple : g_emNpcRank.Normal, 1);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "食用给与",
					Icon = "res/Sprs/ui/icon_shiyong01",
					Hide = false,
					Desc = "将这个物品给与一个角色，角色会自动前来食用。",
					IsVaild = (Thing t, AreaBase a) => (t as ItemThing).IsValid && (t as ItemThing).FreeCount > 0 && (t as ItemThing).EatAble(),
					Act = delegate(Thing t, AreaBase a)
					{
						// Give-food entry, requiring a valid, edible item with a free count above
						// 0.
						ItemThing item = t as ItemThing;
						// The picker draws from the Normal rank.
						Wnd_SelectNpc.Instance.Select(delegate(List<int> npcids)
						{
							// A null or empty pick does nothing.
							if (npcids != null && npcids.Count > 0)
							{
								// Queues EatItem with the item on the first chosen npc.
								ThingMgr.Instance.FindThingByID(npcids[0]).AddCommand("EatItem", item);
							}
						}, g_emNpcRank.Normal);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "归阵",
					Icon = "res/Sprs/ui/icon_lianbao01",
					Hide = false,
					Desc = "搬运这个法宝并将其放置到阵法之中。",
					IsVaild = (Thing t, AreaBase a) => World.Instance.Warehouse.GetBuildingCountByTag("Zhen") > 0 && (t as ItemThing).IsValid && (t as ItemThing).FreeCount > 0 && (t as ItemThing).def.Item.Lable == g_emItemLable.FightFabao,
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("ZhenCarry") != null,
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle for carrying the fabao to an array. It is valid only if at least
						// one building tagged Zhen exists.
						ItemThing itemThing = t as ItemThing;
						// A queued ZhenCarry command on the item means a carry is already pending.
						Command command = itemThing.CheckCommandSingle("ZhenCarry");
						// With nothing pending, a target building is searched for.
						if (command == null)
						{
							// Searches the map for a building tagged Zhen, using the item's Key as
							// one of the criteria.
							BuildingThing buildingThing = World.Instance.map.Things.FindBuilding(null, 9999, "Zhen", itemThing.Key, false, false, 0, 9999, null, null, true);
							// If no building is found, nothing happens.
							if (buildingThing != null)
							{
								// Adds the item to the building's bag through AddBegItem with
								// ZhenCarry.
								buildingThing.Bag.AddBegItem(t as ItemThing, 1, "ZhenCarry");
							}
						}
						else
						{
							// A second press finishes the pending carry.
							command.FinishCommand(true);
						}
					}
				},
				new ThingUIActionBntCMD("Melting")
				{
					Name = "熔炼",
					Desc = "内门弟子将会尝试将这个物品熔炼为灵石。\n每500灵气可以熔炼为一个灵石。 如果是法宝，则法宝的品阶越高，熔炼出的灵石越多。",
					Icon = "res/Sprs/ui/icon_ronglian01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Uses the default DoAct and CheckActed for Melting. It is valid only if
						// the item is Actable and the school has been created.
						ItemThing itemThing = t as ItemThing;
						// Disabled items cannot be melted.
						return itemThing.Actable && SchoolMgr.Instance.Created;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "安装",
					Icon = "res/Sprs/ui/icon_zhuangbeidaoju01",
					Hide = false,
					Desc = "将这个建筑安装到地上。",
					IsVaild = (Thing t, AreaBase a) => (t as ItemThing).IsValid && (t as ItemThing).FreeCount > 0 && (t as ItemThing).PackBuilding > 0,
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("MoveBuilding") != null,
					Act = delegate(Thing t, AreaBase a)
					{
						// Install toggle for a packed building. PackBuilding holds the ID of the
						// building stored in the item.
						ItemThing itemThing = t as ItemThing;
						// Cancels a pending MoveBuilding command if one exists.
						if (t.CheckCommandSingle("MoveBuilding") == null)
						{
							// Looks up the packed building by ID.
							Thing thing = ThingMgr.Instance.FindThingByID(itemThing.PackBuilding);
							// A missing building means the item no longer matches anything.
							if (thing == null)
							{
								// Shows a message.
								Wnd_Message.Show("这个道具似乎已经损坏了", 1, null, true);
								// Removes the item, since nothing can be installed from it.
								ThingMgr.Instance.RemoveThing(itemThing, false, false);
							}
							else
							{
								// Enters Build mode with both the packed building and the item, so
								// placement can consume the item.
								UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, null, thing.def.Name, thing.StuffDef, thing, itemThing);
							}
						}
						else
						{
							// Cancels the pending install.
							t.RemoveCommand("MoveBuilding", log: false);
						}
					},
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// No MoveBuilding command means no target.
						if (!(t.CheckCommandSingle("MoveBuilding") is CommandMoveBuilding commandMoveBuilding))
						{
							// Returns Vector3.zero.
							return Vector3.zero;
						}
						// The destination is a thing ID resolved through ThingMgr.
						Thing thing = ThingMgr.Instance.FindThingByID(commandMoveBuilding.MoveToID);
						// Returns the view position of the destination thing.
						return thing.ViewPos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "禁用",
					Icon = "res/Sprs/ui/icon_jinyongwupin01",
					Hide = false,
					Desc = "禁用这个物品,小人不会对其发起主动交互。",
					IsVaild = (Thing t, AreaBase a) => (t as ItemThing).IsValid,
					IsActed = (Thing t, AreaBase a) => !(t as ItemThing).Actable,
					Act = delegate(Thing t, AreaBase a)
					{
						// Disable toggle. IsActed is true while the item is not Actable.
						if (t is ItemThing itemThing)
						{
							// Flips Actable.
							itemThing.SetActable(!itemThing.Actable);
							// Calls FixItem after changing Actable.
							itemThing.FixItem();
						}
					}
				}
			}
		},
		{
			g_emSelectThingSort.Plant,
			new List<ThingUIActionBntBase>
			{
				new ThingUIActionBntCMD("Mine")
				{
					// Mine entry, using the default toggle. It applies only to Mine-kind plants
					// with GrowProgress above 0 and the Dig harvest tag.
					Name = "开采",
					Desc = "开采这个矿石",
					Icon = "res/Sprs/ui/icon_kaicai02",
					WorkKind = g_emBehaviourWorkKind.Mine,
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// The cast is guaranteed by the Plant key.
						PlantThing plantThing = t as PlantThing;
						// Non-mine plants are rejected first.
						if (plantThing.def.Plant.Kind != g_emPlantKind.Mine)
						{
							// Not a mine.
							return false;
						}
						// The mine must have grown and be diggable.
						return plantThing.GrowProgress > 0f && plantThing.def.Harvest.CheckHarvestTag(g_emHarvestTag.Dig);
					}
				},
				new ThingUIActionBntCMD("Harvest", null, new List<string> { "Cutoff" })
				{
					// Harvest entry. Its link list holds Cutoff, so queuing Harvest removes any
					// queued Cutoff.
					Name = "收获",
					Desc = "收获这个植物",
					Icon = "res/Sprs/ui/icon_shouhuo02",
					WorkKind = g_emBehaviourWorkKind.Plant,
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Dead plants cannot be harvested.
						PlantThing plantThing = t as PlantThing;
						// Only living plants qualify.
						if (!plantThing.IsAlive)
						{
							// Rejected.
							return false;
						}
						// Needs HarvestProgress above 50 and one of the Harvest, SquatCollection
						// or StandCollection tags.
						return plantThing.HarvestProgress > 50f && (plantThing.def.Harvest.CheckHarvestTag(g_emHarvestTag.Harvest) || plantThing.def.Harvest.CheckHarvestTag(g_emHarvestTag.SquatCollection) || plantThing.def.Harvest.CheckHarvestTag(g_emHarvestTag.StandCollection));
					}
				},
				new ThingUIActionBntCMD("Log", false, new List<string> { "Harvest" })
				{
					// Log entry, created with parameter false. It links Harvest, so queuing a log
					// removes a queued harvest.
					Name = "砍伐",
					Desc = "砍伐这棵树木",
					Icon = "res/Sprs/ui/icon_kanfa02",
					WorkKind = g_emBehaviourWorkKind.Cutoff,
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Rejects HarvestedDie plants. Cutoff is the entry that applies to those.
						PlantThing plantThing = t as PlantThing;
						// Checks for the HarvestedDie state.
						if (plantThing.PlantState == g_emPlantState.HarvestedDie)
						{
							// Rejected.
							return false;
						}
						// Needs growth and the Cut tag. A growing plant that is not HarvestedDie
						// gets Log if it has Cut and Cutoff if it does not, so exactly one of the
						// two applies.
						return plantThing.GrowProgress > 0f && plantThing.def.Harvest.CheckHarvestTag(g_emHarvestTag.Cut);
					}
				},
				new ThingUIActionBntCMD("Cutoff", true, new List<string> { "Harvest" })
				{
					// Cutoff entry, created with parameter true. It also links Harvest and
					// excludes Mine and Object kinds.
					Name = "移除",
					Desc = "移除这个植物",
					Icon = "res/Sprs/ui/icon_gechu02",
					WorkKind = g_emBehaviourWorkKind.Cutoff,
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// The cast is guaranteed by the Plant key.
						PlantThing plantThing = t as PlantThing;
						// Mines and objects never get this entry.
						if (plantThing.def.Plant.Kind == g_emPlantKind.Mine || plantThing.def.Plant.Kind == g_emPlantKind.Object)
						{
							// Rejected.
							return false;
						}
						// Valid for a growing plant without the Cut tag, or for any HarvestedDie
						// plant.
						return (plantThing.GrowProgress > 0f && !plantThing.def.Harvest.CheckHarvestTag(g_emHarvestTag.Cut)) || plantThing.PlantState == g_emPlantState.HarvestedDie;
					}
				}
			}
		},
		{
			g_emSelectThingSort.StorageSpace,
			new List<ThingUIActionBntBase>
			{
				new ThingUIActionBntBase
				{
					// Storage-area entries act on the AreaBase argument a, not on t. This entry
					// has no validity delegate.
					Name = "仓库筛选",
					Desc = "修改仓库储存类型",
					Icon = "res/Sprs/ui/icon_dakai01",
					Act = delegate(Thing t, AreaBase a)
					{
						// Opens the storage filter window for the area, cast to AreaStorage.
						Wnd_StorageArea.Instance.Select(a as AreaStorage);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "重新整理",
					Desc = "重新整理仓库",
					Icon = "res/Sprs/ui/icon_hand",
					Act = delegate(Thing t, AreaBase a)
					{
						(a as AreaStorage).CleanExcludeItems();
					}
				},
				new ThingUIActionBntBase
				{
					Name = "删除区域",
					Desc = "删除这个区域",
					Hide = true,
					Icon = "res/Sprs/ui/icon_shanchuquyu01",
					IsVaild = (Thing t, AreaBase a) => a.m_lisGrids != null && a.m_lisGrids.Count > 0,
					Act = delegate(Thing t, AreaBase a)
					{
						// Clears all grids of the area. Valid only when the area has grids.
						a.RemoveAllGrid();
					}
				}
			}
		},
		{
			g_emSelectThingSort.PlantSpace,
			new List<ThingUIActionBntBase>
			{
				new ThingUIActionBntBase
				{
					// Sets the crop of a plant area. Flag is set to PlantArea on this entry only.
					Flag = "PlantArea",
					Name = "种植物",
					Desc = "设置种植植物",
					Icon = "res/Sprs/ui/icon_what",
					Act = delegate(Thing t, AreaBase a)
					{
						// Disciple plant areas offer the biome's DisciplePlantAble list, and other
						// areas offer PlantAble.
						Wnd_SelectThing.Instance.Select((a as AreaPlant).IsDisciple ? WorldMgr.Instance.curWorld.map.Biomedef.DisciplePlantAble : WorldMgr.Instance.curWorld.map.Biomedef.PlantAble, delegate(string rs)
						{
							// A cancelled or empty choice leaves the area's current plant
							// unchanged.
							if (!string.IsNullOrEmpty(rs))
							{
								(a as AreaPlant).PlantName = rs;
								// In NewBee mode, choosing Wheat finishes tutorial task 3.
								if (World.Instance.NewBee && rs == "Wheat")
								{
									// Marks the task finished.
									TeachMgr.Instance.FinishTask(3);
								}
								// In NewBee mode, choosing MagicHerb finishes tutorial task 12.
								if (World.Instance.NewBee && rs == "MagicHerb")
								{
									// Marks the task finished.
									TeachMgr.Instance.FinishTask(12);
								}
							}
						}, "选择种植物", g_emThingType.Plant);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "删除区域",
					Desc = "删除这个区域",
					Hide = true,
					Icon = "res/Sprs/ui/icon_shanchuquyu01",
					IsVaild = (Thing t, AreaBase a) => a.m_lisGrids != null && a.m_lisGrids.Count > 0,
					Act = delegate(Thing t, AreaBase a)
					{
						// Same grid removal as for storage areas.
						a.RemoveAllGrid();
					}
				}
			}
		},
		{
			g_emSelectThingSort.Npc,
			new List<ThingUIActionBntBase>
			{
				new ThingUIActionBntBase
				{
					// Promotion entry. It needs a living, player-owned, able npc that is not a
					// visitor or disciple, has reached ZhuJi, and is not waiting to be received,
					// plus SchoolMgr.Practice.
					Name = "晋升内门",
					Desc = "将这个筑基成功的弟子晋升到内门",
					Icon = "res/Sprs/ui/icon_neimen",
					IsVaild = (Thing t, AreaBase a) => !(t as Npc).IsDeath && (t as Npc).IsPlayerThing && (t as Npc).CanDoAction && !(t as Npc).IsVistor && !(t as Npc).IsDisciple && (t as Npc).PropertyMgr.Practice.IsZhuJi && SchoolMgr.Instance.Practice && !(t as Npc).PropertyMgr.Practice.IsWaitReceive(),
					Act = delegate(Thing t, AreaBase a)
					{
						// The cast is guaranteed by the Npc key.
						Npc npc = t as Npc;
						// SchoolMgr handles the promotion itself.
						SchoolMgr.Instance.UpNpc2Disciple(npc);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "突破",
					Desc = "突破瓶颈",
					Icon = "res/Sprs/ui/icon_tupo01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Breakthrough entry. It needs a player-owned non-visitor that can use
						// magic and has TouchNeck set.
						Npc npc = t as Npc;
						// Visitors, non-player npcs and npcs unable to use magic are rejected
						// first.
						if (npc.IsVistor || !npc.IsPlayerThing || !npc.CanDoMagic())
						{
							// Rejected.
							return false;
						}
						// Then the TouchNeck flag decides.
						return npc.PropertyMgr.Practice.TouchNeck;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Opens the breakthrough window for this npc.
						Wnd_BrokenNeck.Instance.ShowOrUpdate(t as Npc);
					},
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// The target comes from a queued BrokenNeck command.
						if (!(t.CheckCommandSingle("BrokenNeck") is CommandBrokenNeck commandBrokenNeck))
						{
							// No command means no target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandBrokenNeck.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "叫醒",
					Desc = "尝试叫醒这个人",
					Icon = "res/Sprs/ui/icon_jiaoxing01",
					IsVaild = (Thing t, AreaBase a) => (t as Npc).IsPlayerThing && !(t as Npc).IsVistor && (t as Npc).IsSleeping && (t as Npc).HealthState == g_emNpcHealthState.Normal,
					Act = delegate(Thing t, AreaBase a)
					{
						// Wake entry, for a sleeping, player-owned, non-visitor npc in Normal
						// health.
						Npc npc = t as Npc;
						// Interrupts the current job with WeakUp.
						npc.JobEngine.InterruptJob("WeakUp", true);
						// Adds the SysCallUp modifier after the interrupt.
						npc.AddModifier("SysCallUp", 1f, false, 1);
					}
				},
				new ThingUIActionBntBase
				{
					Name = "装备道具",
					Desc = "装备或者替换一个道具",
					Icon = "res/Sprs/ui/icon_zhuangbeidaoju01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Equip entry. A queued EquipItem command keeps it valid regardless of the
						// npc's state, so it can still be cancelled.
						Npc npc = t as Npc;
						// A pending command is checked first.
						if (npc.CheckCommandSingle("EquipItem") != null)
						{
							// Valid while a command is pending.
							return true;
						}
						// Otherwise the npc must be able to act, of Wisdom race, player-owned,
						// alive and valid, and not a visitor, puppet or zombie.
						return npc.CanDoAction && npc.Race.RaceType == g_emNpcRaceType.Wisdom && !npc.IsVistor && !npc.IsPuppet && !npc.IsZombie && npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle: with no EquipItem queued, the equip-selection mode opens.
						Npc npc = t as Npc;
						// Looks up the pending command.
						Command command = npc.CheckCommandSingle("EquipItem");
						// None pending.
						if (command == null)
						{
							// Flag icon for the mode.
							UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
							{
								Icon = "res/Sprs/ui/flag"
							};
							// The item is chosen in this mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, npc, g_emIndividualCommandType.EquipItem);
						}
						else
						{
							// Finishes the pending equip rather than removing it.
							command.FinishCommand(true);
						}
					},
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("EquipItem") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target comes from the pending EquipItem.
						if (!((t as Npc).CheckCommandSingle("EquipItem") is CommandEquipItem commandEquipItem))
						{
							// No command means no target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandEquipItem.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "食用",
					Desc = "选择并食用一个道具。\n角色会自动食用食物",
					Icon = "res/Sprs/ui/icon_shiyong01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Eat entry. The first check rejects any npc that cannot act, so the final
						// line returns false for every npc that reaches it; only player-owned npcs
						// end up valid.
						Npc npc = t as Npc;
						// Rejects invalid, corpse, visitor, unable, puppet and zombie npcs.
						if (!npc.IsValid || npc.IsCorpse || npc.IsVistor || !npc.CanDoAction || npc.IsPuppet || npc.IsZombie)
						{
							// Rejected.
							return false;
						}
						// Player ownership decides.
						if (npc.IsPlayerThing)
						{
							// Valid.
							return true;
						}
						// Reached only by npcs that can act, so this yields false.
						return !npc.CanDoAction;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle on EatItem; the food is chosen in the individual-command mode.
						Npc npc = t as Npc;
						// Looks up a pending EatItem.
						Command command = npc.CheckCommandSingle("EatItem");
						// None pending.
						if (command == null)
						{
							// Flag icon.
							UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
							{
								Icon = "res/Sprs/ui/flag"
							};
							// Opens the EatItem mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, npc, g_emIndividualCommandType.EatItem);
						}
						else
						{
							// Finishes the pending eat.
							command.FinishCommand(true);
						}
					},
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("EatItem") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target comes from the pending EatItem.
						if (!(t.CheckCommandSingle("EatItem") is CommandEatItem commandEatItem))
						{
							// No command means no target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandEatItem.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "喂食",
					Desc = "选择一个道具,其他角色会将其喂给此角色。",
					Icon = "res/Sprs/ui/icon_shiyong01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Feed entry, the reverse of eating. It rejects npcs that can act, so
						// every npc passing this check is valid, whether or not it is
						// player-owned.
						Npc npc = t as Npc;
						// Requires a valid, non-corpse, non-puppet, non-zombie npc that cannot
						// act.
						if (!npc.IsValid || npc.IsCorpse || npc.CanDoAction || npc.IsPuppet || npc.IsZombie)
						{
							// Rejected.
							return false;
						}
						// Player-owned npcs pass here.
						if (npc.IsPlayerThing)
						{
							// Valid.
							return true;
						}
						// Also true, since CanDoAction is false at this point.
						return !npc.CanDoAction;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Uses the same EatItem command and mode as the eat entry.
						Npc npc = t as Npc;
						// Looks up a pending EatItem.
						Command command = npc.CheckCommandSingle("EatItem");
						// None pending.
						if (command == null)
						{
							// Flag icon.
							UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
							{
								Icon = "res/Sprs/ui/flag"
							};
							// Opens the EatItem mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, npc, g_emIndividualCommandType.EatItem);
						}
						else
						{
							// Finishes the pending command.
							command.FinishCommand(true);
						}
					},
					IsActed = (Thing t, AreaBase a) => t.CheckCommandSingle("EatItem") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target comes from the pending EatItem.
						if (!(t.CheckCommandSingle("EatItem") is CommandEatItem commandEatItem))
						{
							// No command means no target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandEatItem.Pos;
					}
				},
				new ThingUIActionBntCMD("WalkerAccept", true)
				{
					Name = "收留",
					Desc = "留下这个角色",
					Icon = "res/Sprs/ui/icon_bangzhu01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Accept entry. It needs a Joiner whose HelperType flag is 2 or 3, who can
						// act and who has the WaitHelping flag.
						Npc npc = t as Npc;
						// HelperType is read as an int.
						int num = npc.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType);
						// Joiner rank, helper type 2 or 3, able to act, and waiting for help.
						return npc.Rank == g_emNpcRank.Joiner && (num == 2 || num == 3) && npc.CanDoAction && npc.HasSpecialFlag(g_emNpcSpecailFlag.WaitHelping);
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// This Act replaces the constructor's DoAct.
						Npc npc = t as Npc;
						// The command name is held locally.
						string CommandName = "WalkerAccept";
						// Looks up pending WalkerAccept commands.
						List<Command> list = t.CheckCommand(CommandName, log: false);
						// A pending accept is cancelled on a second press.
						if (list != null && list.Count > 0)
						{
							// Removes it.
							t.RemoveCommand(CommandName, log: false);
						}
						else
						{
							// Helper type 3 skips the head-count cap.
							int num = npc.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType);
							// For other types, refuses when members plus those waiting to be
							// accepted reach the level's maximum. For example, with a maximum of
							// 20, 18 members and 2 waiting give 20, which blocks.
							if (num != 3 && (float)(SchoolMgr.Instance.GetNpcCount() + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitAccept)) >= GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level))
							{
								// Shows the current maximum.
								Wnd_Message.Show($"门派弟子数量达到上限:{GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level)}。\n你可以扩大门派规模或者将其他弟子踢出门派。");
							}
							else if (list == null || list.Count == 0)
							{
								// Queues the accept.
								t.AddCommand(CommandName);
							}
						}
					}
				},
				new ThingUIActionBntCMD("WalkerHelp", true)
				{
					Name = "帮助",
					Desc = "为他提供帮助",
					Icon = "res/Sprs/ui/icon_bangzhu01",
					IsVaild = (Thing t, AreaBase a) => (t as Npc).Rank == g_emNpcRank.Joiner && (t as Npc).CheckSpecialFlag(g_emNpcSpecailFlag.HelperType) == 1 && (t as Npc).CanDoAction
				},
				new ThingUIActionBntBase
				{
					Name = "请教",
					Desc = "请教神秘人。",
					Icon = "res/Sprs/ui/icon_bangzhu01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Consult entry, for an npc that can act and has FLAG_ISTEACHER.
						Npc npc = t as Npc;
						// Both conditions are required.
						return npc.CanDoAction && npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISTEACHER);
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle on a SimpleAction flagged NeedTeach.
						Npc npc = t as Npc;
						// Looks for the flagged action.
						if (npc.CheckCommandSingle("SimpleAction") is CommandSimpleAction { Flag: "NeedTeach" } commandSimpleAction)
						{
							// Finishes it.
							commandSimpleAction.FinishCommand(true);
						}
						else
						{
							// Queues a 5-second simple action flagged NeedTeach.
							npc.AddSimpleActionCommand(5f, "ksXL", "请教", "NeedTeach", 0f, null, 1);
						}
					},
					IsActed = delegate(Thing t, AreaBase a)
					{
						// Active while that flagged action is queued.
						if ((t as Npc).CheckCommandSingle("SimpleAction") is CommandSimpleAction commandSimpleAction && commandSimpleAction.Flag == "NeedTeach")
						{
							// Active.
							return true;
						}
						// Not active.
						return false;
					}
				},
				new ThingUIActionBntCMD("WalkerPersuade", true)
				{
					Name = "劝说",
					Desc = "试着劝说这个人留在门派",
					Icon = "res/Sprs/ui/icon_quanshuo01",
					IsVaild = (Thing t, AreaBase a) => (((t as Npc).Rank == g_emNpcRank.Joiner && (t as Npc).CheckSpecialFlag(g_emNpcSpecailFlag.HelperType) == 1) || (t as Npc).IsVistor) && (t as Npc).CanDoAction && (t as Npc).HasSpecialFlag(g_emNpcSpecailFlag.WaitHelping),
					Act = delegate(Thing t, AreaBase a)
					{
						// Persuade entry. backNpc is the npc being persuaded; the picker chooses
						// who does the persuading.
						Npc backNpc = t as Npc;
						// The command name is held locally.
						string CommandName = "WalkerPersuade";
						// Looks up pending WalkerPersuade commands.
						List<Command> list = t.CheckCommand(CommandName, log: false);
						// A second press cancels the pending persuasion.
						if (list != null && list.Count > 0)
						{
							// Removes it.
							t.RemoveCommand(CommandName, log: false);
						}
						else if ((float)(SchoolMgr.Instance.GetNpcCount() + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitAccept)) >= GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level))
						{
							// The school-wide cap is checked first, with the same formula as the
							// accept entry.
							Wnd_Message.Show($"门派弟子数量达到上限:{GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level)}。\n你可以扩大门派规模或者将其他弟子踢出门派。");
						}
						else if (backNpc.IsDisciple && (float)(SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple) + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitReceive)) >= SchoolMgr.Instance.GetDiscipleMax())
						{
							// Disciples also face the disciple cap: NumDisciple plus WaitReceive
							// against GetDiscipleMax.
							Wnd_Message.Show($"内门弟子数量达到上限:{SchoolMgr.Instance.GetDiscipleMax()}。\n内门弟子数量受门派规模影响。\n你可以扩大门派规模或者将其他弟子踢出门派。");
						}
						else if (list == null || list.Count == 0)
						{
							// Picks exactly one able npc of Normal rank. Each candidate shows a
							// success-rate tip.
							Wnd_SelectNpc.Instance.Select(delegate(List<int> ids)
							{
								// The pick must resolve to an Npc.
								if (ids != null && ids.Count > 0 && ThingMgr.Instance.FindThingByID(ids[0]) is Npc npc)
								{
									// Adds the command and binds the chosen persuader's ID to it.
									CommandWalkerHelp commandWalkerHelp = t.AddCommand(CommandName) as CommandWalkerHelp;
									// GetTargetPos later reads BindNpc.
									commandWalkerHelp.BindNpc = npc.ID;
								}
							}, g_emNpcRank.Normal, 1, 1, null, (Npc n) => n.CanDoAction, "指定一个角色进行劝说", delegate(Npc ttnpc)
							{
								// The divisor is LogicStage squared times 25. For example, stage 2
								// gives 100.
								float num = backNpc.PropertyMgr.Practice.LogicStage * backNpc.PropertyMgr.Practice.LogicStage * 25f;
								// A zero divisor is replaced by 1 to avoid dividing by zero.
								if (num == 0f)
								{
									// Substitutes 1.
									num = 1f;
								}
								// The rate is the persuader's SocialContactBaseSuccess times the
								// target's RealMoodValue, divided by the divisor. For example, 0.5
								// × 80 / 100 = 0.4.
								float num2 = ttnpc.GetProperty("SocialContactBaseSuccess") * backNpc.PropertyMgr.MoodData.RealMoodValue / num;
								// Formats the rate for display.
								return $"成功率:{GameUlt.GetRateString(num2)}\n";
							});
						}
					},
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// The persuasion command stores the persuader's ID.
						CommandWalkerHelp commandWalkerHelp = t.CheckCommandSingle("WalkerPersuade") as CommandWalkerHelp;
						// A BindNpc of 0 means no persuader is bound.
						if (commandWalkerHelp == null || commandWalkerHelp.BindNpc == 0)
						{
							// Returns Vector3.zero.
							return Vector3.zero;
						}
						// Resolves the persuader.
						Thing thing = ThingMgr.Instance.FindThingByID(commandWalkerHelp.BindNpc);
						// Returns the persuader's view position.
						return thing.ViewPos;
					}
				},
				new ThingUIActionBntCMD("WalkerExpel", true)
				{
					Name = "驱逐",
					Desc = "我们什么都不会答应你，你走吧",
					Icon = "res/Sprs/ui/icon_quzhu01",
					IsVaild = (Thing t, AreaBase a) => (((t as Npc).Rank == g_emNpcRank.Joiner && (t as Npc).HasSpecialFlag(g_emNpcSpecailFlag.HelperType)) || ((t as Npc).IsVistor && (t as Npc).Rank != g_emNpcRank.Disciple)) && (t as Npc).CanDoAction && (t as Npc).HasSpecialFlag(g_emNpcSpecailFlag.WaitHelping)
				},
				new ThingUIActionBntBase
				{
					Name = "历练",
					Desc = "前往其他地方进行历练",
					Icon = "res/Sprs/ui/icon_lilian01",
					IsVaild = (Thing t, AreaBase a) => (t as Npc).CheckCommandSingle("GoMapExplore") != null,
					Act = delegate(Thing t, AreaBase a)
					{
						// Valid only while a GoMapExplore command exists, and IsActed is always
						// true. Pressing it removes that command.
						Npc npc = t as Npc;
						// Removes the exploration command.
						npc.RemoveCommand("GoMapExplore", log: false);
					},
					IsActed = (Thing t, AreaBase a) => true
				},
				new ThingUIActionBntBase
				{
					Name = "拜师",
					Desc = "选择一个金丹期或以上境界的内门弟子拜师。",
					Icon = "res/Sprs/ui/icon_baishi01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Apprentice entry. It needs an able, player-owned, non-visitor,
						// non-puppet, non-zombie npc that is either waiting to be received, or is
						// a Disciple with no master and no apprentices.
						Npc npc = t as Npc;
						// Both branches are combined in one expression.
						return npc.CanDoAction && !npc.IsVistor && npc.IsPlayerThing && !npc.IsPuppet && !npc.IsZombie && (npc.PropertyMgr.Practice.IsWaitReceive() || (npc.Rank == g_emNpcRank.Disciple && npc.PropertyMgr.Practice.MasterID == 0 && (npc.PropertyMgr.Practice.ApprenticeList == null || npc.PropertyMgr.Practice.ApprenticeList.Count == 0)));
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle: a pending application is cancelled; otherwise a master is
						// picked.
						Npc npc = t as Npc;
						// Waiting to be received counts as pending.
						if (npc.PropertyMgr.Practice.IsWaitReceive())
						{
							// Cancels the application.
							npc.PropertyMgr.Practice.CancelApprentice();
						}
						else
						{
							// The picker allows exactly one Disciple, filtered by the delegate
							// below.
							Wnd_SelectNpc.Instance.Select(delegate(List<int> ids)
							{
								// A null or empty pick does nothing.
								if (ids != null && ids.Count > 0)
								{
									// Starts the apprenticeship with the chosen master.
									npc.PropertyMgr.Practice.PreApprentice(null, ThingMgr.Instance.FindThingByID(ids[0]) as Npc);
								}
							}, g_emNpcRank.Disciple, 1, 1, null, delegate(Npc onpc)
							{
								// A candidate must not be the npc itself, must be at Dan1 or
								// above, and must not be this npc's own apprentice.
								if ((object)onpc != t && onpc.PropertyMgr.Practice.GongStateLevel >= g_emGongStageLevel.Dan1 && onpc.PropertyMgr.Practice.MasterID != npc.ID)
								{
									// A null apprentice list counts as room available.
									if (onpc.PropertyMgr.Practice.ApprenticeList != null)
									{
										// At most 8 apprentices are allowed, so a candidate with 7
										// passes and one with 8 is rejected.
										return onpc.PropertyMgr.Practice.ApprenticeList.Count < 8;
									}
									// No apprentice list yet.
									return true;
								}
								// Rejected.
								return false;
							}, "请选择合适的内门弟子");
						}
					},
					IsActed = (Thing t, AreaBase a) => (t as Npc).PropertyMgr.Practice.IsWaitReceive(),
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// The target is the current master, if any.
						Npc npc = t as Npc;
						// Looks up MasterID.
						Thing thing = ThingMgr.Instance.FindThingByID(npc.PropertyMgr.Practice.MasterID);
						// Only an existing master gives a position.
						if (thing != null)
						{
							// Master's view position.
							return thing.ViewPos;
						}
						// No master means no target.
						return Vector3.zero;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "画符",
					Desc = "绘制一张灵符。",
					Icon = "res/Sprs/ui/icon_huafu01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Charm entry, for player-owned disciples that can use magic. A LostHand
						// flag of 2 or more rejects the npc.
						Npc npc = t as Npc;
						// Checks player ownership, magic, visitor status and the LostHand flag.
						if (!npc.IsPlayerThing || !npc.CanDoMagic() || npc.IsVistor || npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
						{
							// Rejected.
							return false;
						}
						// Must be a Disciple.
						return npc.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle on PaintCharm.
						Npc npc = t as Npc;
						// None pending.
						if (npc.CheckCommandSingle("PaintCharm") == null)
						{
							// Opens the PaintCharm mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, t, g_emIndividualCommandType.PaintCharm);
						}
						else
						{
							// Removes the pending command.
							npc.RemoveCommand("PaintCharm", log: false);
						}
					},
					IsActed = (Thing t, AreaBase a) => (t as Npc).CheckCommandSingle("PaintCharm") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target comes from the PaintCharm command.
						Npc npc = t as Npc;
						// Looks up the command.
						if (!(npc.CheckCommandSingle("PaintCharm") is CommandPaintCharm commandPaintCharm))
						{
							// No target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandPaintCharm.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "炼宝",
					Desc = "将一个普通物品炼制成战斗法宝,需要[color=#FF0000]炼宝台[/color]。",
					Icon = "res/Sprs/ui/icon_lianbao01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Fabao-refining entry. It is hidden for npcs banned from Handwork and is
						// enabled only when a Refining building exists.
						Npc npc = t as Npc;
						// Requires magic ability and a non-visitor.
						if (!npc.CanDoMagic() || npc.IsVistor)
						{
							// Rejected.
							return false;
						}
						// A Handwork job ban rejects the npc.
						if (npc.PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Handwork))
						{
							// Rejected.
							return false;
						}
						// Player-owned disciples only.
						return npc.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple;
					},
					IsEnable = (Thing t, AreaBase a) => World.Instance.Warehouse.GetBuildingCountByTag("Refining") > 0,
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle on RefiningFabao; the mode is opened with an extra argument of 0.
						Npc npc = t as Npc;
						// None pending.
						if (npc.CheckCommandSingle("RefiningFabao") == null)
						{
							// Opens the RefiningFabao mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, t, g_emIndividualCommandType.RefiningFabao, 0);
						}
						else
						{
							// Removes the pending command.
							npc.RemoveCommand("RefiningFabao", log: false);
						}
					},
					IsActed = (Thing t, AreaBase a) => (t as Npc).CheckCommandSingle("RefiningFabao") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target comes from the RefiningFabao command.
						Npc npc = t as Npc;
						// Looks up the command.
						if (!(npc.CheckCommandSingle("RefiningFabao") is CommandRefiningFabao commandRefiningFabao))
						{
							// No target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandRefiningFabao.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "炼丹",
					Desc = "炼制一炉丹药,需要[color=#FF0000]炼丹炉[/color]。",
					Icon = "res/Sprs/ui/icon_liandan01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Alchemy entry. It is hidden for npcs banned from Treat work and is
						// enabled only when a RefiningDan building exists.
						Npc npc = t as Npc;
						// Requires magic ability and a non-visitor.
						if (!npc.CanDoMagic() || npc.IsVistor)
						{
							// Rejected.
							return false;
						}
						// A Treat job ban rejects the npc.
						if (npc.PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Treat))
						{
							// Rejected.
							return false;
						}
						// Player-owned disciples only.
						return npc.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple;
					},
					IsEnable = (Thing t, AreaBase a) => World.Instance.Warehouse.GetBuildingCountByTag("RefiningDan") > 0,
					Act = delegate(Thing t, AreaBase a)
					{
						// Builds five parallel lists with one entry per offered formula. The
						// selection index maps back into defnames and elements, so the lists must
						// stay aligned.
						Npc npc = t as Npc;
						// Display names.
						List<string> list = new List<string>();
						// Tooltip texts.
						List<string> list2 = new List<string>();
						// Whether each formula can be made now.
						List<bool> list3 = new List<bool>();
						// Formula keys, used when a choice is made.
						List<string> defnames = new List<string>();
						// Element kind per formula, for the item icon.
						List<int> elements = new List<int>();
						// The Medicine skill level is compared with each formula's Level.
						int skillLevel = npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Medicine);
						// Iterates all formula defs.
						foreach (KeyValuePair<string, DanFormulaDef> danFormulaDef in PracticeMgr.Instance.DanFormulaDefs)
						{
							// A formula with Normal <= 0 is offered only if the npc has learned
							// it.
							if (danFormulaDef.Value.Normal <= 0 && !npc.PropertyMgr.Practice.DanFormulas.Contains(danFormulaDef.Key))
							{
								// Skipped.
								continue;
							}
							// Resolves the item the formula produces.
							ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, danFormulaDef.Value.ItemName);
							// Adds the display name.
							list.Add(def.ThingName);
							// Records the element kind.
							elements.Add((int)def.ElementKind);
							// Required LingV is 200 × max(1, Rate − 5)³. For example, Rate 7 gives
							// 200 × 8 = 1600, and any Rate of 6 or less gives 200.
							float num = 200f * Mathf.Pow(Mathf.Max(1f, (float)def.Rate - 5f), 3f);
							// Ready only if both the skill level and LingV are sufficient.
							list3.Add(skillLevel >= danFormulaDef.Value.Level && (float)npc.LingV >= num);
							// Starts the tooltip from the item description.
							string text = def.Desc;
							// A missing skill level is appended in red.
							if (skillLevel < danFormulaDef.Value.Level)
							{
								// Shows the required level.
								text += GameDefine.BindUBBColor(Color.red, "\n需要炼丹等级:" + danFormulaDef.Value.Level);
							}
							// Missing LingV is appended in red.
							if ((float)npc.LingV < num)
							{
								// Shows the required amount.
								text += GameDefine.BindUBBColor(Color.red, "\n需要灵气:" + num);
							}
							// Appends the cost tip.
							text = text + "\n\n" + GameDefine.GetBeMadeTip(def.Item.BeMade);
							// Adds the tooltip.
							list2.Add(text);
							// Adds the formula key at the same index.
							defnames.Add(danFormulaDef.Key);
						}
						// Single-choice picker. The chosen index is looked up in defnames and
						// passed to the RefiningDan mode.
						Wnd_SelectCommon.Instance.Select(list, delegate(List<int> rs)
						{
							// A null result is ignored.
							if (rs != null)
							{
								// Opens the RefiningDan mode with the chosen formula key.
								UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, t, g_emIndividualCommandType.RefiningDan, defnames[rs[0]]);
							}
						}, 1, 1, null, null, list2, list3, "选择要炼制的丹药", delegate(UI_NormlSelectItem item, int index)
						{
							// Item renderer: index matches the parallel lists built above.
							DanFormulaDef danFormulaDef11 = PracticeMgr.Instance.GetDanFormulaDef(defnames[index]);
							// Resolves the produced item's def.
							ThingDef def11 = ThingMgr.Instance.GetDef(g_emThingType.Item, danFormulaDef11.ItemName);
							// Sets the icon.
							item.icon = def11.GetTexPath();
							// Sets the icon colour.
							item.m_icon.color = def11.Color;
							// Sets the element display from the recorded element kind.
							item.m_element.m_Fouls.selectedIndex = elements[index];
						});
					},
					IsActed = (Thing t, AreaBase a) => false
				},
				new ThingUIActionBntBase
				{
					Name = "传授",
					Desc = "传授给徒弟符合其境界的秘籍，弟子的参悟经验消耗减半。",
					Icon = "res/Sprs/ui/icon_chuanshou01",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Teaching entry. It needs a magic-capable, non-visitor disciple with at
						// least one apprentice who is alive, valid and player-owned.
						Npc npc = t as Npc;
						// Rejects when magic is unavailable, the npc is a visitor, or there are no
						// apprentices.
						if (!npc.CanDoMagic() || npc.IsVistor || npc.PropertyMgr.Practice.ApprenticeList == null || npc.PropertyMgr.Practice.ApprenticeList.Count == 0)
						{
							// Rejected.
							return false;
						}
						// Remaining requirements.
						return npc.IsPlayerThing && !npc.IsDeath && npc.IsValid && npc.Rank == g_emNpcRank.Disciple;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle on TeachHim.
						Npc npc = t as Npc;
						// Looks up a pending TeachHim.
						Command command = npc.CheckCommandSingle("TeachHim");
						// None pending.
						if (command == null)
						{
							// Flag icon.
							UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
							{
								Icon = "res/Sprs/ui/flag"
							};
							// Opens the Teach mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, npc, g_emIndividualCommandType.Teach);
						}
						else
						{
							// Removes the pending command.
							npc.RemoveCommand("TeachHim", log: false);
						}
					},
					IsEnable = (Thing t, AreaBase a) => true,
					IsActed = (Thing t, AreaBase a) => (t as Npc).CheckCommandSingle("TeachHim") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target comes from TeachHim.
						Npc npc = t as Npc;
						// Looks up the command.
						if (!(npc.CheckCommandSingle("TeachHim") is CommandTeachHim commandTeachHim))
						{
							// No target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandTeachHim.Pos;
					}
				},
				new ThingUIActionBntCMD("Hunting", true, new List<string>())
				{
					Name = "狩猎",
					Desc = "狩猎这个动物并进行屠宰",
					Icon = "res/Sprs/ui/icon_hunt",
					WorkKind = g_emBehaviourWorkKind.Hunting,
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Hunting entry, with the default toggle and no links. It is valid for
						// living, non-player npcs whose race type has the numeric value 0.
						Npc npc = t as Npc;
						// Rejects player npcs, other race types and the dead.
						if (npc.IsPlayerThing || npc.Race.RaceType != 0 || npc.IsDeath)
						{
							// Rejected.
							return false;
						}
						// Valid.
						return true;
					}
				},
				new ThingUIActionBntCMD("Slaughter", true, new List<string>())
				{
					Name = "屠宰",
					Desc = "屠宰这个动物获得产物。",
					Icon = "res/Sprs/ui/icon_tuzai01",
					WorkKind = g_emBehaviourWorkKind.Hunting,
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Slaughter entry. It applies to dead, non-player npcs that are not of
						// Wisdom race.
						Npc npc = t as Npc;
						// Checks player ownership, race and death.
						if (npc.IsPlayerThing || npc.Race.RaceType == g_emNpcRaceType.Wisdom || !npc.IsDeath)
						{
							// Rejected.
							return false;
						}
						// Valid.
						return true;
					}
				},
				new ThingUIActionBntCMD("Seach", true, new List<string>())
				{
					Name = "搜索",
					Desc = "搜索这个角色，获得他身上的道具。",
					Icon = "res/Sprs/ui/icon_hand",
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Search entry. It applies to Wisdom-race npcs that cannot act and are
						// either non-player or visitors.
						Npc npc = t as Npc;
						// Checks ownership, ability to act and race.
						if ((npc.IsPlayerThing && !npc.IsVistor) || npc.CanDoAction || npc.Race.RaceType != g_emNpcRaceType.Wisdom)
						{
							// Rejected.
							return false;
						}
						// Valid.
						return true;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "移动",
					Desc = "搬运并移动这个角色到指定地点。",
					Icon = "res/Sprs/ui/icon_yidong01",
					WorkKind = g_emBehaviourWorkKind.Carry,
					IsVaild = delegate(Thing t, AreaBase a)
					{
						// Carry-npc entry. It applies to npcs that cannot act, excluding
						// player-owned npcs that are not corpses.
						Npc npc = t as Npc;
						// Checks ownership, corpse state and ability to act.
						if ((npc.IsPlayerThing && !npc.IsCorpse) || npc.CanDoAction)
						{
							// Rejected.
							return false;
						}
						// Valid.
						return true;
					},
					Act = delegate(Thing t, AreaBase a)
					{
						// Toggle on MoveNpc.
						Npc npc = t as Npc;
						// Looks up a pending MoveNpc.
						Command command = npc.CheckCommandSingle("MoveNpc");
						// None pending.
						if (command == null)
						{
							// Flag icon.
							UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
							{
								Icon = "res/Sprs/ui/flag"
							};
							// Destination chosen in the MoveNpc mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, t, g_emIndividualCommandType.MoveNpc);
						}
						else
						{
							// Removes the pending command.
							npc.RemoveCommand("MoveNpc", log: false);
						}
					},
					IsActed = (Thing t, AreaBase a) => (t as Npc).CheckCommandSingle("MoveNpc") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target comes from MoveNpc.
						Npc npc = t as Npc;
						// Looks up the command.
						if (!(npc.CheckCommandSingle("MoveNpc") is CommandMoveNpc commandMoveNpc))
						{
							// No target.
							return Vector3.zero;
						}
						// Returns the command's position.
						return commandMoveNpc.Pos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "埋葬",
					Icon = "res/Sprs/ui/icon_maizang01",
					Desc = "埋葬这个尸体，需要选择一个空闲的墓地。",
					WorkKind = g_emBehaviourWorkKind.Carry,
					IsVaild = (Thing t, AreaBase a) => (t as Npc).IsCorpse,
					Act = delegate(Thing t, AreaBase a)
					{
						// Burial toggle for corpses, using BuryMe.
						Npc npc = t as Npc;
						// Looks up a pending BuryMe.
						Command command = npc.CheckCommandSingle("BuryMe");
						// None pending.
						if (command == null)
						{
							// Flag icon.
							UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
							{
								Icon = "res/Sprs/ui/flag"
							};
							// The grave is picked in the Bury mode.
							UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, t, g_emIndividualCommandType.Bury);
						}
						else
						{
							// Removes the pending command.
							npc.RemoveCommand("BuryMe", log: false);
						}
					},
					IsEnable = (Thing t, AreaBase a) => true,
					IsActed = (Thing t, AreaBase a) => (t as Npc).CheckCommandSingle("BuryMe") != null,
					GetTargetPos = delegate(Thing t, AreaBase a)
					{
						// Target is the grave building stored on the command.
						Npc npc = t as Npc;
						// Looks up the command.
						if (!(npc.CheckCommandSingle("BuryMe") is CommandBuryMe commandBuryMe))
						{
							// No target.
							return Vector3.zero;
						}
						// Returns the grave building's view position.
						return commandBuryMe.Building.ViewPos;
					}
				},
				new ThingUIActionBntBase
				{
					Name = "阴神夺舍",
					Icon = "res/Sprs/ui/icon_yinshen01",
					Desc = "低端夺舍方式，夺取一个无修为活物的身体。永久降低全部属性。",
					WorkKind = g_emBehaviourWorkKind.Carry,
					IsVaild = (Thing t, AreaBase a) => (t as Npc).IsPlayerThing && !(t as Npc).IsVistor && !(t as Npc).IsPuppet && !(t as Npc).IsZombie && (t as Npc).IsDeath && !(t as Npc).IsCorpse && (t as Npc).PropertyMgr.Practice.CheckMagic("RobBodyLow"),
					Act = delegate(Thing t, AreaBase a)
					{
						// Low-grade body-taking entry. It is valid for a player-owned non-visitor,
						// non-puppet, non-zombie npc that is dead but not yet a corpse and knows
						// RobBodyLow.
						UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
						{
							Icon = "res/Sprs/ui/flag"
						};
						// Passes the RobBodyLow type and the magic name to the mode.
						UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, t, g_emIndividualCommandType.RobBodyLow, "RobBodyLow");
					},
					IsEnable = (Thing t, AreaBase a) => true
				},
				new ThingUIActionBntBase
				{
					Name = "阳神夺舍",
					Icon = "res/Sprs/ui/icon_yangshen01",
					Desc = "高级夺舍方式，完全夺取一个无修为活物的身体，无负面作用。",
					WorkKind = g_emBehaviourWorkKind.Carry,
					IsVaild = (Thing t, AreaBase a) => (t as Npc).IsPlayerThing && !(t as Npc).IsVistor && !(t as Npc).IsPuppet && !(t as Npc).IsZombie && (t as Npc).IsDeath && !(t as Npc).IsCorpse && (t as Npc).PropertyMgr.Practice.CheckMagic("RobBodyHigh"),
					Act = delegate(Thing t, AreaBase a)
					{
						// High-grade variant, with the same checks apart from requiring
						// RobBodyHigh.
						UIMainMenuListDef_Data uData = new UIMainMenuListDef_Data
						{
							Icon = "res/Sprs/ui/flag"
						};
						// Passes the RobBodyHigh type and the magic name.
						UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, uData, t, g_emIndividualCommandType.RobBodyHigh, "RobBodyHigh");
					},
					IsEnable = (Thing t, AreaBase a) => true
				}
			}
		}
	};

	/// <summary>
	/// Button bound to one command name. By default, pressing it queues the command (with Param)
	/// when none is queued, and removes it otherwise.
	/// </summary>
	public class ThingUIActionBntCMD : ThingUIActionBntBase
	{
		/// <summary>
		/// The name used for every lookup, add and remove.
		/// </summary>
		protected string CommandName;

		/// <summary>
		/// Commands removed right after this one is added. The constructor may set this to null.
		/// </summary>
		private List<string> Links = new List<string>();

		/// <summary>
		/// Extra argument passed to AddCommand; may be null.
		/// </summary>
		private object Param;

		/// <summary>
		/// Wires Act and IsActed to the methods below. An object initializer that sets Act
		/// afterwards replaces DoAct but keeps CheckActed.
		/// </summary>
		public ThingUIActionBntCMD(string cmd, object param = null, List<string> linkcmds = null)
		{
			// Stores the command name.
			CommandName = cmd;
			// Stores the parameter.
			Param = param;
			// Replaces the field's initial empty list, so Links is null when no link list is
			// passed.
			Links = linkcmds;
			// Default toggle.
			Act = DoAct;
			// Default active check.
			IsActed = CheckActed;
		}

		/// <summary>
		/// Add-or-remove toggle. Any queued command of this name, valid or not, counts as present.
		/// </summary>
		private void DoAct(Thing t, AreaBase a)
		{
			// Looks up queued commands without logging.
			List<Command> List = t.CheckCommand(CommandName, log: false);
			// Null and empty are both treated as absent.
			if (List == null || List.Count == 0)
			{
				// Adds first, then clears linked commands. For example, queuing Harvest removes a
				// queued Cutoff.
				t.AddCommand(CommandName, Param);
				// Null links are skipped.
				if (Links != null)
				{
					// Removes each linked command silently.
					Links.ForEach(delegate(string name)
					{
						// Silent removal.
						t.RemoveCommand(name, log: false);
					});
				}
			}
			else
			{
				// Removes every queued command of this name.
				t.RemoveCommand(CommandName, log: false);
			}
		}

		/// <summary>
		/// True only if at least one queued command of this name reports IsValid. A list holding
		/// only invalid commands reads as not active, even though DoAct would still remove them.
		/// </summary>
		private bool CheckActed(Thing t, AreaBase a)
		{
			// Looks up queued commands.
			List<Command> list = t.CheckCommand(CommandName, log: false);
			// Nothing queued.
			if (list == null)
			{
				// Not active.
				return false;
			}
			// Checks each command's validity.
			foreach (Command command in list)
			{
				// The first valid command is enough.
				if (command.IsValid())
				{
					// Active.
					return true;
				}
			}
			// No valid command found.
			return false;
		}
	}
}
