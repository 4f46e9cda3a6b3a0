/*
 * Keeps the npc idle for a set time. It can lie the npc down with consciousness lowered by 1 for
 * the toil's length, and can play a named animation. A non-looping animation, or noloop, stretches
 * the duration to at least the animation's length and switches to Idle once it ends.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
  [JsonObject(MemberSerialization.OptIn)]
  public class ToilIdle : ToilBase
  {
    [JsonProperty]
    private float keeptime;
    [JsonProperty]
    private bool down;
    [JsonProperty]
    private string desc;
    [JsonProperty]
    public string aniname;
    [JsonProperty]
    public float aniL;

    public ToilIdle()
    {
    }

    /// <summary>
    /// With a non-looping animation, keeptime rises to at least its length: 0.5 with a 1.2-second
    /// animation becomes 1.2. Otherwise keeptime is asserted to be nonzero.
    /// </summary>
    public ToilIdle(
      float t,
      bool d = false,
      string des = null,
      string ani = null,
      bool noloop = false,
      float anil = 0.0f)
    {
      this.keeptime = t;
      this.down = d;
      this.desc = des;
      this.aniname = ani;
      this.aniL = anil;
      NpcAnimations.AniData animationData = NpcMgr.Instance.AniData.GetAnimationData(this.aniname);
      if (animationData != null && (!animationData.loop || noloop))
      {
        this.aniL = animationData.length;
        if (this.keeptime < this.aniL)
          this.keeptime = this.aniL;
      }
      else
        GException.G_Assert(this.keeptime != 0.0f, null);
    }

    public override string ToilAnimation => !string.IsNullOrEmpty(this.aniname) ? this.aniname : string.Empty;

    protected override void OnNpcStoryTrigger()
    {
    }

    protected override void OnEnterToil(KStateQUnit unit)
    {
      if (!this.down)
        return;
      // Matched by the +1 in OnLeaveToil, so the change lasts only while the toil runs.
      this.npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Consciousness, -1f, 0.0f);
    }

    protected override void OnStepToil(float dt, KStateQUnit unit)
    {
      // Zeroing aniL makes the switch to Idle happen once.
      if (this.aniL > 0.0 && unit.keeptime >= this.aniL)
      {
        this.aniL = 0.0f;
        this.npc.PlayAnimation("Idle");
      }
      // Progress shows only for durations over 0.5 outside JobFree.
      if (this.keeptime > 0.5 && this.Job.jobdef.Name != "JobFree")
        this.SetProgress(unit.keeptime / this.keeptime);
      // A keeptime of zero or less never finishes on its own.
      if (this.keeptime <= 0.0 || unit.keeptime < this.keeptime)
        return;
      unit.IsFinished = true;
      this.m_bDid = true;
    }

    protected override void OnLeaveToil(KStateQUnit unit)
    {
      if (!this.down)
        return;
      this.npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Consciousness, 1f, 0.0f);
    }

    public override string GetDesc() => !string.IsNullOrEmpty(this.desc) ? this.desc : string.Format(this.down ? "倒地" : "发呆");

    public override string GetToilKey() => "idle";
  }
}
