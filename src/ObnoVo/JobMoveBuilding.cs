/*
 * Relocates a building to a placeholder thing named by the command's MoveToID. If the command owns
 * a building, the worker walks to it and idles for a time based on its build work, and
 * OnToilFinish then packs it into a box item that the worker carries. If the command owns an item,
 * the worker locks it, walks to it and picks up one. Both paths then walk to the placeholder,
 * where the Put toil removes it, places the packed building at its cell and discards the box. The
 * building and item are saved as IDs and looked up again after load.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobMoveBuilding : JobBase
{
	private BuildingThing Building;

	private ItemThing Item;

	protected override void OnInit(params object[] objs)
	{
		Building = CMD.OwnerThing as BuildingThing;
		Item = CMD.OwnerThing as ItemThing;
	}

	/// <summary>
	/// nP1 holds the building ID and nP2 the item ID; zero means none, and OnAfterLoad skips it.
	/// </summary>
	protected override void OnGetSaveData(SL_Job data)
	{
		if (Building != null)
		{
			data.nP1 = Building.ID;
		}
		if (Item != null)
		{
			data.nP2 = Item.ID;
		}
	}

	protected override void OnAfterLoad(SL_Job data)
	{
		if (data.nP1 > 0)
		{
			Building = ThingMgr.Instance.FindThingByID(data.nP1) as BuildingThing;
		}
		if (data.nP2 > 0)
		{
			Item = ThingMgr.Instance.FindThingByID(data.nP2) as ItemThing;
		}
	}

	protected override bool OnCheckFaildCondition()
	{
		// The job fails once the placeholder is gone or no longer valid.
		Thing thing = ThingMgr.Instance.FindThingByID((CMD as CommandMoveBuilding).MoveToID);
		if (thing == null || !thing.IsValid)
		{
			return false;
		}
		return true;
	}

	protected override List<ToilBase> GetToilList()
	{
		List<ToilBase> list = new List<ToilBase>();
		if (Building != null)
		{
			list.Add(ToilGoto.GotoThing(Building));
			// Packing time is the work to make divided by efficiency times removal speed; for
			// example, 60 work at 1.5 and 2 gives 20.
			float num = Building.def.Building.BeMade.WorkToMake / (Worker.GetWorkEfficiency(this) * Worker.GetProperty("BuildingRemoveSpeed"));
			list.Add(new ToilIdle(num, d: false, "打包建筑", "assemble").SetFlag("Pick"));
		}
		if (Item != null)
		{
			list.Add(new ToilLockThing(Item, 0));
			// The walk is move-locked, and a lock count of 0 is used both to lock and to unlock
			// around it.
			list.Add(ToilGoto.GotoGrid(Item.Key, g_emPathEndMode.Touch).SetMoveLock());
			list.Add(new ToilLockThing(Item, 0, unlock: true));
			list.Add(new ToilPickUp(Item, 1));
		}
		Thing thing = ThingMgr.Instance.FindThingByID((CMD as CommandMoveBuilding).MoveToID);
		list.Add(ToilGoto.GotoThing(thing));
		list.Add(new ToilSetupBuilding((CMD as CommandMoveBuilding).MoveToID).SetFlag("Put"));
		return list;
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
		if (state != g_emJobToilState.Succeeded)
		{
			return;
		}
		if (toil.Flag == "Pick")
		{
			NeedCMD = false;
			// The building is lifted off the map, and a box recording its ID is created and put in
			// the worker's hands; the Put step reads that ID back.
			Building.PickUp();
			ItemThing itemThing = ThingMgr.Instance.AddItemThing(0, "Item_BuildingBox", Worker.map);
			itemThing.PackBuilding = Building.ID;
			itemThing.SetName(Building.GetName() + "打包");
			Worker.PickItem(itemThing);
		}
		else
		{
			if (!(toil.Flag == "Put"))
			{
				return;
			}
			Thing thing = ThingMgr.Instance.FindThingByID((CMD as CommandMoveBuilding).MoveToID);
			// The placeholder's key is read before it is picked up and removed. The packed
			// building is then placed at that key, enters its room view if it has a room, and
			// leaves its waiting-to-move state.
			int key = thing.Key;
			thing.PickUp();
			ThingMgr.Instance.RemoveThing(thing, true, false);
			BuildingThing buildingThing = ThingMgr.Instance.FindThingByID(Worker.ItemInHand.PackBuilding) as BuildingThing;
			buildingThing.SetPostion(key, false, true);
			if (buildingThing.Helper != null)
			{
				buildingThing.Helper.OnPutDown();
			}
			if (buildingThing.AtRoom != null)
			{
				buildingThing.View.EnterRoom();
			}
			buildingThing.QuitWaitMove();
			ItemThing itemThing = Worker.PutDownItem(0);
			itemThing.PackBuilding = 0;
			ThingMgr.Instance.RemoveThing(itemThing);
		}
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
		// The command is finished however the job ends.
		if (CMD != null)
		{
			CMD.FinishCommand();
		}
	}
}
