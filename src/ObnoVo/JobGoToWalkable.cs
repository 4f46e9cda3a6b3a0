/*
 * Moves a worker off an unwalkable grid. OnPreStart finds a walkable grid within 10, and
 * GetToilList walks there or idles for 5s if none was found.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobGoToWalkable : JobBase
    {
        /// <summary>
        /// -1 means no walkable grid was found. It is reset in OnInit, and OnPreStart sets the real
        /// value.
        /// </summary>
        private int target = -1;
        public JobGoToWalkable()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            target = -1;     
        }

        protected override void OnPreStart(Npc npc)
        {
            // Searches the current world's map rather than Worker.map, within 10 of the worker's
            // grid.
            target = WorldMgr.Instance.curWorld.map.GetWalkableAround(Worker.Key, 10);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> result = new List<ToilBase>();
            if (target >= 0)
            {
                //站在不可走的格子上时寻不到路，直接走向最近的可走格子
                result.Add(ToilGoto.GotoGrid(target, target == Worker.Key ? g_emPathEndMode.OnPos : g_emPathEndMode.Immediately));
            }else
            {
                // Without a target, the worker idles 5s.
                result.Add(new ToilIdle(5f, false, null, null, false, 0f));
            }
            return result;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }


        protected override void OnLeaveJob(KStateQUnit unit)
        {
            
        }
    }
}
