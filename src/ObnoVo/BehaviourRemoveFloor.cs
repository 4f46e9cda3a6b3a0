/*
 * Returns a JobRemoveFloor job for the RemoveFloor command FindCommand picks within seachr of the
 * npc, or null when none is found.
 */
using System;

namespace ObnoVo
{
	public class BehaviourRemoveFloor : BehaviourBase
	{
		public BehaviourRemoveFloor(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, Int32 MPriority)
			: base(kind, workkind, MPriority)
		{
		}

		public override JobBase Check(Npc npc, Int32 seachr = 10000, Boolean tryfind = false)
		{
			JobBase ret = null;

			// No filter or priority function is given, so any npc rank takes whatever FindCommand
			// returns.
			Command item = CommandMgr.Instance.FindCommand("RemoveFloor", npc.Key, seachr, npc);
			if (item == null)
				return ret;

			ret = JobMgr.Instance.CreateJob("JobRemoveFloor", item);

			return ret;
		}
	}
}
