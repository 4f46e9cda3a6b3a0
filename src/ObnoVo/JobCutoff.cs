/*
 * Cuts or searches one plant, a list of plants, or both. The single plant and a remove flag come
 * from the command; the first argument can supply a list and the second can override the flag.
 * Every plant is reserved with count 1 before any walking, then each is visited in turn, worked,
 * and its lock toil repeated with the flag true. The command is finished only when the job
 * completes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobCutoff : JobBase
    {
        PlantThing Plant;
        List<PlantThing> Plants;
        bool remove = false;
        protected override void OnInit(params object[] objs)
        {
            Plant = null;
            Plants = null;
            remove = false;
            if (CMD != null)
            {
                Plant = CMD.OwnerThing as PlantThing;
                // WorkParam1, when set, must hold a bool.
                if(CMD.WorkParam1!=null)
                {
                    remove = (bool)CMD.WorkParam1;
                }
            }

            if(objs.Length > 0)
            {
                Plants = (List<PlantThing>)objs[0];
            }
            // A second argument replaces whatever remove value the command supplied.
            if (objs.Length > 1)
            {
                remove = (bool)objs[1];
            }
            G_Assert(Plant != null || Plants != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            if(Plant != null)
            {
                list.Add(new ToilLockThing(Plant,1,false));
            }
            if (Plants != null)
            {
                for(int a = 0; a < Plants.Count; a++)
                {
                    PlantThing cPlant = Plants[a];
                    list.Add(new ToilLockThing(cPlant, 1, false));
                }
            }

            if(Plant != null)
            {
                list.Add(ToilGoto.GotoGrid(Plant.Key, g_emPathEndMode.Touch));

                // Object-kind plants are searched instead of cut, so remove has no effect on them.
                if (Plant.def.Plant.Kind == g_emPlantKind.Object)
                {
                    list.Add(new ToilSeach(Plant));
                }
                else
                {
                    list.Add(new ToilCutoff(Plant, remove));
                }

                // The flag-true lock toil follows the work on each plant.
                list.Add(new ToilLockThing(Plant, 1, true));
            }

            if(Plants != null)
            {
                for(int a = 0; a < Plants.Count; a++)
                {
                    PlantThing cPlant = Plants[a];
                    list.Add(ToilGoto.GotoGrid(cPlant.Key, g_emPathEndMode.Touch));

                    if (cPlant.def.Plant.Kind == g_emPlantKind.Object)
                    {
                        list.Add(new ToilSeach(cPlant));
                    }
                    else
                    {
                        list.Add(new ToilCutoff(cPlant, remove));
                    }

                    list.Add(new ToilLockThing(cPlant, 1, true));
                }
            }
            
            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CMD.FinishCommand();
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
