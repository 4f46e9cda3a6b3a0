/*
 * Dust cleaning job on one grid cell. While the job exists, the cell's beauty is lowered by 10 and
 * a dust mark is drawn; finishing raises beauty by 10 and removes the mark. A room containing the
 * cell is refreshed at both points. OnAfterLoad applies the penalty and the dust mark again after
 * loading, without the room refresh.
 */
using UnityEngine;

namespace ObnoVo
{
	[Newtonsoft.Json.JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class CommandClean : Command
    {
        protected override void OnInit(params object[] objs)
        {
			// This -10 and the +10 in OnFinished must stay paired, or repeated create and finish
			// cycles would drift the cell's beauty.
			OwnerThing.map.AddBeauty(OwnerThing.Key, -10);

            MapRender.Instance.AddDust(OwnerThing.Key);

            AreaRoom ar = AreaMgr.Instance.CheckArea(OwnerThing.Key, "Room") as AreaRoom;
            if(ar != null)
            {
                ar.UpdateData(1);
            }
        }
        protected override bool CheckRemoveAble()
        {
            // While the game is running and it rains, a cell outside any room can drop the job at
            // a rate of CurWeatherWeight × 0.005 per check. For example, a weight of 20 gives 0.1.
            if(MainManager.Instance.Runing && World.Instance.Weather.CurWeather == g_emWeatherKind.Rain && 
                OwnerThing.AtRoom == null &&World.RandomRate(World.Instance.Weather.CurWeatherWeight * 0.005f))
            {
                return true;
            }

            return base.CheckRemoveAble();
        }
        protected override void OnFinished(bool did)
		{
            OwnerThing.map.AddBeauty(OwnerThing.Key, 10f);

            MapRender.Instance.RemoveDust(OwnerThing.Key);

            AreaRoom ar = AreaMgr.Instance.CheckArea(OwnerThing.Key, "Room") as AreaRoom;
            if (ar != null)
            {
                ar.UpdateData(1);
            }
        }

        public override void OnAfterLoad()
        {
            OwnerThing.map.AddBeauty(OwnerThing.Key, -10);
            MapRender.Instance.AddDust(OwnerThing.Key);
        }

        protected override bool CouldBeFind(Npc npc)
        {
            // 检查脚下是不是空闲状态
            if(!npc.CheckKeyStayOK(OwnerThing.Key))
            {
                return false;
            }

            // 寻路
            int ret = npc.world.map.CheckPath(npc, OwnerThing.Key, g_emPathEndMode.OnPos, false);
            // A zero path result rejects the npc; the base check runs only after both cheaper
            // tests pass.
            if (ret == 0)
            {
                return false;
            }

            bool b = base.CouldBeFind(npc);
            if(!b)
			{
                return false;
			}

            return true;
        }
    }
}
