/*
 * General command that npcs perform on the owner thing, configured by saved options. OnInit can
 * set MaxDid and widen the lock count to match. NpcDid records each npc that completed the action.
 * CheckRemoveAble ends the command once Keep time has passed, MaxDid npcs have done it, or its
 * bound command is gone, finished or unlocked. CouldBeFind filters npcs by binding, repeats, owner
 * state and flags, then checks reach: a touching path for non-building owners, a walkable touching
 * grid for buildings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandSimpleAction : Command
    {
        [JsonProperty]
        public float Dt;

        [JsonProperty]
        public string Ani;

        [JsonProperty]
        public string Dec;

        [JsonProperty]
        public string Flag;

        [JsonProperty]
        public int MaxDid;

        [JsonProperty]
        public float Keep;

        /// <summary>
        /// 需要执行过一次改命令才能执行
        /// </summary>
        [JsonProperty]
        public int bingcmd;

        [JsonProperty]
        public ExParam P1;

        [JsonProperty]
        public ExParam P2;

        [JsonProperty]
        public bool WorkSpace;

        [JsonProperty]
        public int BindNpc;


        [JsonProperty]
        List<int> DidNpcs = new List<int>();

        public CommandSimpleAction()
        {

        }
        protected override void OnInit(params object[] objs)
        {
            if (objs.Length > 0)
            {
                this.MaxDid = (int)objs[0];

                if (this.MaxDid > 0)
                {
                    // The lock's total count is changed to MaxDid, so with MaxDid 3 the total
                    // becomes 3.
                    this.m_cLock.ChangeTotalCount(this.MaxDid, true);
                }
            }
        }
        protected override bool CheckRemoveAble()
        {
            // Keep is compared with World.Instance.TolSecond as an absolute time. With Keep 500
            // the command is removable from second 500 on; a Keep of 0 disables this.
            if (this.Keep > 0 && World.Instance.TolSecond >= this.Keep)
            {
                return true;
            }
            // Counts the npcs recorded by NpcDid. With MaxDid 2, the second recorded npc makes the
            // command removable.
            if (this.MaxDid > 0 && this.DidNpcs.Count >= this.MaxDid)
            {
                return true;
            }
            if (this.bingcmd > 0)
            {
                var vbingcmd = CommandMgr.Instance.FindCommandByID(this.bingcmd, 0);
                // The bound command must still exist, be valid, be unfinished and be locked. If
                // any of these fails, this command is removed.
                if (vbingcmd == null || vbingcmd.IsValid() == false || vbingcmd.m_bFinished || vbingcmd.IsLocked == false)
                {
                    return true;
                }
            }
            return false;
        }

        protected override bool CouldBeFind(Npc npc)
        {
            bool vret = base.CouldBeFind(npc);
            if (vret == false)
            {
                return false;
            }
            if (BindNpc > 0 && npc.ID != BindNpc)
            {
                return false;
            }
            // The owner cannot take its own action, and each npc may do it only once, since
            // DidNpcs is saved.
            if (npc == this.OwnerThing)
            {
                return false;
            }
            if (this.DidNpcs.Contains(npc.ID))
            {
                return false;
            }
            // The owner must have AtG set and hold no locks.
            if (OwnerThing.AtG == false || OwnerThing.Lock.LockCount > 0)
            {
                return false;
            }
            if (this.OwnerThing.ThingType == g_emThingType.Npc)
            {
                var vNpc = this.OwnerThing as Npc;
                if (vNpc.CanDoAction == false || vNpc.IsFlying)
                {
                    return false;
                }
            }
            // Sacrificial commands expect a building owner. An npc already flagged sacrificial is
            // skipped, and a CheckWorkSpace result of -1 blocks.
            if (this.Flag == "Sacrificial")
            {
                if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_SACRIFICIAL))
                {
                    return false;
                }
                var vbuilding = this.OwnerThing as BuildingThing;
                if (vbuilding.CheckWorkSpace() == -1)
                {
                    return false;
                }
            }
            if (WorkSpace)
            {
                BuildingThing vBuilding = this.OwnerThing as BuildingThing;
                GException.G_Assert(vBuilding != null);
                if (vBuilding.CheckWorkSpace() == -1)
                {
                    return false;
                }
            }
            // Non-building owners need a touching path on the world map. Buildings instead ask for
            // a walkable grid touching them, measured from the npc's key; zero or below rejects.
            if (OwnerThing.ThingType != g_emThingType.Building)
            {
                int vKey = npc.world.map.CheckPath(npc, this.OwnerThing.Key, g_emPathEndMode.Touch);
                if (vKey <= 0)
                {
                    return false;
                }
            }
            else
            {
                var vBuilding = this.OwnerThing as BuildingThing;
                int vKey = vBuilding.GetWalkAbleTouchGrid(npc.Key);
                if (vKey <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void NpcDid(Npc npc)
        {
            this.DidNpcs.Add(npc.ID);
        }
    }
}
