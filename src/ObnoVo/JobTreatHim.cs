/*
 * Treats one damage on the NPC that owns the command, who may be the worker itself. The steps are:
 * optionally lock, fetch and pick up the drug from WorkParam1; make the patient hold still facing
 * the worker; walk to the patient; apply ToilTreat to the damage chosen by WorkParam0; then move
 * items to the bag. The patient and the damage are saved by ID, but the drug is not written to the
 * save data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class JobTreatHim : JobBase
	{
		private NpcBodyData.NpcDamage Damage;

		private ItemThing Drug;

		private Npc npc;

		public JobTreatHim()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			npc = (CMD.OwnerThing as Npc);
			Damage = npc.PropertyMgr.BodyData.GetDamage((int)CMD.WorkParam0);
			Drug = (CMD.WorkParam1 as ItemThing);
		}

		protected override bool OnCheckFaildCondition()
		{
			// Returns false when the patient is gone or a corpse, or when the damage is missing or
			// its body part has Integrity 0.
			Npc npc = CMD.OwnerThing as Npc;
			if (!npc.IsValid || npc.IsCorpse)
			{
				return false;
			}
			if (Damage == null || Damage.Part.Integrity == 0f)
			{
				return false;
			}
			return true;
		}

		protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
		{
			if (npc != null)
			{
				data.nP1 = npc.ID;
			}
			if (Damage != null)
			{
				data.nP2 = Damage.ID;
			}
			else
			{
				// If there is no damage to save, the error is logged and the job is finished
				// instead.
				KLog.Err("OnGetSaveData errr");
				FinishJob();
			}
		}

		protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
		{
			npc = (ThingMgr.Instance.FindThingByID(data.nP1) as Npc);
			Damage = npc.PropertyMgr.BodyData.GetDamage(data.nP2);
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			if (Drug != null)
			{
				list.Add(new ToilLockThing(Drug, 1, false, null));
			}
			// AtG decides whether the worker walks to the drug. The same flag sets the ToilPickUp
			// argument to 1 when true and 0 otherwise.
			if (Drug != null && Drug.AtG)
			{
				list.Add(ToilGoto.GotoThing(Drug, g_emPathEndMode.Touch, 0, false, null));
			}
			if (Drug != null)
			{
				list.Add(new ToilLockThing(Drug, 1, true, null));
				list.Add(new ToilPickUp(Drug, 1, Drug.AtG ? 1 : 0, false, false));
			}
			bool isBegin = false;
			if (CMD.OwnerThing != Worker)
			{
				Npc npc = CMD.OwnerThing as Npc;
				// A patient that can act and is idle (no job, or JobFree) is told to face the
				// worker before the walk, and isBegin records this. Otherwise a face toil is added
				// after arrival, but only when the patient is not inside a building.
				if (npc.CanDoAction && (npc.JobEngine.CurJob == null || npc.JobEngine.CurJob.jobdef == JobMgr.Instance.GetDef("JobFree")))
				{
					list.Add(new ToilFaceIdle(CMD.OwnerThing.ID, Worker.ID, 9999f, "接受治疗", true, null, null));
					isBegin = true;
				}
			}
			list.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, true, null).SetMinDis(0.5f));
			if (!isBegin && CMD.OwnerThing != Worker)
			{
				Npc npc2 = CMD.OwnerThing as Npc;
				if (npc2.InBuilding == null)
				{
					list.Add(new ToilFaceIdle(CMD.OwnerThing.ID, Worker.ID, 9999f, "接受治疗", false, null, null));
				}
			}
			list.Add(new ToilTreat(Damage, null));
			list.Add(new ToilMoveItemToBag());
			return list;
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}
	}
}
