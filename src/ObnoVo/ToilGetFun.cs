/*
 * Runs an NPC's leisure activity as a toil, driven by the FunBase passed in, or by the one looked
 * up from the saved ID after a load. Entering marks the NPC quiet and registers a hot free point
 * at its key. Each step advances progress, adds tree experience and raises the Fun need. Leaving
 * applies tiredness and skill experience, and may drop an art item.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
  [JsonObject(MemberSerialization.OptIn)]
  public class ToilGetFun : ToilBase
  {
    private g_emFunLookSkyType funtype;
    private FunBase fun;
    /// <summary>
    /// Candidate animations for the ReadBook type; the getter picks one at random on each read.
    /// </summary>
    private string[] readbooks = new string[4]
    {
      "sdbook",
      "LFbook",
      "Setbook",
      "Standbook"
    };
    /// <summary>
    /// Candidate animations for any type other than None, ReadBook or Dance.
    /// </summary>
    private string[] freeanis = new string[3]
    {
      "LSXX",
      "LFXX",
      "Idle"
    };

    public ToilGetFun()
    {
    }

    public ToilGetFun(FunBase f, g_emFunLookSkyType type = g_emFunLookSkyType.None)
    {
      this.fun = f;
      this.funtype = type;
    }

    public override string ToilAnimation
    {
      get
      {
        if (this.funtype != g_emFunLookSkyType.None)
        {
          if (this.funtype == g_emFunLookSkyType.ReadBook)
            return this.readbooks[World.RandomRange(0, this.readbooks.Length)];
          return this.funtype == g_emFunLookSkyType.Dance ? "wudao1@F" : this.freeanis[World.RandomRange(0, this.freeanis.Length)];
        }
        // The FunDef animation string is a comma-separated list, for example "a,b" yields "a" or
        // "b"; an empty value falls back to "produce".
        if (string.IsNullOrEmpty(this.fun.FunDef.Animation))
          return "produce";
        string[] strArray = this.fun.FunDef.Animation.Split(',');
        return strArray[Random.Range(0, strArray.Length)];
      }
    }

    protected override void OnEnterToil(KStateQUnit unit)
    {
      this.npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Quiet);
      this.npc.map.AddHotFreePoint(this.npc.Key);
      // A dance registers the hot free point five times in all, while OnLeaveToil removes it once.
      if (this.funtype != g_emFunLookSkyType.Dance)
        return;
      this.npc.map.AddHotFreePoint(this.npc.Key);
      this.npc.map.AddHotFreePoint(this.npc.Key);
      this.npc.map.AddHotFreePoint(this.npc.Key);
      this.npc.map.AddHotFreePoint(this.npc.Key);
    }

    /// <summary>
    /// Only the fun's ID is stored; OnAfterLoad turns it back into a FunBase through the NPC's fun
    /// data.
    /// </summary>
    protected override void OnGetSaveData(SL_Toil data) => data.nP1 = this.fun.ID;

    protected override void OnLoadSaveData(SL_Toil data)
    {
    }

    protected override void OnAfterLoad(SL_Toil data) => this.fun = this.npc.Fun.GetFunBase(this.TempLoadData.nP1);

    protected override void OnStepToil(float dt, KStateQUnit unit)
    {
      // Duration is scaled by 600, so a Duration of 2 finishes once keeptime reaches 1200, with
      // progress 0.5 at 600.
      this.SetProgress(unit.keeptime / (this.fun.FunDef.Duration * 600f));
      if (unit.keeptime >= this.fun.FunDef.Duration * 600f)
      {
        unit.IsFinished = true;
        this.m_bDid = true;
      }
      this.npc.PropertyMgr.Practice.AddTreeExp(dt * 0.4f, false);
      float tired = this.npc.Fun.GetTired(this.fun.FunDef.FunType);
      // Gain shrinks with tiredness for this fun type, for example tired 0.25 keeps 75% of
      // Efficiency times dt times the NPC's HappyRecoveryConstant.
      this.npc.Needs.AddNeedValue(g_emNeedType.Fun, this.fun.FunDef.Efficiency * (1f - tired) * dt * this.npc.GetProperty("HappyRecoveryConstant"));
    }

    protected override void OnLeaveToil(KStateQUnit unit)
    {
      this.npc.map.RemoveHotFreePoint(this.npc.Key);
      // Tiredness grows with time spent, so a keeptime of 100 adds 0.6.
      this.npc.Fun.AddTired(this.fun.FunDef.FunType, 0.006f * unit.keeptime);
      if (this.fun.FunDef.AddExpSkill != g_emNpcSkillType.None)
        this.npc.PropertyMgr.SkillData.AddSkillExp(this.fun.FunDef.AddExpSkill, this.fun.FunDef.AddExp);
      this.npc.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
      if (this.fun.FunDef.Produce == g_emFunProduceType.None)
        return;
      this.Produce(this.fun.FunDef.Produce);
    }

    private void Produce(g_emFunProduceType k)
    {
      // The value passed to RandomRate falls as Art skill rises; at level 100 it is 0.945.
      if (World.RandomRate(1f - this.npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Art) * 5.5E-4f))
        return;
      ItemThing itemThing1 = null;
      // Painting is swapped to Poem when RandomRate(0.6) succeeds.
      if (k == g_emFunProduceType.Painting && World.RandomRate(0.6f))
        k = g_emFunProduceType.Poem;
      switch (k)
      {
        case g_emFunProduceType.Painting:
          itemThing1 = this.npc.map.DropItems("Item_FunPainting", null, 1, this.npc.Key, true, true, 1f, -1f, false)[0];
          break;
        case g_emFunProduceType.Music:
          itemThing1 = this.npc.map.DropItems("Item_FunMusic", null, 1, this.npc.Key, true, true, 1f, -1f, false)[0];
          break;
        case g_emFunProduceType.Chess:
          itemThing1 = this.npc.map.DropItems("Item_FunChess", null, 1, this.npc.Key, true, true, 1f, -1f, false)[0];
          break;
        case g_emFunProduceType.Poem:
          itemThing1 = this.npc.map.DropItems("Item_FunPoem", null, 1, this.npc.Key, true, true, 1f, -1f, false)[0];
          break;
      }
      if (itemThing1 == null)
        return;
      // Rate is drawn around the NPC's ArtRateValue with spread 2, bounded by 1 and 12.
      itemThing1.Rate = World.RandomNumberInNormalDistributionInt(this.npc.GetProperty("ArtRateValue"), 2f, 1, 12);
      if (World.RandomRate(0.1f))
        itemThing1.SetName(ThingMgr.Instance.GetSpecialRandomName(itemThing1.def, null));
      itemThing1.Author = this.npc.GetName();
      // Only items rated 7 or more count toward the art item achievement.
      if (itemThing1.Rate < 7)
        return;
      GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.ArtItem_Count, 1f);
    }

    protected override void OnNpcStoryTrigger()
    {
      // LookAtSky triggers the shared NormalFun story with the job's description; others use a
      // story keyed by "Fun_" plus the fun's name.
      if (this.fun.FunDef.Name == "LookAtSky")
        NpcMgr.Instance.TriggerNpcStory("NormalFun", this.npc, null, this.Job.GetDesc(), false, false);
      else
        NpcMgr.Instance.TriggerNpcStory("Fun_" + this.fun.FunDef.Name, this.npc, null, this.fun.FunDef.Desc, false, false);
    }

    public override string GetDesc() => string.Format("娱乐:{0}", (object) this.fun.FunDef.Desc);

    public override string GetToilKey() => "getfun";
  }
}
