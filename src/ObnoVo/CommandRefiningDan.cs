/*
 * Command that records a string and the ID of an acting Npc from OnInit; neither is saved, because
 * both lack JsonProperty. It never asks to be removed and adds no find checks beyond the base
 * class.
 */
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandRefiningDan : Command
    {
        private string danf;
        private int acterID;
        public CommandRefiningDan()
        {
        }
		protected override void OnInit(params object[] objs)
		{
			base.OnInit(objs);
            danf = (string)objs[0];
            acterID = (objs[1] as Npc).ID;
		}

		protected override bool CheckRemoveAble()
        {
            return false;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            if (base.CouldBeFind(npc) == false)
            {
                return false;
            }

            return true;
        }
    }
}
