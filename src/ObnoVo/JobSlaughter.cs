/*
 * Walks to the NPC that owns the command, kills it if it is not already a corpse, then slaughters
 * the corpse. The command is finished when the job completed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobSlaughter : JobBase
	{
		public JobSlaughter()
		{
		}

		protected override void OnInit(params object[] objs)
		{
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			list.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, false, "前往"));
			// The corpse check runs when the list is built, so an NPC that is alive at that point
			// is always given the kill step.
			if (!(CMD.OwnerThing as Npc).IsCorpse)
			{
				list.Add(new ToilDo("_Kill", 1.1f, "击杀", "kszdpugong4"));
			}
			list.Add(new ToilSlaughter(CMD.OwnerThing as Npc));
			return list;
		}

		/// <summary>
		/// Static ToilDo callback, referenced by name, that reaches the NPC through the toil's job
		/// and turns it into a corpse.
		/// </summary>
		public static void _Kill(ToilDo data, bool did)
		{
			Npc npc = data.Job.CMD.OwnerThing as Npc;
			npc.ChangeToCorpse(false);
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
				CMD.FinishCommand(false, false);
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}
	}
}
