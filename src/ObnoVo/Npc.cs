/*
 * Models one game character: its saved state, counter-style special flags, held item and carried
 * npc, equipment, needs, fights, death and behaviours. Newtonsoft serializes only members marked
 * with JsonProperty. Everything else is rebuilt in OnAfterLoad: it calls InitNpc, then resolves
 * saved IDs for the bed, the hand contents and the building. Each frame OnStep picks one of three
 * paths. A corpse decays, a dead npc counts down to becoming a corpse, and a living npc steps its
 * needs, properties and JobEngine. Death runs DoDeath, then ChangeToCorpse, which starts a
 * 1800-second decay timer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// Opt-in serialization means view, MyBed, MyPractice, InBuilding, Equip, Needs and Fun are not
    /// written by the serializer. OnGetSaveData stores their IDs or data in SL_Npc, and OnAfterLoad
    /// restores them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Npc : Thing
    {
        #region  public
        /// <summary>
        /// Looked up through NpcMgr.GetRaceDef in OnAfterLoad and InitBehaviour. InitNpc overwrites
        /// it with the name of the RaceDef it is given.
        /// </summary>
        [JsonProperty]
        public string RaceDefName;

        [JsonProperty]
        public bool IsSleeping { get; set; }
        [JsonProperty]
        public bool IsBrokenNeck { get; set; }
        [JsonProperty]
        public bool IsMoving { get; set; }
        /// <summary>
        /// Treated as bit flags: AddHealthState ORs a state in, RemoveHealthState XORs it out, and
        /// CheckHealthState tests with a bitwise AND. Normal and Demon are compared by equality
        /// when deciding whether the npc can act or animate.
        /// </summary>
        [JsonProperty]
        public g_emNpcHealthState HealthState { get; private set; }
        [JsonProperty]
        public NpcPropertyMgr PropertyMgr { get; private set; }
        [JsonProperty]
        public string CurAni { get; private set; }
        [JsonProperty]
        public g_emNpcRank Rank { get; private set; }
        /// <summary>
        /// One of the three conditions of IsDeath. ChangeToCorpse sets it. Change2Puppet,
        /// Change2Zombie, Reborn and BeRobBody clear it.
        /// </summary>
        [JsonProperty]
        public bool IsCorpse { get; private set; }
        /// <summary>
        /// Has two uses depending on state. While dead but not yet a corpse, it counts down the
        /// 300-second window DoDeath gives disciples. Once a corpse, it counts down from 1800 until
        /// the body disappears in OnStep.
        /// </summary>
        [JsonProperty]
        public float CorpseTime { get; private set; }
        /// <summary>
        /// Backing field for LockMove. LockMove also reports true when the carried npc is locked.
        /// </summary>
        [JsonProperty]
        private bool m_bLockMove;
        [JsonProperty]
        public bool IsFlying { get; private set; }
        [JsonProperty]
        public List<string> MemeryList;
        [JsonProperty]
        public JobNpcEngine JobEngine;
        [JsonProperty]
        public bool SelfDestroyFlag;
        [JsonProperty]
        public ObnoVo.Fight.g_emEnemyType EnemyType { get; set; }
        [JsonProperty]
        public int BornGrid { get; set; }
        [JsonProperty]
        public bool InTomb { get; set; }
        [JsonProperty]
        public int HuziID;
        [JsonProperty]
        public int HairID = 1;
        [JsonProperty]
        public int BodyColor = 0;
        [JsonProperty]
        public g_emNpcBodyType BodyType = g_emNpcBodyType.Normal;
        /// <summary>
        /// Added to 1 in Scale, so 0 means normal size and 0.2 means 20 percent larger before
        /// AgeScale clamps it.
        /// </summary>
        [JsonProperty]
        public float ScaleAdd;
        /// <summary>
        /// Capped at 100 entries by AddMemery, which drops the oldest first. Change2Puppet and
        /// Change2Zombie clear it.
        /// </summary>
        [JsonProperty]
        public List<Npc.NpcMemery> MemeriesList = new List<NpcMemery>();
        /// <summary>
        /// Per-elixir multiplier keyed by the item def name; a missing key means 1. EatItem
        /// multiplies the stored value by the elixir's Fesistance after each dose. With Fesistance
        /// 0.8, the first dose works at 1, the second at 0.8 and the third at 0.64.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, float> ElixirFesistance = new Dictionary<string, float>();
        /// <summary>
        /// A single memory entry: the text, an integer About tag given by the caller, and a
        /// formatted day and time string serialized under the key "Time".
        /// </summary>
        public class NpcMemery
        {
            public String Txt;
            public int About;
            [JsonProperty("Time")]
            public String TimeDesc;
        }

        /// <summary>
        /// IDs, not references, of items taken off the map by AddAwardItem. DropAllAwardItem
        /// resolves them through ThingMgr when the npc dies.
        /// </summary>
        [JsonProperty]
        public List<int> AwardItems;
        [JsonProperty]
        public int Dust;
        /// <summary>
        /// World seconds of the last hit reaction. BeHit ignores hits less than 5 seconds after
        /// this value.
        /// </summary>
        [JsonProperty]
        private float LastBeHit;
        [JsonProperty]
        public string DieCause;
        [JsonProperty]
        public bool ComeNpc;
        [JsonProperty]
        public int Reaincarnate;
        [JsonProperty]
        public bool LockStep;
        [JsonProperty]
        public bool IsLead;
        [JsonProperty]
        public int Seed;
        [JsonProperty]
        public int WearCMD;
        [JsonProperty]
        public bool AutoWear;
        [JsonProperty]
        public bool BodyPuppet;
        [JsonProperty]
        public bool BodyZombie;
        [JsonProperty]
        public bool CloseEatP;
        [JsonProperty]
        public bool HardZJ;
        [JsonProperty]
        public float DOutFire;
        [JsonProperty]
        public int AtkMode;
        [JsonProperty]
        public int DefMode;
        /// <summary>
        /// Read by CheckEnemyVaild for player npcs. 0 rejects disciple targets, 1 rejects
        /// non-disciple targets, and any other value accepts both.
        /// </summary>
        [JsonProperty]
        public int TargetMode;
        /// <summary>
        /// ID of one npc that CheckEnemyVaild always accepts whatever TargetMode says. FightWith
        /// sets it when asked to kill a source npc that cannot act, and resets it to 0 otherwise.
        /// </summary>
        [JsonProperty]
        public int KillNpc;

        /// <summary>
        /// ID of the whole-body damage entry that shows a puppet's HP loss. 0 means AddPuppetHP has
        /// not created it yet.
        /// </summary>
        [JsonProperty]
        private int PuppetCoreDamage;
        
        #endregion

        public Npc() : base(g_emThingType.Npc, (Map)null, g_emThingDir.Down)
        {
        }

        public Npc(Map map) : base(g_emThingType.Npc, map, g_emThingDir.Down)
        {
        }

        /// <summary>
        /// Created on first access and bound to this npc. OnDestroy destroys it and nulls the field
        /// so a later access would build a fresh one.
        /// </summary>
        public NpcLuaHelper LuaHelper
        {
            get
            {
                if (_LuaHelper == null)
                {
                    _LuaHelper = new NpcLuaHelper(this);
                }
                return _LuaHelper;
            }
        }
        /// <summary>
        /// True in the window after death but before ChangeToCorpse. In that window OnStep counts
        /// down CorpseTime and still steps the JobEngine. In EatItem only elixirs with Lingering
        /// above 0 affect such an npc.
        /// </summary>
        public bool IsLingering
        {
            get
            {
                return IsDeath && !IsCorpse;
            }
        }
        public bool IsPuppet
        {
            get
            {
                return Race.RaceType == g_emNpcRaceType.Puppet || BodyPuppet;
            }
        }
        public bool IsZombie
        {
            get
            {
                return BodyZombie;
            }
        }

        /// <summary>
        /// Based on the practice stage, not on Rank. An npc can therefore be Rank Disciple without
        /// IsDisciple, or the reverse, and callers use both checks.
        /// </summary>
        public bool IsDisciple
        {
            get
            {
                return PropertyMgr.Practice.LogicStage > 0;
            }
        }

        public float Scale
        {
            get
            {
                return 1f + ScaleAdd;
            }
        }

        public string Nick
        {
            get
            {
                return m_szName;
            }
            set
            {
                SetName(value);
            }
        }

        /// <summary>
        /// Requires a Gong, a non-animal race, the CanDoMagic conditions and an empty npc hand, and
        /// excludes puppets and zombies. EnterFlying checks this before taking off.
        /// </summary>
        public bool CanFly
        {
            get
            {
                return PropertyMgr.Practice.Gong != null && Race.RaceType != g_emNpcRaceType.Animal && CanDoMagic() && NpcInHand == null && !IsPuppet && !IsZombie;
            }
        }

        #region property
        NpcLuaHelper _LuaHelper;
        private ItemThing m_cItemInHand;
        public Npc NpcInHand;
        #endregion


        #region public


        /// <summary>
        /// Plain counter with no logic in this class.
        /// </summary>
        public int ExperiencePoint;
        public CommandCanSeeBase WantSee;


        /// <summary>
        /// Seconds the npc has counted as stuck. OnStep starts recovery at 3 seconds, and OnMoved
        /// resets it to 0.
        /// </summary>
        private float m_fStopTime;
        /// <summary>
        /// Invoked from OnChangeKey with the new grid key, except while the world is loading.
        /// </summary>
        public Action<int> EventOnChangeKey;

        /// <summary>
        /// Seconds spent idle or in JobFree on an unchanged grid outside buildings. Past 60 it
        /// makes OnStep treat the npc as stuck. OnMoved resets it.
        /// </summary>
        private float m_fStopTime2;


        #endregion

        /// <summary>
        /// Sets Hp to the current MaxHp, which is a fixed 100 for corpses and otherwise comes from
        /// the MaxHp property.
        /// </summary>
        public void RestHp()
        {
            Hp = MaxHp;
        }
       

        /// <summary>
        /// Uses the view's spine position so hit effects land on the body. It falls back to the
        /// logical Pos when the npc is not drawn.
        /// </summary>
        public override Vector3 ViewHitPos
        {
            get
            {
                if (view != null)
                {
                    return view.SpinePos;
                }
                return Pos;
            }
        }

        /// <summary>
        /// Decides whether a player npc may take npc as an enemy. It checks in this order: a null
        /// target or a non-player self is accepted, then the KillNpc ID match is accepted, then
        /// TargetMode filters. For example, with TargetMode 0 a disciple target returns false
        /// unless its ID equals KillNpc.
        /// </summary>
        public bool CheckEnemyVaild(Npc npc)
        {
            if (npc == null)
            {
                return true;
            }
            if (!IsPlayerThing)
            {
                return true;
            }
            if (KillNpc == npc.ID)
            {
                return true;
            }
            if (TargetMode == 0 && npc.IsDisciple)
            {
                return false;
            }
            if (TargetMode == 1 && !npc.IsDisciple)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Visual position when a view exists, otherwise the logical Pos.
        /// </summary>
        public override Vector3 ViewPos
        {
            get
            {
                if (view != null)
                {
                    return view.Pos;
                }
                return Pos;
            }
        }
        public bool IsVistor
        {
            get
            {
                return HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR);
            }
        }

        public NpcView view { get; private set; }

        /// <summary>
        /// Reading returns true if this npc or the npc it carries is locked, so a carrier cannot
        /// move while holding a locked npc. Writing sets only this npc's own flag.
        /// </summary>
        public bool LockMove
        {
            get
            {
                if (NpcInHand != null && NpcInHand.LockMove)
                {
                    return true;
                }
                return m_bLockMove;
            }
            set
            {
                m_bLockMove = value;
            }
        }

        /// <summary>
        /// The room is taken from the assigned bed and is null when there is no bed or the bed is
        /// no longer valid.
        /// </summary>
        public AreaRoom MyRoom
        {
            get
            {
                if (MyBed != null && MyBed.IsValid)
                {
                    return MyBed.AtRoom;
                }
                return null;
            }
        }

        /// <summary>
        /// Creates the list lazily, because a loaded npc may have none. The item is picked up off
        /// the map before its ID is stored.
        /// </summary>
        public void AddAwardItem(ItemThing item)
        {
            if (AwardItems == null)
            {
                AwardItems = new List<int>();
            }
            item.PickUp();
            AwardItems.Add(item.ID);
        }
        /// <summary>
        /// With nothing stored it returns false. A living npc on the ground drops every stored item
        /// at its own key and returns true. Otherwise the stored items are removed from the world
        /// and it returns false. The list is cleared in both cases.
        /// </summary>
        public bool DropAllAwardItem()
        {
            if (AwardItems == null || AwardItems.Count == 0)
            {
                return false;
            }
            if (AtG && !IsDeath)
            {
                foreach (var id in AwardItems)
                {
                    var i = ThingMgr.Instance.FindThingByID(id) as ItemThing;
                    map.DropItem(i, Key, true, true, true, true, 0f);
                }
                AwardItems.Clear();
                return true;
            }
            foreach (var id in AwardItems)
            {
                ThingMgr.Instance.RemoveThing(ThingMgr.Instance.FindThingByID(id));
            }
            AwardItems.Clear();
            return false;
        }
        /// <summary>
        /// Hit reactions are throttled to one per 5 world seconds and skipped for a broken neck.
        /// The reaction is a 0.2-second JobIdle child job marked DontDrop, so the current job
        /// resumes after it.
        /// </summary>
        public void BeHit()
        {
            if (world.TolSecond - LastBeHit < 5 || HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))
            {
                return;
            }
            var job = JobMgr.Instance.CreateJob("JobIdle", null, 0.2f, "Bat", "被击");
            job.DontDrop = true;
            JobEngine.BeginChildJob(job);
            LastBeHit = world.TolSecond;
        }
        /// <summary>
        /// Enum overload that forwards to the integer key used in SpecialFlag.
        /// </summary>
        public int CheckSpecialFlag(g_emNpcSpecailFlag name)
        {
            return CheckSpecialFlag((int)name);
        }
        /// <summary>
        /// Returns 0 for a flag that was never set, and that value also means "not set" to
        /// HasSpecialFlag.
        /// </summary>
        public int CheckSpecialFlag(int name)
        {
            int v = 0;
            SpecialFlag.TryGetValue(name, out v);
            return v;
        }

        /// <summary>
        /// Integer counters keyed by flag number. A value above 0 means set. Counters stack: two
        /// AddSpecialFlag calls give 2, and one SubSpecialFlag call then leaves 1, still set. Some
        /// flags also store data, such as the carrier ID in FLAG_BEPICK.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, int> SpecialFlag = new Dictionary<int, int>();

        public bool HasSpecialFlag(g_emNpcSpecailFlag name)
        {
            return CheckSpecialFlag(name) > 0;
        }
        public bool HasSpecialFlag(int name)
        {
            return CheckSpecialFlag(name) > 0;
        }

        public void AddSpecialFlag(g_emNpcSpecailFlag name, int count = 1)
        {
            AddSpecialFlag((int)name, count);
        }
        /// <summary>
        /// Overwrites the value outright, unlike AddSpecialFlag, which accumulates. Setting 0
        /// leaves the key present but unset.
        /// </summary>
        public void SetSpecialFlag(int name, int v = 1)
        {
            SpecialFlag[name] = v;
        }
        /// <summary>
        /// Creates the key on first use, then adds. The NoFood counter also has side effects. At 8
        /// or more it posts message 33 on every call. For player npcs at 10 or more it starts
        /// defection if none is pending, so the eleventh call does not start it a second time.
        /// </summary>
        public void AddSpecialFlag(int name, int count = 1)
        {
            if (!SpecialFlag.ContainsKey(name))
            {
                SpecialFlag[name] = count;
            }
            else
            {
                SpecialFlag[name] += count;
            }
            if (name == (int)g_emNpcSpecailFlag.NoFood)
            {
                if (SpecialFlag[name] >= 8)
                {
                    MsgMgr.Instance.AddMsg(33, this);
                }
                if (IsPlayerThing && SpecialFlag[name] >= 10)
                {
                    if (!HasSpecialFlag(g_emNpcSpecailFlag.WaitDefection))
                    {
                        GoingDefection();
                    }
                }
            }
        }

        /// <summary>
        /// Marks WaitDefection as 1. OnStep later turns that into 2 and calls NpcDefection during
        /// sleep time, so 1 means pending and 2 means started.
        /// </summary>
        public void GoingDefection()
        {
            if (!HasSpecialFlag(g_emNpcSpecailFlag.WaitDefection))
            {
                SetSpecialFlag(g_emNpcSpecailFlag.WaitDefection, 1);
            }
        }
        public void SetSpecialFlag(g_emNpcSpecailFlag name, int v = 1)
        {
            SetSpecialFlag((int)name, v);
        }
        /// <summary>
        /// Does nothing if already flying or unable to fly. After switching state it recomputes the
        /// path of a current ToilGoto, because a route planned for walking can be different once
        /// the npc flies.
        /// </summary>
        public void EnterFlying()
        {
            if (IsFlying)
            {
                return;
            }
            if (!CanFly)
            {
                return;
            }
            PlayAnimation("FlyEnter" + World.RandomRange(1, 3));
            view.EnterFly();
            PropertyMgr.AddModifier("SysFlyingModifier", 1, false, 1);
            IsFlying = true;

            if (JobEngine.CurJob != null)
            {
                var toil = JobEngine.CurJob.GetCurToil();
                if (toil != null)
                {
                    if (toil is ToilGoto)
                    {
                        (toil as ToilGoto).FindPathFlag();
                    }
                }
            }
        }
        /// <summary>
        /// FLAG_FLYGAWALY keeps the npc in the air. After landing, if the current grid is not
        /// walkable, the npc is moved to a walkable grid within radius 10. A result of 0 or less
        /// means none was found and the npc stays where it is.
        /// </summary>
        public void LeaveFlying()
        {
            if (!IsFlying)
            {
                return;
            }

            if (HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY))
            {
                return;
            }
            PlayAnimation("Run");
            view.LeaveFly();
            PropertyMgr.RemoveModifier("SysFlyingModifier", false);
            IsFlying = false;
            if (!map.CheckGridWalkAble(Key))
            {
                var around = map.GetWalkableAround(Key, 10);
                if (around > 0)
                {
                    SetPostion(around, false);
                }
            }
        }

        /// <summary>
        /// Enum overload that forwards to the integer version.
        /// </summary>
        public void SubSpecialFlag(g_emNpcSpecailFlag name, int count = 1)
        {
            SubSpecialFlag((int)name, count);
        }
        /// <summary>
        /// Missing keys are ignored. The key is removed only when the counter lands exactly on 0.
        /// </summary>
        public void SubSpecialFlag(int name, int count = 1)
        {
            if (!SpecialFlag.ContainsKey(name))
                return;
            SpecialFlag[name] -= count;
            if (SpecialFlag[name] == 0)
            {
                SpecialFlag.Remove(name);
            }
        }
        public void RemoveSpecialFlag(int name)
        {
            SpecialFlag.Remove(name);
        }
        public void RemoveSpecialFlag(g_emNpcSpecailFlag name)
        {
            RemoveSpecialFlag((int)name);
        }

        #region flag
        /// <summary>
        /// Requires a valid, visible, living npc whose health state is exactly Normal and who is
        /// not in the middle of casting.
        /// </summary>
        public bool CanDoAction
        {
            get
            {
                return IsValid && !Hide && HealthState == g_emNpcHealthState.Normal && !IsDeath && !HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING);
            }
        }
        /// <summary>
        /// Looser than CanDoAction: a Demon health state can still animate and casting does not
        /// block it. PlayAnimation passes checkact false for Die and Down so those play even when
        /// this is false.
        /// </summary>
        public bool CanDoAni
        {
            get
            {
                return IsValid && !Hide && (HealthState == g_emNpcHealthState.Normal || HealthState == g_emNpcHealthState.Demon) && !IsDeath;
            }
        }
        /// <summary>
        /// Needs a Gong, an intact work state, the ability to act, a Wisdom race and no
        /// FLAG_NOMAGIC.
        /// </summary>
        public bool CanDoMagic()
        {
            return PropertyMgr.Practice.Gong != null && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken) && CanDoAction && Race.RaceType == g_emNpcRaceType.Wisdom && CheckSpecialFlag(g_emNpcSpecailFlag.FLAG_NOMAGIC) == 0;
        }
        #endregion
        public g_emNpcSex Sex
        {
            get
            {
                return PropertyMgr.Sex;
            }
        }
        public float Age
        {
            get
            {
                return PropertyMgr.Age;
            }
        }



        /// <summary>
        /// Picks the sex used for animations. Each opposite-sex flag swaps its own sex. A female
        /// with FLAG_OPPOSITESEXANI_F gets Male, a male with FLAG_OPPOSITESEXANI_M gets Female, and
        /// without the flag the real sex is kept.
        /// </summary>
        public g_emNpcSex GetLogicSex()
        {
            int t = 0;
            if (Sex == g_emNpcSex.Female)
            {
                t = HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_F) ? 0 : 1;
            }
            else
            {
                t = HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M) ? 1 : 0;
            }
            return t == 1 ? g_emNpcSex.Female : g_emNpcSex.Male;
        }


        public RaceDef Race
        {
            get
            {
                return PropertyMgr.racedef;
            }
        }
        /// <summary>
        /// Read-only view of GetName, so a nickname, when present, wins over the generated name.
        /// </summary>
        public string Name
        {
            get
            {
                return GetName();
            }
        }

        /// <summary>
        /// The setter moves the destroy subscription from the old item to the new one. When the
        /// held item is destroyed elsewhere, ItemInHandDestroy clears the hand, and a replaced item
        /// no longer calls back into this npc.
        /// </summary>
        public ItemThing ItemInHand
        {
            get
            {
                return m_cItemInHand;
            }
            set
            {
                if (m_cItemInHand != null)
                {
                    m_cItemInHand.EventOnDestroy -= new Action<Thing>(this.ItemInHandDestroy);
                }
                m_cItemInHand = value;
                if (m_cItemInHand != null)
                {
                    m_cItemInHand.EventOnDestroy += new Action<Thing>(this.ItemInHandDestroy);
                }
            }
        }

        /// <summary>
        /// Dead npcs report 0 regardless of body data.
        /// </summary>
        public float HealthValue
        {
            get
            {
                if (IsDeath)
                {
                    return 0;
                }
                return PropertyMgr.BodyData.HealthValue;
            }
        }

        /// <summary>
        /// Not serialized. InitNpc creates a new one every time, and OnAfterLoad refills it through
        /// Equip.AfterLoad unless the npc is in a tomb.
        /// </summary>
        public NpcEquipData Equip { get; private set; }

        public BuildingThing MyBed { get; set; }
        public BuildingThing MyPractice { get; set; }
        /// <summary>
        /// Slot index inside InBuilding. It is -1 when the npc is not inside a building.
        /// </summary>
        [JsonProperty]
        private int m_nWorkSpaceIndex = -1;
        public BuildingThing InBuilding { get; protected set; }
        public NpcNeeds Needs { get; private set; }
        public NpcFun Fun { get; private set; }

        /// <summary>
        /// Any one of three states counts as dead: buried in a tomb, body data marked dead, or
        /// already a corpse.
        /// </summary>
        public override bool IsDeath
        {
            get
            {
                return InTomb || PropertyMgr.BodyData.Dead || IsCorpse;
            }
        }

        #region fight
        /// <summary>
        /// Disciples by Rank use the NpcLingMaxValue property. Everyone else uses the fixed LingMax
        /// of the thing def.
        /// </summary>
        public override float MaxLing
        {
            get
            {
                if (Rank == g_emNpcRank.Disciple)
                {
                    return PropertyMgr.GetProperty("NpcLingMaxValue");
                }
                return def.LingMax;
            }
        }

        /// <summary>
        /// Corpses report a fixed 100, and the base value is used until PropertyMgr exists, which
        /// happens during early construction. Otherwise the MaxHp property applies, which
        /// Change2Puppet can overwrite.
        /// </summary>
        public override float MaxHp
        {
            get
            {
                if (IsCorpse)
                {
                    return 100;
                }
                if (PropertyMgr == null)
                {
                    return base.MaxHp;
                }
                return PropertyMgr.GetProperty("MaxHp");
            }
        }

        public float MaxAge
        {
            get
            {
                return PropertyMgr.GetProperty("MaxAge");
            }
        }

        #endregion

        /// <summary>
        /// Grows the model from half size to full size as Age approaches AdultAge. Unity's
        /// Mathf.Lerp clamps its factor, and the result is clamped to 0.8 to 1.2. At age 9 of 18
        /// with ScaleAdd 0, Lerp gives 0.75 and the clamp raises it to 0.8. An adult with ScaleAdd
        /// 0.3 gets 1.3, clamped to 1.2.
        /// </summary>
        public float AgeScale
        {
            get
            {
                return Mathf.Clamp(Scale * Mathf.Lerp(0.5f, 1, Age / Race.AdultAge), 0.8f, 1.2f);
            }
        }


        /// <summary>
        /// When checksame is true, asking for the current rank does nothing. School counters change
        /// only for player npcs that are not visitors and lack WorkBroken. Rank is assigned before
        /// InitBehaviour because the behaviour set is chosen from Rank.
        /// </summary>
        public void ChangeRank(g_emNpcRank rank, bool changerank = true, bool vistor = false, bool checksame = true)
        {
            if (checksame && Rank == rank)
            {
                return;
            }
            // Becoming a disciple swaps features and clears messages 29 to 32 and 16. It also
            // raises the Practice need to at least Physique times 50: with Physique 2 and a
            // current value of 60, it adds 40 to reach 100.
            if (rank == g_emNpcRank.Disciple)
            {
                PropertyMgr.RemoveFeature("Sys_Worker");
                PropertyMgr.AddFeature("Sys_Disciple");
                PropertyMgr.RemoveModifier("NegativeTime");
                MsgMgr.Instance.RemoveMsg(29, this);
                MsgMgr.Instance.RemoveMsg(30, this);
                MsgMgr.Instance.RemoveMsg(31, this);
                MsgMgr.Instance.RemoveMsg(32, this);
                MsgMgr.Instance.RemoveMsg(16, this);
                var baseP = PropertyMgr.Physique * 50f;
                if (Needs != null)
                {
                    var curPractice = Needs.GetNeedValue(g_emNeedType.Practice);
                    if (curPractice < baseP)
                    {
                        Needs.AddNeedValue(g_emNeedType.Practice, baseP - curPractice);
                    }
                }

                if (IsPlayerThing && !IsVistor && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
                {
                    if (Rank == g_emNpcRank.Worker)
                    {
                        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, -1);
                    }
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDisciple, 1);
                }
            }
            else if (rank == g_emNpcRank.Worker)
            {
                PropertyMgr.RemoveFeature("Sys_Disciple");
                PropertyMgr.AddFeature("Sys_Worker");
                if (IsPlayerThing && !IsVistor && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, 1);
                }
            }
            else if (IsPlayerThing && !IsVistor && !vistor)
            {
                if (Rank == g_emNpcRank.Disciple)
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDisciple, -1);
                }
                if (Rank == g_emNpcRank.Worker)
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, -1);
                }
            }
            Rank = rank;
            InitBehaviour();

            // For player npcs, global map modifiers are reapplied for the new rank and work
            // assignment is rechecked.
            if (IsPlayerThing)
            {
                map.ApplyGlobleModifier(this);

                NpcMgr.Instance.CheckWorkFree();
            }


            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
        }

        /// <summary>
        /// Null or empty text is ignored. At 100 entries the oldest is removed first. The time
        /// string shows day DayCount plus 1 and a two-digit hour and minute taken from the
        /// fractional DayHour: DayHour 13.5 on DayCount 4 gives day 5 at 13:30.
        /// </summary>
        public void AddMemery(string txt, int about = 0)
        {
            if (String.IsNullOrEmpty(txt))
            {
                return;
            }

            if (MemeriesList.Count == 100)
            {
                MemeriesList.RemoveAt(0);
            }

            int h = Mathf.FloorToInt(world.DayHour);
            string desc = string.Format("{0}天 {1:D2}:{2:D2}", world.DayCount + 1, h, (int)((world.DayHour - h) * 60));
            MemeriesList.Add(new NpcMemery() { Txt = txt, About = about, TimeDesc = desc });
        }

        /// <summary>
        /// Returns null when there are no memories, otherwise an entry picked with
        /// World.RandomRange over the list size.
        /// </summary>
        public NpcMemery GetRandomMemery()
        {
            if (MemeriesList.Count == 0)
            {
                return null;
            }
            return MemeriesList[World.RandomRange(0, MemeriesList.Count)];
        }

        #region Home


        /// <summary>
        /// Assigning the current bed does nothing. The npc is unregistered from the old bed and its
        /// room, and a job running inside the old bed is interrupted. It is then registered with
        /// the new bed and its room. Passing null only releases the old bed.
        /// </summary>
        public void SetBed(BuildingThing bed)
        {
            if (MyBed == bed)
            {
                return;
            }
            if (MyBed != null)
            {
                if (MyBed.AtRoom != null)
                {
                    MyBed.AtRoom.RemoveOwner(this);
                }
                MyBed.RemoveOwner(this);
                if (InBuilding == MyBed)
                {
                    JobEngine.InterruptJob("ChangeBed");
                }
            }
            MyBed = bed;
            if (MyBed != null)
            {
                MyBed.AddOwner(this);
                if (MyBed.AtRoom != null)
                {
                    MyBed.AtRoom.AddOwner(this);
                }

                // During the tutorial, task 2 finishes once every active player npc has a bed. It
                // is checked here because this is where a bed gets assigned.
                if (world.NewBee)
                {
                    var list = world.map.Things.GetPlayerActiveNpcs();
                    bool find = true;
                    foreach (var npc in list)
                    {
                        if (npc.MyBed == null)
                        {
                            find = false;
                            break;
                        }
                    }
                    if (find)
                    {
                        TeachMgr.Instance.FinishTask(2);
                    }
                }
            }
        }


        #endregion


        #region practice place
        /// <summary>
        /// Same ownership swap as SetBed, but no room or job is involved.
        /// </summary>
        public void SetPracticePlace(BuildingThing bed)
        {
            if (MyPractice == bed)
            {
                return;
            }
            if (MyPractice != null)
            {
                MyPractice.RemoveOwner(this);
            }
            MyPractice = bed;
            if (MyPractice != null)
            {
                MyPractice.AddOwner(this);
            }
        }
        #endregion

        #region SaveLoad
        /// <summary>
        /// References are saved as IDs and resolved again in OnAfterLoad. A tomb-buried npc saves
        /// no equipment, needs or fun. A corpse skips the hand, the carried npc, the bed, the
        /// practice place, the needs and the fun.
        /// </summary>
        protected override void OnGetSaveData(SL_Thing rs)
        {
            rs.Npc = new SL_Npc();
            if (view != null)
            {
                rs.Npc.Ang = view.targetdir;
            }
            if (InBuilding != null)
            {
                rs.Npc.InBuilding = InBuilding.ID;
            }
            if (!InTomb)
            {
                Equip.GetSaveData(rs.Npc);
            }
            if (!IsCorpse)
            {
                if (ItemInHand != null)
                {
                    rs.Npc.ItemInHand = ItemInHand.ID;
                }
                if (NpcInHand != null)
                {
                    rs.Npc.NpcInHand = NpcInHand.ID;
                }
                if (MyBed != null)
                {
                    rs.Npc.Bed = MyBed.ID;
                }
                if (MyPractice != null)
                {
                    rs.Npc.Practice = MyPractice.ID;
                }
                if (!InTomb && Needs != null)
                {
                    Needs.GetSaveData(rs.Npc);
                }
                if (!InTomb && Fun != null)
                {
                    Fun.GetSaveData(rs.Npc);
                }
            }
        }
        /// <summary>
        /// Intentionally empty here: all restoring is done in OnAfterLoad, after every thing exists
        /// and IDs can be resolved.
        /// </summary>
        protected override void OnLoadSaveData(SL_Thing rs)
        {

        }
        /// <summary>
        /// InitNpc must run first because it reattaches the deserialized PropertyMgr, JobEngine and
        /// FightBody and builds Equip, Needs and Fun. The AfterLoad calls and PickItem below depend
        /// on those. A saved ID above 0 means a reference was stored.
        /// </summary>
        protected override void OnAfterLoad(SL_Thing data)
        {
            RaceDef rdef = NpcMgr.Instance.GetRaceDef(RaceDefName);
            InitNpc(rdef);
            if (!IsCorpse)
            {
                if (data.Npc.ItemInHand > 0)
                {
                    PickItem(ThingMgr.Instance.FindThingByID(data.Npc.ItemInHand) as ItemThing);
                }
                if (data.Npc.NpcInHand > 0)
                {
                    PickNpc(ThingMgr.Instance.FindThingByID(data.Npc.NpcInHand) as Npc);
                }
                if (data.Npc.Bed > 0)
                {
                    MyBed = ThingMgr.Instance.FindThingByID(data.Npc.Bed) as BuildingThing;
                }
                if (data.Npc.Practice > 0)
                {
                    MyPractice = ThingMgr.Instance.FindThingByID(data.Npc.Practice) as BuildingThing;
                }
                if (!InTomb)
                {
                    Needs.AfterLoad(data.Npc);
                }
                if (!InTomb)
                {
                    Fun.AfterLoad(data.Npc);
                }
                // Save data from a load version above 0 and at most 0.9481 has TargetMode derived
                // from disciple status, since such data carries no usable value.
                if (GameWatch.Instance.LoadVersion > 0 && GameWatch.Instance.LoadVersion <= 0.9481)
                {
                    //旧兼容
                    TargetMode = IsDisciple ? 1 : 0;
                }
            }
            if (data.Npc.InBuilding > 0)
            {
                InBuilding = ThingMgr.Instance.FindThingByID(data.Npc.InBuilding) as BuildingThing;
            }
            if (!InTomb)
            {
                Equip.AfterLoad(data.Npc);
            }

            // Only npcs on the ground are drawn. Flight, facing and the death pose are restored on
            // the new view because they are not part of the serialized model.
            if (AtG)
            {
                Draw();
                if (IsFlying)
                {
                    view.EnterFly();
                }
                view.Face2Pos(data.Npc.Ang);
                if (IsDeath)
                {
                    PlayAnimation("Die", false);
                }
            }
            // An npc that was exploring when saved is hidden again through the same path used at
            // the start of exploration.
            if (HasSpecialFlag(g_emNpcSpecailFlag.MapExploring))
            {
                EnterMapExplore();
            }

            // A healthy npc should show no status messages left over from the saved state.
            if (HealthState == g_emNpcHealthState.Normal)
            {
                MsgMgr.Instance.RemoveMsgByType("Zhuangtai", this);
            }
        }

        #endregion
        #region equip
        /// <summary>
        /// Scans Tool1 to Tool7. It returns the first slot already holding the same def when the
        /// item is a Tool, otherwise the first empty slot, or None if all are full. A second copy
        /// of a tool therefore reuses its existing slot.
        /// </summary>
        private g_emEquipType GetToolEquipCell(ItemThing item)
        {
            var cell = g_emEquipType.None;
            for (g_emEquipType i = g_emEquipType.Tool1; i <= g_emEquipType.Tool7; i++)
            {
                var e = Equip.GetEquip(i);
                if (e != null && e.def == item.def && item.def.Item.Lable == g_emItemLable.Tool)
                {
                    return i;
                }
                else if (cell == g_emEquipType.None && e == null)
                {
                    cell = i;
                }
            }
            return cell;
        }

        /// <summary>
        /// Returns the first empty slot from Fu1 to Fu4, or None when all four are occupied.
        /// </summary>
        private g_emEquipType GetFuEquipCell(ItemThing item)
        {
            var cell = g_emEquipType.None;
            for (g_emEquipType i = g_emEquipType.Fu1; i <= g_emEquipType.Fu4; i++)
            {
                var e = Equip.GetEquip(i);
                if (e == null)
                {
                    return i;
                }
            }
            return cell;
        }

        /// <summary>
        /// Maps the item label to a slot. Weapon, clothes, fighting fabao, hat and trousers each
        /// have a fixed slot, spells go to a free Fu slot, and Esoterica and every other label go
        /// to a tool slot. It returns None for a null item or before Equip exists.
        /// </summary>
        public g_emEquipType CheckEquipCell(ItemThing item)
        {
            if (item == null || Equip == null)
            {
                return g_emEquipType.None;
            }
            var cell = g_emEquipType.None;
            if (cell == g_emEquipType.None)
            {
                switch (item.def.Item.Lable)
                {
                    case g_emItemLable.Weapon:
                        {
                            cell = g_emEquipType.Weapon;
                        }
                        break;
                    case g_emItemLable.Clothes:
                        {
                            cell = g_emEquipType.Clothes;
                        }
                        break;
                    case g_emItemLable.FightFabao:
                        {
                            cell = g_emEquipType.AtkFabao;
                        }
                        break;
                    case g_emItemLable.Hat:
                        {
                            cell = g_emEquipType.Hat;
                        }
                        break;
                    case g_emItemLable.Trousers:
                        {
                            cell = g_emEquipType.Trousers;
                        }
                        break;
                    case g_emItemLable.Esoterica:
                        {
                            cell = GetToolEquipCell(item);
                        }
                        break;
                    case g_emItemLable.Spell:
                        {
                            cell = GetFuEquipCell(item);
                        }
                        break;
                    default:
                        {
                            cell = GetToolEquipCell(item);
                        }
                        break;
                }
            }
            return cell;
        }

        /// <summary>
        /// Puts the item in the bag first if it is not there, then equips it in the given slot or
        /// in the one CheckEquipCell picks. It returns false when no slot can be found; the item
        /// then stays in the bag.
        /// </summary>
        public bool EquipItem(ItemThing item, g_emEquipType type = g_emEquipType.None)
        {
            if (item == null || Equip == null)
            {
                return false;
            }
            if (!Bag.ItemInBag(item))
            {
                Bag.AddItem(item);
            }
            if (type == g_emEquipType.None)
            {
                type = CheckEquipCell(item);
            }
            if (type == g_emEquipType.None)
            {
                return false;
            }
            Equip.EquipItem(item, type);
            return true;
        }

        /// <summary>
        /// Returns null before Equip exists instead of throwing.
        /// </summary>
        public ItemThing GetEquip(g_emEquipType type)
        {
            if (Equip == null)
            {
                return null;
            }
            return Equip.GetEquip(type);
        }
        #endregion
        /// <summary>
        /// Serves both creation and loading. When loading, PropertyMgr, JobEngine, Bag and
        /// FightBody come from the save and are reattached, not rebuilt. Equip is always rebuilt.
        /// oncreate skips InitNpcReal. random rolls age, sex and name, forcing Male for races
        /// without genders. The def's bound modifier is added only when not loading.
        /// </summary>
        public void InitNpc(RaceDef racedef, bool oncreate = false, bool justfight = false, bool random = false, g_emNpcSex sex = g_emNpcSex.None)
        {
            RaceDefName = racedef.Name;
            HealthState = g_emNpcHealthState.Normal;
            m_cFeeling = new NpcFeeling(this);
            if (!WorldMgr.Instance.IsLoading)
            {
                PropertyMgr = new NpcPropertyMgr(this, racedef);
                JobEngine = new JobNpcEngine(this);

                Bag = new ThingsBag(this);
            }
            else
            {
                PropertyMgr.AfterLoad(this, racedef);
            }
            Equip = new NpcEquipData();
            Equip.Init(this);
            if (!WorldMgr.Instance.IsLoading)
            {
                FightBody = new FightBody();
                FightBody.Init(this, ObnoVo.Fight.g_emFightBodyType.Npc);
                FightBody.SetCamp(Camp);
                // Zombies use a fixed warning range of 8 instead of the race value, the same value
                // Change2Zombie sets.
                FightBody.SetWarningRange(IsZombie ? 8 : racedef.WarningRange);
            }
            else if (FightBody != null)
            {
                FightBody.Init(this, ObnoVo.Fight.g_emFightBodyType.Npc);
                FightBody.SetWarningRange(IsZombie ? 8 : racedef.WarningRange);
            }
            //骸骨兵没有fight

            if (!justfight)
            {
                InitFun();
            }
            if (!oncreate)
            {
                InitNpcReal();
            }

            if (random)
            {
                PropertyMgr.RandomAgeSexAndName(Race.HasGenders > 0 ? sex : g_emNpcSex.Male);
            }

            if (WorldMgr.Instance.IsLoading)
            {
                JobEngine.AfterLoad();
            }
            else
            {
                if (!String.IsNullOrEmpty(def.BindModifier))
                {
                    AddModifier(def.BindModifier);
                }
            }
        }

        /// <summary>
        /// Only Normal or Demon npcs react. When kill is true and the attacker npc cannot act, its
        /// ID goes to KillNpc so TargetMode cannot filter it out. JobFight starts immediately
        /// unless a fight is already running or the npc is fleeing. Attackers keep an AttackTime of
        /// at least 30.
        /// </summary>
        public void FightWith(Thing from, bool kill = false)
        {
            if (FightBody == null)
            {
                return;
            }
            if (HealthState != g_emNpcHealthState.Normal && HealthState != g_emNpcHealthState.Demon)
            {
                return;
            }
            if (from != null && from.ThingType == g_emThingType.Npc && !(from as Npc).CanDoAction && kill)
            {
                KillNpc = from.ID;
            }
            else
            {
                KillNpc = 0;
            }
            FightBody.SetTarget(from);
            if (!FightBody.IsFighting && FightBody.RunAway <= 0)
            {
                if (FightBody.IsAttacker)
                {
                    FightBody.AttackTime = Mathf.Max(30, FightBody.AttackTime);
                }
                JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFight"));
            }
        }

        /// <summary>
        /// Queues the skill on FightBody and starts JobFight if no fight is active, so casting also
        /// pulls the npc into combat.
        /// </summary>
        public void CastSkill(string skill, Thing who = null, int key = 0)
        {
            FightBody.CastSkill(skill, who, key);
            if (!FightBody.IsFighting)
            {
                JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFight"));
            }
        }

        /// <summary>
        /// Ling acts as a shield when LingV is above 1. Incoming v is reduced by the element
        /// resistance and divided by the conversion rate c to get a ling cost. If the cost is below
        /// LingV, only ling is spent and the hit does not break through. Otherwise all ling is
        /// spent and LingV times c is taken off the raw v. Returns true when the shield did not
        /// absorb the whole hit.
        /// </summary>
        public override bool ReduceDamage(float v, Npc from = null, g_emElementKind element = g_emElementKind.None, g_emDamageSource source = g_emDamageSource.None, Vector3? hitpos = null)
        {
            // A disciple who targets this non-disciple, non-puppet, non-zombie npc takes a 0.02
            // practice penalty on each hit.
            if (!IsPuppet && !IsZombie && from != null && from.IsDisciple && !IsDisciple)
            {
                if (from.FightBody.Target == this)
                {
                    from.PropertyMgr.Practice.AddPenalty(0.02f);
                }
            }

            bool poJin = true;
            float leftDamage = v;
            if (LingV > 1)
            {
                float mdp = 1;
                switch (element)
                {
                    case g_emElementKind.Jin:
                        mdp -= GetProperty("NpcFight_ShieldResistanceToJin");
                        break;
                    case g_emElementKind.Mu:
                        mdp -= GetProperty("NpcFight_ShieldResistanceToMu");
                        break;
                    case g_emElementKind.Shui:
                        mdp -= GetProperty("NpcFight_ShieldResistanceToShui");
                        break;
                    case g_emElementKind.Huo:
                        mdp -= GetProperty("NpcFight_ShieldResistanceToHuo");
                        break;
                    case g_emElementKind.Tu:
                        mdp -= GetProperty("NpcFight_ShieldResistanceToTu");
                        break;
                }

                // Worked example: v 100 of Huo with resistance 0.2 gives vm 80. A conversion rate
                // of 2 with no additions gives c 2 and vm 40. With LingV 50 the npc loses 40 ling
                // and no damage remains. With LingV 30 it loses all 30 and leftDamage becomes 100
                // minus 60, so 40.
                float vm = v * mdp;
                var c = GetProperty("NpcFight_ShieldConversionRate") * (1 + GetProperty("NpcFight_ShieldConversionRateAddP")) + GetProperty("NpcFight_ShieldConversionEquipAdd");
                vm /= c;
                if (vm < LingV)
                {
                    AddLing(-vm);
                    leftDamage = 0;
                    poJin = false;
                }
                else
                {
                    leftDamage -= LingV * c;
                    AddLing(-LingV);
                }
            }

            // Only puppets lose HP inside this method. For other npcs the remaining damage is not
            // applied here.
            if (leftDamage > 0)
            {
                //傀儡还受击
                if (IsPuppet)
                {
                    AddPuppetHP(-leftDamage);
                }
            }

            FightBody.OnBeReduceDamage(from);

            if (IsPlayerThing && from != null && from.IsPlayerThing)
            {
                AddFavour(from, "BeAttack");
            }

            // A positive amount triggers the hit reaction and FightBodyBeHit. A zero or negative
            // amount only raises WillFightBodyBeHit.
            if (v > 0)
            {
                BeHit();
                EventMgr.Instance.EventTrigger(g_emEvent.FightBodyBeHit, this, poJin, hitpos, from);
            }
            else
            {
                EventMgr.Instance.EventTrigger(g_emEvent.WillFightBodyBeHit, this, poJin, hitpos, from);
            }
            return poJin;
        }


        /// <summary>
        /// Puppet HP also drives one whole-body Puppet_Abrasion damage entry, created at severity 0
        /// on the first call and remembered by ID. Its severity is 1 minus Hp over MaxHp: Hp 1500
        /// of 2000 gives 0.25. If the entry has vanished, or Hp reaches 0, the body is killed.
        /// OnStep drains 1 HP per second through this method.
        /// </summary>
        public void AddPuppetHP(float v)
        {
            Hp = Hp + v;
            NpcBodyData.NpcDamage dpart = null;
            if (PuppetCoreDamage == 0)
            {
                dpart = AddDamage("TheWholeBody", "Puppet_Abrasion", 0f);
                PuppetCoreDamage = dpart.ID;
            }
            else
            {
                dpart = PropertyMgr.BodyData.GetDamage(PuppetCoreDamage);
            }
            if (dpart != null)
            {
                PropertyMgr.BodyData.UpdateDamageP(dpart, 1 - Hp / MaxHp);
            }
            else
            {
                PropertyMgr.BodyData.Kill("丢失核心");
                GException.G_Assert(false, "Puppet Core Missiong!");
            }
            if (Hp <= 0)
            {
                PropertyMgr.BodyData.Kill("丢失核心");
            }
            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, this);
        }

        /// <summary>
        /// Does nothing if the state bit is already set. The current job is interrupted unless the
        /// state is Demon or the npc is moving to bed, and player npcs post messages 9, 10 or 11
        /// for Downed, Coma or Dying. CanDoAction is sampled before and after so that OnLostAct
        /// runs only on the change from able to unable.
        /// </summary>
        public void AddHealthState(g_emNpcHealthState state)
        {
            if ((HealthState & state) <= 0)
            {
                bool lastCanact = CanDoAction;
                HealthState |= state;
                if (JobEngine.CurJob != null && state != g_emNpcHealthState.Demon && JobEngine.CurJob.jobdef != JobMgr.Instance.GetDef("JobMoveToBed"))
                {
                    JobEngine.InterruptJob("Health:" + state, true);
                    if (IsPlayerThing)
                    {
                        if (state == g_emNpcHealthState.Downed)
                            MsgMgr.Instance.AddMsg(9, this);
                        if (state == g_emNpcHealthState.Coma)
                            MsgMgr.Instance.AddMsg(10, this);
                        if (state == g_emNpcHealthState.Dying)
                            MsgMgr.Instance.AddMsg(11, this);
                    }
                }
                bool nowCanact = CanDoAction;
                if (nowCanact != lastCanact)
                {
                    if (!nowCanact)
                    {
                        OnLostAct();
                        if (IsPlayerThing)
                        {
                            NpcMgr.Instance.CheckWorkFree();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unequips the weapon and lands a flying npc. The Down pose is skipped only when Demon is
        /// set and none of Downed, Coma or Dying is. Losing a fight changes the school score
        /// factor: a player disciple applies 1 minus 0.2 over DiscipleCount, so 0.95 with 4
        /// disciples, and a non-player attacker applies 1.01.
        /// </summary>
        void OnLostAct()
        {
            if (Equip != null)
            {
                Equip.UnEquipItem(g_emEquipType.Weapon);
            }
            if (IsFlying)
            {
                LeaveFlying();
            }
            if (!CheckHealthState(g_emNpcHealthState.Demon) || CheckHealthState(g_emNpcHealthState.Downed) ||
               CheckHealthState(g_emNpcHealthState.Coma) || CheckHealthState(g_emNpcHealthState.Dying))
            {
                PlayAnimation("Down", false);
            }
            if (FightBody.IsFighting)
            {
                if (IsPlayerThing)
                {
                    if (Rank == g_emNpcRank.Disciple)
                    {
                        SchoolMgr.Instance.ChangeBaseScoreP(1 - 0.2f / SchoolMgr.Instance.DiscipleCount);
                    }
                }
                else
                {
                    if (FightBody.IsAttacker)
                    {
                        SchoolMgr.Instance.ChangeBaseScoreP(1.01f);
                    }
                }
            }


        }

        /// <summary>
        /// XOR clears the bit, which is proven present by the check. Once only Normal or Demon
        /// remains, work is reassigned for player npcs and status messages are cleared.
        /// </summary>
        public void RemoveHealthState(g_emNpcHealthState state)
        {
            if ((HealthState & state) > 0)
            {
                HealthState ^= state;
                if (HealthState == g_emNpcHealthState.Normal || HealthState == g_emNpcHealthState.Demon)
                {
                    if (IsPlayerThing)
                    {
                        NpcMgr.Instance.CheckWorkFree();
                    }
                    MsgMgr.Instance.RemoveMsgByType("Zhuangtai", this);
                }
            }
        }
        /// <summary>
        /// True when any bit of state is set in HealthState.
        /// </summary>
        public bool CheckHealthState(g_emNpcHealthState state)
        {
            return (HealthState & state) > 0;
        }

        /// <summary>
        /// BornGrid is overwritten on every placement. DoDeath and winter hiding register respawns
        /// there. New npcs also get the race's natural attack weapon and property setup. Corpses do
        /// not re-enter the fight system.
        /// </summary>
        protected override void OnPutToGround()
        {
            BornGrid = Key;
            if (!WorldMgr.Instance.IsLoading)
            {
                if (!String.IsNullOrEmpty(Race.NormalAttack))
                {
                    ItemThing normalWeapon = ThingMgr.Instance.GetNormalWeapon(Race.NormalAttack);
                    Equip.SetNormalAttackWeapon(normalWeapon);
                }
                PropertyMgr.OnPutDown();
            }
            if (FightBody != null && !IsCorpse)
            {
                FightBody.OnPutDown();//骸骨兵没有fight
            }
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPutDown, this);
        }

        public float GetProperty(string name)
        {
            return PropertyMgr.GetProperty(name);
        }

        /// <summary>
        /// Rebuilds behaviours and needs, fills HP only for new npcs so loaded HP is kept, and
        /// refreshes an existing view. InitNpc calls it unless oncreate is set.
        /// </summary>
        public void InitNpcReal()
        {
            // 初始化属性
            InitBehaviour();
            InitNeeds();
            if (!WorldMgr.Instance.IsLoading)
            {
                Hp = MaxHp;
            }
            if (view != null)
            {
                view.UpdateData();
            }
        }

        /// <summary>
        /// Returns a fixed 500 for every def.
        /// </summary>
        public int GetCarryCount(ThingDef def)
        {
            return 500;
        }

        /// <summary>
        /// A null target is ignored, and any npc already carried is put down first. The carrier
        /// gets CarryKind 2 and the carried npc stores the carrier's ID in FLAG_BEPICK. OnStep then
        /// moves the carried npc to the carrier's position every step.
        /// </summary>
        public void PickNpc(Npc him)
        {
            if (him == null)
            {
                return;
            }

            if (NpcInHand != null)
            {
                PutDownNpc();
            }

            NpcInHand = him;

            SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 2);
            him.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_BEPICK, ID);

            if (view != null)
            {
                view.OnPickUpNpc(him);
            }
        }

        /// <summary>
        /// Reverses PickNpc: clears FLAG_BEPICK on the carried npc, updates the view, and resets
        /// CarryKind to 0.
        /// </summary>
        public void PutDownNpc()
        {
            if (NpcInHand == null)
            {
                return;
            }
            NpcInHand.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_BEPICK, 0);
            view.OnPickUpNpc(NpcInHand, true);
            NpcInHand = null;
            SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 0);
        }

        /// <summary>
        /// Returns 100 in QuickWork mode. Otherwise it is 4 scaled by the current driver's
        /// WorkAddp: a WorkAddp of 0.25 gives 5. The job argument does not affect the result.
        /// </summary>
        public float GetWorkEfficiency(JobBase job)
        {
            if (GameMain.Instance.QuickWork)
            {
                return 100;
            }
            return 4 * (1 + GameEventMgr.Instance.GetCurDriver().WorkAddp);
        }

        /// <summary>
        /// Records the building and slot, then tells the building. With setpos, the grid key, the
        /// world position and the view are snapped to the slot's position and angle.
        /// </summary>
        public void JumpInBuilding(BuildingThing b, int index, bool setpos = true)
        {
            InBuilding = b;
            m_nWorkSpaceIndex = index;
            b.NpcJumpIn(this, m_nWorkSpaceIndex);
            if (setpos)
            {
                SetPostion(index);
                Pos = b.GetWorkSpacePos(index);
                view.SetPostion(Pos);
                view.Face2Pos(b.GetWorkSpaceAng(index));
            }
        }

        /// <summary>
        /// Does nothing outside a building. It frees the slot and resets the index to -1. With
        /// movepos, an npc left on an unwalkable grid is moved to a walkable grid within radius 5
        /// when one exists.
        /// </summary>
        public void JumpOutFromBuilding(bool movepos = false)
        {
            if (InBuilding == null)
            {
                return;
            }
            InBuilding.NpcJumpOut(this, m_nWorkSpaceIndex);
            m_nWorkSpaceIndex = -1;
            InBuilding = null;
            if (movepos && !map.CheckGridWalkAble(Key))
            {
                int grid = WorldMgr.Instance.curWorld.map.GetWalkableAround(Key, 5, true, 0);
                if (grid > 0)
                {
                    SetPostion(grid, false);
                }
            }
        }

        /// <summary>
        /// A locked npc returns 0. Walking speed is MoveSpeed reduced by the grid's walk cost,
        /// never below half. MoveSpeed 4 with cost 20 gives a factor of 0.74 and a speed of 2.96,
        /// and cost 50 hits the 0.5 floor and gives 2. Snow of 200 or more on water adds 2. Flying
        /// ignores terrain: 3 plus 5 times Meridian, so Meridian 0.6 gives 6.
        /// </summary>
        public float GetSpeed()
        {
            if (LockMove)
            {
                return 0;
            }
            float v = Mathf.Max(0, PropertyMgr.GetProperty("MoveSpeed"));
            if (IsFlying)
            {
                v = 3 + 5 * PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Meridian);
            }
            else
            {
                // OnStep adds 16 to this walk cost where npcs stand still, so crowded spots slow
                // other walkers.
                var cost = map.GetNodeWalkCost(Key);
                v *= Mathf.Max(1 - cost * 1.3f / 100, 0.5f);
                if (map.Snow.GetSnow(Key) >= 200 && map.Terrain.GetTerrain(Key).IsWater)
                {
                    v += 2;
                }
            }
            return v;
        }

        /// <summary>
        /// Moves the held item into the bag and clears the hand and view. With nothing held it only
        /// clears the view.
        /// </summary>
        public void MoveItemInHand2Bag()
        {
            if (ItemInHand != null)
            {
                Bag.AddItem(ItemInHand);
            }
            ItemInHand = null;
            if (view != null)
            {
                view.ChangeItemInHand(null);
            }
        }

        /// <summary>
        /// Puts the whole free stack down and drops it on the npc's grid.
        /// </summary>
        public void ClearHand()
        {
            if (ItemInHand == null)
            {
                return;
            }
            var item = PutDownItem();
            map.DropItem(item, Key, true, true, true, false, 60f);
        }

        /// <summary>
        /// An item not on the ground is taken out of the bag before being picked up. If the hand
        /// holds the same def, the counts merge and the picked thing is removed. Otherwise the old
        /// item is dropped on the ground with dropold, or returned to the bag without it.
        /// </summary>
        public void PickItem(ItemThing item, bool dropold = false)
        {
            if (item != null)
            {
                if (!item.AtG)
                {
                    Bag.RemoveItem(item);
                }
            }
            if (item != null)
            {
                item.PickUp();
            }
            if (ItemInHand != null)
            {
                if (item != null && ItemInHand.def == item.def)
                {
                    ItemInHand.SubCount(-item.Count);
                    ThingMgr.Instance.RemoveThing(item);
                    view.ChangeItemInHand(ItemInHand.def);
                    return;
                }
                if (dropold)
                {
                    map.DropItem(ItemInHand, Key, false, true, false, false, 0f);
                }
                else
                {
                    Bag.AddItem(ItemInHand);
                }
            }
            ItemInHand = item;
            if (view != null)
            {
                view.ChangeItemInHand(ItemInHand.def);
            }
        }
        /// <summary>
        /// Subscribed through the ItemInHand setter. It clears the hand when the held item is
        /// destroyed elsewhere.
        /// </summary>
        private void ItemInHandDestroy(Thing t)
        {
            ItemInHand = null;
            view.ChangeItemInHand(null);
        }
        /// <summary>
        /// count 0 means the whole free count. A smaller count splits off a new item and the rest
        /// stays in hand: FreeCount 10 with count 3 returns 3 and keeps 7. Otherwise the held item
        /// itself is returned. A hand left empty or holding an invalid item is cleared.
        /// </summary>
        public ItemThing PutDownItem(int count = 0)
        {
            if (ItemInHand == null)
            {
                return null;
            }
            if (count == 0)
            {
                count = ItemInHand.FreeCount;
            }

            GException.G_Assert(count <= ItemInHand.FreeCount);
            ItemThing item;
            if (count < ItemInHand.FreeCount)
            {
                item = ItemInHand.Split(count);
            }
            else
            {
                item = ItemInHand;
                ItemInHand = null;
            }

            if (ItemInHand == null || !ItemInHand.IsValid)
            {
                ItemInHand = null;
                view.ChangeItemInHand(null);
            }

            return item;
        }
        /// <summary>
        /// Registers every fun definition whose SexNeed is None or equals this npc's sex.
        /// </summary>
        private void InitFun()
        {
            Fun = new NpcFun(this);
            foreach (var f in FunDefine.Instance.FunDefs)
            {
                if (f.Value.SexNeed != g_emNpcSex.None && f.Value.SexNeed != Sex)
                {
                    continue;
                }
                Fun.AddFun(f.Key);
            }
        }

        /// <summary>
        /// Wisdom races get seven needs, including practice and demon. All other races get only
        /// animal food and rest.
        /// </summary>
        private void InitNeeds()
        {
            Needs = new NpcNeeds(this);
            if (Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                Needs.AddNeed(new FoodNeed(this));
                Needs.AddNeed(new WaterNeed(this));
                Needs.AddNeed(new RestNeed(this));
                Needs.AddNeed(new FunNeed(this));
                Needs.AddNeed(new DemonNeed(this));
                Needs.AddNeed(new MindStateNeed(this));
                Needs.AddNeed(new PracticeNeed(this));
            }
            else
            {
                Needs.AddNeed(new AnimalFoodNeed(this));
                Needs.AddNeed(new AnimalRestNeed(this));
            }
        }

        /// <summary>
        /// An item that is neither food nor elixir costs mood, takes 5 damage, has a 30 percent
        /// chance of causing abdominal pain, and returns false. Food fills needs through recovery
        /// constants. Elixirs apply effects weighted by the per-def resistance factor. Finally,
        /// ling is added, and excess over MaxLing causes injuries.
        /// </summary>
        public bool EatItem(ItemThing item)
        {
            if (item.def.Item.Food == null && item.def.Item.Elixir == null)
            {
                AddMood("Eat1");
                item.ReduceDamage(5);
                if (World.RandomRate(0.3f))
                {
                    AddDamage("TheWholeBody", "AbdominalPain", 0.5f);
                }
                return false;
            }
            // Items tagged _SHIT unlock achievement 2020 for player non-visitors. The item is
            // still eaten afterwards.
            if (item.TagData.CheckTag("_SHIT") > 0)
            {
                if (IsPlayerThing && !IsVistor)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2020);
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Eat, 1);
                }
            }
            if (item.def.Item.Food != null)
            {
                var food = item.def.Item.Food;
                if (food.PracticeNutrition <= 0)
                {
                    // Overeating check for ordinary food. If the need plus the food would pass
                    // 160, the npc gets distention. A Food need of 120 and nutrition 50 gives 170,
                    // so it triggers.
                    if (food.Nutrition + Needs.GetNeedValue(g_emNeedType.Food) > 160 ||
                       food.Water + Needs.GetNeedValue(g_emNeedType.Water) > 160)
                    {
                        AddMood("Hungry4");
                        PropertyMgr.BodyData.AddDamage("TheWholeBody", "AbdominalDistention", 1, true);
                    }
                }
                Needs.AddNeedValue(g_emNeedType.Food, food.Nutrition * GetProperty("NutritionRecoveryConstant"));
                Needs.AddNeedValue(g_emNeedType.Water, food.Water * GetProperty("WaterRecoveryConstant"));
                Needs.AddNeedValue(g_emNeedType.Practice, food.PracticeNutrition * GetProperty("PracticeFoodRecoveryConstant"));
                Needs.AddNeedValue(g_emNeedType.Fun, food.FunAddion);
                if (food.Moods != null)
                {
                    for (int i = 0; i < food.Moods.Count; i++)
                    {
                        AddMood(food.Moods[i], item.GetName());
                    }
                }
                if (food.Damages != null)
                {
                    GameDefine.RandomDamage(this, food.Damages, 1, String.Format("食用了{0}", item.GetName()));
                }
                if (!String.IsNullOrEmpty(food.Modifier))
                {
                    PropertyMgr.AddModifier(food.Modifier);
                }
                if (item.def.Item.Food.EatDirectable == 0)
                {
                    AddMood("Eat4", item.GetName());
                }
            }

            float lingV = 0;
            // Captured before any elixir changes properties, so the overflow check below uses the
            // MaxLing from before the item.
            float maxLing = MaxLing;
            if (item.def.Item.Elixir != null)
            {
                if (item.def.Item.Elixir.DiscipleOnly <= 0 || IsDisciple)
                {
                    if (item.def.Item.Elixir.Lingering > 0 || !IsLingering)
                    {
                        // The stored factor is boosted by 1.2 to the power of YouPower: a stored
                        // 0.64 with YouPower 2 gives 0.64 times 1.44, about 0.92. Ling, modifier
                        // strength, ZhuJi and tree experience are all scaled by this factor.
                        var maxFesistance = 1f;
                        if (!ElixirFesistance.TryGetValue(item.def.Name, out maxFesistance))
                        {
                            maxFesistance = 1;
                        }
                        if (item.YouPower > 0)
                        {
                            maxFesistance *= Mathf.Pow(1.2f, item.YouPower);
                        }
                        lingV = item.def.Item.Elixir.Ling * maxFesistance;
                        if (!String.IsNullOrEmpty(item.def.Item.Elixir.Modifier))
                        {
                            PropertyMgr.AddModifier(item.def.Item.Elixir.Modifier, maxFesistance);
                        }
                        if (item.def.Item.Elixir.Fesistance != 1)
                        {
                            if (!ElixirFesistance.ContainsKey(item.def.Name))
                            {
                                ElixirFesistance[item.def.Name] = item.def.Item.Elixir.Fesistance;
                            }
                            else
                            {
                                ElixirFesistance[item.def.Name] *= item.def.Item.Elixir.Fesistance;
                            }
                        }
                        if (item.def.Item.Elixir.RecoveryLable != null && item.def.Item.Elixir.RecoveryLable.Count > 0)
                        {
                            PropertyMgr.BodyData.AddElixir(item.def);
                        }
                        //经验值
                        if (item.def.Item.Elixir.ZhuJi > 0 && Rank != g_emNpcRank.Disciple)
                        {
                            PropertyMgr.Practice.AddZhuJi(item.def.Item.Elixir.ZhuJi * maxFesistance);
                        }
                        if (item.def.Item.Elixir.TreeExp > 0 && IsDisciple)
                        {
                            PropertyMgr.Practice.AddTreeExp(item.def.Item.Elixir.TreeExp * maxFesistance);
                        }
                        // Wisdom races shift BodyType within 1 to 3 and ask the view to refresh
                        // its model. Other races change age by ten times the value, clamped so age
                        // stays at least 1 and below MaxAge minus 1. Age 30 with MaxAge 35 and
                        // value 1 gives 10, clamped to 4.
                        if (item.def.Item.Elixir.BodyType != 0)
                        {
                            if (Race.RaceType == g_emNpcRaceType.Wisdom)
                            {
                                var oldt = BodyType;
                                BodyType = (g_emNpcBodyType)Mathf.Clamp((int)BodyType + item.def.Item.Elixir.BodyType, 1, 3);
                                if (oldt != BodyType)
                                {
                                    if (view != null)
                                    {
                                        view.needUpdateMod = true;
                                    }
                                }
                            }
                            else
                            {
                                int addv = item.def.Item.Elixir.BodyType * 10;
                                addv = (int)Mathf.Clamp(addv, -Age + 1, Mathf.Max(0, MaxAge - Age - 1));
                                if (addv != 0)
                                {
                                    PropertyMgr.AddAge(addv);
                                }
                            }
                        }
                        if (item.def.Item.Elixir.Reborn > 0)
                        {
                            NpcMgr.Instance.RebornNpc(this);
                        }
                    }
                }
            }

            // Disciples by Rank also absorb the item's own ling, scaled by LingAbsorbSpeed capped
            // at 1.
            if (Rank == g_emNpcRank.Disciple)
            {
                float vsp = Mathf.Min(1, GetProperty("LingAbsorbSpeed"));
                lingV += item.LingV * vsp;
            }

            // Each 40 percent of MaxLing above the limit adds one LingSpillsInjury. MaxLing 100
            // with lingV 190 gives excess 90, and 90 over 40 floors to 2 injuries. Only the gained
            // amount is compared with MaxLing, and the full amount is added afterwards anyway.
            if (lingV > maxLing)
            {
                float leftL = lingV - maxLing;
                int count = Mathf.FloorToInt(leftL / (maxLing * 0.4f));
                for (int i = 0; i < count; i++)
                {
                    var d = PropertyMgr.BodyData.AddDamage("TheWholeBody", "LingSpillsInjury", 1, true);
                    if (d != null)
                    {
                        d.From = item.GetName() + "内灵气";
                    }
                }
            }
            AddLing(lingV);

            return true;
        }

        /// <summary>
        /// Disciples are exempt. Others get the Dissatisfaction modifier with the given stack
        /// count.
        /// </summary>
        public void AddDissatisfaction(int count = 0)
        {
            if (Rank == g_emNpcRank.Disciple)
            {
                return;
            }
            AddModifier("Dissatisfaction", 1, false, count);
        }

        /// <summary>
        /// Disciple behaviour set: bed, then magic activities such as absorbing ling, teaching and
        /// refining, then caring work, then free practice. All of them run at the same priority.
        /// </summary>
        private void InitDiscipleBehaviour()
        {
            // 需求
            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
            // 功法
            JobEngine.AddBehaviour(new BehaviourRobBody(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourMasterHelp(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourReceiveApprentice(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourAbsorbLing(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourAbsorbGong(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourTeachHim(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourGoMapExplore(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3, g_emProduceKind.RefiningDan));
            JobEngine.AddBehaviour(new BehaviourRefiningFabao(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourMelting(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourTreatHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourBuryHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
            // 自由
            JobEngine.AddBehaviour(new BehaviourBasePractice(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        /// <summary>
        /// Visitor disciples only go to bed, feed others and practice.
        /// </summary>
        private void InitDiscipleVistorBehaviour()
        {
            // 需求
            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
            // 工作
            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
            // 自由
            JobEngine.AddBehaviour(new BehaviourBasePractice(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }
        /// <summary>
        /// After each category is added, its ban state is copied from PropertyMgr. Player job bans
        /// therefore survive every InitBehaviour rebuild.
        /// </summary>
        private void InitVistorWorkerBehaviour()
        {
            // 工作
            JobEngine.AddBehaviour(new BehaviourCleanFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Clean, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Clean, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Clean));
            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Rest, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Rest, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Rest));
            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Care, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Care, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Care));
            JobEngine.AddBehaviour(new BehaviourCarryWater(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Carry, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Carry));
            // 自由
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        /// <summary>
        /// Full worker set grouped by work category. Each group ends with ChangeBehaviourBan for
        /// that category, so a category banned in PropertyMgr switches off every behaviour added
        /// under it. Carry, Treat, Cooking and similar groups also add BagBeg behaviours that fetch
        /// the materials their work needs.
        /// </summary>
        private void InitWorkerBehaviour()
        {
            // 需求
            JobEngine.AddBehaviour(new BehaviourBasePractice(g_emBehaviourKind.Need, g_emBehaviourWorkKind.Xiulian, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Xiulian, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Xiulian));
            // 工作
            JobEngine.AddBehaviour(new BehaviourCleanFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Clean, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Clean, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Clean));
            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Rest, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Rest, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Rest));
            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Care, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Care, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Care));
            JobEngine.AddBehaviour(new BehaviourSlaughter(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Hunting, 3));
            JobEngine.AddBehaviour(new BehaviourHunting(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Hunting, 3));
            JobEngine.AddBehaviour(new BehaviourExplore(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Hunting, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Hunting, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Hunting));
            JobEngine.AddBehaviour(new BehaviourBuryHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourMoveNpc(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3, ThingsBag.emBegType.Drive));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3, ThingsBag.emBegType.None));
            JobEngine.AddBehaviour(new BehaviourCarryWater(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourCarry(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Carry, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Carry));
            JobEngine.AddBehaviour(new BehaviourTreatHim(g_emBehaviourKind.Need, g_emBehaviourWorkKind.Treat, 3));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Treat, 3, g_emProduceKind.DrugProduct));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Treat, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Treat, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Treat));
            JobEngine.AddBehaviour(new BehaviourMine(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Mine, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Mine, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Mine));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cooking, 3, g_emProduceKind.Cooking));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cooking, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cooking, 3, ThingsBag.emBegType.Drive));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Cooking, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Cooking));
            JobEngine.AddBehaviour(new BehaviourRemoveFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourDismantle(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourMoveBuilding(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourBuild(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3, ThingsBag.emBegType.Build));
            JobEngine.AddBehaviour(new BehaviourFixBuilding(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Build, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Build));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Smithing, 3, g_emProduceKind.Smithing));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Smithing, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Smithing, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Smithing));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Sew, 3, g_emProduceKind.Sew));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Sew, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Sew, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Sew));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, g_emProduceKind.StoneWork));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, g_emProduceKind.Handwork));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Handwork, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Handwork));
            JobEngine.AddBehaviour(new BehaviourHarvest(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Plant, 3));
            JobEngine.AddBehaviour(new BehaviourPlant(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Plant, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Plant, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Plant));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cutoff, 3, g_emProduceKind.CutWood));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cutoff, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.AddBehaviour(new BehaviourCutoff(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cutoff, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Cutoff, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Cutoff));
            // 自由
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }
        /// <summary>
        /// Thin pass-through to the body data. The returned damage entry can be annotated by the
        /// caller.
        /// </summary>
        public NpcBodyData.NpcDamage AddDamage(string partname, string name, float p = 1, bool makemood = false)
        {
            return PropertyMgr.BodyData.AddDamage(partname, name, p, makemood);
        }
        /// <summary>
        /// Moods exist only for living Wisdom-race npcs. Others get null.
        /// </summary>
        public NpcMoodMgr.NpcMood AddMood(string name, string ex = "")
        {
            if (Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                return null;
            }
            if (IsDeath)
            {
                return null;
            }
            return PropertyMgr.MoodData.AddMood(name, ex);
        }



        /// <summary>
        /// Yield is the worker's butcher efficiency times the current driver's drop bonus. Young
        /// animals yield in proportion to age over AdultAge: 1.2 efficiency at age 9 of 18 gives
        /// 0.6. Dropped items get carry priority 1 and a fresh creation time. The npc is then
        /// flagged for destruction.
        /// </summary>
        public void DoSlaughter(Npc worker)
        {
            if (Race.SlaughterItems != null)
            {
                float EfficiencyP = worker.GetProperty("ButcherYieldEfficiency") * (1 + GameEventMgr.Instance.GetCurDriver().DropAddp);
                if (Age < Race.AdultAge)
                {
                    EfficiencyP *= Age / Race.AdultAge;
                }
                float ling = LingV * 0.4f;
                var list = map.DropItems(Race.SlaughterItems, worker, Key,
                    EfficiencyP,
                    true, true, 0f, 0, true);
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        var co = item.CheckCommandSingle("Carry");
                        if (co != null)
                        {
                            co.Priority = 1;
                            co.ClearCreateTime();
                        }
                    }
                }
            }
            DestroySelf();
        }

        public NpcRelation.NpcRelationData.FavourLable AddFavour(Npc him, string name, string extxt = null)
        {
            return PropertyMgr.RelationData.AddFavour(him, name, extxt);
        }
        /// <summary>
        /// Dead npcs take no modifiers, and null is returned.
        /// </summary>
        public Modifier.ModifierBase AddModifier(string name, float scale = 1, bool makedesc = false, int stack = 1)
        {
            if (IsDeath)
            {
                return null;
            }
            return PropertyMgr.AddModifier(name, scale, makedesc, stack);
        }
        public void RemoveModifier(string name)
        {
            PropertyMgr.RemoveModifier(name);
        }
        /// <summary>
        /// Behaviours are cleared and rebuilt unless loading, because a loaded JobEngine already
        /// holds them. Wisdom races that are neither puppets nor zombies get rank-based sets,
        /// zombies get the free behaviour, and other races get animal, puppet or special sets.
        /// Enemies get a leave-map behaviour. Inited is set at the end.
        /// </summary>
        public void InitBehaviour()
        {
            if (!WorldMgr.Instance.IsLoading)
            {
                JobEngine.ClearBehaviour(!WorldMgr.Instance.IsLoading);
            }
            RaceDef def = NpcMgr.Instance.GetRaceDef(RaceDefName);
            if (def.RaceType == g_emNpcRaceType.Wisdom && !IsPuppet && !IsZombie)
            {
                // Joiners, including npcs that defected, only rest and eventually leave the map.
                if (Rank == g_emNpcRank.Joiner)
                {
                    JobEngine.AddBehaviour(new BehaviourTakeRest(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
                }
                else
                {
                    if (!IsVistor)
                    {
                        if (Rank == g_emNpcRank.Disciple)
                        {
                            JobEngine.AddBehaviour(new BehaviourIamDemon(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        }
                        JobEngine.AddBehaviour(new BehaviourEatItem(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        JobEngine.AddBehaviour(new BehaviourEquipItem(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    }

                    if (Camp != g_emFightCamp.Enemy)
                    {
                        if (!IsVistor)
                        {
                            JobEngine.AddBehaviour(new BehaviourZhenAction(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        }
                        if (Rank != g_emNpcRank.Disciple)
                        {
                            JobEngine.AddBehaviour(new BehaviourAlarmbell(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        }
                        
                        JobEngine.AddBehaviour(new BehaviourOutFire(g_emBehaviourKind.Need, g_emBehaviourWorkKind.OutFire, 3));
                        JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.OutFire, PropertyMgr.IsJobBan( g_emBehaviourWorkKind.OutFire));
                        JobEngine.AddBehaviour(new BehaviourCarryToBed(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 1));
                    }


                    JobEngine.AddBehaviour(new BehaviourDrinkWater(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    JobEngine.AddBehaviour(new BehaviourEatFood(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    if (Rank == g_emNpcRank.Disciple)
                    {
                        JobEngine.AddBehaviour(new BehaviourEatPractice(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    }
                    JobEngine.AddBehaviour(new BehaviourTakeRest(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    JobEngine.AddBehaviour(new BehaviourGetFun(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    if (Camp == g_emFightCamp.Enemy)
                    {
                        JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
                    }
                    else
                    {
                        if (!IsVistor)
                        {
                            JobEngine.AddBehaviour(new BehaviourWalkHelp(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
                            JobEngine.AddBehaviour(new BehaviourSimpleAction(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
                            JobEngine.AddBehaviour(new BehaviourSeach(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
                        }

                        if (Rank == g_emNpcRank.Worker)
                        {
                            if (IsVistor)
                            {
                                InitVistorWorkerBehaviour();
                            }
                            else
                            {
                                InitWorkerBehaviour();
                            }
                        }
                        if (Rank == g_emNpcRank.Disciple)
                        {
                            if (IsVistor)
                            {
                                InitDiscipleVistorBehaviour();
                            }
                            else
                            {
                                InitDiscipleBehaviour();
                            }
                        }
                    }
                }
            }
            else if (IsZombie)
            {
                InitZombieBehaviour();
            }
            else
            {
                if(Camp == g_emFightCamp.Enemy)
                {
                    JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
                }
                //动物有
                if (def.RaceType == g_emNpcRaceType.Animal)
                {
                    InitAnimalBehaviour();
                }
                else if (IsPuppet)
                {
                    InitPuppetBehaviour();
                }
                else if (def.RaceType == g_emNpcRaceType.Special)
                {
                    InitSpecialBehaviour();
                }
            }
            JobEngine.Inited = true;
        }

        private void InitZombieBehaviour()
        {
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        /// <summary>
        /// Only the Zhuyao and Jingguai race flags add behaviours. Any other flag leaves a special
        /// race with none beyond what InitBehaviour added.
        /// </summary>
        private void InitSpecialBehaviour()
        {
            switch (Race.Flag)
            {
                case "Zhuyao":
                    JobEngine.AddBehaviour(new BehaviourNY_Zhuyao(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
                    break;
                case "Jingguai":
                    JobEngine.AddBehaviour(new BehaviourNY_Jingguai(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    break;
            }
        }

        private void InitPuppetBehaviour()
        {
            JobEngine.AddBehaviour(new BehaviourMoveNpc(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3, ThingsBag.emBegType.None));
            JobEngine.AddBehaviour(new BehaviourCarry(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourCleanFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Clean, 3));
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        private void InitAnimalBehaviour()
        {
            JobEngine.AddBehaviour(new BehaviourEatItem(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourAnimalEatFood(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourAnimalTakeRest(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        
        /// <summary>
        /// Works only on a corpse that is not already a puppet or zombie. The former camp is stored
        /// in PuppetFrom and the npc joins the player's side. Rate is the practice stage, at least
        /// 1. MaxHp is overwritten with 2000 plus 200 times the rate squared, so stage 3 gives
        /// 3800, and MoveSpeed gains twice the rate. RestHp then fills HP to that new maximum.
        /// </summary>
        public void Change2Puppet()
        {
            if (IsPuppet || IsZombie || !IsCorpse)
            {
                return;
            }
            BodyPuppet = true;
            IsCorpse = false;
            CorpseTime = 0;
            SetSpecialFlag(g_emNpcSpecailFlag.PuppetFrom, (int)Camp);
            Needs.AddNeedValue(g_emNeedType.Food, 100);
            Needs.AddNeedValue(g_emNeedType.Water, 100);
            Needs.AddNeedValue(g_emNeedType.Rest, 100);
            Camp = g_emFightCamp.None;
            FightBody.SetCamp(g_emFightCamp.None, true);
            SetCamp(g_emFightCamp.Player);
            PropertyMgr.MoodData.RemoveAllMood();
            PropertyMgr.RelationData.RemoveAllFavour();
            MemeriesList.Clear();
            AutoWear = false;
            int rate = Mathf.Max(1, PropertyMgr.Practice.LogicStage);
            Rate = rate;
            AddLing(-LingV);
            PropertyMgr.SetPropertyOverwrite("MaxHp", 2000 + 200 * rate * rate);
            PropertyMgr.ModifierProperty("MoveSpeed", rate * 2);
            PropertyMgr.BodyData.Revive2PuppetBody();
            BodyColor = 4;
            RestHp();
            // Runs after BodyPuppet is set, so InitBehaviour picks the puppet set instead of the
            // rank set.
            InitBehaviour();
            HealthState = g_emNpcHealthState.Normal;
            Nick = "傀·" + GetName();
            AddModifier("SysNpcPuppet");
            if (view != null)
            {
                view.fogunit.enabled = true;
                view.needUpdateMod = true;
            }
        }

        /// <summary>
        /// Like Change2Puppet but joins the enemy camp and keeps MaxHp. It swaps in the zombie
        /// natural attack, drops the equipped weapon, and sets a warning range of 8 and an
        /// AttackWait of 10.
        /// </summary>
        public void Change2Zombie()
        {
            if (IsZombie || IsPuppet || !IsCorpse)
            {
                return;
            }
            BodyZombie = true;
            IsCorpse = false;
            CorpseTime = 0;
            SetSpecialFlag(g_emNpcSpecailFlag.PuppetFrom, (int)Camp);
            Needs.AddNeedValue(g_emNeedType.Food, 100);
            Needs.AddNeedValue(g_emNeedType.Water, 100);
            Needs.AddNeedValue(g_emNeedType.Rest, 100);
            Camp = g_emFightCamp.None;
            FightBody.SetCamp(g_emFightCamp.None, true);
            SetCamp(g_emFightCamp.Enemy);
            PropertyMgr.MoodData.RemoveAllMood();
            PropertyMgr.RelationData.RemoveAllFavour();
            MemeriesList.Clear();
            AutoWear = false;

            int rate = Mathf.Max(1, PropertyMgr.Practice.LogicStage);
            Rate = rate;
            AddLing(-LingV);
            PropertyMgr.BodyData.Revive2PuppetBody();
            BodyColor = 4;
            RestHp();
            InitBehaviour();
            HealthState = g_emNpcHealthState.Normal;
            Nick = "尸·" + GetName();
            AddModifier("Sys_Zombie");
            FightBody.SetWarningRange(8);
            ItemThing normalWeapon = ThingMgr.Instance.GetNormalWeapon("Zombie_NormalAttack");
            Equip.SetNormalAttackWeapon(normalWeapon);
            Equip.UnEquipItem(g_emEquipType.Weapon);
            FightBody.AttackWait = 10;
            if (view != null)
            {
                view.needUpdateMod = true;
            }
        }
        /// <summary>
        /// Empties the bag, strips modifiers, destroys the lua helper and the job engine, and kills
        /// any puppet bound through NpcBindPuppet before clearing that flag.
        /// </summary>
        protected override void OnDestroy()
        {
            ThingMgr.Instance.CleanNpcMask(this);
            if (Bag != null)
            {
                Bag.RemoveBeg(ThingsBag.emBegType.None);
                Bag.DelAll();
            }

            PropertyMgr.RemoveAllModifier();
            if (_LuaHelper != null)
            {
                _LuaHelper.Destroy();
                _LuaHelper = null;
            }
            JobEngine.Destroy();

            int pid = CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);
            if (pid > 0)
            {
                var pp = ThingMgr.Instance.FindThingByID(pid) as Npc;
                if (pp != null)
                {
                    pp.PropertyMgr.BodyData.Kill("失去控制");
                }
                SetSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet, 0);
            }
        }
        /// <summary>
        /// LockStep freezes all per-step logic. SelfDestroyFlag removes the npc here, because
        /// DestroySelf only sets the flag. Hidden npcs and npcs off the ground do nothing further.
        /// The remaining logic splits into corpse, dead and alive paths.
        /// </summary>
        protected override void OnStep(float dt)
        {
            if (LockStep)
            {
                return;
            }

            if (SelfDestroyFlag)
            {
                JobEngine.InterruptJob("SelfDestroy");
                map.Things.RemoveNpc(this);
                ThingMgr.Instance.RemoveThing(this, true, false);
                return;
            }
            if ( !AtG ||  IsHide)
            {
                return;
            }

            // Corpses decay faster when warm. At temperature 20 the timer falls 1.6 per second, so
            // 1800 lasts 1125 seconds. Freezing grids or ling of 500 or more fall back to the base
            // rate of 1 per second.
            if (IsCorpse)
            {
                if (CorpseTime > 0)
                {
                    float temp = map.GetTemperature(Key);
                    float ling = map.GetLing(Key);
                    float v = temp;
                    if (temp < 0 || ling >= 500)
                    {
                        v = 0;
                    }
                    CorpseTime -= dt * (1 + v * 0.03f);
                    // On expiry the body leaves dust and, unless it is a puppet race, adds 0.2
                    // fertility around it within radius 2. It is then picked up off the map, and
                    // non-player corpses are also removed entirely.
                    if (CorpseTime <= 0)
                    {
                        // 尸体消失
                        if (IsPlayerThing)
                        {
                            if (Race.RaceType == g_emNpcRaceType.Wisdom && (!IsPuppet && !IsZombie || CheckSpecialFlag(g_emNpcSpecailFlag.PuppetFrom) == 1))
                            {
                                world.AddMood2AllPlayerNpc("NotBury", GetName());
                            }
                        }
                        ThingMgr.Instance.AddDust(Key);
                        if (Race.RaceType != g_emNpcRaceType.Puppet)
                        {
                            GridMgr.Inst.DoAroundKey(Key, 2, (i, k) =>
                                {
                                    map.AddFertilityAddtion(k, 0.2f);
                                    return true;
                                });
                        }
                        PickUp();
                        if (!IsPlayerThing)
                        {
                            ThingMgr.Instance.RemoveThing(this);
                        }
                    }
                }
                return;
            }
            else if (IsDeath)
            {
                if (CorpseTime > 0)
                {
                    CorpseTime -= dt;
                    if (CorpseTime <= 0)
                    {
                        // 变尸体
                        ChangeToCorpse();
                        return;
                    }
                }

                if (JobEngine != null)
                {
                    JobEngine.Step(dt);
                }
                return;
            }
            else
            {
                // Non-player idle animals in the dark skip all per-step work.
                if (!IsPlayerThing && Race.RaceType == g_emNpcRaceType.Animal && !FightBody.IsAttacker && InDark && JobEngine.CurJob == null)
                {
                    return;
                }
                // Non-player races with WinterHide may hibernate early in winter, while the season
                // value is below 0.7. The chance is 10 percent per step, and only away from light.
                // A respawn call is registered at BornGrid before the npc destroys itself.
                if (Race.WinterHide > 0 && !IsPlayerThing)
                {
                    var season = world.Weather.GetSeason();
                    if (season == g_emSeason.Winter)
                    {
                        var sv = world.Weather.GetSeasonV();
                        if (sv < 0.7f && World.RandomRate(0.1f))
                        {
                            //冬眠
                            if (!map.IsInLight(Key))
                            {
                                map.AddAnimalCall(Race.Name, BornGrid);
                                DestroySelf();
                                return;
                            }
                        }
                    }
                }
                if (Fun != null)
                {
                    Fun.Step(dt);
                }
                // After standing still for one second the npc adds 16 walk cost to its grid, once.
                // OnChangeKey takes it back when the npc leaves.
                if (staykey == 0)
                {
                    if (!IsMoving)
                    {
                        stayt += dt;
                        if (stayt >= 1)
                        {
                            staykey = Key;
                            map.AddNodeWalkCost(Key, 16);
                        }
                    }
                }
                // Dynamic ling is buffered until it exceeds 1 and then added in one call.
                if (DynamicLing > 0)
                {
                    if (!HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOLING))
                    {
                        addling += DynamicLing * dt;
                        if (addling > 1)
                        {
                            AddLing(addling);
                            addling = 0;
                        }
                    }
                }
                if (Equip != null)
                {
                    Equip.Step(dt);
                }
                m_cFeeling.Step(dt);
                PropertyMgr.Step(dt);
                if (Needs != null && !GameMain.Instance.NoNeed)
                {
                    Needs.Step(dt);
                }
                if (JobEngine != null)
                {
                    JobEngine.Step(dt);
                }
                // Stuck detection for an npc whose grid has not changed since the last render.
                // Idle time outside buildings builds m_fStopTime2. Having no job, standing on an
                // unwalkable grid or being idle for more than 60 seconds builds m_fStopTime. At 3
                // seconds a walk-to-walkable job starts, or, on an invalid key, the npc is moved
                // to LastWalkable.
                if (Key == LastRenderKey && CanDoAction)
                {
                    if(AtRoom == null || AtRoom.IsConnected)
                    {
                        if(InBuilding == null)
                        {
                            if (JobEngine.CurJob == null || JobEngine.CurJob.jobdef != null && JobEngine.CurJob.jobdef.Name == "JobFree")
                            {
                                m_fStopTime2 += dt;
                            }
                        }
                        if ((JobEngine.CurJob == null) || (InBuilding == null && (!map.CheckGridWalkAble(Key) || m_fStopTime2 > 60)))
                        {
                            m_fStopTime += dt;
                            if (m_fStopTime >= 3f)
                            {
                                if (GridMgr.Inst.KeyVaild(Key))
                                {
                                    JobEngine.BeginJob(new JobGoToWalkable());
                                }
                                else
                                {
                                    if (LastWalkable == 0)
                                    {
                                        LastWalkable = map.GetRandomWalkAbleKeyinLifeArea();
                                    }
                                    SetPostion(LastWalkable, false);
                                }
                            }
                        }
                    }
                    
                }
                if (NpcInHand != null)
                {
                    NpcInHand.SetPostion(Pos);
                }
            }

            // Only alive npcs reach this point. A pending defection fires only during sleep
            // planning, with a chance of 0.5 percent per step. Setting the flag to 2 first makes
            // it fire once.
            if (CheckSpecialFlag(g_emNpcSpecailFlag.WaitDefection) == 1)
            {
                if (SchoolMgr.Instance.GetTimePlanning() == g_emTimePlanning.Sleep)
                {
                    if (World.RandomRate(0.005f))
                    {
                        SetSpecialFlag(g_emNpcSpecailFlag.WaitDefection, 2);
                        NpcDefection();
                    }
                }
            }

            // Puppets not marked FLAG_ISFREE lose 1 HP per second and die when it runs out.
            if(IsPuppet && !HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISFREE))
            {
                AddPuppetHP(-1 * dt);
            }
        }

        /// <summary>
        /// Seconds standing still on the current grid. It resets when the key changes.
        /// </summary>
        float stayt;
        /// <summary>
        /// Grid that currently carries the added standing walk cost. 0 means none.
        /// </summary>
        int staykey;
        /// <summary>
        /// Dynamic ling waiting to be applied.
        /// </summary>
        float addling;
        /// <summary>
        /// Created in InitNpc and stepped every living frame.
        /// </summary>
        private NpcFeeling m_cFeeling;
        /// <summary>
        /// Invalid keys fail. Otherwise the grid temperature must lie within the npc's
        /// ToleranceTMin and ToleranceTMax properties.
        /// </summary>
        public bool CheckKeyStayOK(int key)
        {
            if (key <= 0)
            {
                return false;
            }
            var temp = map.GetTemperature(key);
            if (temp > GetProperty("ToleranceTMax") || temp < GetProperty("ToleranceTMin"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The npc becomes a Joiner, so only rest and leave-map behaviours remain. It becomes a
        /// friend, gives up its bed and starts leaving at once. The school loses 50 base score and
        /// game event 10010 fires.
        /// </summary>
        public void NpcDefection()
        {
            EventMgr.Instance.EventTrigger(g_emEvent.NpcDefection, this);
            ChangeRank(g_emNpcRank.Joiner);
            SetCamp(g_emFightCamp.Friend);
            SetBed(null);
            JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobLeaveMap"));
            view.fogunit.enabled = false;
            SchoolMgr.Instance.BaseScore -= 50;
            GameEventMgr.Instance.TriggerEvent(10010, this);
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
        }

        public void AddMaxAge(float v)
        {
            PropertyMgr.ModifierProperty("MaxAge", v);
        }

        /// <summary>
        /// Disciples that are neither puppets nor zombies and have no timer running linger for 300
        /// seconds before becoming corpses. Everyone else becomes a corpse immediately. Player
        /// disciples reduce DiscipleCount, and non-player animals that can revive register a
        /// respawn at BornGrid.
        /// </summary>
        public void DoDeath(bool god = false)
        {
            MsgMgr.Instance.RemoveMsg(16, this);
            MsgMgr.Instance.RemoveMsg(8, this);
            MsgMgr.Instance.RemoveMsg(4, this);
            MsgMgr.Instance.RemoveMsg(5, this);
            if (IsFlying)
            {
                LeaveFlying();
            }
            if (JobEngine.CurJob != null)
            {
                JobEngine.InterruptJob("DoDeath");
            }
            if (IsDisciple &&  CorpseTime <= 0 && !IsPuppet && !IsZombie)
            {
                CorpseTime = 300;
            }
            else
            {
                ChangeToCorpse();
            }
            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
            if (IsPlayerThing)
            {
                RemoveCommand("TreatHim", false);
                if (!god)
                {
                    MsgMgr.Instance.AddMsg(28, this, null);
                }
                if (Rank == g_emNpcRank.Disciple && !IsVistor && !IsPuppet && !IsZombie)
                {
                    SchoolMgr.Instance.DiscipleCount--;
                }
            }
            if (Race.RaceType == g_emNpcRaceType.Animal && !IsPlayerThing)
            {
                if (Race.Revive > 0)
                {
                    map.AddAnimalCall(Race.Name, BornGrid);
                }
            }
            // Runs after the corpse decision. When IsDeath is already true, the award items are
            // removed from the world instead of dropped.
            DropAllAwardItem();
            PlayAnimation("Die", false);
            if (view != null)
            {
                view.CloseShield();
            }
            // A puppet bound to this npc dies with it, and the binding flag is reset to 0.
            int pid = CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);
            if (pid > 0)
            {
                var pp = ThingMgr.Instance.FindThingByID(pid) as Npc;
                if (pp != null)
                {
                    pp.PropertyMgr.BodyData.Kill("失去控制");
                }
                SetSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet, 0);
            }


            if (IsPlayerThing)
            {
                SchoolMgr.Instance.CheckSchoolKill();
            }
        }
        /// <summary>
        /// Does nothing if already a corpse. For player npcs that are not visitors, puppets or
        /// zombies, a Worker without WorkBroken decrements the worker count and any other case
        /// decrements the disciple count. Non-player npcs that were hit count as kills.
        /// </summary>
        public void ChangeToCorpse(bool isgod = false)
        {
            if (IsCorpse)
            {
                return;
            }
            if (FightBody != null)
            {
                FightBody.OnPickUp();//骸骨兵没有fight
            }
            if (IsPlayerThing && !IsVistor && !IsPuppet && !IsZombie)
            {
                if (Rank == g_emNpcRank.Worker && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, -1);
                }
                else
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDisciple, -1);
                }
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDie, 1);
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Die_Count);
                if (IsDisciple)
                {
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.DiscipleDie_Count);

                    GameWatch.Instance.BuryingPoint(BuryingPointType.Die, 2);
                }
                else
                {
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Die, 1);
                }
            }
            if (!IsPlayerThing && FightBody != null && FightBody.LastHit > 0)
            {
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Kill_Count);
                if (IsDisciple)
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.KillDisciple, 1);
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.KillDisciple_Count);

                    GameWatch.Instance.BuryingPoint(BuryingPointType.Kill, 2);
                }
                else if (Race.RaceType == g_emNpcRaceType.Wisdom)
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.KillNormal, 1);
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Kill, 1);
                }
                else if (Race.RaceType == g_emNpcRaceType.Animal)
                {
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Kill, 3);
                }
    
                // An attacker killed this way adds (stage plus 1) times 2 to the base score when
                // it is a disciple by Rank, and 2 otherwise. A stage-3 disciple adds 8.
                if (EnemyType == g_emEnemyType.Attacker)
                {
                    SchoolMgr.Instance.BaseScore += ((Rank == g_emNpcRank.Disciple ? PropertyMgr.Practice.LogicStage : 0) + 1) * 2;
                }

            }
            IsCorpse = true;
            SetBed(null);
            JobEngine.ClearJob();
            PlayAnimation("Die", false);
            // Starts the decay timer that OnStep counts down.
            CorpseTime = 1800;
            // Wisdom corpses in a room with bad feng shui may drop a crystal, with chance 0.1, 0.5
            // or 1 depending on the rank. The FLAG_DROPSOULCRYSTAL flag it sets also blocks
            // DropSoulCrystal, so each npc drops at most one crystal.
            if (Race.RaceType == g_emNpcRaceType.Wisdom && AtRoom != null 
                && AtRoom.FengShui >= g_emFengshuiRank.Bad 
                && !HasSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL))
            {
                float v = 0;
                if (AtRoom.FengShui == g_emFengshuiRank.Bad)
                {
                    v = 0.1f;
                }
                if (AtRoom.FengShui == g_emFengshuiRank.VeryBad)
                {
                    v = 0.5f;
                }
                if (AtRoom.FengShui == g_emFengshuiRank.Worst)
                {
                    v = 1f;
                }
                if (World.RandomRate(v))
                {
                    SetSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL, 1);
                    var item = ItemRandomMachine.RandomItem("Item_SoulCrystalYou");
                    if (item != null)
                    {
                        item.Author = GetName();
                        map.DropItem(item, Key, true, true, true, true, 0f);
                    }
                }
            }
            if (IsDisciple || IsZombie)
            {
                // 尸体中有魂魄
                if (Race.RaceType == g_emNpcRaceType.Wisdom)
                {
                    // The chance is the stage squared over 1000, so stage 10 gives 0.1. Zombies
                    // always try to drop.
                    var v = PropertyMgr.Practice.LogicStage * PropertyMgr.Practice.LogicStage / 1000f;
                    if (IsZombie || World.RandomRate(v))
                    {
                        DropSoulCrystal();
                    }

                }
            }
            if (view != null)
            {
                view.OnChangeToCorpse();
            }
            PropertyMgr.ClearNormalModifier();
            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
            // isgod chooses whether NpcGod or NpcDeath is raised. ThingUpdate fires in both cases.
            if (!isgod)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.NpcDeath, this);
            }
            else
            {
                EventMgr.Instance.EventTrigger(g_emEvent.NpcGod, this);
            }
            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }
            
        }

        /// <summary>
        /// Drops at most one crystal per npc. Mood decides the kind. Below 100, the You crystal has
        /// chance (100 minus mood) percent, so mood 40 gives 0.6. Above 100, the Ling crystal has
        /// chance (mood minus 100) percent, so 150 gives 0.5. If neither roll succeeds, including
        /// at exactly 100, the Ning crystal drops.
        /// </summary>
        public void DropSoulCrystal()
        {
            if(HasSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL))
            {
                return;
            }
            SetSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL, 1);
            var mood = PropertyMgr.MoodData.RealMoodValue;
            var moodfw_1 = Mathf.Max(0, 100 - mood) * 0.01f;
            var moodfw_2 = Mathf.Max(0, mood - 100) * 0.01f;
            if (World.RandomRate(moodfw_1))
            {
                var item = ItemRandomMachine.RandomItem("Item_SoulCrystalYou");
                if (item != null)
                {
                    item.Author = GetName();
                    map.DropItem(item, Key, true, true, true, true, 0f);
                }
            }
            else if (World.RandomRate((moodfw_2)))
            {
                var item = ItemRandomMachine.RandomItem("Item_SoulCrystalLing");
                if (item != null)
                {
                    item.Author = GetName();
                    map.DropItem(item, Key, true, true, true, true, 0f);
                }
            }
            else
            {
                var item = ItemRandomMachine.RandomItem("Item_SoulCrystalNing");
                if (item != null)
                {
                    item.Author = GetName();
                    map.DropItem(item, Key, true, true, true, true, 0f);
                }
            }
        }

        /// <summary>
        /// Destroys the view's game object, removes the minimap marker and nulls view. Code that
        /// reads view should check for null afterwards.
        /// </summary>
        public override void OnClearDraw()
        {
            if (view != null)
            {
                view.PickUp();
                UnityEngine.Object.Destroy(view.gameObject);
            }
            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }
            view = null;
        }

        /// <summary>
        /// Any real move resets both stuck timers used in OnStep.
        /// </summary>
        protected override void OnMoved()
        {
            m_fStopTime = 0;
            m_fStopTime2 = 0;
        }

        /// <summary>
        /// Returns 1 when the bed gives a room and 0 otherwise. Room quality is not considered.
        /// </summary>
        public float GetMyRoomSatisfiedValue()
        {
            AreaRoom myroom = MyRoom;
            if (myroom == null)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns true when stepping is locked or when a job search was started. It returns false
        /// for corpses, dead npcs, npcs off the ground, dark idle animals and npcs that already
        /// have a job.
        /// </summary>
        public bool JobStep(float dt)
        {
            if (LockStep)
            {
                return true;
            }
            if (IsCorpse || !AtG || IsDeath)
            {
                return false;
            }
            if (!IsPlayerThing && Race.RaceType == g_emNpcRaceType.Animal && !FightBody.IsAttacker && InDark && JobEngine.CurJob == null)
            {
                return false;
            }
            if (JobEngine != null)
            {
                if (JobEngine.CurJob == null)
                {
                    JobEngine.FindAndStartJob();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Plays only for a drawn, valid npc on the ground. checkact false bypasses CanDoAni, which
        /// Die and Down need. CurAni is serialized so OnDraw can replay it after load.
        /// </summary>
        public void PlayAnimation(string name, bool checkact = true)
        {
            if (view != null && AtG && IsValid)
            {
                if (!String.IsNullOrEmpty(name))
                {
                    if (!checkact || CanDoAni)
                    {
                        view.PlayAnimation(name, 0);
                        CurAni = name;
                    }
                }
            }
        }

        /// <summary>
        /// The first draw instantiates the view from the Npc resource and replays the saved
        /// animation. Every draw then syncs the view and the selection marker to Pos.
        /// </summary>
        public override void OnDraw(bool frist)
        {
            if (frist)
            {
                if (view == null)
                {
                    view = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Npc") as GameObject).GetComponent<NpcView>();
                    view.Init(this);
                    if (CurAni != null)
                    {
                        PlayAnimation(CurAni);
                    }
                }
            }
            view.SetPostion(Pos);
            if (SelectObj != null)
            {
                SelectObj.transform.position = Pos;
            }
        }
        public override void Render(float dt)
        {
            if (view != null && AtG && !IsHide)
            {
                view.Render(dt);
            }
        }

        #region func

        /// <summary>
        /// A nickname set through Nick or SetName takes precedence over the generated name in
        /// PropertyMgr.
        /// </summary>
        public override string GetName()
        {
            string name = String.Empty;
            if (!String.IsNullOrEmpty(m_szName))
            {
                name = m_szName;
            }
            else
            {
                name = PropertyMgr.Name;
            }
            return name;
        }
        #endregion
        /// <summary>
        /// The body is taken over by from. It stops being a corpse, takes from's property data,
        /// story 100000 or 100001 by level, and from's camp, and becomes a disciple. At level 0 the
        /// Gong_SnatchBody stack grows by one over from's stack: 2 becomes 3. Visitor status is
        /// dropped, with the visitor modifier marked Join before removal. from becomes a corpse.
        /// </summary>
        public void BeRobBody(Npc from, int level = 0)
        {
            if (IsCorpse)
            {
                IsCorpse = false;
            }

            PropertyMgr.BeRobBody(from.PropertyMgr);
            if (Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                if (level == 0)
                {
                    PropertyMgr.EffectStory(NpcMgr.Instance.GetStory(100000));
                }
                else
                {
                    PropertyMgr.EffectStory(NpcMgr.Instance.GetStory(100001));
                }
                SetCamp(from.Camp);
                if (FightBody.IsAttacker)
                {
                    FightBody.IsAttacker = false;
                    EventMgr.Instance.EventTrigger(g_emEvent.NpcPutDown, this);
                }
            }
            SetCamp(from.Camp);

            ChangeRank(g_emNpcRank.Disciple , true, false, true);
            if (level == 0)
            {
                int stack = 0;
                if (level == 0)
                {
                    var md = from.PropertyMgr.FindModifier("Gong_SnatchBody");
                    if (md != null)
                    {
                        stack = md.Stack;
                    }
                    AddModifier("Gong_SnatchBody", 1, false, 1 + stack);
                }
            }
            SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR);
            var m = PropertyMgr.FindModifier("SysVistorModifier") as Modifier.Modifier_Vistor;
            if (m != null)
            {
                m.Join = true;
            }
            RemoveModifier("SysVistorModifier");
            SetCamp(from.Camp);
            from.ChangeToCorpse();
            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
        }

        /// <summary>
        /// Clears the hand, equipment and bag right away but only flags the npc itself. The next
        /// OnStep removes it from the map and ThingMgr.
        /// </summary>
        public void DestroySelf()
        {
            if (ItemInHand != null)
            {
                ThingMgr.Instance.RemoveThing(ItemInHand);
                ItemInHand = null;
            }
            SelfDestroyFlag = true;
            Equip.UnEquipAll(false);
            Bag.RemoveBeg(ThingsBag.emBegType.None);
            Bag.DelAll();
        }

        #region func

        protected override void OnPickUp()
        {
            if (view != null)
            {
                view.PickUp();
            }
            if (IsPlayerThing)
            {
                NpcMgr.Instance.CheckWorkFree();
            }
            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }
        }


        /// <summary>
        /// Marks exploring and adds one FLAG_FIGHTHIDE count, then removes the npc from view, work,
        /// any containing space and the fight system, and hides it. LeaveMapExplore reverses each
        /// step. OnAfterLoad calls this again when the flag was saved.
        /// </summary>
        public void EnterMapExplore()
        {
            SetSpecialFlag(g_emNpcSpecailFlag.MapExploring, 1);
            AddSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE, 1);
            ClearDraw();
            DoStopWorking();
            if (this.SpaceThing != null)
            {
                if (Count > 0)
                {
                    this.SpaceThing.PickOutThing(Count);
                }
                this.SpaceThing = null;
            }
            if (FightBody != null)
            {
                FightBody.OnPickUp();//骸骨兵没有fight
            }
            Hide = true;
            m_bFrishRender = false;
            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }
        }

        /// <summary>
        /// Copies from's state into this npc. SpecialFlag is assigned the same dictionary object,
        /// so later flag changes on either npc show up on both. Elixir resistance, skills and fabao
        /// are reset, and memories are cleared only when memery is true. The corpse and death state
        /// is cleared and health returns to Normal.
        /// </summary>
        public void Reborn(Npc from, bool memery = false)
        {
            TargetMode = 0;
            SpecialFlag = from.SpecialFlag;
            ElixirFesistance.Clear();
            FightBody.RecallFaBao(true);
            FightBody.Skills.Clear();
            PropertyMgr.Reborn(from);
            if (memery)
            {
                MemeriesList.Clear();
            }
            DieCause = null;
            IsCorpse = false;
            CorpseTime = 0;
            HealthState = g_emNpcHealthState.Normal;
        }

        /// <summary>
        /// Unhides the npc and removes one count of each hiding flag. It is placed back at its key,
        /// and the current toil is finished so the job moves on.
        /// </summary>
        public void LeaveMapExplore()
        {
            Hide = false;
            SubSpecialFlag(g_emNpcSpecailFlag.MapExploring, 1);
            SubSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE, 1);
            SetPostion(Key, true, true);
            if (JobEngine.CurJob != null)
            {
                var toil = JobEngine.CurJob.GetCurToil();
                if (toil != null)
                {
                    toil.FinishToil(true);
                }
            }
            view.fogunit.enabled = false;
        }
        #endregion

        /// <summary>
        /// Skipped while loading. Past the event, nothing else runs on unlit grids. The standing
        /// walk cost from the last grid is returned here. Walking npcs then spawn footstep effects,
        /// pick up or shed dust and move the MoveLock map effect from the old grid to the new one.
        /// </summary>
        protected override void OnChangeKey(int old)
        {
            if (WorldMgr.Instance.IsLoading)
            {
                return;
            }
            if (EventOnChangeKey != null)
            {
                EventOnChangeKey(Key);
            }

            if (!map.IsInLight(Key))
            {
                return;
            }
            stayt = 0;
            if (staykey > 0)
            {
                map.AddNodeWalkCost(staykey, -16);
                staykey = 0;
            }
            if (!IsFlying)
            {
                byte sn = map.Snow.GetSnow(Key);
                if (sn < 200 && map.Terrain.GetTerrain(Key).IsWater)
                {
                    EffectPool.Instance.GetEffect(100001, Pos, 5);
                }
                else if (sn >= 120)
                {
                    EffectPool.Instance.GetEffect(100002, Pos, 10);
                }
            }
            if (!IsFlying)
            {
                TerrainDef td = map.Terrain.GetTerrain(Key);
                // Dusty terrain has a 10 percent chance per step to load the npc's Dust counter to
                // its DustPower. On floors a loaded npc sheds one dust with a 60 percent chance,
                // and an unloaded one still leaves dust one time in a thousand.
                if (td.DustPower > 0)
                {
                    if (World.RandomRate(0.1f))
                    {
                        Dust = td.DustPower;
                    }
                    if (World.RandomRate(0.0001f))
                    {
                        ThingMgr.Instance.AddDust(Key);
                    }
                }
                else if (td.IsFloor > 0)
                {
                    if (Dust > 0)
                    {
                        if (World.RandomRate(0.6f))
                        {
                            Dust--;
                            ThingMgr.Instance.AddDust(Key);
                        }
                    }
                    else
                    {
                        if (World.RandomRate(0.001f))
                        {
                            ThingMgr.Instance.AddDust(Key);
                        }
                    }
                }
                if (old > 0)
                {
                    map.Effect.AddEffect(old, g_emMapEffectKind.MoveLock, 1f, 0, true);
                }
                map.Effect.AddEffect(Key, g_emMapEffectKind.MoveLock, 1);
            }
            // Player npcs walking inside the life area record the grid in the map's walkable
            // cache.
            if (!IsFlying && IsPlayerThing && IsInAreaLife)
            {
                map.AddWalkAbleCache(Key);
            }
        }

        /// <summary>
        /// Appends the current food, rest and fun need values to the base debug text. Needs must
        /// exist when this is called.
        /// </summary>
        public override string GetDebugLog()
        {
            return base.GetDebugLog() + String.Format("\n Needs: Food.{0}\nRest.{1}\nFun.{2}", Needs.GetNeedValue(g_emNeedType.Food), Needs.GetNeedValue(g_emNeedType.Rest), Needs.GetNeedValue(g_emNeedType.Fun));
        }
    }
}
