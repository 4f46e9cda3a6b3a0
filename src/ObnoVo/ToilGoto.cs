/*
 * Moves an npc along a grid path toward a target: a fixed position, a grid key, a thing
 * (optionally followed as it moves), or a free grid near a starting key. GetTargetPosition turns
 * that target into a world position according to the path end mode. FindPath turns the position
 * into a list of grid keys and can put a move-lock effect on the end grid. OnStepToil walks the
 * actor one path grid at a time, re-paths when asked to, and takes off or lands for flying npcs.
 * The toil succeeds at the path end or within minDis of the target, and OnLeaveToil clears the
 * lock and lands any flight this toil started.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
  [JsonObject(MemberSerialization.OptIn)]
  public class ToilGoto : ToilBase
  {
    /// <summary>
    /// When set, the minDis early finish also needs line of sight from the actor's grid to the
    /// target grid, unless the npc is flying.
    /// </summary>
    [JsonProperty]
    public bool MustSee;
    /// <summary>
    /// Passed to every path and walkability query here; OnAdd2Job turns it on for player things.
    /// </summary>
    [JsonProperty]
    public bool FogFind;
    /// <summary>
    /// Grid to search around for a free grid; at 0 or below, with no position or thing,
    /// GetTargetPosition returns the actor's own position.
    /// </summary>
    [JsonProperty]
    private int beginkey = -1;
    /// <summary>
    /// OnPos and Immediately aim at the exact point; other modes let CheckPath pick the end grid.
    /// Immediately also skips pathfinding and re-path checks.
    /// </summary>
    [JsonProperty]
    private g_emPathEndMode Mode;
    /// <summary>
    /// Preferred grid for reaching a building target; used only when nonzero and CheckPath returns
    /// nonzero for it.
    /// </summary>
    [JsonProperty]
    private int WorkKey;
    /// <summary>
    /// Vector3.zero counts as unset, and the thing or beginkey target is then used instead.
    /// </summary>
    [JsonProperty]
    public Vector3 targetPos;
    /// <summary>
    /// Saved in place of the Thing reference; 0 means no thing.
    /// </summary>
    [JsonProperty]
    private int targetThingID;
    /// <summary>
    /// Above 0, the toil finishes once the actor is within this distance of the target position.
    /// </summary>
    [JsonProperty]
    public float minDis;
    /// <summary>
    /// Index into path of the grid being walked to.
    /// </summary>
    [JsonProperty]
    private int pathIndex;
    /// <summary>
    /// Tracks a moving thing: the path is rebuilt when its grid differs from lastkey, and the toil
    /// fails once the thing reads as null.
    /// </summary>
    [JsonProperty]
    private bool follow;
    [JsonProperty]
    private string desc;
    /// <summary>
    /// Asks for a re-path at the start of the next step; set by FindPathFlag and by take-off and
    /// landing.
    /// </summary>
    [JsonProperty]
    private bool findpathflag;
    /// <summary>
    /// Set when no walking path exists but the npc may fly; makes the step take off whatever the
    /// distance.
    /// </summary>
    [JsonProperty]
    public bool justfly;
    /// <summary>
    /// Seconds left of the stumble animation; the actor doesn't move while it is above zero.
    /// </summary>
    [JsonProperty]
    public float jidao;
    /// <summary>
    /// True while this toil caused the flight, so OnLeaveToil lands the npc.
    /// </summary>
    [JsonProperty]
    private bool didfly;
    /// <summary>
    /// When set, FindPath puts a MoveLock effect on the end grid.
    /// </summary>
    [JsonProperty]
    private bool movelock;
    /// <summary>
    /// Grid holding the MoveLock effect added here, or 0. It is cleared through AddEffect with its
    /// flag set to true before a new lock is placed, and again on leave.
    /// </summary>
    private int lockkey;
    /// <summary>
    /// Not saved, so OnAfterLoad rebuilds it for a running toil.
    /// </summary>
    private IList<int> path;
    /// <summary>
    /// Grid where a flying npc heads before landing near a room target; 0 until searched, and kept
    /// once found.
    /// </summary>
    private int doorkey;
    private int lastkey;
    /// <summary>
    /// World time of the last take-off or landing; gates take-off to once per 10 seconds.
    /// </summary>
    private float lastfly;
    /// <summary>
    /// Follow sampling time; lastkey is refreshed at most every 0.1 seconds.
    /// </summary>
    private float lastfollow;

    public ToilGoto()
    {
    }

    /// <summary>
    /// Leaves targetPos zero and no thing, so GetTargetPosition searches for a free grid around
    /// begin.
    /// </summary>
    public ToilGoto(int begin, string des = null)
    {
      this.beginkey = begin;
      this.targetPos = Vector3.zero;
      this.Mode = g_emPathEndMode.OnPos;
      this.desc = des;
    }

    /// <summary>
    /// Converts the grid key to a position at once, using the current world.
    /// </summary>
    public ToilGoto(int key, g_emPathEndMode mode, string des = null)
    {
      this.targetPos = WorldMgr.Instance.curWorld.Key2Position(key);
      this.Mode = mode;
      this.desc = des;
    }

    public ToilGoto(Vector3 pos, g_emPathEndMode mode, string des = null)
    {
      this.targetPos = pos;
      this.Mode = mode;
      this.desc = des;
    }

    public ToilGoto(Thing thing, g_emPathEndMode mode, int workkey, bool f = false, string des = null)
    {
      this.WorkKey = workkey;
      this.targetThing = thing;
      this.Mode = mode;
      this.follow = f;
      this.desc = des;
    }

    public static ToilGoto GotoGrid(int gridkey, g_emPathEndMode peMode = g_emPathEndMode.OnPos, string des = null) => new ToilGoto(gridkey, peMode, des);

    public static ToilGoto GotoPosition(Vector3 pos, g_emPathEndMode peMode, string des = null) => new ToilGoto(pos, peMode, des);

    public static ToilGoto GotoThing(
      Thing thing,
      g_emPathEndMode peMode = g_emPathEndMode.Touch,
      int workkey = 0,
      bool follow = false,
      string des = null)
    {
      return new ToilGoto(thing, peMode, workkey, follow, des);
    }

    /// <summary>
    /// Follows the thing with minDis lowered by 1.5 and clamped at 0: mindis 4 gives 2.5, while
    /// mindis 1 gives 0, which turns the early finish off.
    /// </summary>
    public static ToilGoto GotoAndSeeThing(Thing thing, float mindis = 0.0f) => new ToilGoto(thing, g_emPathEndMode.Touch, 0, true)
    {
      minDis = Mathf.Max(mindis - 1.5f, 0.0f),
      MustSee = true
    };

    public static ToilGoto GotoAndSee(int key, float mindis = 0.0f) => new ToilGoto(key, g_emPathEndMode.OnPos)
    {
      minDis = mindis,
      MustSee = true
    };

    public static ToilGoto GotoFreeGrid(int begin, string des = null) => new ToilGoto(begin, des);

    /// <summary>
    /// Looks the thing up by ID on each read; setting null stores 0.
    /// </summary>
    public Thing targetThing
    {
      get => this.targetThingID == 0 ? null : ThingMgr.Instance.FindThingByID(this.targetThingID);
      set
      {
        if (value == null)
          this.targetThingID = 0;
        else
          this.targetThingID = value.ID;
      }
    }

    public override string ToilAnimation => "Run";

    /// <summary>
    /// Only a toil that is running re-paths. FindPath is called without load, so pathIndex restarts
    /// at 0.
    /// </summary>
    protected override void OnAfterLoad(SL_Toil data)
    {
      if (this.npc == null || this.State != g_emJobToilState.Runing)
        return;
      this.FindPath();
    }

    public ToilGoto SetMinDis(float dis = 0.5f)
    {
      this.minDis = dis;
      return this;
    }

    public ToilGoto SetFogFind(bool b = true)
    {
      this.FogFind = b;
      return this;
    }

    public ToilGoto SetMoveLock(bool b = true)
    {
      this.movelock = b;
      return this;
    }

    public override void OnAdd2Job()
    {
      if (!this.npc.IsPlayerThing)
        return;
      this.FogFind = true;
    }

    /// <summary>
    /// Precedence is targetPos, then targetThing, then beginkey. A walking npc in a non-exact mode
    /// gets the end grid chosen by CheckPath. Returns Vector3.zero when a building has no walkable
    /// touching grid, which FindPath treats as failure.
    /// </summary>
    private Vector3 GetTargetPosition()
    {
      if (this.targetPos != Vector3.zero)
      {
        if (this.Mode == g_emPathEndMode.OnPos || this.Mode == g_emPathEndMode.Immediately || this.npc.IsFlying)
          return this.targetPos;
        return this.npc.world.Key2Position(this.npc.map.CheckPath(npc, this.npc.world.Position2GridKey(this.targetPos), this.Mode, true, this.FogFind));
      }
      if (this.targetThing != null)
      {
        if (this.Mode == g_emPathEndMode.OnPos || this.Mode == g_emPathEndMode.Immediately || this.npc.IsFlying)
          return this.targetThing.Pos;
        if (this.targetThing.ThingType == g_emThingType.Building)
        {
          if (this.WorkKey != 0 && this.npc.map.CheckPath(npc, this.WorkKey, g_emPathEndMode.OnPos, false, this.FogFind) != 0)
            return this.npc.world.Key2Position(this.WorkKey);
          BuildingThing targetThing = this.targetThing as BuildingThing;
          // A NoPass collider changes how the touching grid is picked.
          int walkAbleTouchGrid = targetThing.GetWalkAbleTouchGrid(this.npc.Key, targetThing.def.ColliderKind == g_emColliderKind.NoPass, true, this.FogFind);
          return walkAbleTouchGrid == 0 ? Vector3.zero : this.npc.world.Key2Position(walkAbleTouchGrid);
        }
        return this.npc.world.Key2Position(this.npc.map.CheckPath(npc, this.targetThing.Key, this.Mode, true, this.FogFind));
      }
      if (this.beginkey <= 0)
        return this.GetActor().Pos;
      // Once a free grid is found it is cached in targetPos, so later calls take the first branch.
      int freeKey = this.GetActor().map.GetFreeKey(this.beginkey, 50, false);
      if (freeKey > 0)
        this.targetPos = WorldMgr.Instance.curWorld.Key2Position(freeKey);
      return this.targetPos;
    }

    /// <summary>
    /// Returns false when the target can't be resolved, or when no path exists and the npc can't
    /// fly there.
    /// </summary>
    private bool FindPath(bool load = false)
    {
      Vector3 targetPosition = this.GetTargetPosition();
      if (targetPosition == Vector3.zero || this.npc == null)
        return false;
      int grid = this.GetActor().map.World.Position2GridKey(targetPosition);
      if (this.lockkey != 0)
      {
        this.npc.map.Effect.AddEffect(this.lockkey, g_emMapEffectKind.MoveLock, 1f, 0.0f, true, 0.0f);
        this.lockkey = 0;
      }
      // Already on the target grid, Immediately mode, or flying: a one-grid path straight to the
      // target, with no pathfinding.
      if (grid == this.GetActor().Key || this.Mode == g_emPathEndMode.Immediately || this.npc.IsFlying)
      {
        this.path = new List<int>() { grid };
        if (this.movelock)
        {
          this.lockkey = grid;
          this.npc.map.Effect.AddEffect(this.lockkey, g_emMapEffectKind.MoveLock, 1f, 0.0f, false, 0.0f);
        }
        return true;
      }
      // The last flag is true only for Wisdom-race actors while the world isn't loading.
      this.path = this.GetActor().map.PathFind(this.GetActor(), grid, false, this.FogFind, null, !WorldMgr.Instance.IsLoading && this.GetActor().Race.RaceType == g_emNpcRaceType.Wisdom);
      if (this.path == null || this.path.Count == 0)
      {
        // Falling back to flight needs CanFly and either no room or a fight in progress; justfly
        // then forces a take-off in the next step.
        if (!this.npc.CanFly || this.npc.AtRoom != null && !this.npc.FightBody.IsFighting)
          return false;
        this.justfly = true;
        this.path = new List<int>() { grid };
      }
      // With load set, the saved pathIndex is kept on the new path.
      if (!load)
        this.pathIndex = 0;
      if (this.movelock)
      {
        this.lockkey = grid;
        this.npc.map.Effect.AddEffect(this.lockkey, g_emMapEffectKind.MoveLock, 1f, 0.0f, false, 0.0f);
      }
      return true;
    }

    /// <summary>
    /// Fails at once when there is no path and the npc can't fly or is in a room. Succeeds at once
    /// when the target grid is the npc's own grid, unless the mode is Immediately.
    /// </summary>
    protected override void OnEnterToil(KStateQUnit unit)
    {
      this.npc.IsMoving = true;
      if (!this.FindPath() && (!this.npc.CanFly || this.npc.AtRoom != null))
      {
        this.m_bDid = false;
        unit.IsFinished = true;
      }
      else
      {
        int num = this.npc.map.World.Position2GridKey(this.GetTargetPosition());
        if (num != this.npc.Key || this.Mode == g_emPathEndMode.Immediately)
          return;
        this.m_bDid = true;
        unit.IsFinished = true;
      }
    }

    /// <summary>
    /// The index is clamped to the last entry, so past the end this keeps returning the final grid;
    /// returns 0 with no path.
    /// </summary>
    private int GetNextPathGrid() => this.path == null ? 0 : this.path[Mathf.Min(this.pathIndex, this.path.Count - 1)];

    /// <summary>
    /// Returns a copy of the grids not yet reached.
    /// </summary>
    public List<int> GetCurPath()
    {
      if (this.path == null)
        return null;
      List<int> intList = new List<int>();
      for (int pathIndex = this.pathIndex; pathIndex < this.path.Count; ++pathIndex)
        intList.Add(this.path[pathIndex]);
      return intList;
    }

    public void FindPathFlag() => this.findpathflag = true;

    /// <summary>
    /// Landing predicate. A plain grid qualifies when it lies in no room. A door grid qualifies
    /// when either grid beside it along its axis lies in no room: up and down for Up or Down doors,
    /// left and right otherwise.
    /// </summary>
    private bool FlyTargetAble(int key)
    {
      BuildingThing thingAtGrid = this.npc.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
      if (thingAtGrid != null && thingAtGrid.def.Building.IsDoor > 0)
      {
        int grid;
        int num;
        if (thingAtGrid.Dir == g_emThingDir.Down || thingAtGrid.Dir == g_emThingDir.Up)
        {
          grid = GridMgr.Inst.GetGrid(thingAtGrid.Key, g_emGridDir.Up, false);
          num = GridMgr.Inst.GetGrid(thingAtGrid.Key, g_emGridDir.Down, false);
        }
        else
        {
          grid = GridMgr.Inst.GetGrid(thingAtGrid.Key, g_emGridDir.Left, false);
          num = GridMgr.Inst.GetGrid(thingAtGrid.Key, g_emGridDir.Right, false);
        }
        AreaRoom area1 = AreaMgr.Instance.CheckArea(grid, "Room") as AreaRoom;
        AreaRoom area2 = AreaMgr.Instance.CheckArea(num, "Room") as AreaRoom;
        return area1 == null || area2 == null;
      }
      return AreaMgr.Instance.CheckArea(key, "Room") == null;
    }

    protected override void OnStepToil(float dt, KStateQUnit unit)
    {
      if (this.findpathflag)
      {
        this.findpathflag = false;
        this.FindPath();
      }
      // A null path or a zero grid ends the toil unsuccessfully.
      int pathGrid = this.GetNextPathGrid();
      if (this.path == null || pathGrid == 0)
      {
        this.m_bDid = false;
        unit.IsFinished = true;
      }
      else
      {
        if (this.follow && this.targetThing == null)
        {
          this.m_bDid = false;
          unit.IsFinished = true;
          return;
        }
        if (this.Mode != g_emPathEndMode.Immediately)
        {
          // Re-paths when the followed thing's grid differs from lastkey or the next grid isn't
          // walkable; a failed re-path ends the toil unsuccessfully. lastkey starts at 0, so a
          // follow re-paths on its first step.
          if ((this.follow && this.targetThing.Key != this.lastkey || !this.npc.world.map.CheckGridWalkAble(pathGrid, this.FogFind)) && !this.FindPath())
          {
            this.m_bDid = false;
            unit.IsFinished = true;
            return;
          }
        }
        if (this.follow && this.npc.world.TolSecond - this.lastfollow > 0.1f)
        {
          this.lastkey = this.targetThing.Key;
          this.lastfollow = this.npc.world.TolSecond;
        }
        pathGrid = this.GetNextPathGrid();
        Npc actor = this.GetActor();
        Vector3 targetPosition = this.GetTargetPosition();
        float num2 = Vector3.Distance(actor.Pos, targetPosition);
        // Checked before moving, so an actor already close enough finishes without stepping.
        if (this.minDis > 0.0 && num2 <= this.minDis && (!this.MustSee || this.npc.IsFlying || GameDefine.CanSee(actor.Key, GridMgr.Inst.Postion2Key(targetPosition, false))))
        {
          this.m_bDid = true;
          unit.IsFinished = true;
        }
        else
        {
          int key = GridMgr.Inst.Postion2Key(targetPosition, true);
          // Takes off when the npc can fly and isn't flying, justfly is set or the target is over
          // 15 units away, and the actor is outside any room. The point 5 units ahead must also be
          // outside any room, the actor mustn't stand on a door, and 10 seconds must have passed
          // since the last take-off or landing.
          if (actor.CanFly && !actor.IsFlying && (this.justfly || Vector3.Distance(actor.Pos, targetPosition) > 15.0) && AreaMgr.Instance.CheckArea(actor.Key, "Room") == null)
          {
            Vector3 pos = actor.Pos;
            if (AreaMgr.Instance.CheckArea(GridMgr.Inst.Postion2Key(pos + (targetPosition - pos).normalized * 5f, true), "Room") == null)
            {
              Thing thingAtGrid = actor.map.Things.GetThingAtGrid(actor.Key, g_emThingType.Building);
              if ((thingAtGrid == null || thingAtGrid.def.Building.IsDoor <= 0) && this.npc.world.TolSecond - this.lastfly > 10.0)
              {
                this.findpathflag = true;
                this.didfly = true;
                this.lastfly = this.npc.world.TolSecond;
                actor.EnterFlying();
              }
            }
          }
          bool flag = false;
          if (actor.IsFlying && !actor.FightBody.IsFighting && !actor.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY))
          {
            AreaRoom area = AreaMgr.Instance.CheckArea(key, "Room") as AreaRoom;
            if (area != null && area.IsConnected)
            {
              if (this.doorkey == 0)
              {
                // Searches from the target grid toward the actor through grids that FlyTargetAble
                // accepts; the last entry of the result becomes doorkey.
                IList<int> intList = this.npc.map.PathFind(key, actor.Key, false, false, (x, y) => this.FlyTargetAble(GridMgr.Inst.P2Key(x, y, false)), false, false);
                if (intList != null && intList.Count > 0)
                  this.doorkey = intList[intList.Count - 1];
              }
              // Until the actor stands on doorkey it flies there instead of the path grid; flag
              // also blocks finishing. On arrival it lands and re-paths on foot.
              if (this.doorkey > 0)
              {
                if (actor.Key != this.doorkey)
                {
                  flag = true;
                  pathGrid = this.doorkey;
                  targetPosition = GridMgr.Inst.Grid2Postion(this.doorkey);
                }
                else
                {
                  this.findpathflag = true;
                  this.didfly = false;
                  this.lastfly = this.npc.world.TolSecond;
                  actor.LeaveFlying();
                  actor.PlayAnimation("Run");
                }
              }
            }
            // Otherwise lands when the point 5 units ahead is in the same room as the target grid.
            if (!flag && actor.map.CheckGridWalkAble(actor.Key, false))
            {
              Vector3 pos = actor.Pos;
              int grid = GridMgr.Inst.Postion2Key(pos + (targetPosition - pos).normalized * 5f, false);
              if (area != null && AreaMgr.Instance.CheckArea(grid, "Room") == area)
              {
                this.findpathflag = true;
                this.didfly = false;
                this.lastfly = this.npc.world.TolSecond;
                actor.LeaveFlying();
                actor.PlayAnimation("Run");
              }
            }
          }
          Vector3 end = this.npc.world.Key2Position(pathGrid);
          // In Immediately mode the last grid is replaced by the exact target position.
          if (this.Mode == g_emPathEndMode.Immediately && this.targetPos != Vector3.zero && this.pathIndex == this.path.Count - 1)
            end = this.targetPos;
          float speed = actor.GetSpeed();
          // Carry slowdown: an item stack costs rate times (count - 1), and carrying an npc
          // replaces that with speed times rate times 30. The total is capped at 0.8; for example,
          // rate 0.05 with 5 items gives 0.2, so speed 3 becomes 2.4.
          float num4 = 0.0f;
          if (this.npc.ItemInHand != null)
            num4 = this.npc.GetProperty("WeightCarryLossSpeedRate") * (this.npc.ItemInHand.Count - 1);
          if (this.npc.NpcInHand != null)
            num4 = speed * this.npc.GetProperty("WeightCarryLossSpeedRate") * 30f;
          float num5 = Mathf.Min(num4, 0.8f);
          float num6 = speed - speed * num5;
          actor.view.SetMoveSpeed(num6 / 3f);
          actor.view.Face2Pos(end);
          // While jidao counts down, the step returns before moving; when it runs out, Run resumes
          // and the actor moves in the same step.
          if (this.jidao > 0.0)
          {
            this.jidao -= dt;
            if (this.jidao <= 0.0)
              actor.PlayAnimation("Run");
            else
              return;
          }
          else if (World.RandomRate(1f / 1000f) && !actor.IsFlying && !actor.IsDisciple && actor.map.Snow.GetSnow(actor.Key) >= 200 && actor.map.Terrain.GetTerrain(actor.Key).IsWater)
          {
            NpcBodyData.NpcDamage damage = actor.PropertyMgr.BodyData.RandomDamage(0.1f, "Bruise1", g_emBodyPartKind.Flesh);
            if (damage != null)
              damage.From = "摔倒";
            actor.PlayAnimation("kshuadao");
            this.jidao = 1.3f;
          }
          // Moves at most one step's distance, num6 times dt, toward end.
          actor.SetPostion(Vector3.MoveTowards(actor.Pos, end, num6 * dt));
          num2 = Vector3.Distance(actor.Pos, targetPosition);
          if (!flag && this.minDis > 0.0 && num2 <= this.minDis && (!this.MustSee || this.npc.IsFlying || GameDefine.CanSee(actor.Key, GridMgr.Inst.Postion2Key(targetPosition, false))))
          {
            this.m_bDid = true;
            unit.IsFinished = true;
          }
          else
          {
            float num7 = Vector3.Distance(actor.Pos, end);
            // The index advances only once end is reached or is closer than one step.
            if (!(actor.Pos == end) && num7 >= num6 * dt)
              return;
            ++this.pathIndex;
            // Past the last grid the actor faces the target, snaps to the exact target
            // (Immediately) or to end, and succeeds. While heading to doorkey the index still
            // advances but the toil goes on.
            if (!flag && this.pathIndex >= this.path.Count)
            {
              if (this.targetThing != null)
                actor.view.Face2Pos(this.targetThing.ViewPos);
              else
                actor.view.Face2Pos(this.targetPos);
              if (this.Mode == g_emPathEndMode.Immediately)
                actor.SetPostion(this.targetPos);
              else
                actor.SetPostion(end);
              this.m_bDid = true;
              unit.IsFinished = true;
            }
          }
        }
      }
    }

    protected override bool OnCheckCondition()
    {
      // Stays valid with no thing, or while the thing is valid.
      return this.targetThing == null || this.targetThing.IsValid;
    }

    /// <summary>
    /// Releases the lock, lands only a flight this toil started, and clears IsMoving.
    /// </summary>
    protected override void OnLeaveToil(KStateQUnit unit)
    {
      if (this.lockkey != 0)
      {
        this.npc.map.Effect.AddEffect(this.lockkey, g_emMapEffectKind.MoveLock, 1f, 0.0f, true, 0.0f);
        this.lockkey = 0;
      }
      if (this.didfly)
        this.npc.LeaveFlying();
      this.npc.IsMoving = false;
    }

    public override string GetToilKey() => this.npc.ItemInHand != null ? "carry" : "run";

    /// <summary>
    /// A custom desc wins; otherwise a generic label, or one naming the target thing.
    /// </summary>
    public override string GetDesc() => string.IsNullOrEmpty(this.desc) ? (this.targetThing == null ? string.Format("前往:目标点") : string.Format("前往:{0}", (object) this.targetThing.GetName())) : this.desc;
  }
}
