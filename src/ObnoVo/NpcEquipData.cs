/*
 * Tracks what one NPC has equipped, slot by slot, and keeps the NPC's modifiers and properties in
 * step with it. EquipItem adds an item's modifiers and property bonuses scaled by its quality
 * value, and UnEquipItem subtracts the same amounts, so the two must stay mirror images. A
 * NormalWeapon sits in the Weapon slot when nothing else does: UnEquipItem never removes or drops
 * it, and restores it without bonuses whenever a weapon is taken off. Init must set the owner
 * before anything can be equipped. Saving and loading go through item IDs, and destroying an
 * equipped item unequips it through an event hook.
 */
using System;
using System.Collections.Generic;

namespace ObnoVo
{
    public class NpcEquipData
    {
        public Npc me;
        /// <summary>
        /// Keyed by the int value of g_emEquipType. Unequipping stores null instead of removing the
        /// key, so readers must allow for null values.
        /// </summary>
        private Dictionary<int, ItemThing> m_mapEquips = new Dictionary<int, ItemThing>();
        public ItemThing NormalWeapon
        {
            get;
            private set;
        }
        public NpcEquipData()
        {
        }
        public void Init(Npc me)
        {
            this.me = me;
        }
        /// <summary>
        /// Steps the enumerator 1 to Count times to reach a random entry. Returns null when that
        /// entry is the NormalWeapon, and also when its slot was emptied (value null).
        /// </summary>
        public ItemThing GetRandomEqupt()
        {
            Dictionary<int, ItemThing>.Enumerator i = this.m_mapEquips.GetEnumerator();
            int num = World.RandomRange(1, this.m_mapEquips.Count + 1);
            for (int j = 0; j < num; j++)
            {
                i.MoveNext();
            }
            if (i.Current.Value != this.NormalWeapon)
            {
                return i.Current.Value;
            }
            return null;
        }
        /// <summary>
        /// Items are saved by ID, and empty slots are skipped. The NormalWeapon is saved as Normal
        /// and, if it sits in the Weapon slot, also among Equips.
        /// </summary>
        public void GetSaveData(SaveLoad.SL_Npc data)
        {
            data.Equip = new SaveLoad.SL_NpcEquip();
            if (this.NormalWeapon != null)
            {
                data.Equip.Normal = this.NormalWeapon.ID;
            }
            foreach (KeyValuePair<int, ItemThing> current in this.m_mapEquips)
            {
                if (current.Value != null)
                {
                    data.Equip.Equips.Add(current.Key, current.Value.ID);
                }
            }
        }
        /// <summary>
        /// Restores only the slot map and the destroy hooks; no modifiers, properties or events are
        /// applied here. IDs that no longer resolve to an ItemThing leave their slot unset.
        /// </summary>
        public void AfterLoad(SaveLoad.SL_Npc data)
        {
            if (data.Equip == null)
            {
                return;
            }
            this.NormalWeapon = (ThingMgr.Instance.FindThingByID(data.Equip.Normal) as ItemThing);
            foreach (KeyValuePair<int, int> current in data.Equip.Equips)
            {
                ItemThing itemThing = ThingMgr.Instance.FindThingByID(current.Value) as ItemThing;
                if (itemThing != null)
                {
                    this.m_mapEquips[current.Key] = itemThing;
                    itemThing.EventOnDestroy += new Action<Thing>(this.OnItemDestroy);
                }
            }
        }
        /// <summary>
        /// Sums stack Counts of equipped items. An item counts when its def name matches and its
        /// CheckTag result over [tmin, tmax] is positive; an empty name or tag matches any item.
        /// </summary>
        public int CheckEquptCount(string name, string tag = null, int tmin = 1, int tmax = 999)
        {
            int num = 0;
            if (this.m_mapEquips == null)
            {
                return num;
            }
            foreach (KeyValuePair<int, ItemThing> current in this.m_mapEquips)
            {
                if (current.Value != null)
                {
                    if (!string.IsNullOrEmpty(name) && current.Value.def.Name != name)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(tag) && current.Value.TagData.CheckTag(tag, tmin, tmax) <= 0)
                    {
                        continue;
                    }
                    num += current.Value.Count;
                }
            }
            return num;
        }
        /// <summary>
        /// Walks slot values from Tool1 up to 1006 through GetEquip and returns the first item
        /// whose def name matches.
        /// </summary>
        public ItemThing FindTool(string name)
        {
            g_emEquipType type = g_emEquipType.Tool1;
            while ((int)type < 1007)
            {
                ItemThing equip = this.GetEquip(type);
                if (equip != null && equip.def.Name == name)
                {
                    return equip;
                }
                type++;
            }
            return null;
        }
        /// <summary>
        /// Fills the Weapon slot only when it is empty, so an existing real weapon stays. This uses
        /// the full equip path, so the NormalWeapon's bonuses are applied here.
        /// </summary>
        public void SetNormalAttackWeapon(ItemThing t)
        {
            this.NormalWeapon = t;
            if (this.GetEquipReal(g_emEquipType.Weapon) == null)
            {
                this.EquipItem(t, g_emEquipType.Weapon, false);
            }
        }
        /// <summary>
        /// Removes the fraction p of the item's MaxHp: p 0.1 on MaxHp 200 deals 20. It goes through
        /// GetEquip, so for Weapon it can hit a substituted tool. The NormalWeapon is never
        /// damaged.
        /// </summary>
        public void DamageBroken(g_emEquipType type, float p)
        {
            ItemThing equip = this.GetEquip(type);
            if (equip == null || equip == this.NormalWeapon)
            {
                return;
            }
            equip.ReduceDamage(equip.MaxHp * p, null, g_emElementKind.None, g_emDamageSource.None, null);
        }
        /// <summary>
        /// With normal true the item is only placed and events fire, with no bonuses and no destroy
        /// hook. UnEquipItem uses this to restore the NormalWeapon.
        /// </summary>
        public void EquipItem(ItemThing item, g_emEquipType type, bool normal = false)
        {
            if (type == g_emEquipType.None || item == null)
            {
                return;
            }
            if (this.me == null || !this.me.IsValid || this.me.IsDeath || this.me.PropertyMgr == null)
            {
                return;
            }
            // Effective weapon before the change, compared at the end to decide whether
            // UpdateNpcWeapon fires.
            ItemThing equip = this.GetEquip(g_emEquipType.Weapon);
            if (!normal)
            {
                if (World.Instance.NewBee && this.me.IsPlayerThing && !this.me.IsVistor && item.GetName() == "轻身符")
                {
                    TeachMgr.Instance.FinishTask(15);
                }
                // Clearing the slot first subtracts the old item's bonuses and drops it from the
                // bag before the new bonuses are added. For Weapon this briefly re-equips the
                // NormalWeapon and fires its events.
                this.UnEquipItem(type, true, 0);
                float qualityEquipValue = item.GetQualityEquipValue();
                if (item.def.Item.Equip != null)
                {
                    if (!string.IsNullOrEmpty(item.def.Item.Equip.ToolModifier))
                    {
                        // Tool modifier strength is the quality value, unless the item's stuff has
                        // BeMaterial data, whose coefficient replaces it outright. Quality 1.2
                        // gives 1.2, but a material coefficient of 1.5 gives 1.5 whatever the
                        // quality.
                        float num = 1f * qualityEquipValue;
                        if (item.StuffDef != null && item.StuffDef.Item.BeMaterial != null)
                        {
                            num = item.StuffDef.Item.BeMaterial.WorkSpeedCoefficientWhenBeMain;
                        }
                        this.me.AddModifier(item.def.Item.Equip.ToolModifier, num, false, 1);
                    }
                    if (!string.IsNullOrEmpty(item.def.Item.Equip.Modifier))
                    {
                        this.me.AddModifier(item.def.Item.Equip.Modifier, qualityEquipValue, false, 1);
                    }
                    if (item.def.Item.Equip.EquptData != null)
                    {
                        foreach (ItemEquptData current in item.def.Item.Equip.EquptData)
                        {
                            this.me.PropertyMgr.ModifierProperty(current.name, current.addv * qualityEquipValue, current.addp * qualityEquipValue, 0f, 0f);
                        }
                    }
                }
                // Every bonus is multiplied by qualityEquipValue, and UnEquipItem subtracts the
                // same products. The bonuses cancel only if the item's quality value is unchanged
                // in between.
                if (item.TempMaxAdd != 0f)
                {
                    this.me.PropertyMgr.ModifierProperty("ComfyTMax", item.TempMaxAdd * qualityEquipValue, 0f, 0f, 0f);
                    this.me.PropertyMgr.ModifierProperty("ToleranceTMax", item.TempMaxAdd * qualityEquipValue, 0f, 0f, 0f);
                }
                if (item.TempMinAdd != 0f)
                {
                    this.me.PropertyMgr.ModifierProperty("ComfyTMin", item.TempMinAdd * qualityEquipValue, 0f, 0f, 0f);
                    this.me.PropertyMgr.ModifierProperty("ToleranceTMin", item.TempMinAdd * qualityEquipValue, 0f, 0f, 0f);
                }
                if (item.LingShield != 0f)
                {
                    this.me.PropertyMgr.ModifierProperty("NpcFight_ShieldConversionEquipAdd", item.LingShield * qualityEquipValue, 0f, 0f, 0f);
                }
                if (item.EquptData != null)
                {
                    foreach (ItemEquptData current2 in item.EquptData)
                    {
                        this.me.PropertyMgr.ModifierProperty(current2.name, current2.addv * qualityEquipValue, current2.addp * qualityEquipValue, 0f, 0f);
                    }
                }
                // Destroying the item while it is equipped runs OnItemDestroy, which unequips it.
                item.EventOnDestroy += new Action<Thing>(this.OnItemDestroy);
            }
            this.m_mapEquips[(int)type] = item;
            if (type == g_emEquipType.AtkFabao)
            {
                this.AddFabaoModifier(item);
            }
            if (type == g_emEquipType.Weapon && this.me.FightBody != null)
            {
                // A weapon needs def.Item.Equip here, because its AttackSkill becomes the NPC's
                // normal attack.
                this.me.FightBody.SetNormalAttack(item.def.Item.Equip.AttackSkill);
            }
            EventMgr.Instance.EventTrigger(g_emEvent.EquipUpdate, this.me, new object[]
            {
                item
            });
            // Only clothes, hat and trousers change how the NPC looks.
            if (type == g_emEquipType.Clothes || type == g_emEquipType.Hat || type == g_emEquipType.Trousers)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, this.me, new object[0]);
            }
            if (equip != this.GetEquip(g_emEquipType.Weapon))
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, this.me, new object[0]);
            }
        }
        private void OnItemDestroy(Thing t)
        {
            // If t is in no slot, type stays None and UnEquipItem does nothing.
            g_emEquipType type = g_emEquipType.None;
            foreach (KeyValuePair<int, ItemThing> current in this.m_mapEquips)
            {
                if (current.Value == t)
                {
                    type = (g_emEquipType)current.Key;
                    break;
                }
            }
            this.UnEquipItem(type, true, 0);
        }
        /// <summary>
        /// Returns the raw slot content, with none of the substitution GetEquip does.
        /// </summary>
        public ItemThing GetEquipReal(g_emEquipType type)
        {
            if (type == g_emEquipType.None)
            {
                return null;
            }
            ItemThing result = null;
            this.m_mapEquips.TryGetValue((int)type, out result);
            return result;
        }
        public ItemThing GetEquip(g_emEquipType type)
        {
            if (type == g_emEquipType.None)
            {
                return null;
            }
            ItemThing itemThing = null;
            this.m_mapEquips.TryGetValue((int)type, out itemThing);
            // When the Weapon slot is empty or holds only the NormalWeapon, an equipped
            // Item_SysAxe is tried first, then Item_SysPickaxe, then the NormalWeapon.
            if (type == g_emEquipType.Weapon && (itemThing == null || itemThing == this.NormalWeapon))
            {
                itemThing = this.FindTool("Item_SysAxe");
                if (itemThing == null)
                {
                    itemThing = this.FindTool("Item_SysPickaxe");
                }
                if (itemThing == null)
                {
                    itemThing = this.NormalWeapon;
                }
            }
            return itemThing;
        }
        public ItemThing GetWeapon()
        {
            // With the LostHand flag at 2 or more, only the NormalWeapon is used, ignoring real
            // weapons and tools.
            if (this.me.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return this.NormalWeapon;
            }
            return this.GetEquip(g_emEquipType.Weapon);
        }
        public void UnEquipAll(bool drop = true)
        {
            // Tries every int from None up to 1006. None and unused values return early in
            // UnEquipItem, and the NormalWeapon stays.
            g_emEquipType type = g_emEquipType.None;
            while ((int)type < 1007)
            {
                this.UnEquipItem(type, drop, 0);
                type++;
            }
        }
        public void Step(float dt)
        {
            ItemThing equip = this.GetEquip(g_emEquipType.AtkFabao);
            // Ling flows from the NPC into an idle, not-full attack fabao at LingRecover × (1 +
            // NpcFight_FabaoLingRecoverAddP) × dt, for example 2 × 1.5 × 0.1 = 0.3 per step. The
            // transfer happens only while the NPC holds more than that amount.
            if (this.me != null && equip != null && equip.Fabao != null && !equip.Fabao.IsFighting && equip.LingV < equip.MaxLing)
            {
                float num = equip.Fabao.GetProperty(Fight.g_emFaBaoP.LingRecover) * (1f + this.me.GetProperty("NpcFight_FabaoLingRecoverAddP")) * dt;
                if (this.me.LingV > num)
                {
                    equip.AddLing(num);
                    this.me.AddLing(-num);
                }
            }
        }
        public void UnEquipItem(ItemThing item, bool drop = true, int key = 0)
        {
            // Finds the first slot, from Weapon upward, holding this exact item, and unequips that
            // slot only.
            g_emEquipType type = g_emEquipType.Weapon;
            while ((int)type < 1007)
            {
                if (this.GetEquipReal(type) == item)
                {
                    this.UnEquipItem(type, drop, key);
                    break;
                }
                type++;
            }
        }
        private void AddFabaoModifier(ItemThing item)
        {
            // The modifier depends on how the fabao's element relates to the element of the NPC's
            // practised Gong. Other relations add none, and removing the fabao clears all three.
            switch (GameDefine.CheckElementRelation(item.ElementKind, this.me.PropertyMgr.Practice.Gong.ElementKind))
            {
                case g_emElementRelation.Same:
                    this.me.AddModifier("SysFabao_Same", 1f, false, 1);
                    break;
                case g_emElementRelation.Born:
                    this.me.AddModifier("SysFabao_Positive", 1f, false, 1);
                    break;
                case g_emElementRelation.Contrary:
                    this.me.AddModifier("SysFabao_Negative", 1f, false, 1);
                    break;
            }
        }
        public ItemThing UnEquipItem(g_emEquipType type, bool drop = true, int key = 0)
        {
            if (type == g_emEquipType.None)
            {
                return null;
            }
            ItemThing equipReal = this.GetEquipReal(type);
            // Empty slots and the NormalWeapon are left in place, and null is returned.
            if (equipReal == null || equipReal == this.NormalWeapon)
            {
                return null;
            }
            // Same item as equipReal, kept to compare with the Weapon slot after the NormalWeapon
            // is restored.
            ItemThing equipReal2 = this.GetEquipReal(type);
            float qualityEquipValue = equipReal.GetQualityEquipValue();
            if (equipReal.def.Item.Equip != null)
            {
                if (!string.IsNullOrEmpty(equipReal.def.Item.Equip.ToolModifier))
                {
                    this.me.RemoveModifier(equipReal.def.Item.Equip.ToolModifier);
                }
                if (!string.IsNullOrEmpty(equipReal.def.Item.Equip.Modifier))
                {
                    this.me.RemoveModifier(equipReal.def.Item.Equip.Modifier);
                }
                if (equipReal.def.Item.Equip.EquptData != null)
                {
                    foreach (ItemEquptData current in equipReal.def.Item.Equip.EquptData)
                    {
                        this.me.PropertyMgr.ModifierProperty(current.name, -current.addv * qualityEquipValue, -current.addp * qualityEquipValue, 0f, 0f);
                    }
                }
            }
            if (equipReal.TempMaxAdd != 0f)
            {
                this.me.PropertyMgr.ModifierProperty("ComfyTMax", -equipReal.TempMaxAdd * qualityEquipValue, 0f, 0f, 0f);
                this.me.PropertyMgr.ModifierProperty("ToleranceTMax", -equipReal.TempMaxAdd * qualityEquipValue, 0f, 0f, 0f);
            }
            if (equipReal.TempMinAdd != 0f)
            {
                this.me.PropertyMgr.ModifierProperty("ComfyTMin", -equipReal.TempMinAdd * qualityEquipValue, 0f, 0f, 0f);
                this.me.PropertyMgr.ModifierProperty("ToleranceTMin", -equipReal.TempMinAdd * qualityEquipValue, 0f, 0f, 0f);
            }
            if (equipReal.LingShield != 0f)
            {
                this.me.PropertyMgr.ModifierProperty("NpcFight_ShieldConversionEquipAdd", -equipReal.LingShield * qualityEquipValue, 0f, 0f, 0f);
            }
            if (equipReal.EquptData != null)
            {
                foreach (ItemEquptData current2 in equipReal.EquptData)
                {
                    this.me.PropertyMgr.ModifierProperty(current2.name, -current2.addv * qualityEquipValue, -current2.addp * qualityEquipValue, 0f, 0f);
                }
            }
            equipReal.EventOnDestroy -= new Action<Thing>(this.OnItemDestroy);
            // Assigning null keeps the key in the map rather than removing it.
            this.m_mapEquips[(int)type] = null;
            // The item is dropped only when drop is set and it is still in the NPC's bag; key is
            // passed on to Bag.DropItem.
            if (equipReal != this.NormalWeapon && drop && this.me.Bag.ItemInBag(equipReal))
            {
                this.me.Bag.DropItem(equipReal, key);
            }
            if (type == g_emEquipType.Weapon)
            {
                // Restores the NormalWeapon without bonuses. With no NormalWeapon, EquipItem
                // returns early and the slot stays null.
                this.EquipItem(this.NormalWeapon, g_emEquipType.Weapon, true);
            }
            if (type == g_emEquipType.AtkFabao)
            {
                this.me.RemoveModifier("SysFabao_Positive");
                this.me.RemoveModifier("SysFabao_Same");
                this.me.RemoveModifier("SysFabao_Negative");
            }
            EventMgr.Instance.EventTrigger(g_emEvent.EquipUpdate, this.me, new object[0]);
            if (type == g_emEquipType.Clothes || type == g_emEquipType.Hat || type == g_emEquipType.Trousers)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, this.me, new object[0]);
            }
            if (equipReal2 != this.GetEquipReal(g_emEquipType.Weapon))
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, this.me, new object[0]);
            }
            return equipReal;
        }
        /// <summary>
        /// Checks only the raw slot, so an axe or pickaxe that GetEquip would substitute still
        /// counts as no weapon.
        /// </summary>
        public bool NoWeapon()
        {
            ItemThing equipReal = this.GetEquipReal(g_emEquipType.Weapon);
            return equipReal == null || equipReal == this.NormalWeapon;
        }
        public bool IsNormalWeapon(ItemThing item)
        {
            return item == this.NormalWeapon;
        }
    }
}
