/*
 * Runs a timed basic-practice toil. The constructor picks a duration, OnEnterToil adds a modifier
 * and a flag and chooses an animation, OnStepToil adds to practice through AddZhuJi every frame
 * until the duration passes, and OnLeaveToil removes the modifier and puts away a drawn weapon.
 * Npcs inside a building whose helper is BuildingHelperBasePractice first play their own
 * animation. Once the helper's static nextbegin time is reached, they switch to the static
 * BuildingHelperBasePractice.ani, so the npcs there share that animation.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilBasePractice : ToilBase
    {
        /// <summary>
        /// Duration in the units of unit.keeptime; 600 / 24 is 25, so it is 20 to 30 normally and
        /// 10 to 15 when free.
        /// </summary>
        [JsonProperty] float keeptime = 0;
        /// <summary>
        /// Candidates chosen with equal chance when no building animation or weapon form applies.
        /// </summary>
        private string[] anis = new string[] { "lianquan1", "lianquan2", "lianquan3", "lianquan4" };
        /// <summary>
        /// Records whether a weapon is drawn; it is serialized so that OnLeaveToil can still put it
        /// away after a load.
        /// </summary>
        [JsonProperty] bool wujian = false;
        /// <summary>
        /// World time at which to start the shared animation; 0 means none is pending.
        /// </summary>
        float waitplay = 0;
        public ToilBasePractice()
        {
        }

        public ToilBasePractice(bool free)
        {
            if (!free)
            {
                keeptime = World.RandomRange(0.8f, 1.2f) * 600f / 24;
            }
            else
            {
                keeptime = World.RandomRange(0.4f, 0.6f) * 600f / 24;
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.PropertyMgr.AddModifier("SysDoBasePractice", 1, false, 1);
            npc.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_BASEPRACTICE, 1);
            bool hasani = false;
            if (npc.InBuilding != null)
            {
                if (npc.InBuilding.Helper is BuildingHelperBasePractice)
                {//在基地阵法中
                    // Clamped to at least 1 so that it is never 0, since 0 means no pending start
                    // in OnStepToil.
                    waitplay = Mathf.Max(1, BuildingHelperBasePractice.nextbegin);
                }
                else
                {
                    hasani = true;
                }
            }
            string ani = string.Empty;
            // Other buildings supply a comma-separated WorkAnimation list, and one entry is picked
            // at random.
            if (hasani && !string.IsNullOrEmpty(npc.InBuilding.def.Building.WorkAnimation))
            {
                var anis = npc.InBuilding.def.Building.WorkAnimation.Split(',');
                ani = anis[World.RandomRange(0, anis.Length)];
            }
            else
            {
                ani = GetAni();
            }
            npc.PlayAnimation(ani, true);
            wujian = false;
            if (ani == "LJwujian")
            {
                wujian = true;
                npc.view.HandWeapon(true, g_emEquipType.Weapon, null, true);
            }
        }

        /// <summary>
        /// Hides the weapon, then plays the shared animation. If that is the weapon form and the
        /// npc cannot use it, the npc falls back to its own animation without moving nextbegin.
        /// Otherwise nextbegin is pushed to now plus the clip length.
        /// </summary>
        private void PlayBdAni()
        {
            string ani = GetAni(true);
            ItemThing tuanfu = npc.Equip.GetWeapon();
            npc.view.HandWeapon(false, g_emEquipType.Weapon, null, true);
            if (ani == "LJwujian")
            {
                wujian = true;
                // The weapon form needs a LostHand value below 2 and a sword, spear or bow
                // equipped.
                if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) < 2)
                {
                    if (tuanfu != null &&
                        (tuanfu.def.Item.Equip.WeaponKind == g_emWeaponKind.Sword ||
                        tuanfu.def.Item.Equip.WeaponKind == g_emWeaponKind.Spear ||//枪
                        tuanfu.def.Item.Equip.WeaponKind == g_emWeaponKind.Bow))
                    {
                        npc.view.HandWeapon(true, g_emEquipType.Weapon, null, true);
                    }
                    else
                    {
                        npc.PlayAnimation(GetAni(), true);
                        return;
                    }
                }
                else
                {
                    npc.PlayAnimation(GetAni(), true);
                    return;
                }
            }
            BuildingHelperBasePractice.nextbegin = World.Instance.TolSecond + NpcMgr.Instance.AniData.GetAnimationData(ani).length;
            npc.PlayAnimation(ani, true);
        }

        /// <summary>
        /// Without frombd there is a 40% roll for the weapon form when it is usable; otherwise a
        /// random entry from anis is used. With frombd the shared animation is returned, and on
        /// first use it is chosen and timed.
        /// </summary>
        private string GetAni(bool frombd = false)
        {
            if (!frombd)
            {
                if (World.RandomRate(0.4f) && npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) < 2)
                {
                    ItemThing tuanfu = npc.Equip.GetWeapon();
                    if (tuanfu != null &&
                        ((tuanfu.def.Item.Equip.WeaponKind == g_emWeaponKind.Sword) ||
                        (tuanfu.def.Item.Equip.WeaponKind == g_emWeaponKind.Spear) ||//枪
                        (tuanfu.def.Item.Equip.WeaponKind == g_emWeaponKind.Bow)))
                    {
                        return "LJwujian";
                    }
                    else
                    {
                        return anis[World.RandomRange(0, anis.Length)];
                    }
                }
                else
                {
                    return anis[World.RandomRange(0, anis.Length)];
                }
            }
            else
            {
                if (string.IsNullOrEmpty(BuildingHelperBasePractice.ani))
                {
                    BuildingHelperBasePractice.ani = GetAni();
                    BuildingHelperBasePractice.nextbegin = World.Instance.TolSecond + NpcMgr.Instance.AniData.GetAnimationData(BuildingHelperBasePractice.ani).length;
                    return BuildingHelperBasePractice.ani;
                }
                return BuildingHelperBasePractice.ani;
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Plays the shared animation once, when its start time arrives, and then clears the
            // wait.
            if (waitplay != 0 && World.Instance.TolSecond >= waitplay)
            {
                PlayBdAni();
                waitplay = 0;
            }
            SetProgress(unit.keeptime / keeptime);
            // The gain per second is 0.4 * Potential² * BasepracticeSpeedCoefficient; Potential 2
            // with a coefficient of 1 gives 1.6. It is then scaled by the building's
            // effectiveness, or by the effectiveness of the terrain under the npc.
            float zj = 0.4f * npc.PropertyMgr.Practice.Potential * npc.PropertyMgr.Practice.Potential * npc.GetProperty(g_emNpcProperty.BasepracticeSpeedCoefficient.ToString());
            
            if(npc.InBuilding != null)
            {
                zj *= npc.InBuilding.def.Building.BasePracticeEffectiveness;
            }
            else
            {
                TerrainDef td = npc.map.Terrain.GetTerrain(npc.Key);
                zj *= td.BasePracticeEffectiveness;
            }
            npc.PropertyMgr.Practice.AddZhuJi(zj * dt);
            if (unit.keeptime >= keeptime)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            npc.PropertyMgr.RemoveModifier("SysDoBasePractice", false);
            // Only a weapon drawn by this toil is put away.
            if (wujian)
            {
                npc.view.HandWeapon(false, g_emEquipType.Weapon, null, true);
            }
        }

        public override string GetToilKey()
        {
            return "basepractice";
        }

        public override string GetDesc()
        {
            return string.Format("练功");
        }
    }
}
