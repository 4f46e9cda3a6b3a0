/*
 * Models a building placed on the map through its whole lifecycle: waiting for materials, being
 * built, working, being moved and being picked up. OnPutToGround either finishes the building at
 * once or requests materials into the Bag. Bag item changes then move the state to WaitBuild and
 * queue a Build command. Repeated Build calls add up work and end in BuildFinish, which applies
 * terrain and roofs, inherits material stats and registers the building with the map, rooms and
 * warehouse. Workspaces are grid cells kept in m_mapWorkSpace and mirrored in AreaWorkSpace, and
 * LockWorkSpace keeps WorkerCount in step with the Npc holders. Saving and loading pass through
 * the helper and produce machine, and OnAfterLoad rebuilds owners and reapplies BuildFinish.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Opt-in serialization writes only members marked [JsonProperty]; Owners, Helper,
	/// ProduceMachine, View and AreaWorkSpace are rebuilt at init or load instead.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingThing : Thing
	{
		/// <summary>
		/// One workspace cell, stored as thing IDs rather than references so that only the integer
		/// fields reach JSON; Index is the position of the cell in ColliderData.Workspaces and
		/// selects its WorkOffset entry.
		/// </summary>
		public class BuildingWorkSpace
		{
			public int Index;
			/// <summary>
			/// Zero means no holder; any positive value is a thing ID resolved through ThingMgr on
			/// every read of ThingLock.
			/// </summary>
			public int LockID;
			public int ChairID;

			public BuildingWorkSpace()
			{
			}

			/// <summary>
			/// Reads resolve LockID through ThingMgr each time and return null for IDs of 0 or
			/// less; assigning null stores 0, and any other thing stores its ID.
			/// </summary>
			[JsonIgnore]
			public Thing ThingLock 
			{ 
				get
				{
					if(LockID > 0)
					{
						return ThingMgr.Instance.FindThingByID(LockID);
					}
					return null; 
				}
				set
				{
					if(value == null)
					{
						LockID = 0;
					}
					else
					{
						LockID = value.ID;
					}
				}
			}

			/// <summary>
			/// Same ID-backed pattern as ThingLock, using ChairID; a chair is a Sitable building
			/// found on the cell by InitWorkSpace or set through SetWorkSpaceChair.
			/// </summary>
			[JsonIgnore]
			public Thing Chair 
				{ 
				get
					{
					if (ChairID > 0)
					{
						return ThingMgr.Instance.FindThingByID(ChairID);
					}
					return null;
				}
				set
				{
					if (value == null)
					{
						ChairID = 0;
					}
					else
					{
						ChairID = value.ID;
					}
				}
			}
			
		}

		/// <summary>
		/// The code compares this with &gt;= BuildTemplate and &gt;= WaitBuild, so the declaration
		/// order of the enum values is part of the logic.
		/// </summary>
		[JsonProperty]
		public g_emBuildingState BuildingState { get; private set; }
		/// <summary>
		/// Ratio of accumulated work to required work, set by Build; values of 1 or more trigger
		/// the success roll.
		/// </summary>
		[JsonProperty]
		public float BuildPercentage { get; protected set; }
		[JsonProperty]
		public BuildingDrive DriveMachine { get; private set; }		

		/// <summary>
		/// Accumulated build work; a value of exactly 0 tells Build that the materials have not
		/// been consumed yet.
		/// </summary>
		[JsonProperty]float m_fBuildWorkValue;
		/// <summary>
		/// Sum of LingV times LingNumberRate over the consumed materials, handed to
		/// InheritDataFromMade in BuildFinish and then reset.
		/// </summary>
		[JsonProperty]float m_fBuildTempLing;

		[JsonProperty]
		public float PracticeEffectiveness { get; private set; }
		[JsonProperty]
		public float RestEffectiveness { get; private set; }

		/// <summary>
		/// Number of workspaces whose holder is an Npc, kept by LockWorkSpace and FixBed and capped
		/// by MaxWorker in CheckWorkSpace.
		/// </summary>
		[JsonProperty]
		public int WorkerCount { get; private set; }

		[JsonProperty]
		public g_emBuildingPermission Permission { get; set; }

		/// <summary>
		/// ID of the building this one takes over from while in WaitMoveHere.
		/// </summary>
		[JsonProperty]
		public int MoveFrom { get; set; }

		[JsonProperty]
		public string ExDesc;

		//持有者
		public List<Npc> Owners { get; protected set; }
		/// <summary>
		/// Created by reflection in OnInit from the def's HelperClass; it is not serialized and
		/// saves itself through OnGetSaveData.
		/// </summary>
		public BuildingHelperBase Helper { get; private set; }
		public BuildingProduce ProduceMachine { get; private set; }
		public BuildingView View { get; private set; }
		
		/// <summary>
		/// Name and count of every cost item consumed by Build, passed to InheritDataFromMade;
		/// BuildFinish clears it and sets it to null.
		/// </summary>
		[JsonProperty]
		List<ItemGroup> m_lisBuildTempCost = new List<ItemGroup>();  

		/// <summary>
		/// Keyed by grid key; new entries are only created in InitWorkSpace outside loading,
		/// otherwise the saved map is used.
		/// </summary>
		[JsonProperty]
		Dictionary<int, BuildingWorkSpace> m_mapWorkSpace = new Dictionary<int, BuildingWorkSpace>();
		/// <summary>
		/// One area covers every workspace grid; it is created for the first key and extended with
		/// AddGrid for the rest.
		/// </summary>
		public AreaBuildingWorkSpace AreaWorkSpace { get; private set; }

		/// <summary>
		/// Virtual buildings such as roofs or floors apply their effect in BuildFinish and then
		/// remove themselves.
		/// </summary>
		public bool IsVirtualBuilding { get; private set; }
		/// <summary>
		/// Starts at 1 in the map constructor and is recomputed on each working step by
		/// CalculateFengshui.
		/// </summary>
		public float FengShuiValue { get; private set; }
        public g_emFengshuiRank FengShui
        {
            get
            {
                // A def with NoFengshui set always reports None, whatever FengShuiValue holds.
                if (def.Building.NoFengshui > 0)
                    return g_emFengshuiRank.None;
                return GameDefine.GetBuildingFengshui(FengShuiValue);
            }
        }

		/// <summary>
		/// Initializes only Owners, so FengShuiValue stays 0 here, unlike in the map constructor.
		/// </summary>
		public BuildingThing()
		{
			Owners = new List<Npc>();
		}

		public BuildingThing(Map _map, string stuff = null, g_emThingDir _dir = g_emThingDir.Down) : base(g_emThingType.Building, _map, _dir)
		{
			// An optional material item name; when it is null or empty, StuffDef is left unset.
			if (!string.IsNullOrEmpty(stuff))
			{
				StuffDef = ThingMgr.Instance.GetDef(g_emThingType.Item, stuff);
			}
			Owners = new List<Npc>();
			FengShuiValue = 1f;
		}

        public override Vector3 ViewPos
        {
			get { 
				// Falls back to the logical grid position when no view object exists yet.
				if(View == null)
				{
					return Pos;
				}
				return View.transform.position;
			}
        }

		public override float MaxHp
		{
			get
			{
				// Buildings that do not fight report a max Hp of 1.
				if (def.Building.NoFight > 0)
				{
					return 1;
				}
				return base.MaxHp;
			}
		}
        /// <summary>
        /// Owners are written as IDs, and the list is only created when non-empty, so OnAfterLoad
        /// has to handle a null Owners.
        /// </summary>
        protected override void OnGetSaveData(SL_Thing rs)
		{
			rs.Building = new SL_Building();
			var data = rs.Building;
			if (Helper != null)
			{
				Helper.OnGetSaveData(data);
			}
			if (ProduceMachine != null)
			{
				ProduceMachine.OnGetSaveData(data);
			}			
			if (Owners.Count >0 )
			{
				data.Owners = new List<int>();
				foreach (var npc in Owners)
				{
					data.Owners.Add(npc.ID);
				}
			}
		}

		public bool IsWorkBuilding()
		{
			return m_mapWorkSpace.Count > 0;
		}

		/// <summary>
		/// Only the helper and producer state is restored here; owners are resolved later, in
		/// OnAfterLoad.
		/// </summary>
		protected override void OnLoadSaveData(SL_Thing rs)
		{
			var data = rs.Building;
			if (Helper != null)
			{
				Helper.OnLoadSaveData(data);
			}
			if (ProduceMachine != null)
			{
				ProduceMachine.OnLoadSaveData(data);
			}
		}

		/// <summary>
		/// Resubscribes the bag event, which OnInit skips on load, resolves the owner IDs (dropping
		/// any that are not Npcs), and for grounded buildings reapplies BuildFinish or the build
		/// animation. While loading, BuildFinish skips stat inheritance, room checks and ClearArea.
		/// </summary>
		protected override void OnAfterLoad(SL_Thing data)
		{
			if (data.Building.Owners !=null)
			{
				foreach (var id in data.Building.Owners)
				{
					var npc = ThingMgr.Instance.FindThingByID(id) as Npc;
					if (npc != null)
					{						
						Owners.Add((Npc)ThingMgr.Instance.FindThingByID(id));
					}					
				}
			}
			Bag.EventOnItemChange += OnBagItemChange;

			if (ProduceMachine != null)
			{
				ProduceMachine.OnAfterLoad(data.Building);
			}

			if (AtG)
			{
				// Buildings at BuildTemplate or later count as built, so their finished effects
				// are replayed; those between WaitBuild and BuildTemplate only show the build
				// animation.
				if (BuildingState >= g_emBuildingState.BuildTemplate)
				{
					BuildFinish();
				}
				else if (BuildingState >= g_emBuildingState.WaitBuild)
				{
					View.CreateBuildAni();
				}
				if (DriveMachine != null)
				{
					DriveMachine.AfterLoad();
				}
				if (Helper != null)
				{
					Helper.OnAfterLoad(data.Building);
				}
				if (View != null)
				{
					View.ChangeState(BuildingState);
				}
				// A single OnWorkBegin is enough however many Npcs hold workspaces, so the loop
				// stops at the first one.
				foreach (var elem in m_mapWorkSpace)
				{
					if (elem.Value != null && elem.Value.ThingLock != null && elem.Value.ThingLock.ThingType == g_emThingType.Npc)
					{
						if (View != null)
						{
							View.OnWorkBegin(); 
						}
						break;
					}
				}
				ShowRoof();
			}
		}

		public bool HaveFreeOwner()
		{
			// An OwnerCount of 0 means unlimited. For example, with OwnerCount 2 and two owners
			// this returns false.
			return def.Building.OwnerCount == 0 || Owners.Count < def.Building.OwnerCount;
		}

		public void AddOwner(Npc npc)
		{
			// A full building ignores the call silently; duplicates are not checked.
			if (!HaveFreeOwner())
			{
				return;
			}
			Owners.Add(npc);
		}

		public void RemoveOwner(Npc npc)
		{
			Owners.Remove(npc);
		}

		public bool CheckOwner(Npc npc)
		{
			return Owners.Contains(npc);			
		}

		/// <summary>
		/// With load true, the Bag, the state and the DriveMachine come from the save and are not
		/// recreated, but Helper and ProduceMachine are always rebuilt. Type.GetType is called with
		/// throwOnError and ignoreCase set, so an unknown HelperClass throws.
		/// </summary>
		public override void OnInit(ThingDef def, bool load = false)
		{
			if (!load)
			{
				if (StuffDef != null)
				{
					m_szName = StuffDef.Item.BeMaterial.NamePrefix + def.ThingName;
				}
				ChangeState(g_emBuildingState.WaitMats);
				Bag = new ThingsBag(this, 0);
				Bag.EventOnItemChange += OnBagItemChange;
			}
			
			if (!string.IsNullOrEmpty(def.Building.HelperClass))
			{
				// The helper class is looked up by name inside the ObnoVo namespace.
				Type type = Type.GetType("ObnoVo." + def.Building.HelperClass, true, true);
				Helper = (BuildingHelperBase)Activator.CreateInstance(type);
				Helper.Init(this);
			}
			BuildPercentage = 0f;
			if(def.Building.ProduceKind != g_emProduceKind.None)
			{
				ProduceMachine = new BuildingProduce(this, def.Building.Produces);
			}
			if (def.Building.Drive != null)
			{
				if (!load)
				{
					DriveMachine = new BuildingDrive();
				}
				DriveMachine.Init(this);
			}
			IsVirtualBuilding = def.Building.IsVirtualBuilding > 0;
			//添加战斗组件
			if (!IsVirtualBuilding && def.Building.NoFight <= 0)
			{
				// Outside loading, a fresh FightBody is made. During loading the deserialized one
				// is reused and only re-initialized, and a missing one is logged and recreated.
				if(!WorldMgr.Instance.IsLoading)
				{
					FightBody = new FightBody();
					FightBody.Init(this, g_emFightBodyType.Building);
					FightBody.SetCamp(Camp, false);
				}
				else
				{
					if (FightBody == null)
					{
						KLog.Err("FightBody disappear");
						FightBody = new FightBody();
						FightBody.SetCamp(Camp, false);
					}
					FightBody.Init(this, g_emFightBodyType.Building);
				}
			}
		}

		public void StopWork()
		{
			// Assigns the state directly rather than through ChangeState, so the view is not told
			// of the change.
			BuildingState = g_emBuildingState.Stoped;
		}

		protected override void OnEnterRoom(AreaRoom room)
		{
			if (View != null)
			{
				View.RefushSpr();
			}
            // Inside a room the building is dropped from SchoolMgr's per-unit fengshui;
            // OnLeaveRoom registers it again unless the def has NoFengshui.
            SchoolMgr.Instance.RemoveUnitFengshui(ID);
        }

		protected override void OnLeaveRoom()
		{
			if (View != null)
			{
				View.RefushSpr();
			}

			if (def.Building.NoFengshui <= 0)
			{
                SchoolMgr.Instance.SetUnitFengshui(ID, FengShui);
            }
            
        }

		protected override void OnInheritFromStuff(ThingDef stuff, int stuffcount, List<ItemGroup> costitem, bool makeart = true)
		{
			// The material's NamePrefix is prepended to the name, and its main-material bonuses
			// are added to the def's base practice and rest effectiveness.
			m_szName = (stuff != null ? stuff.Item.BeMaterial.NamePrefix : string.Empty)  + def.ThingName;

			PracticeEffectiveness = def.Building.PracticeEffectiveness + (stuff != null ? stuff.Item.BeMaterial.PracticeEffectivenessWhenBeMain : 0 );
			RestEffectiveness = def.Building.RestEffectiveness + (stuff != null ? stuff.Item.BeMaterial.RestEffectivenessWhenBeMain : 0 );			
		}

		public void WaitMove(BuildingThing to, bool juststate = false)
		{
			// With juststate true only the state changes; otherwise a MoveBuilding command
			// carrying the target's ID is queued as well.
			BuildingState = g_emBuildingState.WaitMove;
			if (!juststate)
			{
				AddCommand("MoveBuilding", to.ID);
			}
		}

		public void QuitWaitMove()
		{
			BuildingState = g_emBuildingState.Working;
		}

		public void WaitMoveHere(BuildingThing from)
		{
			BuildingState = g_emBuildingState.WaitMoveHere;
			MoveFrom = from.ID;
		}

		/// <summary>
		/// Only Npc holders count; cells blocked by buildings or plants do not.
		/// </summary>
		public bool IsAnyWorkSpaceLock()
		{
			foreach (var elem in m_mapWorkSpace)
			{
				var t = elem.Value.ThingLock;
				if (t != null && t.ThingType == g_emThingType.Npc)
					return true;
			}
			return false;
		}
		
		public void NpcJumpIn(Npc npc, int index)
		{
			// The index is a workspace key. Keys of 0 or less are ignored, and any other key must
			// exist, because the chair check indexes the dictionary directly.
			if(index <= 0)
			{
				return;
			}
			LockWorkSpace(npc, index);
            if (Helper != null)
			{
				Helper.OnNpcJumpIn(npc);
			}
			if(m_mapWorkSpace[index].Chair != null)
			{
				Debug.Log(npc.ID + " 坐了下来");
			}
			if (View != null)
			{
				View.OnWorkBegin();
			}
		}

		public void NpcJumpOut(Npc npc, int index)
		{
			if (index <= 0)
			{
				return;
			}
			// Unlocking only clears the cell if this Npc is its current holder.
			LockWorkSpace(npc, index, true);
            if (Helper != null)
			{
				Helper.OnNpcJumpOut(npc);
			}

            if (View != null)
			{
				View.OnWorkEnd();
            }
		}

		/// <summary>
		/// For each collider workspace, computes the grid key relative to Key. Outside loading it
		/// builds a slot from the things on that grid: a Sitable building becomes the chair, and
		/// any other building, or a high plant or mine, other than this building blocks the slot as
		/// ThingLock. The last match wins, and the area grid is added even while loading.
		/// </summary>
		void InitWorkSpace()
		{
			if (ColliderData.Workspaces.Count >0)
			{
				for (int i = 0; i < ColliderData.Workspaces.Count; i++)
				{
					int key = ColliderData.GetKey(Key, ColliderData.Workspaces[i]);
					if (!WorldMgr.Instance.IsLoading && key > 0)
					{
						var select_space = new BuildingWorkSpace() { ThingLock = null };
						var things = map.Things.GetThingsAtGrid(key);
						if (things != null)
						{
							for (int j = 0; j < things.Count; j++)
							{
								Thing p = things[j];
								if(p.ThingType == g_emThingType.Building && p.TagData.CheckTag("Sitable")>0)
								{
									select_space.Chair = p;
								}
								else if (p != this)
								{
									if (p.ThingType == g_emThingType.Building || 
										 (p.ThingType == g_emThingType.Plant && (p.def.Plant.Kind == g_emPlantKind.HighPlant || p.def.Plant.Kind == g_emPlantKind.Mine)))
									{
										select_space.ThingLock = p;
									}
								}
							}
						}
						
						select_space.Index = i;
						// Add throws on a duplicate key, so this relies on the map being empty, as
						// OnPickUp leaves it.
						m_mapWorkSpace.Add(key, select_space);
					}
					if (AreaWorkSpace == null)
					{
						AreaWorkSpace = (AreaBuildingWorkSpace)AreaMgr.Instance.CreateArea("BuildingWorkSpace", key, map);
						AreaWorkSpace.Building = this;
					}
					else
					{
						AreaWorkSpace.AddGrid(key);
					}
				}
			}
		}

		/// <summary>
		/// Removes the grids but keeps the area object, so the next InitWorkSpace extends it with
		/// AddGrid instead of creating a new one.
		/// </summary>
		void RemoveWorkSpace()
		{
			if (AreaWorkSpace != null)
			{
				AreaWorkSpace.RemoveAllGrid();
			}
		}

		public List<Npc> NpcsInBuilding()
		{
			List<Npc> npcs = new List<Npc>();
			foreach (var ws in m_mapWorkSpace)
			{
				Npc bed = ws.Value.ThingLock as Npc;
				if (bed != null)
				{
					npcs.Add(bed);
				}
			}
			return npcs;
		}

		public void SetWorkSpaceChair(int key, Thing t)
		{
			if (key <= 0)
			{
				return;
			}
			var wsc = m_mapWorkSpace[key];
			wsc.Chair = t;		
		}

		public bool WorkSpaceHaveChair(int index)
		{
			if (index <= 0)
			{
				return false;
			}
			return m_mapWorkSpace[index].Chair != null && m_mapWorkSpace[index].Chair.IsValid;
		}

		/// <summary>
		/// Releases cells held by Npcs whose InBuilding is no longer this building, and lowers
		/// WorkerCount for each one.
		/// </summary>
		public void FixBed()
		{
			foreach (var ws in m_mapWorkSpace)
			{
				var wsc = ws.Value;
				if (wsc.ThingLock != null && wsc.ThingLock.ThingType == g_emThingType.Npc)
				{
					Npc bed = (Npc)wsc.ThingLock;
					if (bed.InBuilding != this)
					{
						wsc.ThingLock = null;
						WorkerCount--;
					}
				}
			}
		}

		/// <summary>
		/// True when there are no workspaces or when any cell is free or held by an Npc. It returns
		/// false only when every cell is blocked by a non-Npc thing.
		/// </summary>
		public bool CheckWorkSpaceOK()
		{
			if (m_mapWorkSpace == null ||  m_mapWorkSpace.Count == 0)
			{
				return true;
			}
			foreach (var ws in m_mapWorkSpace)
			{
				var wsc = ws.Value;
				if(wsc.ThingLock == null || wsc.ThingLock.ThingType == g_emThingType.Npc)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns a free workspace key (no holder, or an invalid one), or -1 when there is none or
		/// MaxWorker is reached. A cell with a chair is returned at once. With check true the first
		/// free cell wins; otherwise each free cell has a 50% chance, and the last free cell seen
		/// is the fallback. For example, with free cells A and B, both without chairs, and both
		/// rolls failing, B is returned.
		/// </summary>
		public int CheckWorkSpace(bool check = false)
		{			
			int bed = -1;
			if (def.Building.MaxWorker > 0 && WorkerCount >= def.Building.MaxWorker)
				return bed;
			foreach (var ws in m_mapWorkSpace)
			{
				var wsc = ws.Value;
				if (wsc.ThingLock == null || !wsc.ThingLock.IsValid)
				{
					bed = ws.Key;
                    if (wsc.Chair != null)
                        return bed;
                    if (check || World.RandomRate(.5f))
						return bed;
				}
			}
			return bed;
		}

		public override void OnSelected(bool select = true)
		{
			if(View != null)
			{
				View.OnSelected(select);
			}

			// Defs with a TileID use the base selection display; the others paint their own
			// overlay.
			if (def.TileID != 0)
			{
				base.OnSelected(select);
				return;
			}

			if (select)
			{
				Color ok_color = new Color(0, 1, 0, 0.5f);
				Color pressed_color = Color.yellow;
				Color nulltoadd = new Color(1, 1, 1, 0.5f);
                MapRender.Instance.CleanTileData(g_emTileMapType.BuildingShow);
                var obstacles = GetObstacle();
				foreach (var elem in obstacles)
                {
					MapRender.Instance.SetTileData(g_emTileMapType.BuildingShow, elem, 0, 2, g_emThingDir.Down, ok_color);
				}
				foreach (var elem in m_mapWorkSpace)
				{
					if (!obstacles.Contains(elem.Key))
					{
						// Workspace grids outside the footprint are white when LockID is 0 and
						// yellow when held by anything, including a blocking plant or building.
						MapRender.Instance.SetTileData(g_emTileMapType.BuildingShow, elem.Key, 0, 3, g_emThingDir.Down, (elem.Value.LockID == 0 ? nulltoadd : pressed_color));
					}
				}
			}
			else
			{
				MapRender.Instance.CleanTileData(g_emTileMapType.BuildingShow);
			}
			IsSelected = select;
		}
		

        /// <summary>
        /// Grid position plus the WorkOffset entry whose Index matches the slot, if there is one;
        /// the key must exist in the map.
        /// </summary>
        public Vector3 GetWorkSpacePos(int key)
		{
			int index = m_mapWorkSpace[key].Index; 
			Vector3 pos = GridMgr.Inst.Grid2Postion(key);
			if (def.Collider.WorkOffset != null)
			{
				var offset = def.Collider.WorkOffset.Find(data => { return data.Index == index; });
				if (offset != null)
				{
					pos += new Vector3(offset.X, offset.Y, offset.Z);
				}
			}
			return pos;
		}

		public float GetWorkSpaceAng(int key)
		{
			int index = m_mapWorkSpace[key].Index;
			if (def.Collider.WorkOffset != null)
			{
				var offset = def.Collider.WorkOffset.Find(data => { return data.Index == index; });
				if (offset != null)
				{
					return offset.Ang;
				}
			}
			return 0;
		}

		/// <summary>
		/// True when the cell has no holder or its holder is no longer valid, matching the free
		/// test in CheckWorkSpace.
		/// </summary>
		public bool CheckWorkSpaceVaild(int key)
		{
			return m_mapWorkSpace[key].ThingLock == null || !m_mapWorkSpace[key].ThingLock.IsValid;            
        }

		public void LockWorkSpace(int id , int key, bool unlock = false)
		{
			Thing t = ThingMgr.Instance.FindThingByID(id);
			LockWorkSpace(t, key, unlock);
		}

		/// <summary>
		/// Ignored for an invalid building or an unknown key. Unlock clears the cell only when t is
		/// its holder, while lock replaces any different holder, and WorkerCount moves only for
		/// Npcs. For example, an Npc locking a free cell takes WorkerCount from 0 to 1, and locking
		/// the same cell again changes nothing.
		/// </summary>
		public void LockWorkSpace(Thing t , int key, bool unlock = false)
		{
			if (!IsValid)
			{
				return;
			}
			if (!m_mapWorkSpace.ContainsKey(key))
			{
				return;
			}
			if (unlock)
			{
				if (m_mapWorkSpace[key].ThingLock == t)
				{
					m_mapWorkSpace[key].ThingLock = null;
					if (t.ThingType == g_emThingType.Npc)
					{
						WorkerCount -= 1;
					}
				}
			}
			else if (m_mapWorkSpace[key].ThingLock != t)
			{
				m_mapWorkSpace[key].ThingLock = t;
				if (t.ThingType == g_emThingType.Npc)
				{
					WorkerCount += 1;
				}
			}
		}

		/// <summary>
		/// Registers build requests in the Bag: the material count from GetCostCount applied to
		/// CostStuffCount, plus every non-null cost item. It does nothing in the None state.
		/// </summary>
		void AddMatNeed()
		{
			if (BuildingState == g_emBuildingState.None)
				return;
			ThingBeMadeData made = def.Building.BeMade;
			
			int stuffcount = StuffDef.Item.BeMaterial.GetCostCount(def.Building.BeMade.CostStuffCount);
			Bag.AddBegItem(StuffDef.Name, stuffcount, ThingsBag.emBegType.Build);
			if (made.CostItems != null)
			{
				for (int i = 0; i < made.CostItems.Count; i++)
				{
					ItemCostData data = made.CostItems[i];
					if (data != null)
					{
						Bag.AddBegItem(data.name, data.count, ThingsBag.emBegType.Build);
					}
				}

			}
		}

		/// <summary>
		/// Refunds only built buildings with a positive RemovePriceFactor, rounding up. For
		/// example, 10 stuff at a factor of 0.5 drops 5, and 3 of a cost item drops 2. The building
		/// is removed in every case.
		/// </summary>
		public void DoDismantle()
		{
			if (BuildingState >= g_emBuildingState.BuildTemplate && def.Building.RemovePriceFactor > 0)
			{
				ThingBeMadeData made = def.Building.BeMade;
				int stuffcount = StuffDef.Item.BeMaterial.GetCostCount(def.Building.BeMade.CostStuffCount);
				map.DropOriginalItems(StuffDef.Name, Mathf.CeilToInt(stuffcount * def.Building.RemovePriceFactor), Key);
				if (made.CostItems != null)
				{
					for (int i = 0; i < made.CostItems.Count; i++)
					{
						ItemCostData data = made.CostItems[i];
						map.DropItems(data.name, null, Mathf.CeilToInt(data.count * def.Building.RemovePriceFactor), Key);
					}
				}
			}
			ThingMgr.Instance.RemoveThing(this);
		}

		/// <summary>
		/// Both checks run in the same call, so a delivery that fills every request can go from
		/// WaitMats straight to WaitBuild and queue the Build command.
		/// </summary>
		void OnBagItemChange(ItemThing t, bool f)
		{
			if(BuildingState == g_emBuildingState.WaitMats)
			{
				ChangeState(g_emBuildingState.WaitingMats);
			}

			//检查是否材料已经ok
			if (BuildingState == g_emBuildingState.WaitingMats)
			{
                if (!Bag.AngBegExist)
                {
					ChangeState(g_emBuildingState.WaitBuild);
					AddCommand("Build");
				}				
			}
		}

		void GetMatItemFinished(bool f)
		{
		}

		public void ChangeState(g_emBuildingState state)
		{
			// Returns early on an unchanged state, so the view is only notified of real
			// transitions.
			if (BuildingState == state)
			{
				return;
			}
			BuildingState = state;
			if (View != null)
			{
				View.ChangeState(state);
			}
		}

		/// <summary>
		/// Called repeatedly by the builder. The first call, when the work value is 0, takes the
		/// materials out of the Bag, tallies their ling, records the cost items and empties the
		/// Bag. Required work is WorkToMake times WorktoBuildRate. For example, 100 and 1.5 give
		/// 150, and an efficiency of 10 with a dt of 0.5 adds 5 per call, so 30 calls are needed.
		/// It returns true once it reaches 100%, whether the roll succeeds or not.
		/// </summary>
		public bool Build(float WorkEfficiency, float dt, float sucess = 1)
		{
			if (m_fBuildWorkValue == 0)
			{
				m_fBuildTempLing = 0;
				ThingBeMadeData made = def.Building.BeMade;
				int stuffcount = StuffDef.Item.BeMaterial.GetCostCount(def.Building.BeMade.CostStuffCount);
				StuffCount = stuffcount;
				int bingo = 0;
				var stuffitems = Bag.FindItem(StuffDef.Name, stuffcount, out bingo);
				GException.G_Assert(stuffitems != null);
				for (int i = 0; i < stuffitems.Count; i++)
				{
					m_fBuildTempLing += stuffitems[i].LingV * stuffitems[i].def.Item.BeMaterial.LingNumberRate;
				}
				if (made.CostItems != null)
				{
					for (int i = 0; i < made.CostItems.Count; i++)
					{
						ItemCostData data = made.CostItems[i];
						var costitems = Bag.FindItem(data.name, data.count, out bingo);

						GException.G_Assert(costitems != null);
						for (int j = 0; j < costitems.Count; j++)
						{
							m_fBuildTempLing += costitems[j].LingV * costitems[j].def.Item.BeMaterial.LingNumberRate;
							m_lisBuildTempCost.Add(new ItemGroup() { Name = costitems[j].def.Name, Count =  costitems[j].Count});
						}
					}
				}

				Bag.DelAll();
			}
			float mat_work = def.Building.BeMade.WorkToMake;
			float work = mat_work * StuffDef.Item.BeMaterial.WorktoBuildRate;
			m_fBuildWorkValue += WorkEfficiency*dt;
			BuildPercentage = m_fBuildWorkValue / work;
			if (BuildPercentage >= 1f)
			{
				// On a failed roll the consumed materials are lost: progress resets, the state
				// returns to WaitMats and the materials are requested again.
				if (World.RandomRate(sucess))
				{
					BuildFinish();
				}
				else
				{
					KLog.Log(KLogLevel.Default, "Build Faild!");
					BuildPercentage = 0;
					m_fBuildWorkValue = 0;
					ChangeState(g_emBuildingState.WaitMats);
					if (View != null)
					{
						View.BuildFailed();
					}
					AddMatNeed();
				}
				return true;
			}
			return false;
		}

		protected override void OnAddHp(float value)
		{
			//正在运行中的被攻击了，修理
			if (value < 0 && Hp < MaxHp)
			{
				AddCommandIfNotExist("FixBuilding");
			}
		} 
		
		/// <summary>
		/// putdown is true when OnPutToGround finishes the building directly. This applies the
		/// floor terrain, then either places a roof on the building or plant at Key, or clears
		/// plants from the footprint, and then registers the building with rooms, life area, helper
		/// and warehouse.
		/// </summary>
		public void BuildFinish(bool putdown = false)
		{
			if (!string.IsNullOrEmpty(def.Building.FloorDefName))
			{
				map.Terrain.SetTerrain(Key, TerrainMgr.Instance.GetTerraniDef(def.Building.FloorDefName), true, StuffDef.Name, Dir);
			}
			if (def.Building.IsRoof > 0)
			{
				Thing thing = map.Things.GetThingAtGrid(Key, g_emThingType.Building);
				if (thing != null)
				{					
					thing.RoofDef = def.Name;
					if (def.Building.BeMade.InheritStuffTileID != 0)
					{
						thing.RoofStuff = StuffDef.Name;
					}
					else
					{
						thing.RoofStuff = null;
					}
					thing.ShowRoof();
				}
				else
				{
					thing = map.Things.GetThingAtGrid(Key, g_emThingType.Plant);
					if (thing != null)
					{
						thing.RoofDef = def.Name;
						if (def.Building.BeMade.InheritStuffTileID != 0)
						{
							thing.RoofStuff = StuffDef.Name;
						}
						else
						{
							thing.RoofStuff = null;
						}
						thing.ShowRoof();
					}
				}
                
            }
			else
			{
				//先吧树建了，移除
				var obstacle = GetObstacle();
				if (obstacle != null)
				{
					foreach (var elem in obstacle)
					{
						var plant = map.Things.GetThingAtGrid(elem, g_emThingType.Plant);
						if (plant != null)
                        {
                            ThingMgr.Instance.RemoveThing(plant);
						}
					}
				}
            }
            // A virtual building only leaves its roof or floor effect behind, so it removes itself
            // and skips the rest of the registration.
            if (IsVirtualBuilding)
			{
				//移除Sprite
				ChangeState(g_emBuildingState.Working);
				ThingMgr.Instance.RemoveThing(this);
                
                if (GameMain.Instance.QuickBuild)
                {
                    var lst_things = map.Things.GetThingsAtGrid(Key);
                    if (lst_things != null)
                    {
                        List<Thing> lst_temp = new List<Thing>(lst_things);
                        foreach (var thing in lst_temp)
                        {
                            if (thing.ThingType == g_emThingType.Plant || thing.ThingType == g_emThingType.Item)
                            {
                                ThingMgr.Instance.RemoveThing(thing);
                            }
                        }
                    }
                }
				return;
			}
			else
			{
				//首次提示
				if (def.Name == "FengShui")
				{
					UILogicMgr.Instance.ShowMiniHelp(9);
				}
				else if (def.Name == "RefiningCushion")
				{
					UILogicMgr.Instance.ShowMiniHelp(10);
				}
				else if (def.Name == "DanStove")
				{
					UILogicMgr.Instance.ShowMiniHelp(11);
				}
				if (world.NewBee && def.Name == "Well")
                {
                    TeachMgr.Instance.FinishTask(4);
                }
				
				if (def.Building.ProduceKind != g_emProduceKind.None)
				{
					UILogicMgr.Instance.ShowMiniHelp(18);
				}

				// Outside a put-down, the building is taken off the map's thing grid here and
				// added back further down once it is Working.
				if (!putdown)
				{
					map.Things.RemoveThing(this);
				}

				// Material stats are inherited only for a fresh build; loading and the None state
				// keep their existing data.
				if (!WorldMgr.Instance.IsLoading && BuildingState != g_emBuildingState.None)
				{
					int stuffcount = 0;
					if (StuffDef != null)
					{
						stuffcount = StuffDef.Item.BeMaterial.GetCostCount(def.Building.BeMade.CostStuffCount);
					}
					InheritDataFromMade(StuffDef, stuffcount, m_fBuildTempLing, m_lisBuildTempCost);

					
					m_fBuildTempLing = 0;
					if (m_lisBuildTempCost != null)
					{
						m_lisBuildTempCost.Clear();
						m_lisBuildTempCost = null;
					}
				}
			}
			DoPreWorking();
			// In the None state the producer and drive run their UpdateAfterMove refresh.
			if (BuildingState == g_emBuildingState.None)
			{
				if (ProduceMachine != null)
				{
					ProduceMachine.UpdateAfterMove();
				}
				if (DriveMachine != null)
				{
					DriveMachine.UpdateAfterMove();
				}
			}
			// The building is re-added to the map's things unless this is a put-down from None;
			// either way it ends in Working.
			if (!putdown || BuildingState != g_emBuildingState.None)
			{
				ChangeState(g_emBuildingState.Working);
				map.Things.AddThing(this);
			}
			else
			{
				ChangeState(g_emBuildingState.Working);
			}
			AddLifeArea();
			
			if (!WorldMgr.Instance.IsLoading)
			{
				map.CheckRoom(Key);
			}
			var zone = AreaMgr.Instance.CheckArea(Key, "Room") as AreaRoom;
			if (zone != null)
			{
				zone.OnBuildingFinished(Key, this);
			}
			if (Helper != null)
			{
				Helper.OnPutDown();
			}
			world.Warehouse.AddNewBuilding(def);

			if (!WorldMgr.Instance.IsLoading)
			{
				ClearArea();
			}
		}

		/// <summary>
		/// Removes the footprint grids from storage, plant and disciple plant areas; with
		/// QuickBuild it also deletes the plants and items on them, iterating over a copy.
		/// </summary>
		void ClearArea()
		{
			var keys = GetObstacleKeys();
			foreach (var key in keys)
			{
				AreaBase area = AreaMgr.Instance.CheckArea(key, "Storage");
				if (area != null)
				{
					area.RemoveGrid(key);
				}
				area = AreaMgr.Instance.CheckArea(key, "Plant");
				if (area != null)
				{
					area.RemoveGrid(key);
				}
				area = AreaMgr.Instance.CheckArea(key, "DisciplePlant");
				if (area != null)
				{
					area.RemoveGrid(key);
				}

                if (GameMain.Instance.QuickBuild)
                {
                    var lst_things = map.Things.GetThingsAtGrid(key);
                    if (lst_things != null)
                    {
                        List<Thing> lst_temp = new List<Thing>(lst_things);
                        foreach (var thing in lst_temp)
                        {
                            if (thing.ThingType == g_emThingType.Plant || thing.ThingType == g_emThingType.Item)
                            {
                                ThingMgr.Instance.RemoveThing(thing);
                            }
                        }
                    }
                }
            }
		}

		void AddLifeArea()
		{
			// Marks every grid within range 5 of Key as life area; RemoveLifeArea undoes it with
			// the same range.
			GridMgr.Inst.DoAroundKey(Key, 5, (int i, int node) =>
			{
				map.AddLifeArea(node);
				return true;
			});
		}

		void RemoveLifeArea()
		{
			GridMgr.Inst.DoAroundKey(Key, 5, (int i, int node) =>
			{
				map.RemoveLifeArea(node);
				return true;
			});
		}

		//okey 出发点
		public int GetWalkAbleTouchGrid(int okey, bool nobase = false, bool onlycheck = false, bool fogfind = true)
		{
			if(AtRoom != null && !AtRoom.IsConnected)
			{
				return 0;
			}
			var os = GetObstacle();
			if(os == null || os.Count ==0)
			{
				int ret = map.CheckPath(okey, Key, nobase ? g_emPathEndMode.AroundRoundBase : g_emPathEndMode.TouchAble, !onlycheck,fogfind);
				if (ret > 0)
				{
					return ret;
				}
				return 0;
			}
			int selectgrid = 0;
			float distance = float.MaxValue;			
			for (int i = 0; i < os.Count; i++)
			{
				var key = os[i];
				int ret = map.CheckPath(okey, key, nobase ? g_emPathEndMode.AroundRoundBase : g_emPathEndMode.TouchAble, !onlycheck, fogfind);
				if(ret == 0)
				{
					continue;
				}
				if (onlycheck || ret == okey)
				{
					return ret;
				}
				int dis = GridMgr.Inst.sqrDistance(okey, ret);
				var things =map.Things.GetThingsAtGrid(ret);
				if (things != null)
				{
					dis += things.Count * 2;
				}
				if (dis < distance)
				{
					distance = dis;
					selectgrid = ret;
				}
			}
			return selectgrid;
		}

		/// <summary>
		/// Averages the map's element power of this building's element over its last obstacle
		/// cells, or uses the power at Key when it has none. Max(1, count) keeps the divisor at
		/// least 1. For example, three cells with 2, 4 and 0 give 2. It returns 1 when off the
		/// ground, when the element is Normal or when fengshui is disabled.
		/// </summary>
		public float CalculateFengshui()
		{
			float FS_Value = 1;
			g_emElementKind kind = this.ElementKind;
			if (AtG && kind != g_emElementKind.Normal && def.Building.NoFengshui <= 0)
			{
				float v = 0.0f;
				if (m_lisLastObstacle != null && m_lisLastObstacle.Count > 0)
				{
					foreach (var elem in m_lisLastObstacle)
					{
						v += map.GetElementPower(elem, kind);
					}
				}
				else
				{
					v += map.GetElementPower(Key, kind);
				}
				FS_Value = v / Mathf.Max(1.0f, (m_lisLastObstacle != null ? m_lisLastObstacle.Count : 0) * 1.0f);
			}
			return FS_Value;
		}

		protected override void OnStep(float dt)	
		{
			// The Bag steps in every state; machines and fengshui only advance while Working.
			Bag.Step(dt);
			if (BuildingState == g_emBuildingState.Working)
			{
				if (ProduceMachine != null)
				{
					ProduceMachine.Step(dt);
				}
				if (DriveMachine != null)
				{
					DriveMachine.Step(dt);
				}		
				if(def.Building.NoFengshui <= 0)
				{
                    float value = FengShuiValue;
                    FengShuiValue = CalculateFengshui();  
					// The room and SchoolMgr are updated only when the value actually changes, not
					// on every step.
					if(value != FengShuiValue)
					{
						if (AtRoom != null)
						{
							AtRoom.UpdateData(1);
						}
                        SchoolMgr.Instance.SetUnitFengshui(ID, FengShui);
                    }
                }                
			}
			if (Helper != null)
			{
				Helper.OnStep(dt);
			}		
		}
		
		public override void OnRot(g_emThingDir dir)
		{	
			if(View != null)
			{
				View.Rot(dir);
				// Redraws after rotating so the view position is set again.
				OnDraw(false);
            }
		}

		/// <summary>
		/// Drops any pending material requests and deletes the stored items.
		/// </summary>
		protected override void OnDestroy()
		{
			Bag.RemoveBeg();
			Bag.DelAll();
		}

		public override void OnDraw(bool frist)
		{
			// The view is created lazily, only for buildings on a grid, and falls back to the
			// template prefab when the def's path is empty or missing.
			if (Key > 0)
			{
				if (View == null)
				{
					string path = "Building/BuildingTemplate";
					if (!string.IsNullOrEmpty(def.Building.Perfab) && ResourceLoader.Inst.CheckPath(def.Building.Perfab))
					{
						path = def.Building.Perfab;
					}
					GameObject go = ResourceLoader.Inst.NewGameObject(path);
					View = go.GetComponent<BuildingView>();
					View.Init(this);
					View.Enter();
					View.ChangeState(BuildingState);
				}
			}			
			if(View != null)
			{
				Vector3 pos = Pos;
				View.SetPostion(pos);
			}
			if(Helper != null)
			{
				Helper.OnDraw(frist);
			}
		}

		public override void OnShowRoof(bool v)
		{
			if(View != null)
			{
				View.OnShowRoof(v);
            }
		}

		public override void OnClearDraw()
		{
			if (Key >0 && View != null)
			{
				View.Leave();
				View = null;
			}
			//这里不控制remove
			
		}

		public override String GetDebugLog()
		{
			string log = base.GetDebugLog();
			log += string.Format("\nState:{0}", BuildingState);
			return log;
		}

		public override void Render(float dt)
		{
			if(View != null && AtG && !IsHide)
			{
				View.Render(dt);
			}
		}

		protected override void OnPutToGround()
		{
			// While loading nothing is started here. Otherwise the building finishes at once when
			// in None, when it has no BeMade, when it costs nothing, or under QuickBuild (except
			// as a move target). Any other building except a move target resets its work and
			// requests materials.
			if (!WorldMgr.Instance.IsLoading)
			{
				if (BuildingState == g_emBuildingState.None || def.Building.BeMade == null
					|| (GameMain.Instance.QuickBuild && BuildingState != g_emBuildingState.WaitMoveHere) || (def.Building.BeMade.CostStuffCount <= 0 && def.Building.BeMade.CostItems == null))
				{					
					BuildFinish(true);
				}
				else if (BuildingState != g_emBuildingState.WaitMoveHere)
				{
					m_fBuildWorkValue = 0;
					ChangeState(g_emBuildingState.WaitMats);
					AddMatNeed();
				}
			}
			// Workspaces are initialized on every put-down, including during loading.
			InitWorkSpace();
		}

		protected override void OnPickUp()	
		{
			if (IsVirtualBuilding)
			{
				// A virtual building that never reached Working reverts its roof tile or floor
				// tile on pickup.
				if (BuildingState != g_emBuildingState.Working)
				{
					if(def.Building.IsRoof > 0)
					{
						MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingRoof, Key, 0, 0, g_emThingDir.Down);
						Thing thing	= map.Things.GetThingAtGrid(Key, g_emThingType.Building);
						if(thing != null)
						{						
							thing.ShowRoof();									
						}
					}
					if (!string.IsNullOrEmpty(def.Building.FloorDefName))
					{
						var data = map.Terrain.GetTerrain(Key);
						if (data.IsFloor <0)
						{
							MapRender.Instance.SetTileData(g_emTileMapType.Floor, Key, 0, 0, g_emThingDir.Down);
						}
						else
						{
							map.Terrain.RefuseFloor(Key);
						}
					}
				}
			}
			else
			{				
				if (Helper != null)
				{
					Helper.OnPickUp();
				}
				if (Bag != null)
				{
					Bag.RemoveBeg();
					if (def.Building.BagDrop > 0)
					{
						Bag.DropAll();
					}
				}
				// Only built buildings affect rooms, life area and roofs, so those are undone
				// here.
				if (BuildingState >= g_emBuildingState.BuildTemplate)
				{
					map.CheckRoom(Key, false);				
					RemoveLifeArea();
					var lst_thing_need_remove = map.Things.GetVirtualBuildings(Key);
					if (lst_thing_need_remove != null)
					{
						// Iterates a copy, so removals made by RemoveThing do not affect the loop.
						BuildingThing[] lst_temp = new BuildingThing[lst_thing_need_remove.Count];
						lst_thing_need_remove.CopyTo(lst_temp);
						foreach (var thing in lst_temp)
						{
							if (thing.def.Building.IsRoof > 0)
							{
								ThingMgr.Instance.RemoveThing(thing);
							}
						}
					}
                    if (AtRoom == null)
                    {
                        SchoolMgr.Instance.RemoveUnitFengshui(ID);
                    }
				}
				// Npc holders are collected first, then each has its job interrupted and is
				// released from its cell before the map is cleared.
				List<Npc> lst_npc_need_rebuild = new List<Npc>();
				List<int> lst_id_need_rebuild = new List<int>();
				foreach (var ws in m_mapWorkSpace)
				{
					if (ws.Value.ThingLock != null && ws.Value.ThingLock.ThingType == g_emThingType.Npc)
					{
						lst_npc_need_rebuild.Add((Npc)ws.Value.ThingLock);
						lst_id_need_rebuild.Add(ws.Key);
					}
				}
				for (int i = 0; i < lst_npc_need_rebuild.Count; i++)
				{
					lst_npc_need_rebuild[i].JobEngine.InterruptJob("BuildingPickUp", true);				
					NpcJumpOut(lst_npc_need_rebuild[i], lst_id_need_rebuild[i]);
				}
				m_mapWorkSpace.Clear();
				RemoveWorkSpace();
				// Matches BuildFinish, which adds to the warehouse for built buildings and for
				// those placed in the None state.
				if (BuildingState >= g_emBuildingState.BuildTemplate || BuildingState == g_emBuildingState.None)
				{					
					world.Warehouse.RemoveBuilding(def);
				}

				if (View != null)
				{
					View.PickUp();
				}
			}
		}

		//建筑在房间内部（不是墙和门）且计风水时才算入房间风水
		public bool IsEnterRoomCount(AreaRoom room)
		{
			return AtRoom == room && def.Building.NoFengshui <= 0 && !room.m_lisWalls.Contains(this);
		}

		/// <summary>
		/// Virtual buildings never count as working; others count when built or waiting to move.
		/// </summary>
		public override bool CheckWorkingAfterPutdown()
		{
			if (IsVirtualBuilding)
				return false;
			return (BuildingState >= g_emBuildingState.BuildTemplate || BuildingState == g_emBuildingState.WaitMove);				
		}
	}
}
