/*
 * Keeps a water tank stocked toward 180 Item_Water. Each bag update refreshes the sprite and, when
 * at least 60 are missing, makes sure a CarryWater command has one remaining trip per full 60. The
 * sprite is the base texture when empty. Otherwise the texture path's last character is replaced
 * with b when partly full, or c at 180 or more.
 */
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class BuildingHelperWaterTank : BuildingHelperBase
    {
        public BuildingHelperWaterTank()
        {
        }

        public override void OnPutDown()
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.BagUpdate, OnBagUpdate);
            // The handler is registered even during loading, but the first fill check runs only
            // outside it; after loading, OnAfterLoad refreshes the sprite instead.
            if (WorldMgr.Instance.IsLoading)
            {
                return;
            }

            OnBagUpdate(Building, null);
        }

        public override void OnDraw(bool f)
        {
            UpdateTex();
        }

        public override void OnPickUp()
        {
            // Picking up the tank deletes everything in its bag before unsubscribing.
            Building.Bag.DelAll();
            EventMgr.Instance.RemoveEvent(g_emEvent.BagUpdate, OnBagUpdate);
        }

        public override void OnAfterLoad(SL_Building data)
        {
            UpdateTex();
        }

        private void UpdateTex()
        {
            if (Building.View == null)
            {
                return;
            }

            int water = Building.Bag.GetItemCount("Item_Water");
            if (water == 0)
            {
                Building.View.ChangeSpr(Building.def.GetTexPath());
            }
            else if (water >= 180)
            {
                string spr = Building.def.GetTexPath();
                spr = spr.Substring(0, spr.Length - 1) + "c";
                Building.View.ChangeSpr(spr);
            }
            else
            {
                string spr = Building.def.GetTexPath();
                spr = spr.Substring(0, spr.Length - 1) + "b";
                Building.View.ChangeSpr(spr);
            }
        }

        private void OnBagUpdate(Thing t, object[] objs)
        {
            if (WorldMgr.Instance.IsLoading || t != Building)
            {
                return;
            }
            if (!Building.IsValid || Building.BuildingState != g_emBuildingState.Working)
            {
                return;
            }

            int water = Building.Bag.GetItemCount("Item_Water");
            UpdateTex();

            // Example: water 50 gives need 130 and count floor(130/60) = 2. If the command has 1
            // trip left, 1 more is added, making 2.
            int need = 180 - water;
            if (need >= 60)//需要大于1桶水
            {
                int count = Mathf.FloorToInt(need / 60f);
                CommandCarryWater cmd = Building.AddCommandIfNotExist("CarryWater", count) as CommandCarryWater;
                // Remaining trips are TotalCount minus DidCount, and this handler only raises
                // them, never lowers them.
                int hv = cmd.TotalCount - cmd.DidCount;
                if (hv < count)
                {
                    cmd.AddCount(count - hv);
                }
            }
        }
    }
}
