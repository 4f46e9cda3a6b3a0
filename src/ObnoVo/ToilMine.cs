/*
 * Mines a plant thing by draining its health in proportion to elapsed time and the npc's mining
 * speed, and completes when health reaches 1 or less. A successful finish clears fog around the
 * spot and drops items scaled by mining yield and the current event driver's bonus. It then
 * removes the thing, may injure the npc and grants mining experience. The mine is saved as its ID
 * in nP1. Having a pickaxe decides the held tool on entry and the animation.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo {

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilMine : ToilBase
    {
        /// <summary>
        /// Not serialized; found again by ID in OnAfterLoad.
        /// </summary>
        PlantThing m_cMine;

        public ToilMine() { }

        public ToilMine(PlantThing mine)
        {
            m_cMine = mine;
        }

        protected override void OnGetSaveData(SaveLoad.SL_Toil data)
        {
            data.nP1 = m_cMine.ID;
        }

        protected override void OnAfterLoad(SaveLoad.SL_Toil data)
        {
            m_cMine = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as PlantThing;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.view.Face2Pos(m_cMine.ViewPos);

            // Mining still proceeds without a pickaxe; the npc only gets a NoTool mood.
            var tool = npc.Equip.FindTool("Item_SysPickaxe");
            if (tool == null) {
                npc.AddMood("NoTool", "采矿");
            } else {
                npc.view.HandWeapon(true, g_emEquipType.None, "Item_SysPickaxe", npc.Equip.IsNormalWeapon(npc.Equip.GetEquipReal(g_emEquipType.Weapon)));
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if (m_cMine == null)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            // Seconds to mine fully; each step removes dt/time of MaxHp. Example: DropWork 20,
            // efficiency 1 and speed 2 give 10 seconds, so a 0.5 second step removes 5% of MaxHp.
            float time = m_cMine.def.Harvest.DropWork / (npc.GetWorkEfficiency(Job) * npc.GetProperty("MiningSpeed"));
            // The fraction of health already lost, for example 0.7 with 30 of 100 Hp left.
            SetProgress(1 - m_cMine.Hp / m_cMine.MaxHp);
            m_cMine.AddHealth(-(dt / time) * m_cMine.MaxHp, g_emDamageSource.Work);
            // The threshold is 1, so a mine with a fractional Hp remainder still completes.
            if (m_cMine.Hp <= 1)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (m_bDid)
            {
                OpenFog(m_cMine.Key);

                // Yield is MiningYieldEfficiency times one plus the event driver's DropAddp.
                List<ItemThing> listItem = m_cMine.DoDrop(npc, true, npc.GetProperty("MiningYieldEfficiency") * (1 + GameEventMgr.Instance.GetCurDriver().DropAddp));
                if (listItem != null) {
                    foreach (var item in listItem) {
                        if (item.def.Name == ("Item_StoneBox2")) {
                            GameWatch.Instance.Achievement.UnLockAchievement(2019);
                        }
                    }
                }

                // The thing is removed after dropping, and its def is still read below for the
                // experience amount.
                ThingMgr.Instance.RemoveThing(m_cMine);

                if (World.RandomRate(npc.GetProperty("MiningInjuredChance")))
                {
                    Job.RandomDamage();
                }

                //根据矿脉总掉落数增加技巧经验
                int yield = m_cMine.def.Harvest.DropWork;
                float ec = 1;
                ec = npc.GetProperty("WorkKindEXPContent_Mining");

                npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Mining, ec * yield);

                Job.DoLoveJob();
            }
            // The pickaxe view is reset on every exit, success or not.
            npc.view.HandWeapon(false, g_emEquipType.Weapon,null, true);
        }

        /// <summary>
        /// Unfogs the mined cell and each neighbour GetNeighbor returns for its key.
        /// </summary>
        void OpenFog(int key) {
            int x, y;
            GridMgr.Inst.Key2P(key, out x, out y);
            MapRender.Instance.Fog.Unfog(x, y);

            var neighbor = GridMgr.Inst.GetNeighbor(key);
            foreach (int k in neighbor) {
                GridMgr.Inst.Key2P(k, out x, out y);
                MapRender.Instance.Fog.Unfog(x, y);
            }
        }

        public override string GetDesc()
        {
            return string.Format("开采:{0}", m_cMine.GetName());
        }

        public override string GetToilKey() {
            return "mine";
        }

        protected override void OnNpcStoryTrigger() {
            NpcMgr.Instance.TriggerNpcStory("Mine",npc,null, m_cMine.GetName());
        }

        public override string ToilAnimation {
            get {
                // Returns "firewood" when the npc holds a pickaxe and "kswork" otherwise.
                if (npc.Equip.FindTool("Item_SysPickaxe") != null) {
                    return "firewood";
                }
                return "kswork";
            }
        }
        
    }
}
