/*
 * Base work order attached to an owner thing, which may be an NPC, an item or anything else. It
 * handles lock counting, validity, icons and the NPCs working on it, with virtual hooks for
 * subclasses. InitParam sets def and Init sets the lock, state, owner and creation time before
 * OnInit runs. FinishCommand invalidates the command once, removes its icon, then calls OnFinished
 * and EventOnFinished. Only [JsonProperty] members are saved, and the owner is stored as an ID.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Command : SLClassDataAddion<SL_CMD>, ILockUnit
	{
		[JsonProperty]
		public int ID { get; set; }

		[JsonProperty]
		public float CreateTime { get; private set; }

		[JsonProperty]
		public CommandTypeDef def { get; private set; }

		/// <summary>
		/// Set only when FinishCommand runs without del. A deleted command stays unfinished but
		/// invalid.
		/// </summary>
		[JsonProperty]
		public bool m_bFinished;

		[JsonProperty]
		public bool m_bValid;

		[JsonProperty]
		public bool m_bDebugRemove;

		[JsonProperty]
		public LockTool m_cLock;

		[JsonProperty]
		public int m_nOwnerID;

		/// <summary>
		/// Grid key stored by SetIcon. While nonzero, GridKey returns it instead of the owner's
		/// key.
		/// </summary>
		[JsonProperty]
		public int m_cKey;

		/// <summary>
		/// IDs of NPCs working on this command. While it is non-empty, IsValid skips
		/// CheckRemoveAble, and StopAllLinkJob looks up these IDs.
		/// </summary>
		[JsonProperty]
		public List<int> m_lisWorkOn = new List<int>();

		[JsonProperty]
		public string CommandType { get; set; }

		[JsonProperty]
		protected string _icon;

		/// <summary>
		/// A disabled command is never returned by CheckCouldBeFind. BuildingProduce keeps its
		/// requests disabled until their task reaches the head of the queue.
		/// </summary>
		[JsonProperty]
		public bool ActDisable { get; set; }

		[JsonProperty]
		public ExParam _WP;

		[JsonProperty]
		public ExParam _WP0;

		[JsonProperty]
		public ExParam _WP1;

		[JsonProperty]
		public ExParam _WP2;

		[JsonProperty]
		public ExParam _WP3;

		[JsonProperty]
		public bool DisCheckAct { get; set; }

		/// <summary>
		/// Not serialized, so a loaded command has no handler until one is attached again.
		/// </summary>
		[JsonIgnore]
		public Action<bool> EventOnFinished;

		[JsonProperty]
		public int Priority { get; set; }

		public Command()
		{
		}

		public Command(string classname = null)
		{
			CommandType = classname;
		}

		/// <summary>
		/// Each WorkParam creates its ExParam on first set. The getter returns null if the
		/// parameter was never set.
		/// </summary>
		public object WorkParam
		{
			get
			{
				return (!(_WP != null)) ? null : _WP.Get();
			}
			set
			{
				if (_WP == null)
				{
					_WP = new ExParam();
				}
				_WP.Set(value);
			}
		}

		public object WorkParam0
		{
			get
			{
				return (!(_WP0 != null)) ? null : _WP0.Get();
			}
			set
			{
				if (_WP0 == null)
				{
					_WP0 = new ExParam();
				}
				_WP0.Set(value);
			}
		}

		public object WorkParam1
		{
			get
			{
				return (!(_WP1 != null)) ? null : _WP1.Get();
			}
			set
			{
				if (_WP1 == null)
				{
					_WP1 = new ExParam();
				}
				_WP1.Set(value);
			}
		}

		public object WorkParam2
		{
			get
			{
				return (!(_WP2 != null)) ? null : _WP2.Get();
			}
			set
			{
				if (_WP2 == null)
				{
					_WP2 = new ExParam();
				}
				_WP2.Set(value);
			}
		}

		public object WorkParam3
		{
			get
			{
				return (!(_WP3 != null)) ? null : _WP3.Get();
			}
			set
			{
				if (_WP3 == null)
				{
					_WP3 = new ExParam();
				}
				_WP3.Set(value);
			}
		}

		/// <summary>
		/// Falls back to def.Icon when no icon of its own is set, so def must be assigned first.
		/// </summary>
		public string Icon
		{
			get
			{
				if (!string.IsNullOrEmpty(_icon))
				{
					return _icon;
				}
				return def.Icon;
			}
			set
			{
				_icon = value;
			}
		}

		private Thing _OwnerThing;

		public bool IsLocked
		{
			get
			{
				return m_cLock.IsLocked;
			}
		}

		public bool HaveLocked
		{
			get
			{
				return m_cLock.LockCount > 0;
			}
		}

		public bool OnlyWorkOn
		{
			get
			{
				return m_lisWorkOn.Count > 0;
			}
		}

		/// <summary>
		/// The getter resolves the cached owner from m_nOwnerID when the cache is empty, for
		/// example after a load. The setter keeps the ID and cache in step, with 0 meaning no
		/// owner.
		/// </summary>
		public Thing OwnerThing
		{
			get
			{
				if (_OwnerThing == null && m_nOwnerID > 0)
				{
					_OwnerThing = ThingMgr.Instance.FindThingByID(m_nOwnerID);
				}
				return _OwnerThing;
			}
			set
			{
				if (value == null)
				{
					m_nOwnerID = 0;
					_OwnerThing = null;
				}
				else
				{
					m_nOwnerID = value.ID;
					_OwnerThing = value;
				}
			}
		}

		public Vector3 Pos
		{
			get
			{
				return GridMgr.Inst.Grid2Postion(GridKey);
			}
		}

		public virtual void OnAfterLoad()
		{
		}

		public virtual void OnAfterLoad2()
		{
			SetIcon();
		}

		public virtual int GridKey
		{
			get
			{
				if (m_cKey != 0)
				{
					return m_cKey;
				}
				if (OwnerThing != null)
				{
					return OwnerThing.Key;
				}
				return 0;
			}
		}

		/// <summary>
		/// Shows the icon on the NPC's view, the item's view, or the render pool at IconGridKey. It
		/// then stores that key in m_cKey so later removal uses the same grid.
		/// </summary>
		public void SetIcon()
		{
			if (!string.IsNullOrEmpty(Icon))
			{
				if (OwnerThing != null)
				{
					if (OwnerThing.ThingType == g_emThingType.Npc)
					{
						if ((OwnerThing as Npc).view != null)
						{
							(OwnerThing as Npc).view.SetCMDIcon(Icon);
						}
					}
					else if (OwnerThing.ThingType == g_emThingType.Item)
					{
						if ((OwnerThing as ItemThing).View != null)
						{
							(OwnerThing as ItemThing).View.SetIcon(Icon);
						}
					}
					else
					{
						RenderPool.Instance.AddCMDIcon(IconGridKey, Icon, def.IconScale);
					}
				}
				else
				{
					RenderPool.Instance.AddCMDIcon(IconGridKey, Icon, def.IconScale);
				}
				m_cKey = IconGridKey;
			}
		}

		public void RemoveIcon()
		{
		}

		public void RefushCreateTime(float add = 0f)
		{
			CreateTime = World.Instance.TolSecond + add;
		}

		public void ClearCreateTime()
		{
			CreateTime = 0f;
		}

		public virtual int IconGridKey
		{
			get
			{
				return GridKey;
			}
		}

		public override SL_CMD GetSaveData()
		{
			SL_CMD sL_CMD = new SL_CMD();
			return sL_CMD;
		}

		public override void LoadSaveData(SL_CMD data)
		{
		}

		/// <summary>
		/// t must be non-null, since its world supplies the creation time. A new LockTool replaces
		/// any earlier one.
		/// </summary>
		public void Init(Thing t, params object[] objs)
		{
			m_cLock = new LockTool(1, this);
			m_bFinished = false;
			m_bValid = true;
			OwnerThing = t;
			CreateTime = t.world.TolSecond;
			OnInit(objs);
		}

		/// <summary>
		/// An owner with a count of 0 still keeps the command valid while the owner's lock count is
		/// above 0.
		/// </summary>
		public bool IsValid()
		{
			if (!m_bValid || m_bFinished)
			{
				return false;
			}
			if (OwnerThing == null || !OwnerThing.IsValid || OwnerThing.IsHide)
			{
				return false;
			}
			if (OwnerThing.Count == 0 && OwnerThing.Lock.LockCount == 0)
			{
				return false;
			}
			if (!OnlyWorkOn)
			{
				return !CheckRemoveAble();
			}
			return true;
		}

		protected virtual bool CheckRemoveAble()
		{
			return false;
		}

		/// <summary>
		/// Only the first call does any work. del marks a removal rather than completion:
		/// OnFinished receives m_bFinished, which is then false, and EventOnFinished receives del.
		/// An item that is not actable gets a ban icon after its command icon is removed.
		/// </summary>
		public void FinishCommand(bool del = false, bool debug = false)
		{
			m_bDebugRemove = debug;
			if (!m_bValid)
			{
				return;
			}
			m_bValid = false;
			if (!del)
			{
				m_bFinished = true;
			}
			if (!string.IsNullOrEmpty(Icon))
			{
				if (OwnerThing != null)
				{
					if (OwnerThing.ThingType == g_emThingType.Npc && (OwnerThing as Npc).view != null)
					{
						(OwnerThing as Npc).view.RemoveCMDIcon();
					}
					else if (OwnerThing.ThingType == g_emThingType.Item)
					{
						ItemThing itemThing = OwnerThing as ItemThing;
						if (itemThing.View != null)
						{
							itemThing.View.RemoveIcon();
							if (!itemThing.Actable)
							{
								itemThing.View.SetIcon("res/Sprs/ui/icon_ban");
							}
						}
					}
					else
					{
						RenderPool.Instance.RemoveCMDIcon(IconGridKey, Icon);
					}
				}
				else
				{
					RenderPool.Instance.RemoveCMDIcon(IconGridKey, Icon);
				}
			}
			OnFinished(m_bFinished);
			if (EventOnFinished != null)
			{
				EventOnFinished(del);
			}
		}

		protected virtual void OnFinished(bool did)
		{
		}

		public void AddWorkOn(Thing t)
		{
			m_lisWorkOn.Add(t.ID);
		}

		public void RemoveWorkOn(Thing t)
		{
			m_lisWorkOn.Remove(t.ID);
		}

		/// <summary>
		/// Interrupts only those NPCs whose current job points at this command; the ID list itself
		/// is left unchanged.
		/// </summary>
		public void StopAllLinkJob()
		{
			for (int i = 0; i < m_lisWorkOn.Count; i++)
			{
				Npc npc = ThingMgr.Instance.FindThingByID(m_lisWorkOn[i]) as Npc;
				if (npc != null && npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD == this)
				{
					npc.JobEngine.InterruptJob("Cmd StopAllLinkJob", true);
				}
			}
		}

		/// <summary>
		/// Also locks the owner's CMDLock unless the owner is an NPC. CheckCouldBeFind rejects a
		/// command when that lock has no free count.
		/// </summary>
		public virtual void Lock(Thing t, int count = 1)
		{
			m_cLock.Lock(t, count);
			if (OwnerThing != null && OwnerThing.ThingType != g_emThingType.Npc)
			{
				OwnerThing.CMDLock.Lock(t, count);
			}
		}

		public virtual void UnLock(Thing t, int count = 1)
		{
			m_cLock.UnLock(t, count);
			if (OwnerThing != null && OwnerThing.ThingType != g_emThingType.Npc)
			{
				OwnerThing.CMDLock.UnLock(t, count);
			}
		}

		public void UnLockAllByOwner(Thing t)
		{
			m_cLock.UnLockAllByOwner(t);
		}

		public void DebugFix(ILockUnit owener)
		{
			m_lisWorkOn.Remove(owener.ID);
			m_cLock.UnLockAllByOwner(owener);
		}

		protected virtual void OnInit(params object[] objs)
		{
		}

		public virtual bool CheckPreCondition(Npc npc)
		{
			GException.G_Assert(false, "Passive Command didnot have PreCondition!");
			return true;
		}

		/// <summary>
		/// Cheap state and lock checks run before the virtual CouldBeFind. Any exception is logged
		/// and treated as not findable.
		/// </summary>
		public bool CheckCouldBeFind(Npc npc)
		{
			try
			{
				if (!m_bValid || m_bFinished || ActDisable || IsLocked)
				{
					return false;
				}
				if (OwnerThing == null || OwnerThing.IsHide)
				{
					return false;
				}
				if (OwnerThing.ThingType != g_emThingType.Npc && OwnerThing.CMDLock.FreeCount == 0)
				{
					return false;
				}
				if (!CouldBeFind(npc))
				{
					return false;
				}
				return true;
			}
			catch (Exception arg)
			{
				KLog.Err(string.Concat(arg));
				return false;
			}
		}

		protected virtual bool CouldBeFind(Npc npc)
		{
			return true;
		}

		public void InitParam(CommandTypeDef def)
		{
			this.def = def;
			OnInitParam(def);
		}

		public virtual void OnInitParam(CommandTypeDef def)
		{
		}

		public string GetDebugLog()
		{
			return $"[{ID}]{def.Name} Vaild:{IsValid()} t:{OwnerThing.GetDebugLog()}";
		}
	}
}
