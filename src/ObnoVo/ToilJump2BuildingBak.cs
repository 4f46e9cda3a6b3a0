/*
 * Moves the npc into a building's work-space slot, or out of a building, in one step that finishes
 * on entry. Jumping in adds a job-finish handler that jumps the npc out unless the job ends as
 * Succeeded. After load the handler is added again for a toil that already jumped in. The toil is
 * always saved, with the building stored by ID in nP1.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
  [JsonObject(MemberSerialization.OptIn)]
  public class ToilJump2BuildingBak : ToilBase
  {
    private BuildingThing m_cBuilding;
    [JsonProperty]
    private int spaceindex;
    [JsonProperty]
    private bool jumpout;

    public ToilJump2BuildingBak()
    {
    }

    public ToilJump2BuildingBak(BuildingThing building, int index, bool jt = false)
    {
      this.m_cBuilding = building;
      this.spaceindex = index;
      this.jumpout = jt;
    }

    public override bool AlwaysSave => true;

    protected override void OnGetSaveData(SL_Toil data)
    {
      if (this.m_cBuilding == null)
        return;
      data.nP1 = this.m_cBuilding.ID;
    }

    protected override void OnAfterLoad(SL_Toil data)
    {
      this.m_cBuilding = ThingMgr.Instance.FindThingByID(this.TempLoadData.nP1) as BuildingThing;
      // Event handlers aren't saved, so only a jump-in toil that ran or succeeded and did jump in
      // subscribes again.
      if (this.State != g_emJobToilState.Runing && this.State != g_emJobToilState.Succeeded || this.jumpout || !this.m_bDid)
        return;
      this.Job.EventJobFinish += (job, state) =>
      {
        if (state == g_emJobToilState.Succeeded)
          return;
        this.npc.JumpOutFromBuilding();
      };
    }

    protected override void OnEnterToil(KStateQUnit unit)
    {
      if (!this.jumpout)
      {
        // With an invalid slot m_bDid isn't set, but the toil still finishes.
        if (this.m_cBuilding.CheckWorkSpaceVaild(this.spaceindex))
        {
          this.npc.JumpInBuilding(this.m_cBuilding, this.spaceindex, true);
          this.Job.EventJobFinish += (job, state) =>
          {
            if (state == g_emJobToilState.Succeeded)
              return;
            this.npc.JumpOutFromBuilding();
          };
          this.m_bDid = true;
        }
      }
      else
      {
        this.npc.JumpOutFromBuilding();
        this.m_bDid = true;
      }
      // Every path finishes in OnEnterToil, so the step and leave handlers do nothing.
      unit.IsFinished = true;
    }

    protected override void OnStepToil(float dt, KStateQUnit unit)
    {
    }

    protected override void OnLeaveToil(KStateQUnit unit)
    {
    }
  }
}
