/*
 * Keeps a building's fuel-driven running state. A remaining Duration counter is drained by Step
 * each tick and topped up by consuming fuel items from the building's bag. A Driving flag,
 * whenever it changes here, fires begin or end notifications to the building's helper and view.
 * Init must run first; it picks bonfire mode unless the definition lists CostItems. Bonfire mode
 * burns category items and places a single fetch request when none are found, while the other mode
 * requests the full cost set and consumes it only once everything is present. Duration, Driving,
 * the pending-fetch flag and the fetch ID are serialized, and AfterLoad rebuilds the rest from
 * them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BuildingDrive
    {
        public BuildingDrive()
        {
        }

        /// <summary>
        /// Set by Init and not serialized; AfterLoad and Step both dereference it, so Init must run
        /// before either, including after loading.
        /// </summary>
        public BuildingThing Building { get; private set; }

        /// <summary>
        /// 剩余时间
        /// </summary>
        [JsonProperty]
        public float Duration { get; private set; }

        /// <summary>
        /// True while the building runs; when a step changes it, OnDriveBegin or OnDriveEnd is
        /// called. UpdateAfterMove and loading set it without that call.
        /// </summary>
        [JsonProperty]
        public bool Driving { get; private set; }

        /// <summary>
        /// Set while a fuel request placed in the bag is outstanding, so later ticks do not place
        /// another one. It is cleared when a bonfire-mode request finishes, when trigger-mode fuel
        /// is consumed, or by UpdateAfterMove.
        /// </summary>
        [JsonProperty]
        private bool m_bGetMat = false;

        /// <summary>
        /// ID of the bag fetch request placed in bonfire mode, kept so AfterLoad can find it again;
        /// 0 means none is pending.
        /// </summary>
        [JsonProperty]
        private int BMGetDataID = 0;

        /// <summary>
        /// Not serialized; Init recomputes it from the definition, leaving it true unless CostItems
        /// has at least one entry.
        /// </summary>
        private bool BonfireMode = true;

        public void Init(BuildingThing b)
        {
            Building = b;
            if (Building.def.Building.Drive.CostItems != null && Building.def.Building.Drive.CostItems.Count > 0)
            {
                BonfireMode = false;
            }
        }

        /// <summary>
        /// Only the Driving flag survives saving, so the helper and view are told the current state
        /// again here. If a bonfire-mode fetch was pending, its finished event is hooked again so
        /// the pending flag clears when it completes.
        /// </summary>
        public void AfterLoad()
        {
            if (Driving)
            {
                OnDriveBegin();
            }
            else
            {
                OnDriveEnd();
            }
            if (BMGetDataID > 0)
            {
                ThingsBag.GetingData bgd = Building.Bag.GetGetingData(BMGetDataID);
                bgd.cmd.EventOnFinished += (del) =>
                {
                    BMGetDataID = 0;
                    m_bGetMat = false;

                };
            }
        }

        /// <summary>
        /// 移动后停止运转
        /// </summary>
        public void UpdateAfterMove()
        {
            // Drops the building's Drive-type item requests and zeroes the fuel and fetch state,
            // so the next Step starts refuelling from scratch.
            m_bGetMat = false;
            Building.Bag.RemoveBeg(ThingsBag.emBegType.Drive);
            Driving = false;
            Duration = 0;
            BMGetDataID = 0;
        }

        /// <summary>
        /// Drains fuel while Duration is positive and starts refuelling once 20 or less remains, so
        /// the next item can be found before the fire goes out.
        /// </summary>
        private void BonfireModeStep(float dt)
        {
            BuildingDriveData drive = Building.def.Building.Drive;
            //计算剩余可用燃料时间
            if (Duration > 0)
            {
                //产线需要有人才计算时间
                if (drive.DriveJustProdece <= 0 || Building.WorkerCount > 0)
                {
                    Duration -= dt;
                }
            }
            if (Duration <= 20)//如果剩余可用燃料时间小于阈值开始找下一份燃料，保证燃烧无缝
            {
                //获取燃料类型，同时尝试在住入背包中搜寻目标物质
                //有，直接消耗
                //无，开始获取燃料，获得过程另外计算

                //如果地表有建筑材料、背包有建筑材料直接消耗
                //如果地表没有建筑材料，链式获取
                if (drive.DriveJustProdece > 0 && Building.ProduceMachine != null && Building.ProduceMachine.m_lisProduceList.Count == 0)
                {
                }
                else
                {
                    // Category names become the search labels; with no categories the list stays
                    // null and no bag search happens.
                    List<g_emItemLable> lable = null;
                    foreach (var it in drive.StuffCategories)
                    {
                        if (lable == null)
                        {
                            lable = new List<g_emItemLable>();
                        }
                        lable.Add(it.name);
                    }
                    List<ThingsBag.ItemPackage> items = null;
                    if (lable != null)
                    {
                        // Searches for one item in the rate range, passing -9999, the same value
                        // this class stamps as TaskID on its own fetch requests.
                        items = Building.Bag.FindItemsByLables(lable, 1, tag: "_Rate", levelmin: drive.RateMin, levelmax: drive.RateMax, taskflag: -9999);

                        if (items != null)
                        {
                            // Each refuel adds drive.Duration * 600 scaled by the first item's
                            // FuelMultiplier; for example, Duration 0.5 and multiplier 2 add 600.
                            Duration += drive.Duration * 600f * items[0].Item.Get<ItemThing>().def.Item.FuelMultiplier;
                            for (int i = 0; i < items.Count; i++)
                            {
                                items[i].Item.Get<ItemThing>().SubCount(items[i].Count);
                            }
                            if (!Driving)
                            {
                                Driving = true;
                                OnDriveBegin();
                            }
                        }
                    }

                    // Only one fetch is outstanding at a time, because m_bGetMat blocks new
                    // requests until the finished event clears it.
                    if (items == null && !m_bGetMat)
                    {
                        m_bGetMat = true;
                        //获取建筑材料
                        ThingsBag.GetingData data = Building.Bag.AddBegItemByLables(lable, drive.CostStuffCount, ThingsBag.emBegType.Drive, tag: "_Rate", levelmin: drive.RateMin, levelmax: drive.RateMax);
                        data.TaskID = -9999;
                        BMGetDataID = data.ID;
                        // The handler clears both the stored ID and the pending flag, letting a
                        // later low-fuel tick search or request again.
                        data.cmd.EventOnFinished += (del) =>
                        {
                            BMGetDataID = 0;
                            m_bGetMat = false;

                        };
                    }
                }
            }

            // Once the fuel is gone the drive stops, notifies helper and view, and interrupts any
            // current production job.
            if (Duration <= 0)
            {
                if (Driving)
                {
                    Driving = false;
                    OnDriveEnd();

                    if (Building.ProduceMachine != null)
                    {
                        Building.ProduceMachine.InterruptCurJob();
                    }
                }
            }
        }

        /// <summary>
        /// Time always drains here, with no worker check, and refuelling takes two phases. The
        /// first tick at or below 20 places requests for the whole cost set and sets m_bGetMat.
        /// Later ticks check whether all of it has arrived and consume it at once.
        /// </summary>
        private void TirggerModeStep(float dt)
        {
            if (Duration > 0)
            {
                Duration -= dt;
            }

            if (Duration <= 20)//如果剩余可用燃料时间小于阈值开始找下一份燃料，保证燃烧无缝
            {
                BuildingDriveData drive = Building.def.Building.Drive;
                List<g_emItemLable> lable = null;
                foreach (var it in drive.StuffCategories)
                {
                    if (lable == null)
                    {
                        lable = new List<g_emItemLable>();
                    }
                    lable.Add(it.name);
                }
                if (!m_bGetMat)
                {
                    if (lable != null)
                    {
                        ThingsBag.GetingData data = Building.Bag.AddBegItemByLables(lable, drive.CostStuffCount, ThingsBag.emBegType.Drive, tag: "_Rate", levelmin: drive.RateMin, levelmax: drive.RateMax);
                        data.TaskID = -9999;
                    }
                    // Each fixed cost item gets its own request with its name, count, tag and
                    // level range, tagged -9999 like the category request.
                    if (drive.CostItems != null)
                    {
                        for (int i = 0; i < drive.CostItems.Count; i++)
                        {
                            var it = drive.CostItems[i];
                            var data = Building.Bag.AddBegItem(it.name, it.count, ThingsBag.emBegType.Drive, it.tag, it.minlevel, it.maxlevel);
                            data.TaskID = -9999;
                        }
                    }
                    m_bGetMat = true;
                }
                else
                {
                    // enough stays true only if the category stuff and every fixed cost item are
                    // fully present. A shortfall anywhere means nothing is consumed this tick.
                    bool enough = true;
                    List<ThingsBag.ItemPackage> items = null;
                    if (lable != null)
                    {
                        // Unlike bonfire mode, this searches for the full CostStuffCount.
                        items = Building.Bag.FindItemsByLables(lable, drive.CostStuffCount, tag: "_Rate", levelmin: drive.RateMin, levelmax: drive.RateMax, taskflag: -9999);
                        if (items == null)
                        {
                            enough = false;
                        }
                    }
                    if (enough && drive.CostItems != null)
                    {
                        for (int i = 0; i < drive.CostItems.Count; i++)
                        {
                            var it = drive.CostItems[i];
                            int leave = 0;
                            // leave receives how much of the required count was not found; any
                            // shortfall aborts the whole refuel.
                            var buffitems = Building.Bag.FindItem(it.name, it.count, out leave, false, null, 0, 9999, -9999);
                            if (buffitems == null || leave > 0)
                            {
                                enough = false;
                                break;
                            }
                            if (items == null)
                            {
                                items = new List<ThingsBag.ItemPackage>();
                            }
                            // Splits the requirement across stacks by FreeCount; a need of 5 over
                            // stacks with 3 and 4 free takes 3, then 2.
                            int need = it.count;
                            for (int j = 0; j < buffitems.Count && need > 0; j++)
                            {
                                int take = Math.Min(need, buffitems[j].FreeCount);
                                items.Add(new ThingsBag.ItemPackage()
                                {
                                    Item = ExParam.Create(buffitems[j]),
                                    Count = take
                                });
                                need -= take;
                            }
                        }
                    }

                    // With no stuff categories and no cost items, items stays null, so nothing is
                    // consumed and Duration is not raised.
                    if (enough && items != null)
                    {
                        // The gain scales with CostStuffCount and uses the first package's
                        // FuelMultiplier. For CostStuffCount 2, Duration 0.5 and multiplier 1, it
                        // adds 600. If there are no categories, items[0] is a fixed cost item.
                        Duration += drive.CostStuffCount * drive.Duration * 600f * items[0].Item.Get<ItemThing>().def.Item.FuelMultiplier;
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i].Item.Get<ItemThing>().SubCount(items[i].Count);
                        }
                        // Clearing m_bGetMat lets the next low-fuel tick place a fresh set of
                        // requests.
                        m_bGetMat = false;
                        if (!Driving)
                        {
                            Driving = true;
                            OnDriveBegin();
                        }
                    }
                }
            }

            // Running out stops the drive; unlike bonfire mode, no production job is interrupted.
            if (Duration <= 0)
            {
                if (Driving)
                {
                    Driving = false;
                    OnDriveEnd();
                }
            }
        }

        /// <summary>
        /// Helper and view are each skipped when null, so a building lacking either still runs.
        /// </summary>
        private void OnDriveBegin()
        {
            if (Building.Helper != null)
            {
                Building.Helper.OnDirveBegin();
            }
            if (Building.View != null)
            {
                Building.View.OnDriveBegin();
            }
        }

        private void OnDriveEnd()
        {
            if (Building.Helper != null)
            {
                Building.Helper.OnDriveEnd();
            }
            if (Building.View != null)
            {
                Building.View.OnDriveEnd();
            }
        }

        /// <summary>
        /// Per-tick entry point; the mode was fixed by Init and does not change afterwards.
        /// </summary>
        public void Step(float dt)
        {
            if (BonfireMode)
            {
                BonfireModeStep(dt);
            }
            else
            {
                TirggerModeStep(dt);
            }
        }
    }
}
