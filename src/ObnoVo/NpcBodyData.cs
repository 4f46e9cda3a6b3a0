/*
 * Models an NPC's body as a tree of parts built from a named body definition, tracks the damages
 * on those parts, and turns them into an overall health value each tick. The constructor builds
 * the part tree and the per-kind weight tables that RandomPart uses to pick a weighted hit.
 * AddDamage, BrokenPart, CutPart and RemovePart lower part integrity and push pain and property
 * changes into the owner's base data, while RemoveDamage and RevivePart reverse them. Step
 * advances each damage's progress, moves damages along their Previous/Next stages, recomputes
 * HealthValue and calls Kill at zero. AfterLoad reapplies saved damages onto parts built at full
 * integrity, so it expects a freshly constructed instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.Modifier;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Holds all body state for one NPC. Mgr.me is the owning NPC, and every flag, mood, command
	/// and death call goes through it, so Mgr must be set before InitParts runs.
	/// </summary>
	public class NpcBodyData
	{
        public NpcPropertyMgr Mgr;
        /// <summary>
        /// Next ID for a new damage. AddDamage post-increments it, so IDs start at 1 and are unique
        /// within this body. It is saved and restored so that loaded damages and new ones never
        /// share an ID.
        /// </summary>
        public int sDamageID = 1;

		public NpcBodyData(NpcPropertyMgr mgr,string bodyname)
		{
            Mgr = mgr;
			// BodyRoot gets no def of its own. GetWeight therefore treats it as weight 1 for its
			// direct children.
			BodyDef bdefs = NpcMgr.Instance.GetBodyDef(bodyname);
            BodyRoot = new NpcBodyPart();
            InitGroup(bdefs);
            InitParts(BodyRoot,bdefs.Part.Parts);

            // Sums part weights for random hit selection. tolweight counts only parts whose kind
            // is not None, while m_mapKindWeight keeps a total for every kind, None included.
            // Example: two Bone parts weighing 0.2 and 0.1 give m_mapKindWeight[Bone] = 0.3 and
            // add 0.3 to tolweight.
            foreach (var item in this.m_mapName2Part)
            {
                float weight = item.Value.GetWeight();
                if(item.Value.def.Kind != g_emBodyPartKind.None)
                {
                    tolweight += weight;
                }
                
                if (!m_mapKindWeight.ContainsKey((int)item.Value.def.Kind))
                {
                    m_mapKindWeight[(int)item.Value.def.Kind] = weight;
                }
                else
                {
                    m_mapKindWeight[(int)item.Value.def.Kind] += weight;
                }
            }

            
            // Starts at full health; Step recomputes it from the damages every tick.
            HealthValue = 1f;
		}

        public NpcBodyPart BodyRoot
        {
            get; private set;
        }
        // 0-1
        public float HealthValue
        {
            get; private set;
        }
        

        /// <summary>
        /// Reset at the start of every Step and set again only when a Deadly part carries more than
        /// 0.7 total damage value.
        /// </summary>
        public bool Dying
        {
            get; private set;
        }
        public bool Dead
        {
            get; private set;
        }
        /// <summary>
        /// Set by Kill while the NPC has the MapExploring flag. CheckWaitDie later carries out the
        /// deferred death.
        /// </summary>
        public bool WaitDead
        {
            get; private set;
        }
       
        /// <summary>
        /// Copies groups, health state, elixirs, removed part names and all registered damages into
        /// a new save record on data.
        /// </summary>
        public void GetSaveData(SL_NpcPropertyMgr data)
        {
            data.BodyData = new SL_NpcBodyData();
            SL_NpcBodyData bodydata = data.BodyData;
		
            bodydata.DID = this.sDamageID;
            
            bodydata.Groups = this.m_mapGroups;
            bodydata.HealthValue = HealthValue;
            bodydata.Dying = Dying;
            bodydata.Dead = Dead;
            bodydata.Elixirs = m_mapElixirs;

            // Removed parts are stored by name only; AfterLoad looks each one up again with
            // GetPart.
            foreach (NpcBodyPart part in this.RemovedParts)
            {
                bodydata.RemoveParts.Add(part.def.Name);
            }

            // Each registered damage is saved whole. Its Part field has no JsonProperty attribute,
            // so AfterLoad rebinds it from PartName.
            foreach (var item in this.m_DamageID)
            {
                NpcDamage damage = item.Value;
                bodydata.Damages.Add(damage);
            }
          
            
        }

        /// <summary>
        /// Advances the dictionary enumerator rdm times from before the first entry, so rdm = 1
        /// returns the first entry in enumeration order and rdm = Count the last. Returns null when
        /// no damage exists.
        /// </summary>
        public NpcDamage GetRandomDamage()
        {
            if(this.m_DamageID.Count == 0)
            {
                return null;
            }
            var em = m_DamageID.GetEnumerator();
            int rdm = World.RandomRange(1, m_DamageID.Count+1);
            for (int i = 0; i < rdm; i++)
            {
                em.MoveNext();
            }
            return em.Current.Value;
        }

        /// <summary>
        /// Restores state saved by GetSaveData onto a body already built by the constructor. A
        /// missing body record marks the NPC dead and dying rather than leaving it at full health.
        /// </summary>
        public void AfterLoad(SL_NpcPropertyMgr data)
        {
            SL_NpcBodyData bodydata = data.BodyData;
			
            if(bodydata != null)
            {
                sDamageID = bodydata.DID;
             
                m_mapGroups = bodydata.Groups;
                Dead = bodydata.Dead ;
                Dying = bodydata.Dying ;
                HealthValue = bodydata.HealthValue;
                
                // A save may hold no elixir map. Replacing null with an empty map keeps Step and
                // AddElixir working.
                m_mapElixirs = bodydata.Elixirs;
                if(m_mapElixirs == null)
                {
                    m_mapElixirs = new Dictionary<string, ElixirTreatTreatData>();
                }

                // Each saved damage is relinked to its part by name and registered under its saved
                // ID. Its last applied value lastuvalue is then subtracted from the part's
                // integrity again, because the freshly built parts start at 1. Only integrity is
                // rebuilt here; BrokenPart is not called.
                foreach (var damage in bodydata.Damages)
                {
                    NpcBodyPart part = GetPart(damage.PartName);
                    damage.Part = part;
                    m_DamageID[damage.ID] = damage;
                    part.Damages.Add(damage);
                    if (!DamageParts.Contains(part))
                    {
                        DamageParts.Add(part);
                    }

                    part.Integrity -= damage.lastuvalue;

                    // As in BrokenPart, Flesh and Meridian parts are held at 0.01 instead of
                    // reaching zero.
                    if (part.Integrity <= 0f)
                    {
                        if (part.def.Kind == g_emBodyPartKind.Flesh || part.def.Kind == g_emBodyPartKind.Meridian)
                        {
                            part.Integrity = 0.01f;
                        }
                    }
                }

                

                // Removed parts are applied after the damages. Their integrity therefore ends at
                // 0, and they leave DamageParts even if a damage added them above. RemovePart is
                // not called, so children and special flags are not changed here.
                foreach (string name in bodydata.RemoveParts)
                {
                    NpcBodyPart part = GetPart(name);
                    part.Integrity = 0f;
                    RemovedParts.Add(part);
                    DamageParts.Remove(part);
                }

               
            }
            else
            {
                Dead = true;
                Dying = true;
            }
        }

        /// <summary>
        /// Unknown names count as not broken. Any known part at or below zero integrity counts as
        /// broken, removed parts included.
        /// </summary>
        public bool PartIsBroken(string name)
        {
            NpcBodyPart part = GetPart(name);
            if (part == null) return false;

            return part.Integrity <=0 ;
        }

        /// <summary>
        /// Creates one entry per defined group, starting at Value 0 with the defined cap;
        /// EffectPartFunction later fills Value. A duplicate group name makes Dictionary.Add throw.
        /// </summary>
        private void InitGroup(BodyDef def)
        {
            if (def.Groups != null)
            {
                foreach (BodyDefGroupDef group in def.Groups)
                {
                    m_mapGroups.Add(group.Name, new PartGroupData() { MaxValue = group.MaxValue ,Value = 0});
                }
            }
        }
        /// <summary>
        /// Builds the part tree recursively, depth first, registering each part by name and by
        /// kind. A part of kind None becomes its own Root; every other part takes its parent's
        /// Root. Non-None children of BodyRoot therefore get BodyRoot.Root, which is never assigned
        /// and stays null. A later duplicate name replaces the earlier entry in m_mapName2Part, but
        /// both parts stay in the tree.
        /// </summary>
        private void InitParts(NpcBodyPart root, List<BodyPartDef> defs)
        {
            if (defs == null || defs.Count == 0) return;

            for (int i = 0;i < defs.Count; i++)
            {
                BodyPartDef def = defs[i];
                NpcBodyPart part = new NpcBodyPart();
                part.def = def;
				part.Owner = Mgr.me;
                part.Parent = root;
                if(def.Kind == g_emBodyPartKind.None)
                {
                    part.Root = part;
                }
                else
                {
                    part.Root = root.Root;
                }
                part.Integrity = 1;
                m_mapName2Part[def.Name] = part;
                if (!m_mapKind2Part.ContainsKey((int)def.Kind))
                {
                    m_mapKind2Part[(int)def.Kind] = new List<NpcBodyPart>();
                }
                m_mapKind2Part[(int)def.Kind].Add(part);
                

                InitParts(part, def.Parts);
                // A child is attached only after its own subtree is built, so the order of Child
                // follows the definition order.
                root.Child.Add(part);
            }
        }
        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public NpcBodyPart GetPart(string name)
        {
            NpcBodyPart part;
            m_mapName2Part.TryGetValue(name, out part);
            return part;
        }
        /// <summary>
        /// Creates a damage of the named definition on a part at progress p, clamped to 0..1, and
        /// applies its effects. Returns null when the part is missing, at zero integrity or
        /// removed, or is Genitals on a female NPC. damagefixmin and damagefixmix replace the
        /// definition's value range when they are positive.
        /// </summary>
        public NpcDamage AddDamage(NpcBodyPart part, string name,float p = 1f,bool makemood = true,bool fight = false,float damagefixmin = 0f,float damagefixmix = 0f)
        {
            if (part == null || part.Integrity == 0f || RemovedParts.Contains(part)) return null;
            if(part.def.Name == "Genitals" && Mgr.me.Sex == g_emNpcSex.Female)
            {
                return null;
            }
            p = Mathf.Clamp(p, 0f, 1f);
            NpcDamageDef def = NpcMgr.Instance.GetDamageDef(name);
            GException.G_Assert(def != null, name);

            // With AllGod on, the damage is still created, but at progress 0. GetValue then gives
            // its minimum, and the pain added is scaled by 0.
            if (GameMain.Instance.AllGod) p = 0;

			// Only these three named damages, and only on the player's own non-visitor NPCs, are
			// reported to GameWatch.
			if (Mgr.me.IsPlayerThing && !Mgr.me.IsVistor)
            {
                if (name == "Toothache" || name == "Hemorrhoids" || name == "ForgLick")
                {
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Damge, name);
                }
            }

            NpcDamage damage = new NpcDamage();
            damage.def = def;
            damage.Progress = p;
            damage.Part = part;
            damage.PartName = part.def.Name;
            damage.ValueMin = damagefixmin;
            damage.ValueMax = damagefixmix;
            // lastuvalue and lastpvalue record what was applied to integrity and to pain. Later
            // updates and RemoveDamage can then apply or reverse only the difference.
            damage.lastuvalue = damage.GetValue();
            damage.lastpvalue = damage.GetProgress();
            part.Damages.Add(damage);

            if (def.Pain != 0)
            {
                // The pain added is def.Pain times progress. Example: Pain 10 at progress 0.5 adds
                // 5, and RemoveDamage later subtracts Pain * lastpvalue to undo it.
                Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, def.Pain * damage.GetProgress(), 0f);
            }

            if (damage.lastuvalue != 0)
            {
				// A nonzero value lowers the part's integrity by that amount. If integrity reaches
				// zero, the part is cut, which may kill the NPC or add a whole-body Wound through
				// CutPart.
				this.BrokenPart(part, damage.GetValue(), makemood, damage);
            }

            // Checked after BrokenPart, so a part that was just cut is not put back into
            // DamageParts.
            if (part.Integrity != 0f && !this.DamageParts.Contains(part))
            {
                this.DamageParts.Add(part);
            }
            if (makemood && Mgr.me.AtG)
            {
                if (Mgr.me.IsPlayerThing)
                {
                    MsgMgr.Instance.AddMsg(12, Mgr.me);

                    if (def.Lable == g_emDamageLable.None)
                    {
                        UILogicMgr.Instance.ShowMiniHelp(28);
                    }
                    else
                    {
                        UILogicMgr.Instance.ShowMiniHelp(29);
                    }
                }
				
                Mgr.me.AddMood("Health1");
            }

            // In a fight, the equipment of a Wisdom-race NPC in the Root part's slot takes damage
            // scaled by the hit part's weight times p.
            if (fight && Mgr.me.Race.RaceType == g_emNpcRaceType.Wisdom && part.Root != null && part.Root.def.EquipType != g_emEquipType.None)
            {
                Mgr.me.Equip.DamageBroken(part.Root.def.EquipType, part.GetWeight() * p);
            }

            // Labels whose int value lies between 2 and 999 raise a counter flag. RemoveDamage and
            // RemovePart lower it with the same range test, so the three checks have to stay in
            // step.
            if ((int)damage.def.Lable > 1 && (int)damage.def.Lable < 1000)
            {
                Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE, 1);
            }

            // The ID is taken only at the end, so an early null return never uses up an ID.
            damage.ID = sDamageID++;
            m_DamageID[damage.ID] = damage;
            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, Mgr.me);

            return damage;
        }

        /// <summary>
        /// Name-based overload. An unknown part name gives a null part and therefore a null result.
        /// </summary>
        public NpcDamage AddDamage(string partname, string name, float p = 1f, bool makemood = true, bool fight = false, float damagefixmin = 0f, float damagefixmix = 0)
        {
            NpcBodyPart part = GetPart(partname);
            return AddDamage(part,name,p,makemood,fight,damagefixmin,damagefixmix);
        }
        public NpcDamage GetDamage(int id)
        {
            NpcDamage damage;
            m_DamageID.TryGetValue(id, out damage);
            return damage;
        }

        /// <summary>
        /// Revives only the removed parts marked Deadly. They are collected into a separate list
        /// first, because RevivePart removes entries from RemovedParts, which cannot change during
        /// its own foreach. Clears Dead but leaves Dying and WaitDead as they are.
        /// </summary>
        public void Revive2PuppetBody()
        {
            if (RemovedParts == null)
            {
                return;
            }
            List<NpcBodyPart> removeParts = new List<NpcBodyPart>();
            foreach (NpcBodyPart part in RemovedParts)
            {
                if (part.def.Deadly > 0)
                {
                    removeParts.Add(part);
                }
            }

            foreach (NpcBodyPart part in removeParts)
            {
                RevivePart(part);
            }

            Dead = false;
        }

        /// <summary>
        /// Ignores unknown IDs and damages that are already invalidated.
        /// </summary>
        public void RemoveDamage(int id)
        {
            NpcDamage damage = this.GetDamage(id);
            if (damage == null || !damage.IsVaild) return;

            this.RemoveDamage(damage);
        }

        

        /// <summary>
        /// Returns the damage with the shortest remaining TreatDuration among those on parts of the
        /// listed kinds, or null when none match; Any in the list matches every part. Damages with
        /// no treatment running have TreatDuration at or below 0, so they come first.
        /// </summary>
        public NpcDamage GetTreatDamage(List<g_emBodyPartKind> kinds)
        {
			List<NpcDamage> damages = new List<NpcDamage>();
            foreach (var item in m_DamageID)
            {
                if (kinds.Contains(g_emBodyPartKind.Any) || kinds.Contains(item.Value.Part.def.Kind))
                {
                    damages.Add(item.Value);
                }
            }

            damages.Sort((NpcDamage d1, NpcDamage d2) => d1.TreatDuration.CompareTo(d2.TreatDuration));

            if (damages.Count > 0)
            {
                return damages[0];
            }
            return null;
        }

		/// <summary>
		/// Undoes a damage's pain, integrity loss and label flag, then invalidates and unregisters
		/// it. When the part is already removed, RemovePart has already withdrawn the pain and flag
		/// and integrity stays at 0, so only the bookkeeping runs.
		/// </summary>
		public void RemoveDamage(NpcDamage damage)
		{
			NpcBodyPart part = damage.Part;
			GException.G_Assert(part != null, null);
			GException.G_Assert(part.Damages.Contains(damage), null);

			bool partremoved = this.RemovedParts.Contains(part);
			if (damage.def.Pain != 0 && !partremoved)
			{
				Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, -damage.def.Pain * damage.lastpvalue, 0f);
			}
			
			part.Damages.Remove(damage);
			// A part leaves DamageParts only once its last damage is gone.
			if (part.Damages.Count == 0)
			{
				this.DamageParts.Remove(part);
			}
			damage.IsVaild = false;
			this.m_DamageID.Remove(damage.ID);

            if(damage.lastuvalue != 0 && !partremoved)
            {
                // Passing the negative last value raises integrity by exactly what this damage had
                // taken.
                this.BrokenPart(part, -damage.lastuvalue, true, damage);
            }

            if ((int)damage.def.Lable > 1 && (int)damage.def.Lable < 1000 && !partremoved)
            {
                Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE, 1);
            }

            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, Mgr.me);
        }
        /// <summary>
        /// Starts or refreshes an elixir effect keyed by the item's def name. A repeated dose
        /// resets only the duration and the display modifier; the earlier Value and labels are
        /// kept, so the elixir factor of the new dose is not applied. Duration is the item's
        /// RecoveryDuration times 600, counted down by Step's dt.
        /// </summary>
        public void AddElixir(ThingDef def, float elixir = 1f)
        {
            ElixirTreatTreatData buffdata = null;
            if(m_mapElixirs.TryGetValue(def.Name, out buffdata))
            {
                buffdata.Duration = def.Item.Elixir.RecoveryDuration * 600f;
                
                // The modifier may no longer be found by its stored ID. In that case a new one is
                // created and its ID stored.
                ModifierBase m = ModifierMgr.Instance.FindByID(buffdata.Modifier);
                if (m == null)
                {
                    m = Mgr.me.PropertyMgr.AddModifier("Sys_DrugTime", 1f);
                    buffdata.Modifier = m.ID;
                    m.Name = def.ThingName;
                    m.Desc = string.Format("{0}正在发挥药效", def.ThingName);
                }
                m.Duration = buffdata.Duration;
                return;
            }

            buffdata = new ElixirTreatTreatData();
            buffdata.Duration = def.Item.Elixir.RecoveryDuration * 600f;
            buffdata.Lables = def.Item.Elixir.RecoveryLable;
            buffdata.Value = def.Item.Elixir.RecoveryValue*elixir;
            ModifierBase mod = Mgr.me.PropertyMgr.AddModifier("Sys_DrugTime", 1f);
            buffdata.Modifier = mod.ID;
            mod.Name = def.ThingName;
            mod.Desc = string.Format("{0}正在发挥药效", def.ThingName);
            mod.Duration = buffdata.Duration;


            m_mapElixirs[def.Name] = buffdata;
        }
		/// <summary>
		/// Advances the body by dt in three stages. First it ages the elixirs and sums the Value of
		/// each live elixir per damage label. Then, for every damaged part, it moves each damage's
		/// progress, queues removals and stage changes, applies them after the scan, and folds the
		/// part's total value into HealthValue. Finally it sets HealthValue, toggles the TreatHim
		/// and MoveToBed commands and kills the NPC at zero health.
		/// </summary>
		public void Step(float dt)
		{
            this.m_mapDamageLableTreatDuration.Clear();
            
            this.lisRemoveDan.Clear();

            #region 计算药物
            // Expired elixirs are queued in lisRemoveDan and removed after the loop, because the
            // dictionary cannot change while it is enumerated. An elixir that expires contributes
            // nothing this tick.
            foreach (var item in m_mapElixirs)
            {
                item.Value.Duration -= dt;
                if(item.Value.Duration <= 0f)
                {
                    this.lisRemoveDan.Add(item.Key);
                    continue;
                }

                // Elixirs sharing a label add up. Example: Values 0.5 and 0.3 on one label give
                // 0.8.
                foreach (g_emDamageLable lable in item.Value.Lables)
                {
                    int lableid = (int)lable;
                    if(!this.m_mapDamageLableTreatDuration.ContainsKey(lableid))
                    {
                        this.m_mapDamageLableTreatDuration[lableid] = item.Value.Value;
                    }
                    else
                    {
                        this.m_mapDamageLableTreatDuration[lableid] += item.Value.Value;
                    }
                }
            }

            foreach (string dan in this.lisRemoveDan)
            {
                m_mapElixirs.Remove(dan);
            }
            #endregion
            float Total = 0f;
            float mulbase = 1f;
            bool needupdateview = false;
            Dying = false;
            float pa = Mgr.me.GetProperty("RecoveryPower");
            float magicadd = Mgr.me.GetProperty("MagicDamageRecoveryPowerAddV");

            bool autotreat = false;

            // DamageParts is walked by index rather than enumerated, because RemoveDamage and
            // AddDamage below add and remove entries.
            for (int i = 0; i < this.DamageParts.Count; i++)
            {
                NpcBodyPart part = this.DamageParts[i];

                float partvalue = 0f;
                this.lisAddP.Clear();
                this.lisAddN.Clear();
                this.lisRemove.Clear();

                for (int j = 0; j < part.Damages.Count; j++)
                {
                    // The treatment rate starts from the NPC's RecoveryPower, plus the damage's
                    // own Treat while its TreatDuration lasts.
                    float treal = pa;
                    NpcDamage damage = part.Damages[j];
                    partvalue += damage.GetValue();
                    if(damage.TreatDuration > 0)
                    {
                        damage.TreatDuration -= dt;
                        treal += damage.Treat;
                    }

                    // Worked example: RecoveryPower 1, no Treat, an elixir sum of 0.5 for the
                    // label and TreatConstant 0.5 give treal = 1 * (0.5 + 0.5) = 1. Sleeping or
                    // coma raises this to 1.4. With Trend 0.2, TreatValue = (-1.4 + 0.2) / 100 =
                    // -0.012 per unit of dt.
                    if(treal > 0f)
                    {
                        float tdetail = 0;
                        // A missing label entry leaves tdetail at 0. Without an elixir, the magic
                        // bonus or a TreatConstant, recovery power then has no effect.
                        this.m_mapDamageLableTreatDuration.TryGetValue((int)damage.def.Lable, out tdetail);

                        //魔法伤
                        if((int)damage.def.Lable >=2 && (int)damage.def.Lable <= 7)
                        {
                            tdetail += magicadd;
                        }

                        tdetail += damage.def.TreatConstant;
                        treal *= tdetail;

                        if (Mgr.me.IsSleeping || Mgr.me.CheckHealthState(g_emNpcHealthState.Coma))
                        {
                            treal *= 1.4f;
                        }
                    }
                    damage.TreatValue = (-treal + damage.def.Trend) / 100f;
                    

                    float valuechange = damage.TreatValue * dt;
                    // A damage whose trend and treatment cancel exactly is skipped, so it is
                    // neither updated nor considered for auto treatment; its value is still
                    // counted in partvalue.
                    if(valuechange == 0f)
                    {
                        continue;
                    }

                    // Any unlabeled, untreated damage with a TreatConstant, on an intact part of a
                    // living NPC that is not a puppet or an enemy, makes Step add the TreatHim
                    // command after the loop.
                    if (!Mgr.me.IsPuppet && Mgr.me.Camp != g_emFightCamp.Enemy && !Mgr.me.IsDeath && damage.TreatDuration <= 0f && damage.def.TreatConstant != 0f &&  part.Integrity > 0f && damage.def.Lable == g_emDamageLable.None)
                    {
                        autotreat = true;
                    }

                    // When progress falls to 0 or below, the damage ends, and its Previous stage,
                    // if any, is queued at full progress. When progress reaches 1, either the Next
                    // stage is queued at progress 0, or, with no Next, progress is pinned at 1 and
                    // any remaining value change is applied to integrity.
                    float newP = damage.Progress + valuechange;
                    if(newP <= 0f)
                    {
                        this.lisRemove.Add(damage);
                        if(!string.IsNullOrEmpty(damage.def.Previous))
                        {
                            this.lisAddP.Add(new DamageMove { name = damage.def.Previous, from = damage.From , Td = damage.TreatDuration , Tv = damage.Treat});
                        }
                      
                    }
                    else if(newP >= 1f)
                    {
                        if (!string.IsNullOrEmpty(damage.def.Next))
                        {
                            this.lisRemove.Add(damage);
                            this.lisAddN.Add(new DamageMove { name = damage.def.Next, from = damage.From, Td = damage.TreatDuration, Tv = damage.Treat });
                        }
                        else
                        {
                            damage.Progress = 1;
                            //说明数值变了
                            float changeU = damage.lastuvalue - damage.GetValue();
                            if (changeU != 0)
                            {
                                damage.lastuvalue = damage.GetValue();
                                this.BrokenPart(part, -changeU,true,damage);
                                // Only increases in damage value are kept in lastdamages, as
                                // candidates for the cause of death.
                                if (changeU > 0)
                                {
                                    this.lastdamages.Add(damage);
                                }
                            }
                        }
                    }
                    else
                    {
                        UpdateDamageP(damage, newP);
                    }

                }
                
               
                // Removals and stage changes are applied after scanning the part's damages,
                // because RemoveDamage and AddDamage both change part.Damages.
                for (int j = 0; j < lisRemove.Count; j++)
                {
                    this.RemoveDamage(lisRemove[j]);
                    needupdateview = true;
                }

                for (int j = 0; j < lisAddP.Count; j++)
                {
                    // A Previous stage starts at progress 1 without mood effects. Treatment amount
                    // and time carry over only when the new stage has a positive TreatConstant.
                    // AddDamage returns null if the part has been cut in the meantime.
                    NpcDamage d = this.AddDamage(part, lisAddP[j].name, 1,false);
                    if (d == null) continue;
                    d.From = lisAddP[j].from;
                    if(d.def.TreatConstant > 0)
                    {
                        d.Treat = lisAddP[j].Tv ;
                        d.TreatDuration = lisAddP[j].Td;
                    }
                    needupdateview = true;
                }

                for (int j = 0; j < lisAddN.Count; j++)
                {
                    // A Next stage starts at progress 0 and goes into lastdamages, so it can name
                    // the cause of death this tick.
                    NpcDamage damage = this.AddDamage(part, lisAddN[j].name, 0f, false);
                    if (damage == null) continue;
                    damage.From = lisAddN[j].from;
                    if (damage.def.TreatConstant > 0)
                    {
                        damage.Treat = lisAddN[j].Tv;
                        damage.TreatDuration = lisAddN[j].Td;
                    }

                    this.lastdamages.Add(damage);
                    needupdateview = true;
                }
                if(lisAddN.Count > 0 && Mgr.me.IsPlayerThing)
                {
                    MsgMgr.Instance.AddMsg(13, Mgr.me);
                }
               
               
                // Deadly parts multiply health: each contributes 1 minus its total damage value,
                // kept at 0.01 or more while the part still has integrity. Other parts add their
                // value to Total, weighted by kind: Bone 0.3, Flesh 0.2, Organ 0.5 and 0 for the
                // rest. partvalue was summed before this tick's changes.
                if(part.def.Deadly > 0)
                {
                    float hv = 1 - partvalue;
                    if(part.Integrity > 0)
                    {
                        hv = Mathf.Max(hv, 0.01f);
                    }
                    mulbase *= hv;
                    if(partvalue > 0.7f)
                    {
                        Dying = true;
                    }
                }
                else
                {
                    float weight = 0f;
                    if(part.def.Kind == g_emBodyPartKind.Bone)
                    {
                        weight = 0.3f;
                    }
                    else if(part.def.Kind == g_emBodyPartKind.Flesh)
                    {
                        weight = 0.2f;
                    }
                    else if(part.def.Kind == g_emBodyPartKind.Organ)
                    {
                        weight = 0.5f;
                    }
                    Total += partvalue * weight;
                }                 
            }

            if (autotreat)
            {
                Mgr.me.AddCommandIfNotExist("TreatHim");
            }
            else
            {
                Mgr.me.RemoveCommand("TreatHim");
            }
            

            // Example: a Deadly part with total value 0.4 and a Bone part with value 0.5 give
            // mulbase 0.6 and Total 0.15, so HealthValue = (1 - 0.15) * 0.6 = 0.51.
            HealthValue = (1f - Total)*mulbase;
            if (Mgr.me.IsPlayerThing)
            {
                // Awake player NPCs get MoveToBed when health is below 0.6 or they are downed,
                // dying or in a coma; otherwise the command is withdrawn.
                if((HealthValue < 0.6f || Mgr.me.CheckHealthState(g_emNpcHealthState.Downed) || Mgr.me.CheckHealthState(g_emNpcHealthState.Dying)||Mgr.me.CheckHealthState(g_emNpcHealthState.Coma)) && !Mgr.me.IsSleeping)
                {
                    Mgr.me.AddCommandIfNotExist("MoveToBed");
                }
                else
                {
                    Mgr.me.RemoveCommand("MoveToBed");
                }
                
            }
           
            

            if (needupdateview)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, Mgr.me);
            }

            // A cause of death is picked at random from the damages that worsened this tick, and
            // only when none is set yet. It is formatted from the damage's source if present, the
            // part's display name and the damage's display name. An empty cause leaves DieCause
            // unchanged in Kill.
            if (HealthValue <= 0)
            {
                string cause = string.Empty;
                if(string.IsNullOrEmpty(Mgr.me.DieCause) && this.lastdamages.Count > 0)
                {
                    NpcDamage damge = this.lastdamages[World.RandomRange(0, this.lastdamages.Count)];
                    if(damge != null)
                    {
                        if(!string.IsNullOrEmpty(damge.From))
                        {
                            cause = string.Format("{0}带来的{1}{2}", damge.From, damge.Part.def.DisplayName, damge.def.DisplayName);
                        }
                        else
                        {
                            cause = string.Format("{0}{1}", damge.Part.def.DisplayName, damge.def.DisplayName);
                        }
                    }
                }
                this.Kill(cause);
            }

            // UpdateDamageP and the stage changes also fill lastdamages, so clearing it here
            // limits it to this tick.
            this.lastdamages.Clear();

        }

        /// <summary>
        /// Sets progress, then applies only the differences. Pain changes once progress has moved
        /// more than 0.01 from lastpvalue, and integrity once the value has moved more than 0.01
        /// from lastuvalue; smaller drifts build up until they pass that threshold. Example:
        /// lastpvalue 0.50, new progress 0.52 and Pain 10 add 0.2 pain and set lastpvalue to 0.52.
        /// </summary>
        public void UpdateDamageP(NpcDamage damage, float p)
        {
            damage.Progress = p;

            if (Mathf.Abs(p-damage.lastpvalue) > 0.01f)
            {
                if (damage.def.Pain != 0)
                {
                    Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, damage.def.Pain * -(damage.lastpvalue - damage.GetProgress()), 0f);
                }
                damage.lastpvalue = damage.GetProgress();
            }
            float changeU = (damage.lastuvalue - damage.GetValue());
            if(Mathf.Abs(changeU) > 0.01f)
            {
                damage.lastuvalue = damage.GetValue();
                this.BrokenPart(damage.Part, -changeU, true, damage);
                if (changeU > 0)
                {
                    this.lastdamages.Add(damage);
                }
            }

        }

        /// <summary>
        /// Returns the summed elixir value for a label from the latest Step, or 0 when no active
        /// elixir covers it.
        /// </summary>
        public float GetDamageLableTreat(g_emDamageLable lable)
        {
            float v = 0f;
            m_mapDamageLableTreatDuration.TryGetValue((int)lable, out v);
            return v;
        }

        /// <summary>
        /// Hits a weighted random part of the given kind with the named damage, using damage as the
        /// progress. Returns null when no part is found.
        /// </summary>
        public NpcDamage RandomDamage(float damage,string damagename, g_emBodyPartKind kind = g_emBodyPartKind.Any)
        {
            NpcBodyPart part = RandomPart(kind);
            if(part != null)
            {
                return AddDamage(part, damagename, damage);
            }
            return null;
        }
        /// <summary>
        /// Draws a number in 0..total weight and walks the parts in map order, adding up GetWeight
        /// until the sum reaches it. Example: parts weighing 0.2, 0.3 and 0.5 and a draw of 0.4
        /// give the second part. If the part reached has zero integrity, a new number is drawn over
        /// the weight not yet walked, the sum resets, and the walk continues. Returns null when the
        /// parts run out.
        /// </summary>
        public NpcBodyPart RandomPart(g_emBodyPartKind kind = g_emBodyPartKind.Any)
        {
            if (kind == g_emBodyPartKind.Any)
            {
                float rdm = World.RandomRange(0f, tolweight);
                float current = 0f;
                foreach (var item in m_mapName2Part)
                {
                    if (item.Value.def.Kind == g_emBodyPartKind.None)
                    {
                        continue;
                    }
                    current += item.Value.GetWeight();
                    if (current >= rdm)
                    {
                        if (item.Value.Integrity == 0f)
                        {
                            rdm = World.RandomRange(0f, tolweight - current);
                            current = 0f;
                            continue;
                        }
                        return item.Value;
                    }
                }
                return null;
            }
            else
            {
                // Kind-specific selection uses the same walk over that kind's list, drawing over
                // the kind's total weight. A kind with no parts returns null.
                if (!m_mapKindWeight.ContainsKey((int)kind))
                {
                    return null;
                }
                float kindweight = m_mapKindWeight[(int)kind];
                if (!m_mapKind2Part.ContainsKey((int)kind))
                {
                    return null;
                }
                List<NpcBodyPart> parts = m_mapKind2Part[(int)kind];
                float rdm = World.RandomRange(0f, kindweight);
                float current = 0f;

                foreach (var part in parts)
                {
                    current += part.GetWeight();
                    if (current >= rdm)
                    {
                        if (part.Integrity == 0f || part.def.Kind != kind)
                        {
                            rdm = World.RandomRange(0f, kindweight - current);
                            current = 0f;
                            continue;
                        }

                        return part;
                    }
                }
                return null;
            }

            
        }

        /// <summary>
        /// Name-based overload. Zero damage and unknown names change nothing.
        /// </summary>
        public void BrokenPart(string name, float v)
        {
            if (v == 0f) return;

            NpcBodyPart part = GetPart(name);
            this.BrokenPart(part, v);
        }
        /// <summary>
        /// Lowers a part's integrity by v, or raises it when v is negative, and applies the
        /// matching function change. Flesh and Meridian parts stop at 0.01 instead of reaching
        /// zero, so only other kinds get cut. Example: integrity 0.3 and v 0.5 give -0.2, so a Bone
        /// part is cut while a Flesh part is left at 0.01. A result above 1 is logged and clamped.
        /// </summary>
        public void BrokenPart(NpcBodyPart part,float v,bool makemood = true, NpcDamage damage = null)
        {
            if (part == null || v == 0f) return;
            if (part.def.Name == "Genitals" && Mgr.me.Sex == g_emNpcSex.Female)
            {
                return;
            }
            float old = part.Integrity;
            float nv = part.Integrity - v;
            
            if (nv <= 0f)
            {
                if (part.def.Kind == g_emBodyPartKind.Flesh || part.def.Kind == g_emBodyPartKind.Meridian)
                {
                    nv = 0.01f;
                }
            }

            if (nv <= 0f)
            {
                CutPart(part, makemood,damage);
            }
            else
            {
                part.Integrity = nv;
                if (nv < 0f || nv > 1)
                {
                    KLog.Err("Part Integrity Error:{0}", nv);
                    part.Integrity = Mathf.Clamp(part.Integrity, part.def.Kind == g_emBodyPartKind.Flesh || part.def.Kind == g_emBodyPartKind.Meridian ? 0.01f : 0f, 1);
                }
                // EffectPartFunction receives the change v, not the new integrity, so property
                // penalties scale with the amount lost or regained.
                EffectPartFunction(part, v);
            }
            
        }

        public void CutPart(string name,bool mood = true, NpcDamage damage = null)
        {
            NpcBodyPart part = GetPart(name);
            this.CutPart(part, mood, damage);
        }

        /// <summary>
        /// Records a nonempty cause. While the MapExploring flag is set it only defers death;
        /// otherwise it marks Dead and runs the owner's death, passing god straight to DoDeath.
        /// </summary>
        public void Kill(string cause = null,bool god = false)
        {
            if(!string.IsNullOrEmpty(cause))
            {
                Mgr.me.DieCause = cause;
            }
            if(Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.MapExploring))
            {
                WaitDead = true;
            }
            else
            {
                WaitDead = false;
                Dead = true;
                Mgr.me.DoDeath(god);
            }
        }

        /// <summary>
        /// If MapExploring is still set when this runs, Kill defers the death again.
        /// </summary>
        public void CheckWaitDie()
        {
            if(WaitDead && !Dead)
            {
                Kill();
            }
        }
		/// <summary>
		/// Destroys a part and everything attached to it: its subtree through RemovePart and its
		/// linked parts through recursive CutPart. A Deadly part kills the NPC, with a cause
		/// formatted from the damage. The early return for parts already removed also stops a cycle
		/// of links from recursing forever.
		/// </summary>
		public void CutPart(NpcBodyPart part,bool makemood = true, NpcDamage damage = null)
		{
			if (part == null)  return;
            if (part.def.Name == "Genitals" && Mgr.me.Sex == g_emNpcSex.Female)
            {
                return;
            }
            if (RemovedParts.Contains(part))  return;

            if (Mgr.me.IsPlayerThing)
            {
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.PartBroken, 0f, part.def.Name);
            }
            RemovePart(part);
            if (makemood && Mgr.me.AtG)
            {
                if (Mgr.me.IsPlayerThing)
                {
                    MsgMgr.Instance.AddMsg(14, Mgr.me);
                }
                Mgr.me.AddMood("Health3", part.def.DisplayName);
            }

            // Checked after RemovePart, so the part is already out of the body when Kill runs. The
            // Dead test prevents a second kill when several deadly parts go at once.
            if (part.def.Deadly > 0 && !Dead)
            {
                string cause = string.Empty;
                if(damage != null)
                {
                    if (!string.IsNullOrEmpty(damage.From))
                    {
                        cause = string.Format("{0}带来的{1}导致{2}被破坏", damage.From, damage.def.DisplayName, damage.Part.def.DisplayName);
                    }
                    else
                    {
                        cause = string.Format("{0}导致{1}被破坏", damage.def.DisplayName, damage.Part.def.DisplayName);
                    }
                }
                this.Kill(cause);
            }

            if(part.def.Links != null)
            {
                foreach (string link in part.def.Links)
                {
                    CutPart(link, makemood, damage);
                }
            }
           

            // With makemood, a whole-body Wound is added. Its maximum value depends on the kind of
            // part cut: Bone 0.3, Flesh 0.2, Organ 0.5. Other kinds pass 0, so the definition's
            // own maximum applies.
            if (makemood)
			{
				float sub = 0f;
				if (part.def.Kind == g_emBodyPartKind.Bone)
				{
					sub = 0.3f;
				}
				else if (part.def.Kind == g_emBodyPartKind.Flesh)
				{
					sub = 0.2f;
				}
				else if (part.def.Kind == g_emBodyPartKind.Organ)
				{
					sub = 0.5f;
				}


                if(part != null && part.def != null)
                {
                    NpcDamage d = this.AddDamage("TheWholeBody", "Wound", 1f, false, false, 0f, sub);
                    if(d != null)
                    {
                        d.From = string.Format("失去{0}", part.def.DisplayName);
                    }

                    // Only when makemood is set, parts listed in PartChangeView raise a view
                    // refresh with -1; RevivePart raises the same event with +1.
                    if (PartChangeView.Contains(part.def.Name))
                    {
                        EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, Mgr.me, part.def.Name, -1);
                    }
                }
			}
		}

        /// <summary>
        /// Revives a removed part by name. It fires the health event even when no removed part
        /// matches, and in that case returns null.
        /// </summary>
        public NpcBodyPart RevivePart(string name)
        {
            NpcBodyPart part = this.RemovedParts.Find((NpcBodyPart p) => p.def.Name == name);
            if (part != null)
            {
                this.RevivePart(part);
            }
            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, Mgr.me);
            return part;
        }

        public void RemovePartDamage(NpcBodyPart part)
        {

        }

        /// <summary>
        /// Restores a part to full integrity and reverses its function penalties. It drops every
        /// damage on the part directly instead of going through RemoveDamage, and revives linked
        /// parts and children recursively. The early return at integrity 1 stops links that point
        /// back from recursing. The named-part flag changes below undo those made by RemovePart.
        /// </summary>
        public void RevivePart(NpcBodyPart part)
        {
            GException.G_Assert(!(part == null), null);
            if (part.Integrity == 1f)
            {
                return;
            }
            part.Integrity = 1f;
            // Integrity is set to 1 first so that EffectPartFunction does not return early. v = -1
            // then gives each function the reverse of a full loss.
            EffectPartFunction(part, -1f);
            RemovedParts.Remove(part);

            DamageParts.Remove(part);
            foreach (NpcDamage d in part.Damages)
            {
                m_DamageID.Remove(d.ID);
                d.IsVaild = false;
            }

            part.Damages.Clear();
            if (part.def.Links != null)
            {
                foreach (string link in part.def.Links)
                {
                    RevivePart(link);
                }
            }



            if (part.Child.Count > 0)
            {
                for (int i = 0; i < part.Child.Count; i++)
                {
                    NpcBodyPart sub = part.Child[i];
                    RevivePart(sub);
                }
            }

            if (part.def.Name == "RightMetacarpal" || part.def.Name == "LeftMetacarpal")
            {
                if (part.def.Name == "RightMetacarpal")
                {
                    Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED, 1);
                }
                Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.LostHand, -1);
            }
            else if (part.def.Name == "LeftTibia" || part.def.Name == "RightTibia")
            {
                Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_LAME, 1);
            }
            else if (part.def.Name == "LeftEye" || part.def.Name == "RightEye")
            {
                Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 1);
            }

            if (PartChangeView.Contains(part.def.Name))
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, Mgr.me, part.def.Name, 1);
            }

            if (Mgr.me.Sex == g_emNpcSex.Male && part.def.Name == "Genitals")
            {
                Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M, 1);
            }
        }
		
		/// <summary>
		/// Marks a part and its whole subtree as removed. For each damage it withdraws the applied
		/// pain and the label flag, then removes the function effect of the remaining integrity,
		/// sets integrity to 0 and moves the part from DamageParts to RemovedParts. A part already
		/// at zero integrity is skipped together with its subtree. Its damages stay attached and
		/// registered by ID.
		/// </summary>
		private void RemovePart(NpcBodyPart part)
		{
			if (part.Integrity == 0f) return;

            foreach (var item in part.Damages)
            {
                if (item.def.Pain != 0)
                {
                    Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, -item.def.Pain * item.lastpvalue, 0f);
                }

                if(item != null && item.IsVaild && (int)item.def.Lable > 1 && (int)item.def.Lable < 1000)
                {
                    Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE, 1);
                }
            }
			

			// Called with v = 0 before integrity is zeroed, so EffectPartFunction treats the
			// current integrity as the amount lost. Example: a part at 0.4 withdraws 0.4 times
			// each function value.
			EffectPartFunction(part, 0f);
			part.Integrity = 0f;
			this.RemovedParts.Add(part);
			this.DamageParts.Remove(part);
			if (part.Child.Count > 0)
			{
                for (int i = 0; i < part.Child.Count; i++)
                {
                    NpcBodyPart sub = part.Child[i];
                    RemovePart(sub);
                }
			}

            


            if (part.def.Name == "RightMetacarpal" || part.def.Name == "LeftMetacarpal")
            {
                if (part.def.Name == "RightMetacarpal")
                {
                    Mgr.me.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED, 1);
                }
                Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.LostHand, 1);
            }
            else if (part.def.Name == "LeftTibia" || part.def.Name == "RightTibia")
            {
                Mgr.me.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_LAME, 1);
            }
            else if (part.def.Name == "LeftEye" || part.def.Name == "RightEye")
            {
                Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 1);
            }

            if (Mgr.me.Sex == g_emNpcSex.Male && part.def.Name == "Genitals")
            {
                Mgr.me.AddSpecialFlag( g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M, 1);
            }

        }
        /// <summary>
        /// Part names for which CutPart and RevivePart raise UpdateNpcView.
        /// </summary>
        static List<string> PartChangeView = new List<string>() { "LeftMetacarpal", "RightMetacarpal" ,"RightRadiusAndUlna" ,"LeftRadiusAndUlna", "LeftTibia" ,"RightTibia"};
		/// <summary>
		/// Applies a change v in integrity to the owner's base properties. Each function adds -v
		/// times its value to the property whose int is the function kind's int plus 5; v = 0 means
		/// the whole current integrity. Parts at zero integrity are skipped. A grouped function is
		/// capped by its group: a loss adds to the part's share but only up to the room left below
		/// MaxValue. A gain is cancelled when other parts' shares already cover the group's Value,
		/// and is otherwise limited to that Value.
		/// </summary>
		private void EffectPartFunction(NpcBodyPart part,float v)
		{
            if (part.Integrity == 0) return;
			if (part.def.Function != null && part.def.Function.Count > 0)
			{

                for (int i = 0; i < part.def.Function.Count; i++)
				{
                    HealthFunctionData funvdata = part.def.Function[i];
					g_emNpcBasePropertyType prop = (g_emNpcBasePropertyType)((int)funvdata.Kind + 5);

                    float pv = v;
                    if(v == 0)
                    {
                        pv = part.Integrity;
                    }

                    float pve = -pv * funvdata.Value;
					if (!string.IsNullOrEmpty(funvdata.Group))
					{
						GException.G_Assert(m_mapGroups.ContainsKey(funvdata.Group), funvdata.Group);
						PartGroupData group = m_mapGroups[funvdata.Group];

                        if(!group.PartValue.ContainsKey(part.def.Name))
                        {
                            group.PartValue[part.def.Name] = 0f;
                        }

						// Example of a loss: MaxValue 0.5, Value 0.4 and pve -0.3 give pve =
						// -min(0.3, 0.1) = -0.1. Value becomes 0.5, and only 0.1 of penalty
						// reaches the property.
						if (pve < 0)
                        {
							group.PartValue[part.def.Name] -= pve;
                            pve = -Mathf.Min(-pve, group.MaxValue - group.Value);
                        }
                        else
                        {
							float total = 0f;
                            foreach (var item in group.PartValue)
                            {
								if(item.Key != part.def.Name)
                                {
									total += item.Value;
                                }
                            }

                            group.PartValue[part.def.Name] -= pve;
                            if(total >= group.Value)
                            {
                                pve = 0f;
                            }
                            else
                            {
                                pve = Mathf.Min(pve, group.Value);
                            }
                        }
						group.Value -= pve;
                    }

                    Mgr.BaseData.AddAddion(prop, pve);
				}
			}
		}

        

        /// <summary>
        /// Shared cap for the functions of several parts. Value is the penalty currently applied
        /// through the group, MaxValue its limit, and PartValue each part's uncapped share by name.
        /// </summary>
        public class PartGroupData
        {
            public float MaxValue;
            public float Value;
            public Dictionary<string, float> PartValue = new Dictionary<string, float>();
        }

        /// <summary>
        /// One active elixir: remaining Duration, the treatment Value it adds per label, the labels
        /// it covers, and the ID of its display modifier.
        /// </summary>
        public class ElixirTreatTreatData
        {
            public float Duration;
            public float Value;
            public List<g_emDamageLable> Lables;
            public Int32 Modifier;
        }
        private Dictionary<string, PartGroupData> m_mapGroups = new Dictionary<string, PartGroupData>();

        //所有部件
		private Dictionary<string, NpcBodyPart> m_mapName2Part = new Dictionary<string, NpcBodyPart>();
		/// <summary>
		/// Parts grouped by kind as an int, filled in tree order; RandomPart walks these lists.
		/// </summary>
		private Dictionary<int, List<NpcBodyPart>> m_mapKind2Part = new Dictionary<int, List<NpcBodyPart>>();
        /// <summary>
        /// Total weight per kind, used as the draw range when RandomPart is given a specific kind.
        /// </summary>
        private Dictionary<int, float> m_mapKindWeight = new Dictionary<int, float>();
        /// <summary>
        /// Total weight of all parts whose kind is not None, used as the draw range for RandomPart
        /// with Any.
        /// </summary>
        private float tolweight = 0f;

		//伤患
		public Dictionary<int, NpcDamage> m_DamageID = new Dictionary<int, NpcDamage>();

        //删除的部分
		public List<NpcBodyPart> RemovedParts = new List<NpcBodyPart>();
        /// <summary>
        /// Parts that currently carry damages and are not removed; Step goes through only these.
        /// </summary>
        public List<NpcBodyPart> DamageParts = new List<NpcBodyPart>();



        //药物
        //id 时长，lable，减益大小
        public Dictionary<string, ElixirTreatTreatData> m_mapElixirs = new Dictionary<string, ElixirTreatTreatData>();
        /// <summary>
        /// Holds the per-label sum of active elixir Values, cleared and rebuilt at the start of
        /// every Step.
        /// </summary>
        public Dictionary<int, float> m_mapDamageLableTreatDuration = new Dictionary<int, float>();



		/// <summary>
		/// One damage instance. Under OptIn only the JsonProperty fields are serialized, so Part is
		/// relinked by AfterLoad and TreatValue is recomputed by Step. Progress normally runs 0..1,
		/// and GetProgress and GetValue read a Progress of exactly 2 as 1.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
        public class NpcDamage
        {
            [JsonProperty]
            public int ID;
            //本伤的进度
            [JsonProperty]
            public float Progress;
            //持续缓解时间
			[JsonProperty]
            public float TreatDuration;
            //缓解值
			[JsonProperty]
            public float Treat;
            //伤患部分名
			[JsonProperty]
            public string PartName;
            [JsonProperty]
            public bool IsVaild = true;
            //之前计算的数值
			[JsonProperty]
            public float lastuvalue;
            /// <summary>
            /// Progress last used for pain, so that pain can be adjusted by the difference.
            /// </summary>
            [JsonProperty]
            public float lastpvalue;
            [JsonProperty]
            public NpcDamageDef def;
            [JsonProperty]
            public string From;

            [JsonProperty]
            public float ValueMax;
            [JsonProperty]
            public float ValueMin;

            /// <summary>
            /// Progress change per unit of dt computed in Step; a negative value means healing.
            /// </summary>
            public float TreatValue;

            public NpcBodyPart Part;

            public NpcDamage()
            {

            }

            public float GetProgress()
            {
                return Progress == 2f ? 1f : Progress;
            }

            /// <summary>
            /// Interpolates between the minimum and maximum value by progress, preferring this
            /// instance's overrides when they are positive. Example: a def range of 0.1..0.5 at
            /// progress 0.5 gives 0.3; with ValueMax set to 0.3 it gives 0.2.
            /// </summary>
            public float GetValue()
            {
                return Mathf.Lerp(this.ValueMin > 0? this.ValueMin : this.def.ValueMin, this.ValueMax > 0? this.ValueMax: this.def.ValueMax, Progress == 2f? 1f : Progress);
            }

            
        }
		/// <summary>
		/// One node of the body tree. Integrity runs from 0, when removed, to 1, when whole.
		/// </summary>
		public class NpcBodyPart
		{
			public BodyPartDef def;

			public Npc Owner;

            public float Integrity;
            //父部分
            public NpcBodyPart Parent;
            /// <summary>
            /// Nearest ancestor, or the part itself, of kind None. AddDamage uses it to find the
            /// equipment slot hit in a fight; it is null when no such ancestor exists.
            /// </summary>
            public NpcBodyPart Root;
            /// <summary>
            /// -1 marks the weight as not yet computed.
            /// </summary>
            private float Weight = -1f;
            //子部分
            public List<NpcBodyPart> Child = new List<NpcBodyPart>();
            //伤害
            public List<NpcDamage> Damages = new List<NpcDamage>();
			

			public NpcBodyPart()
			{
				
			}

           
            /// <summary>
            /// Weight is the product of Rate along the chain of ancestors, with a parent that has
            /// no def counted as 1. Example: a part with Rate 0.2 under one with Rate 0.1 directly
            /// below BodyRoot weighs 0.02. The value is cached on first call, so a later change to
            /// Rate has no effect.
            /// </summary>
            public float GetWeight()
            {
                if (def == null) return 0f;
                if (Weight == -1f)
                {
                    if (Parent == null)
                    {
                        Weight = def.Rate;
                    }
                    else
                    {
                        float w = Parent.GetWeight();
                        if (Parent.def == null)
                        {
                            w = 1;
                        }
                        Weight = def.Rate * w;
                    }
                   
                }
                return Weight;
            }
        }

       

        /// <summary>
        /// A stage change queued by Step: the damage to add, its source, and the carried-over
        /// treatment amount Tv and duration Td.
        /// </summary>
        class DamageMove
        {
            public string name;
            public string from;
            public float Tv;
            public float Td;
        }
        /// <summary>
        /// Scratch lists reused across Step calls and cleared before each use; lastdamages is
        /// instead cleared at the end of Step.
        /// </summary>
        List<string> lisRemoveDan = new List<string>();
        List<DamageMove> lisAddP = new List<DamageMove>();
        List<DamageMove> lisAddN = new List<DamageMove>();
        List<NpcDamage> lisRemove = new List<NpcDamage>();
        List<NpcDamage> lastdamages = new List<NpcDamage>();
    }
}
