/*
 * Melts the item that owns the command into Item_LingStone. The toils lock the whole free stack,
 * walk to it and idle for three seconds. The melting itself happens in OnLeaveJob, and only when
 * Did is set and a command is still present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobMelting : JobBase
{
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
		ItemThing itemThing = CMD.OwnerThing as ItemThing;
		list.Add(new ToilLockThing(itemThing, itemThing.FreeCount));
		list.Add(ToilGoto.GotoThing(itemThing));
		list.Add(new ToilIdle(3f, d: false, "熔炼中", "chuangong1"));
		return list;
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
		if (!Did || CMD == null)
		{
			return;
		}
		UILogicMgr.Instance.ShowMiniHelp(34);
		ItemThing itemThing = CMD.OwnerThing as ItemThing;
		// A FightFabao of rate 12 or more also unlocks achievement 2003.
		if (itemThing.def.Item.Lable == g_emItemLable.FightFabao && itemThing.Rate >= 12)
		{
			GameWatch.Instance.Achievement.UnLockAchievement(2003);
		}
		// The key is saved before PickUp, so the stones drop where the item lay.
		int key = itemThing.Key;
		itemThing.PickUp();
		int num = 0;
		// One stone per 500 LingV, rounded down, plus the rate squared for a fabao; for example,
		// LingV 1250 with rate 3 gives 2 + 9 = 11.
		num = Mathf.FloorToInt((float)itemThing.LingV / 500f);
		if (itemThing.IsFaBao)
		{
			num += itemThing.Rate * itemThing.Rate;
		}
		ThingMgr.Instance.RemoveThing(itemThing);
		if (num > 0)
		{
			Worker.map.DropItems("Item_LingStone", null, num, key);
		}
		if (CMD != null)
		{
			CMD.FinishCommand();
		}
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
	}
}
