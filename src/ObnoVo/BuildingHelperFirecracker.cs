/*
 * Runs one firecracker. TurnOn lights it, adds it to the map's firecracker count and marks a
 * hot-free point on its tile. After 0.4, OnStep lights every nearby unlit firecracker, and after
 * 120 the firecracker turns itself off. Each lit neighbour starts its own 0.4 countdown, so a line
 * of firecrackers ignites in a chain. Runing and the countdown ft are saved in nP1 and fP1; keept
 * is not, so a running firecracker restored from a save gets a fresh 120 from TurnOn.
 */
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class BuildingHelperFirecracker : BuildingHelperBase
    {
        /// <summary>
        /// Public so neighbouring firecrackers' searches can skip ones already burning.
        /// </summary>
        public bool Runing = false;

        /// <summary>
        /// 倒计时结束后引燃附近的下一个
        /// </summary>
        private float ft = 0;

        private float cd = 0;

        /// <summary>
        /// 鞭炮效果的剩余时间，结束后自己关掉
        /// </summary>
        private float keept = 0;
        public override void OnGetSaveData(SL_Building data)
        {
            data.nP1 = Runing ? 1 : 0;
            data.fP1 = ft;
            base.OnGetSaveData(data);
        }

        public override void OnLoadSaveData(SL_Building data)
        {
            Runing = data.nP1 == 1;
            ft = data.fP1;
            base.OnLoadSaveData(data);
        }

        /// <summary>
        /// The lifetime is checked first, so a firecracker whose effect ends on this tick turns off
        /// and returns without igniting neighbours.
        /// </summary>
        public override void OnStep(float dt)
        {
            if (!Runing)
            {
                return;
            }
            if (keept > 0)
            {
                keept -= dt;
                if (keept <= 0)
                {
                    TurnOff();
                    return;
                }
            }
            if (ft > 0)
            {
                ft -= dt;
                if (ft <= 0)
                {
                    // Searches only when more than one Firecracker exists. It passes 3 as the
                    // range around this tile and accepts only firecrackers that are not running.
                    if (World.Instance.Warehouse.GetBuildingCount("Firecracker") > 1)
                    {
                        var ppo = World.Instance.map.Things.FindBuildingsNearly(3, Building.Key, (building) =>
                        {
                            BuildingHelperFirecracker helper = building.Helper as BuildingHelperFirecracker;
                            if (helper != null && !helper.Runing)
                            {
                                return true;
                            }
                            return false;
                        }
                        , "Firecracker");
                        if (ppo != null)
                        {
                            foreach (var door in ppo)
                            {
                                BuildingHelperFirecracker helper = door.Helper as BuildingHelperFirecracker;
                                helper.TurnOn();
                            }
                        }
                    }
                    // ft stays 0 afterwards, and TurnOn returns early while running, so each
                    // lighting ignites neighbours only once.
                    ft = 0;
                }
            }
            base.OnStep(dt);
        }

        /// <summary>
        /// Runing is inverted before TurnOn or TurnOff is called, because both return early when
        /// already in the target state. The off path passes init true, which leaves the map's
        /// firecracker count and hot-free point untouched.
        /// </summary>
        public override void OnAfterLoad(SL_Building data)
        {
            base.OnAfterLoad(data);
            if (Runing)
            {
                Runing = false;
                TurnOn();
            }
            else
            {
                Runing = true;
                TurnOff(true);
            }
        }

        public override void OnPutDown()
        {
            if (WorldMgr.Instance.IsLoading)
            {
                return;
            }
            Building.SetLight(true);
            Building.SetHeat(true);
            if (Building.View != null)
            {
                Building.View.TrunOffLight();
            }
        }

        /// <summary>
        /// Same setup as OnPutDown, but not gated on IsLoading, so it also runs while a save is
        /// loading.
        /// </summary>
        public override void OnInit()
        {
            Building.SetLight(true);
            Building.SetHeat(true);
            if (Building.View != null)
            {
                Building.View.TrunOffLight();
            }
        }

        public override void OnPickUp()
        {
            TurnOff();
        }

        public void TurnOn(bool init = false)
        {
            if (Runing)
            {
                return;
            }
            World.Instance.map.AddFirecrackerCount(1);//在引燃前计算 一个鞭炮引燃触发 另一个鞭炮引燃 需要算上 即便两个鞭炮在0.4s内引燃
            World.Instance.map.AddHotFreePoint(Building.Key);
            // A countdown restored from a save is kept; only zero values are reset to 0.4 and 120.
            if (ft == 0)
            {
                ft = 0.4f;//引燃下一个鞭炮前的等待时间
            }
            if (keept == 0)
            {
                keept = 120;//鞭炮可以持续两分钟的效果
            }
            Runing = true;
            Building.SetLight(false);
            Building.SetHeat(false);
            Building.View.TrunOnLight();
            Building.View.SendViewMessage("TurnFire", true);
        }

        public void TurnOff(bool init = false)
        {
            if (!Runing)
            {
                return;
            }
            if (!init)//松手的时候引燃还没有加 因此这个-1 操作会导致数据运行失常
            {
                World.Instance.map.AddFirecrackerCount(-1);//在解除前计算
                World.Instance.map.RemoveHotFreePoint(Building.Key);
            }
            // Zeroing both timers means the next TurnOn starts a full 0.4 countdown and a full 120
            // lifetime.
            ft = 0;
            keept = 0;
            Runing = false;
            Building.SetLight(true);
            Building.SetHeat(true);
            Building.View.TrunOffLight();
            Building.View.SendViewMessage("TurnFire", false);
        }
    }
}
