/*
 * Drives one combat magic weapon ("fabao") each frame. It is either a weapon that flies around its
 * owner and attacks enemies, or a "Jie" cloud that hovers over its owner and strikes lightning.
 * For weapons, Init fills StateActs with one step function per state. Step then picks a target,
 * chooses which step to run, and applies the heading and movement that step asks for. The Ling
 * energy lives on FromItem: attacks use it up, idling near the owner refills it from the owner,
 * and running out sends the weapon home. KillSelf only marks the weapon invalid and detaches it
 * from its owner; Destroy later frees the scene object and the target lock.
 */
namespace ObnoVo.Fight
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Acts both as an attacker and as an IFaBaoTarget, so enemy weapons can lock onto it, hit it
    /// and knock it back.
    /// </summary>
    public class FabaoBase : IFaBaoTarget
    {
        /// <summary>
        /// Heading in degrees that the step functions set; Step turns Ang toward it at RotSpeed.
        /// Zero degrees points along local up, which is why every atan2 result below has 90
        /// subtracted.
        /// </summary>
        private float TargetAng;
        public float CloudDamage;
        public float Height;
        /// <summary>
        /// Height the weapon drifts toward at 10 units per second; once it is within 0.1, Step
        /// picks a new value between 1 and 5 with a 30% chance per frame.
        /// </summary>
        public float TargetHeight;
        /// <summary>
        /// True while the weapon is out of Ling and must idle near its owner to refill; it cannot
        /// be targeted and does not attack during this time.
        /// </summary>
        public bool NeedLing;
        public ItemThing FromItem;
        /// <summary>
        /// Attack cooldown in seconds, set by HitTarget and counted down in Step; a new Atk only
        /// starts once it is at or below zero.
        /// </summary>
        private float waitcd;
        /// <summary>
        /// Set by WaitAtkStep when the weapon is too close to strike. On the next Step it makes the
        /// current state's action run directly, skipping the idle and move-to-center checks, and is
        /// then cleared.
        /// </summary>
        private bool atkleave;
        private Vector3 knocktarget;
        private float knockrot;
        private float knocktime;
        /// <summary>
        /// Seconds spent in the current attack run. After 2 seconds the turn rate is multiplied by
        /// 1.7^(atkkeep-2), so a long chase can still turn onto its target; HitTarget resets it.
        /// </summary>
        private float atkkeep;
        private GameObject obj;
        private FabaoHelper fabaohelper;
        private JieCloudView cloudview;
        private bool JieRuning;
        /// <summary>
        /// Ling recovery built up while idling; it is only moved from the owner once it reaches
        /// 0.1.
        /// </summary>
        private float addl;
        /// <summary>
        /// Total time spent in BackStep; past 5 seconds the weapon removes itself even if it has
        /// not reached the owner.
        /// </summary>
        private float backt;
        /// <summary>
        /// ID of the last NPC sent the WillFightBodyBeHit event, so each new victim is warned only
        /// once.
        /// </summary>
        private int LastWarning;
        /// <summary>
        /// Maps each state to its per-frame step function. Each function returns whether Step
        /// should then turn and move the weapon along Ang. The None state maps to null, and the
        /// table is only filled for non-cloud weapons.
        /// </summary>
        private Dictionary<g_emFaBaoState, Func<float, bool>> StateActs = new Dictionary<g_emFaBaoState, Func<float, bool>>();
        /// <summary>
        /// Makes the cloud snap above its owner on its first Step even when it would otherwise stay
        /// put.
        /// </summary>
        private bool nopos = true;
        /// <summary>
        /// Countdown to the cloud's next lightning strike; it is re-rolled between 0.2 and 1 second
        /// after each strike.
        /// </summary>
        private float StrikeT = 1f;
        /// <summary>
        /// Speed multiplier used only in Atk. It drops toward 0.4 near the target and is reset to 1
        /// on a hit.
        /// </summary>
        private float speedfix = 1f;

        public int ID { get; private set; }
        public bool IsVaild { get; private set; }
        public Thing Owner { get; private set; }
        public Npc OwnerNpc { get; private set; }
        public IFaBaoTarget Target { get; private set; }
        public g_emFaBaoState State { get; set; }
        public float MoveSpeed { get; private set; }
        public float RotSpeed { get; private set; }
        public Vector3 Pos { get; private set; }
        public float Ang { get; private set; }
        public float AngOffset { get; private set; }
        public g_emFightCamp Camp { get; private set; }
        public float CloudP { get; private set; }
        /// <summary>
        /// Ling is stored on the source item, so weapons created from the same item share it.
        /// </summary>
        public float Ling
        {
            get
            {
                return this.FromItem.LingV;
            }
            set
            {
                // The item only exposes an add method, so the setter adds the difference. For
                // example, setting 30 while LingV is 50 calls AddLing(-20).
                float v = value - this.Ling;
                this.FromItem.AddLing(v);
            }
        }
        public g_emFaBaoMode Mode { get; private set; }
        public bool IsJieCloud
        {
            get
            {
                return Mode == g_emFaBaoMode.Jie;
            }
        }
        public bool IsPractice
        {
            get
            {
                return Mode == g_emFaBaoMode.Practice;
            }
        }

        public Vector3 FB_TargetPos
        {
            get
            {
                return Pos;
            }
        }
        public int FB_ID
        {
            get
            {
                return ID;
            }
        }
        /// <summary>
        /// The grid cell under the weapon's current position.
        /// </summary>
        public int FB_Key
        {
            get
            {
                return GridMgr.Inst.Postion2Key(Pos);
            }
        }
        public g_emFaBaoTargetType FB_Type
        {
            get
            {
                return g_emFaBaoTargetType.FaBao;
            }
        }
        public float MaxLing
        {
            get
            {
                // Base maximum from the item, scaled by the owner's percentage bonus. For example,
                // 100 with a 0.2 bonus gives 120; the result is 100 when there is no owner NPC.
                return FromItem.Fabao.GetProperty(g_emFaBaoP.MaxLing) * (1f + GetOwnerProperty("NpcFight_FabaoMaxLingAddP"));
            }
        }
        public int FB_LockCount { get; set; }

        public bool FB_IsVaild(Npc from, bool checkmod = true)
        {
            // Both parameters are ignored here. A weapon can be hit only while it is active, not
            // refilling, not destroyed and still holds some Ling.
            return State != g_emFaBaoState.Idle && !NeedLing && IsVaild && Ling > 0;
        }

        public float FB_TargetHeight
        {
            get
            {
                return Height;
            }
        }
        public float FB_TargetAng
        {
            get
            {
                return Ang;
            }
        }

        /// <summary>
        /// Has three outcomes. With now=true the weapon is removed at once. An empty Zhen-mode
        /// weapon is destroyed along with its item, with effect 51 shown. Anything else switches to
        /// Back, and BackStep removes it on arrival.
        /// </summary>
        public void Recall(bool now = false)
        {
            if (now)
            {
                KillSelf();
            }
            else if (Mode == g_emFaBaoMode.Zhen && Ling <= 0)
            {
                KillSelf();
                ThingMgr.Instance.RemoveThing(FromItem);

                EffectPool.Instance.GetEffect(51, Pos);
            }
            else
                State = g_emFaBaoState.Back;
        }

        /// <summary>
        /// Reads an owner NPC property bonus, giving 0 for owners that are not NPCs, so the
        /// multipliers below become factors of 1.
        /// </summary>
        private float GetOwnerProperty(string name)
        {
            if (OwnerNpc == null)
                return 0;
            return OwnerNpc.GetProperty(name);
        }

        /// <summary>
        /// Changes Ling and applies the state changes that come from running dry or getting full.
        /// Cloud weapons only have their Ling changed here.
        /// </summary>
        public void AddLing(float v)
        {
            // When the GodFabao option is on, all drains are ignored, while gains still apply.
            if (GameMain.Instance.GodFabao && v < 0)
            {
                return;
            }
            this.Ling += v;

            if (!IsJieCloud)
            {
                if (!NeedLing && Ling <= 0)
                {
                    // If the owner still has Ling to give, the weapon idles to refill. Otherwise
                    // it is recalled, since it has no way to recover.
                    if (Owner.LingV > 0)
                    {
                        NeedLing = true;
                        State = g_emFaBaoState.Idle;
                    }
                    else
                        Recall();
                }
                else
                {
                    // Refilling to the maximum ends the refill phase. The weapon then goes back to
                    // waiting to attack if its old target is still valid. The second FB_IsVaild
                    // argument is false only when the target's ID matches the owner NPC's KillNpc,
                    // or 0 without an owner NPC.
                    if (Ling >= MaxLing)
                    {
                        NeedLing = false;
                        if (Target != null && Target.FB_IsVaild(OwnerNpc, (Target.FB_ID == (OwnerNpc != null ? OwnerNpc.KillNpc : 0)) == false))
                        {
                            State = g_emFaBaoState.WaitAtk;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the charge display only until BeginJieCloud has set JieRuning; later calls are
        /// ignored.
        /// </summary>
        public void SetJieCloudProgress(float p)
        {
            if (cloudview != null && JieRuning == false)
            {
                cloudview.SetP(p);
                CloudP = p;
            }
        }

        /// <summary>
        /// Requires a cloud created by Init; cloudview is null for normal weapons.
        /// </summary>
        public void BeginJieCloud()
        {
            cloudview.Begin();
            JieRuning = true;
        }

        /// <summary>
        /// Mode and FromItem must be assigned first, because IsJieCloud and the property lookups
        /// read them. The scene object must also exist before SetPos, which moves its transform.
        /// </summary>
        public void Init(int id, ItemThing item, Thing _Owner, g_emFaBaoMode mode = g_emFaBaoMode.None)
        {
            Mode = mode;
            FromItem = item;
            MoveSpeed = 0;
            Owner = _Owner;
            OwnerNpc = Owner as Npc;
            ID = id;
            IsVaild = true;

            // Marks the item as deployed; KillSelf clears this flag.
            FromItem.Fabao.IsFighting = true;
            if (IsJieCloud)
            {
                // A cloud gets a JieCloud prefab tinted by the item's element. It gets no state
                // table and no FabaoHelper, so fabaohelper stays null for clouds.
                obj = UnityEngine.Object.Instantiate(Resources.Load("JieCloud")) as GameObject;
                cloudview = obj.GetComponent<JieCloudView>();
                cloudview.SetColor(GameDefine.GetElementColor(FromItem.ElementKind));
            }
            else
            {
                RotSpeed = FromItem.Fabao.GetProperty(g_emFaBaoP.RotSpeed);
                Camp = Owner.Camp;

                // Each state gets a handler here, so the StateActs[State] lookups in Step do not
                // miss for any of these states.
                this.StateActs.Add(g_emFaBaoState.Idle, this.IdleStep);
                this.StateActs.Add(g_emFaBaoState.Move2Center, this.MoveCenterStep);
                this.StateActs.Add(g_emFaBaoState.WaitAtk, this.WaitAtkStep);
                this.StateActs.Add(g_emFaBaoState.Atk, this.AtkStep);
                this.StateActs.Add(g_emFaBaoState.KnockBack, this.KnockBackStep);
                this.StateActs.Add(g_emFaBaoState.Back, this.BackStep);
                this.StateActs.Add(g_emFaBaoState.None, null);
                obj = ResourceLoader.Inst.NewGameObject("Item/ItemFabao");

                fabaohelper = obj.GetComponent<FabaoHelper>();
                fabaohelper.fabao = this;
                fabaohelper.Init(item);
            }
            // A fresh instance starts at the origin, so it appears at the owner's position.
            if (Pos == Vector3.zero)
            {
                SetPos(_Owner.Pos);
            }
            if (!IsJieCloud)
            {
                var speed = FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed) * (1f + GetOwnerProperty("NpcFight_FabaoFlySpeedAddP"));
                // Trail length from the item and owner bonus, divided by the effective fly speed.
                // For example, a length of 10 at speed 20 passes 0.5.
                this.fabaohelper.SetTrailLength(FromItem.Fabao.GetProperty(g_emFaBaoP.TailLenght) * (1f + GetOwnerProperty("NpcFight_FabaoTrailingLengthAddP")) / speed);
                // A normal-mode weapon that starts without Ling begins in the refill phase instead
                // of attacking.
                if (Ling <= 0 && Mode == g_emFaBaoMode.None)
                    NeedLing = true;
                this.fabaohelper.SetTrailIndex(FromItem.Fabao.TrailID);
                this.fabaohelper.SetScale(FromItem.def.TexScale * FromItem.Fabao.GetProperty(g_emFaBaoP.Scale));
            }
            else
            {
                // A cloud always targets its own owner's fight body.
                SetTarget(Owner.FightBody);
            }
        }
        /// <summary>
        /// Keeps the logical position and the scene object in sync.
        /// </summary>
        public void SetPos(Vector3 p)
        {
            Pos = p;
            obj.transform.position = Pos;
        }

        public float GetPower()
        {
            return FromItem.Fabao.GetProperty(g_emFaBaoP.AttackPower) * (1f + GetOwnerProperty("NpcFight_FabaoPowerAddP"));
        }

        /// <summary>
        /// Keeps FB_LockCount on enemy weapons accurate so FindTarget can spread attackers. Counts
        /// change only for non-Zhen attackers whose target is a normal-mode weapon. The old target
        /// is released before the new one is locked. Re-setting the same target or targeting itself
        /// does nothing.
        /// </summary>
        public void SetTarget(IFaBaoTarget target)
        {
            if (target == Target)
                return;
            if (target == (IFaBaoTarget)this)
                return;
            if (Target != null)
            {
                if (Mode != g_emFaBaoMode.Zhen && Target.FB_Type == g_emFaBaoTargetType.FaBao)
                {
                    if ((Target as FabaoBase).Mode == g_emFaBaoMode.None)
                        Target.FB_LockCount--;
                }
            }
            Target = target;
            if (target != null)
            {
                if (Mode != g_emFaBaoMode.Zhen && target.FB_Type == g_emFaBaoTargetType.FaBao)
                {
                    if ((target as FabaoBase).Mode == g_emFaBaoMode.None)
                        target.FB_LockCount++;
                }
            }
        }

        bool CheckEnemyVaild(Npc nt)
        {
            if (OwnerNpc == null)
                return true;
            return OwnerNpc.CheckEnemyVaild(nt);
        }
        /// <summary>
        /// Chooses a target from the opposing camp: Player and Friend look at Enemy, and every
        /// other camp looks at Player. Enemy weapons are tried first, and fight bodies only if none
        /// qualifies and justfb is false. Each candidate is scored, and the highest score wins.
        /// </summary>
        private IFaBaoTarget FindTarget(bool justfb = false)
        {
            IFaBaoTarget findt = null;
            if (IsPractice) return findt;
            // Practice weapons never get a target; that check is just above.
            var findfb = FightMgr.Instance.FabaoMgr.GetFabaosByCamp((Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend) ? g_emFightCamp.Enemy : g_emFightCamp.Player);
            if (findfb != null)
            {
                float weight = float.MinValue;
                foreach (var item in findfb)
                {
                    FabaoBase fab = FightMgr.Instance.FabaoMgr.GetFaBao(item);
                    // Skips weapons that are refilling, empty, locked by more than 2 attackers, or
                    // this weapon itself.
                    if (fab == null || fab.NeedLing || fab.Ling == 0 || fab.FB_LockCount > 2 || fab == this)
                        continue;
                    if (fab.IsJieCloud)
                    {
                        // A running cloud belonging to the same owner is returned at once, so
                        // weapons defend against their own owner's tribulation cloud. Other clouds
                        // are never chosen.
                        if (fab.Owner == Owner && fab.JieRuning)
                        {
                            return fab;
                        }
                        continue;
                    }
                    else if (fab.State == g_emFaBaoState.Idle || fab.State == g_emFaBaoState.None)
                        continue;
                    // Score starts as the negative squared distance and gains 100000 if that
                    // weapon is busy attacking a non-weapon. It loses 10000 per existing lock. For
                    // example, a weapon 30 units away attacking an NPC with one lock scores
                    // -900+100000-10000 = 89100.
                    float we = (-(fab.Pos - Pos).sqrMagnitude);
                    if (fab.Target != null && fab.Target.FB_Type != g_emFaBaoTargetType.FaBao)
                        we += 100000;
                    we -= fab.FB_LockCount * 10000;
                    if (we > weight)
                    {
                        weight = we;
                        findt = fab;
                    }
                }
            }
            // With justfb set, the caller keeps its current body target when no weapon is found,
            // so fight bodies are not searched.
            if (justfb || findt != null)
            {
                return findt;
            }
            var findew = FightMgr.Instance.GetFightBodys((Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend) ? g_emFightCamp.Enemy : g_emFightCamp.Player);
            if (findew != null)
            {
                float weight = float.MinValue;
                foreach (var item in findew)
                {
                    // Skips missing bodies, NPCs that are not in normal health or are hidden for
                    // fights, dead or invalid things, and bodies with more than 2 locks.
                    if (item == null || (item.BodyType == g_emFightBodyType.Npc && (item.Npc.HealthState != g_emNpcHealthState.Normal || item.Npc.CheckSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE) > 0))
                        || item.BindThing.IsDeath || !item.BindThing.IsValid || ((IFaBaoTarget)item).FB_LockCount > 2)
                        continue;
                    if (item.BodyType == g_emFightBodyType.Npc)
                    {
                        if (!CheckEnemyVaild(item.Npc))
                            continue;
                        // Skips monsters that are not attacking. Zhen-mode weapons only go after
                        // disciples who are currently fighting.
                        if (item.Npc.Race.RaceType == g_emNpcRaceType.Monster && !item.Npc.FightBody.IsAttacker)
                            continue;
                        if (Mode == g_emFaBaoMode.Zhen && (!item.Npc.IsDisciple || !item.Npc.FightBody.IsFighting))
                            continue;
                    }
                    // Same nearness score as for weapons. NPCs with the SkillSing flag get a
                    // 100000 bonus, and buildings a 100000 penalty, so they are chosen only when
                    // nothing else is nearer in score.
                    float we = (-(item.BindThing.Pos - Pos).sqrMagnitude);
                    if (item.BodyType == g_emFightBodyType.Npc && item.Npc.HasSpecialFlag(g_emNpcSpecailFlag.SkillSing))
                        we += 100000;
                    we -= ((IFaBaoTarget)item).FB_LockCount * 10000;
                    if (item.BodyType == g_emFightBodyType.Building)
                        we -= 100000;
                    if (we > weight)
                    {
                        weight = we;
                        findt = item;
                    }
                }
            }
            return findt;
        }
        /// <summary>
        /// Per-frame update. A cloud strikes on a timer and follows its owner. A weapon re-targets,
        /// runs one state step, then turns, moves and updates its visuals. Both may then damage a
        /// tall plant or mine under a low-flying normal weapon.
        /// </summary>
        public void Step(float dt)
        {
            if (IsJieCloud)
            {
                // A cloud that has not started yet is dismissed once its owner is gone or dead, is
                // a corpse, is no longer a disciple, or no longer has a pending cloud.
                if (!JieRuning)
                {
                    if (Owner == null || Owner.IsValid == false || Owner.IsDeath || OwnerNpc.IsCorpse || OwnerNpc.IsDisciple == false || OwnerNpc.PropertyMgr.Practice.HaveCloud() == false)
                    {
                        CloudKillSelf();
                        return;
                    }
                }

                var canact = OwnerNpc.CanDoAction;
                if (StrikeT > 0 && JieRuning)
                {
                    StrikeT -= dt;
                    if (StrikeT <= 0)
                    {
                        // Each strike deals and drains one thousandth of CloudDamage. For example,
                        // a CloudDamage of 5000 gives 5 per strike.
                        float df = CloudDamage * 0.001f;
                        if (canact)
                        {
                            // When the owner can act, lightning lands at the owner's cell. With a
                            // 30% chance it also lands on a random terrain cell, and with a 30%
                            // chance a bolt is drawn to the owner's current weapon.
                            for (int i = 0; i < World.RandomRange(1, 3); i++)
                            {
                                Owner.map.StrikePoint(Owner.Key, df, World.RandomRange(0.1f, 0.5f), Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f), 0));
                                AddLing(-df);
                            }
                            if (World.RandomRate(0.3f))
                            {
                                Owner.map.StrikePoint(Owner.map.Terrain.RandomTerrain(Owner.Key, null, !!fabaohelper), df, 0.2f, Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f), 0));
                                AddLing(-df);
                            }
                            if (World.RandomRate(0.3f) && Owner.FightBody.FabaoID != 0)
                            {
                                var fb = FightMgr.Instance.FabaoMgr.GetFaBao(Owner.FightBody.FabaoID);
                                MapRender.Instance.Strike(Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f), 0), fb.Pos);
                            }
                        }
                        else
                        {
                            // When the owner cannot act, only random terrain is struck, and each
                            // bolt drains a flat 100 Ling, which ends the cloud much faster.
                            for (int i = 0; i < World.RandomRange(2, 4); i++)
                            {
                                Owner.map.StrikePoint(Owner.map.Terrain.RandomTerrain(Owner.Key, null, !!fabaohelper), 0.6f, 0.2f, Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f), 0));
                                AddLing(-100);
                            }
                        }
                        // An exhausted cloud removes its view, itself and its item.
                        if (Ling <= 0)
                        {
                            cloudview.Kill();
                            KillSelf();
                            ThingMgr.Instance.RemoveThing(FromItem);
                            return;
                        }
                        else
                        {
                            StrikeT = World.RandomRange(0.2f, 1f);
                        }
                    }
                }
                // The cloud stays 10 units above its owner. It stops following only while running
                // with an owner who cannot act.
                if (nopos || canact || JieRuning == false)
                {
                    nopos = false;
                    SetPos(Owner.Pos + new Vector3(0, 10));
                }
            }
            else
            {
                // An owner that is gone, dead or unable to use magic ends the weapon. An NPC owner
                // also drops the attack weapon at the weapon's current cell, and that item is made
                // inactive.
                if (Owner == null || Owner.IsValid == false || Owner.IsDeath || (OwnerNpc != null && !OwnerNpc.CanDoMagic()))
                {
                    if (OwnerNpc != null)
                    {
                        var atkf = OwnerNpc.Equip.UnEquipItem(g_emEquipType.AtkFabao, true, GridMgr.Inst.Postion2Key(Pos));
                        if(atkf != null)
                            atkf.SetActable(false);
                    }
                    KillSelf();
                    return;
                }
                Vector3 lastpos = Pos;
                // The wait step runs during cooldown in addition to the state's own step, so the
                // heading keeps aiming at the target while waiting.
                if (waitcd > 0)
                {
                    waitcd -= dt;
                    if (State != g_emFaBaoState.Back)
                        StateActs[g_emFaBaoState.WaitAtk](dt);
                }
                // Flight speed is capped at 200. During an attack it is scaled by speedfix but
                // never below 10. MoveSpeed eases toward it, closing about dt of the gap per
                // frame.
                float rspeed = Mathf.Min(200, FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed) * (1 + GetOwnerProperty("NpcFight_FabaoFlySpeedAddP")));
                if (State == g_emFaBaoState.Atk)
                    rspeed = Mathf.Max(rspeed * speedfix, 10);

                MoveSpeed = Mathf.Lerp(MoveSpeed, rspeed, 1 * dt);
                RotSpeed = FromItem.Fabao.GetProperty(g_emFaBaoP.RotSpeed) * (1 + GetOwnerProperty("NpcFight_FabaoTurnSpeedAddP"));
                if (State != g_emFaBaoState.Back && !NeedLing)
                {
                    // Re-targets when the target is missing or invalid, and also every frame the
                    // weapon is not attacking while aimed at a fight body. That lets a waiting
                    // weapon switch to an enemy weapon.
                    if (Target == null || Target.FB_IsVaild(OwnerNpc, (Target.FB_ID == (OwnerNpc != null ? OwnerNpc.KillNpc : 0)) == false) == false ||
                         (State != g_emFaBaoState.Atk && Target.FB_Type == g_emFaBaoTargetType.FightBody))
                    {
                        // When the current body target is still valid, only enemy weapons are
                        // searched, and the body is kept if none is found.
                        bool flag = Target != null && Target.FB_IsVaild(OwnerNpc, (Target.FB_ID == (OwnerNpc != null ? OwnerNpc.KillNpc : 0)) == false) && Target.FB_Type == g_emFaBaoTargetType.FightBody;
                        var nft = FindTarget(flag);
                        if (nft != null || !flag)
                            SetTarget(nft);
                        if (Target == null)
                            State = g_emFaBaoState.Idle;
                        else
                            State = g_emFaBaoState.WaitAtk;
                    }
                }
                AngOffset = 0;
                bool flagmove2 = true;
                // Knockback, Back and the frame after atkleave run their state step directly.
                // Other states first go through the overrides below.
                if (State != g_emFaBaoState.KnockBack && State != g_emFaBaoState.Back && !atkleave)
                {
                    bool used = false;
                    if (!NeedLing && Target != null && State != g_emFaBaoState.WaitAtk)
                    {
                        if (Target.FB_IsVaild(OwnerNpc, (Target.FB_ID == (OwnerNpc != null ? OwnerNpc.KillNpc : 0)) == false) == true && Target.FB_Type == g_emFaBaoTargetType.FaBao)
                        {
                            // When fighting an enemy weapon more than 50 units (2500 squared) from
                            // the midpoint between the owner and that weapon, the weapon flies
                            // toward the midpoint first. This keeps duels near the owner. Zhen
                            // weapons skip this.
                            if ((Pos - (Owner.Pos + Target.FB_TargetPos) / 2).sqrMagnitude > 2500 && Mode != g_emFaBaoMode.Zhen)
                            {
                                flagmove2 = StateActs[g_emFaBaoState.Move2Center](dt);
                                if (waitcd <= 0 && State == g_emFaBaoState.WaitAtk)
                                    StateActs[g_emFaBaoState.WaitAtk](dt);
                                used = true;
                            }
                        }
                    }

                    // Refilling, or straying more than 50 units from the owner while not waiting
                    // to attack, forces the idle step, which pulls the weapon home.
                    if (NeedLing == true || (Mode != g_emFaBaoMode.Zhen && State != g_emFaBaoState.WaitAtk && (Pos - Owner.Pos).sqrMagnitude > 2500))
                    {
                        flagmove2 = StateActs[g_emFaBaoState.Idle](dt);
                    }
                    else
                        if (!used)
                    {
                        var sa = StateActs[State];
                        if (sa != null)
                        {
                            flagmove2 = sa(dt);
                        }
                    }
                }
                else
                {
                    atkleave = false;
                    var sa = StateActs[State];
                    if (sa != null)
                    {
                        flagmove2 = sa(dt);
                    }
                }

                // The transform shows the pose from the end of the previous frame's movement; Pos
                // and Ang change below.
                obj.transform.SetPositionAndRotation(Pos, Quaternion.Euler(0, 0, Ang));
                Height = Mathf.MoveTowards(Height, TargetHeight, 10f * dt);
                fabaohelper.SetHeight(Height);
                if (flagmove2)
                {
                    // Turn rate is boosted during long attacks and tripled while returning.
                    // AngOffset adds the per-step jitter after the turn.
                    Ang = Mathf.MoveTowardsAngle(Ang, TargetAng, RotSpeed * (atkkeep > 2 ? Mathf.Pow(1.7f, atkkeep - 2) : 1f) * (State == g_emFaBaoState.Back ? 3 : 1) * dt) + AngOffset;
                    float sp = 1;
                    // Moving faster while changing height. For example, a gap of 3 between Height
                    // and TargetHeight gives a factor of 1.2.
                    if (TargetHeight != 0)
                        sp = 1 + Mathf.Abs(Height - TargetHeight) / 15f;
                    Pos += Quaternion.Euler(0, 0, Ang) * Vector2.up * MoveSpeed * sp * dt;
                }
                if (Mathf.Abs(Height - TargetHeight) < 0.1f && World.RandomRate(0.3f))
                    TargetHeight = World.RandomRange(1f, 5f);
                if (State != g_emFaBaoState.KnockBack)
                {
                    // The helper is aimed 10 units ahead along the frame's movement; this is
                    // skipped while being knocked back.
                    var dir = (Pos - lastpos).normalized;
                    fabaohelper.SetTarget(lastpos + dir * 10);
                }
                if (NeedLing)
                {
                    fabaohelper.SetLineEnable(false);
                }
                else
                {
                    fabaohelper.SetLineEnable(true);
                }
            }
            // A normal-mode weapon flying below height 2 has a 0.5% chance per frame to hit a tall
            // plant or mine in its cell for 299 damage. The plant is harvested, dropped and
            // removed once its HP falls to 10 or below.
            if (Mode == g_emFaBaoMode.None && Height < 2 && World.RandomRate(0.005f))
            {
                var gk = GridMgr.Inst.Postion2Key(Pos);
                if (GridMgr.Inst.KeyVaild(gk))
                {
                    var plant = World.Instance.map.Things.GetThingAtGrid(GridMgr.Inst.Postion2Key(Pos), g_emThingType.Plant) as PlantThing;
                    if (plant != null)
                    {
                        if (plant.def.Plant.Kind == g_emPlantKind.HighPlant || plant.def.Plant.Kind == g_emPlantKind.Mine)
                        {
                            EffectPool.Instance.GetEffect(10000, Pos, 2f);
                            plant.ReduceDamage(299, OwnerNpc, FromItem.ElementKind, g_emDamageSource.Attack);
                            if (plant.Hp <= 10)
                            {
                                if (plant.def.Plant.Kind == g_emPlantKind.HighPlant && plant.View != null)
                                {
                                    plant.View.CutEnd();
                                }
                                plant.DoHarvest(null, false);
                                plant.DoDrop(null, false);
                                if (plant.def.Plant.Kind == g_emPlantKind.HighPlant)
                                    plant.CutRemove();
                                else
                                    ThingMgr.Instance.RemoveThing(plant);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends home weapons that should not fight. Otherwise it flies toward the owner, then
        /// circles slowly while moving Ling from the owner. It returns false near the owner because
        /// it moves the weapon itself.
        /// </summary>
        private bool IdleStep(float dt)
        {
            // A normal weapon whose NPC owner is out of combat returns unless the owner has the
            // BrokenNeck flag; an ownerless one always returns. Practice weapons always return.
            if (Mode == g_emFaBaoMode.None && (OwnerNpc == null || OwnerNpc.FightBody.IsFighting == false && OwnerNpc.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck) == false))
            {
                State = g_emFaBaoState.Back;
                return true;
            }
            if (Mode == g_emFaBaoMode.Practice)
            {
                State = g_emFaBaoState.Back;
                return true;
            }
            TargetHeight = 0;
            Vector3 dir = (Owner.ViewPos - Pos).normalized;
            // Beyond 10 units (100 squared) from the owner, it only sets the heading and lets Step
            // fly it there. A Zhen weapon with Ling resumes waiting to attack if its target is
            // valid, and one without Ling is recalled.
            if ((Pos - Owner.ViewPos).sqrMagnitude >= 100)
            {
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
                if (Mode == g_emFaBaoMode.Zhen)
                {
                    if (Ling > 0)
                    {
                        if (Target != null && Target.FB_IsVaild(OwnerNpc, (Target.FB_ID == (OwnerNpc != null ? OwnerNpc.KillNpc : 0)) == false) == true)
                        {
                            NeedLing = false;
                            State = g_emFaBaoState.WaitAtk;
                        }
                    }
                    else
                        Recall();
                }
            }
            else
            {
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
                Ang = Mathf.LerpAngle(Ang, TargetAng, 4 * dt);
                // Near the owner it turns quickly and creeps forward at a fixed 10 units per
                // second, which makes it circle.
                Pos += Quaternion.Euler(0, 0, Ang) * Vector2.up * 10 * dt;
                // Recovery per frame is LingRecover times the owner bonus times dt. It is
                // transferred only in chunks of at least 0.1, only while the owner holds more than
                // the chunk, and only while the weapon is below MaxLing.
                float addp = FromItem.Fabao.GetProperty(g_emFaBaoP.LingRecover) * (1f + GetOwnerProperty("NpcFight_FabaoLingRecoverAddP")) * dt;
                addl += addp;
                if (addl >= 0.1f && Owner.LingV > addl && Ling < MaxLing)
                {
                    AddLing(addl);
                    Owner.AddLing(-addl);
                    addl = 0;
                }
                else
                {
                    // When no transfer happens this frame, the refill phase ends. The weapon
                    // resumes waiting if it has Ling and a valid target, and is recalled if it is
                    // empty.
                    if (NeedLing)
                    {
                        NeedLing = false;
                        if (Ling > 0)
                        {
                            if (Target != null && Target.FB_IsVaild(OwnerNpc, (Target.FB_ID == (OwnerNpc != null ? OwnerNpc.KillNpc : 0)) == false) == true)
                            {
                                State = g_emFaBaoState.WaitAtk;
                            }
                        }
                        else
                            Recall();
                    }
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Steers toward the owner's view position at the weapon's own depth. It removes itself
        /// within 1 unit or after 5 seconds of accumulated returning.
        /// </summary>
        private bool BackStep(float dt)
        {
            backt += dt;
            TargetHeight = 0;
            Vector3 epos = Owner.ViewPos;
            epos.z = Pos.z;
            Vector3 dir = (epos - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            float sr = (Pos - epos).sqrMagnitude;
            if (sr <= 1 || backt > 5)
            {
                KillSelf();
            }
            return true;
        }
        /// <summary>
        /// Aims at the midpoint between owner and target with ±5 degrees of jitter. Step only uses
        /// this state through the far-duel override.
        /// </summary>
        private bool MoveCenterStep(float dt)
        {
            Vector3 tpos = (Owner.ViewPos + Target.FB_TargetPos) / 2f;
            Vector3 dir = (tpos - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            AngOffset = World.RandomRange(-5f, 5f);
            return true;
        }

        /// <summary>
        /// Slides toward knocktarget while spinning down. It returns false so Step does not add
        /// forward movement.
        /// </summary>
        private bool KnockBackStep(float dt)
        {
            if (knocktarget == Vector3.zero || knocktime == 0)
            {
                State = g_emFaBaoState.WaitAtk;
                // A knockback without a destination or duration ends at once. fabaohelper converts
                // to bool through UnityEngine.Object's implicit operator.
                return fabaohelper;
            }
            // Lerping by knocktime*dt closes that share of the remaining gap each frame, so the
            // slide slows as it nears the point. For example, t=7 at dt=0.02 covers 14% per frame.
            Vector3 newPos = Vector3.Lerp(Pos, knocktarget, knocktime * dt);
            newPos.z = 0;
            Pos = newPos;
            float r1 = 0;
            knockrot = Mathf.SmoothDampAngle(knockrot, 0, ref r1, 0.3f);
            Ang += knockrot * dt;
            if ((Pos - knocktarget).sqrMagnitude <= 1)
            {
                State = g_emFaBaoState.WaitAtk;
            }
            return false;
        }
        /// <summary>
        /// Decides whether there is room to begin an attack run. A target that is no longer valid
        /// is dropped, and Step then searches again.
        /// </summary>
        private bool WaitAtkStep(float dt)
        {
            if (Target == null || Target.FB_IsVaild(OwnerNpc, (Target.FB_ID == (OwnerNpc != null ? OwnerNpc.KillNpc : 0)) == false) == false)
            {
                SetTarget(null);
                return true;
            }
            float tdis = (Pos - Target.FB_TargetPos).sqrMagnitude;
            // Distance flown while turning 180 degrees. For example, RotSpeed 360 and FlySpeed 20
            // give 0.5 s × 20 = 10 units. The weapon only starts Atk once at least that far away,
            // so it can turn and strike head-on.
            float slength = 180 / RotSpeed * FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed);
            if (tdis >= slength * slength)
            {
                Vector3 dirt = (Target.FB_TargetPos - Pos).normalized;
                TargetAng = Mathf.Atan2(dirt.y, dirt.x) * Mathf.Rad2Deg - 90;
                if (waitcd <= 0)
                {
                    State = g_emFaBaoState.Atk;
                }
            }
            else
            {
                // Too close to start a run: the next Step flies straight on with up to 8 degrees
                // of jitter to open distance.
                atkleave = true;
                AngOffset = World.RandomRange(-8f, 8f);
            }
            return true;
        }

        /// <summary>
        /// Homes in on the target's position and height and hits it when close. It also warns and
        /// provokes NPC targets once they are within 10 units.
        /// </summary>
        private bool AtkStep(float dt)
        {
            atkkeep += dt;
            TargetHeight = Target.FB_TargetHeight;
            Vector3 epos = Target.FB_TargetPos;
            Vector3 dir = (epos - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            AngOffset = World.RandomRange(-1f, 1f);
            Vector3 tpos = Target.FB_TargetPos;
            tpos.z = Pos.z;
            float dis = (Pos - tpos).sqrMagnitude;
            // An idle NPC of another camp that can use magic is pulled into a fight with the
            // owner, and the warning event fires once per victim.
            if (OwnerNpc != null && Target.FB_Type == g_emFaBaoTargetType.FightBody && dis <= 100)
            {
                var fb = Target as FightBody;
                if (fb.Npc != null)
                {
                    if (!fb.IsFighting && fb.Npc.Camp != OwnerNpc.Camp && fb.Npc.CanDoMagic())
                        fb.Npc.FightWith(OwnerNpc, false);
                    if (LastWarning != fb.Npc.ID)
                    {
                        LastWarning = fb.Npc.ID;
                        EventMgr.Instance.EventTrigger(g_emEvent.WillFightBodyBeHit, fb.Npc, false, Vector3.zero, OwnerNpc);
                    }
                }
            }
            // Hit radius is the frame's travel distance but at least 1, compared against the
            // squared distance.
            if (dis <= Mathf.Max(1, MoveSpeed * dt))
            {
                HitTarget();
                atkkeep = 0;
                speedfix = 1f;
            }
            else if (dis < 10)
            {
                // Slows down close in so the weapon does not overshoot. For example, a squared
                // distance of 5 gives speedfix 0.7.
                speedfix = Mathf.Lerp(0.4f, 1f, dis / 10);
            }
            return true;
        }
        /// <summary>
        /// Starts the cooldown: AttackRate scaled by the owner bonus and a random factor from 0.8
        /// to 1.2. Practice weapons stop here without dealing damage.
        /// </summary>
        private void HitTarget()
        {
            waitcd = World.RandomRange(0.8f, 1.2f) * FromItem.Fabao.GetProperty(g_emFaBaoP.AttackRate) * (1f + GetOwnerProperty("NpcFight_FabaoCoolDownAddP"));
            if (IsPractice) return;
            var sucess = Target.FB_BeHit(this);
            int effindex = 10000;
            // Weapon hitting weapon: both sides take FB_BeHit, each knocked away from the other,
            // and an effect is shown.
            if (Target.FB_Type == g_emFaBaoTargetType.FaBao)
            {
                var effect = EffectPool.Instance.GetEffect(effindex, Pos, 2f);
                var tfb = Target as FabaoBase;
                FB_BeHit(tfb);
            }
            else
            {
                Vector3 dkdir = (Target.FB_TargetPos - Pos).normalized;
                // Against a body, a successful hit bounces 2 units straight back without spin. A
                // failed one bounces 5 units with slight deviation and spin.
                if (sucess)
                {
                    KnockBack(dkdir, 2, 0, 5);
                }
                else
                {
                    dkdir = Quaternion.Euler(0, 0, World.RandomRange(-5f, 5f)) * dkdir;
                    KnockBack(dkdir, 5, 500, 7);
                }
            }
        }
        /// <summary>
        /// Removes the cloud's view, the weapon and its source item together.
        /// </summary>
        public void CloudKillSelf()
        {
            cloudview.Kill();
            KillSelf();
            ThingMgr.Instance.RemoveThing(FromItem);
        }
        /// <summary>
        /// Does not destroy the scene object or release the target lock; Destroy does both.
        /// </summary>
        public void KillSelf()
        {
            FromItem.Fabao.IsFighting = false;
            IsVaild = false;
            if (Owner != null && Owner.FightBody != null)
            {
                Owner.FightBody.RemoveFabaoID(ID);
            }
        }
        public void Destroy()
        {
            if (this.obj != null)
            {
                ResourceLoader.Destroy(this.obj, 0f);
                this.obj = null;
            }
            SetTarget(null);
        }
        /// <summary>
        /// Sets up the KnockBackStep slide: a destination dis units along dir, an initial spin r,
        /// and a lerp rate t.
        /// </summary>
        private void KnockBack(Vector3 dir, float dis, float r = 1000, float t = 0.1f)
        {
            knocktarget = Pos + dir * dis;
            knockrot = r;
            knocktime = t;
            State = g_emFaBaoState.KnockBack;
        }
        /// <summary>
        /// Applies another weapon's hit to this one: it stops, plays a sound and is knocked away
        /// from the attacker. It then loses Ling according to the attacker's state. It always
        /// reports success.
        /// </summary>
        public bool FB_BeHit(FabaoBase fabao)
        {
            MoveSpeed = 0;
            float knock = 1f;
            GameWatch.Instance.PlaySound(Pos, "Sound/Fight/fabao" + World.RandomRange(1, 4));
            Vector3 kn = (Pos - fabao.FB_TargetPos).normalized;
            kn = Quaternion.Euler(0, 0, World.RandomRange(-10f, 10f)) * kn;
            // Knockback strength is 1 plus the attacker's knockback bonuses minus this weapon's
            // resistances, clamped to between 0 and 3. For example, 1+0.5-0.2 = 1.3 gives a
            // 6.5-unit slide, spin 2600 and rate 9.1. At 0 there is no knockback.
            float kb = Mathf.Max(1 + fabao.FromItem.Fabao.GetProperty(g_emFaBaoP.KnockBackAddition) + fabao.GetOwnerProperty("NpcFight_FabaoRepelDistanceAddV")-
                FromItem.Fabao.GetProperty(g_emFaBaoP.KnockBackResistance) - GetOwnerProperty("NpcFight_FabaoRepelResistanceAddV"), 0);
            if (kb > 0)
            {
                kb = Mathf.Min(kb, 3);
                KnockBack(kn, 5 * knock * kb, 2000 * kb * knock, 7 * knock * kb);
            }
            // A hit from an attacking weapon costs its full power and makes this weapon target the
            // attacker, unless it is already fighting a weapon. A hit from a non-attacking weapon
            // costs half its power, or 2% of CloudDamage from a cloud.
            if (fabao.State == g_emFaBaoState.Atk)
            {
                AddLing(-fabao.GetPower());
                if (Target == null || Target.FB_Type == g_emFaBaoTargetType.FightBody)
                    SetTarget(fabao);
            }
            else
            {
                knock = 0.5f;
                if (fabao.IsJieCloud)
                {
                    AddLing(-fabao.CloudDamage * 0.02f);
                }
                else
                {
                    AddLing(-fabao.GetPower() * 0.5f);
                }
            }
            return true;
        }
    }
}
