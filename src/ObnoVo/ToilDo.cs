/*
 * Calls a named static method on the owning Job's type after a delay, passing this toil and true.
 * The method name, delay, description, animation and the P1 and P2 parameters are all
 * JSON-serialized, so a pending call survives saving and loading. The callback can read P1 and P2
 * from the toil it receives.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 经过time秒后按名字调用所属Job类型的静态方法 X(ToilDo data, bool did)
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilDo : ToilBase
    {
        [JsonProperty]
        string method;
        [JsonProperty]
        float time;
        [JsonProperty]
        string desc;
        [JsonProperty]
        string ani;
        [JsonProperty]
        public ExParam P1;
        [JsonProperty]
        public ExParam P2;

        public ToilDo()
        {
        }

        public ToilDo(string staticMethod, float time = 0, string desc = null, string ani = null)
        {
            method = staticMethod;
            this.time = time;
            this.desc = desc;
            this.ani = ani;
        }

        public override string ToilAnimation
        {
            get { return ani ?? string.Empty; }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // With time 0 the progress is not set, and the call below fires on the first step.
            if (time > 0)
                SetProgress(unit.keeptime / time);
            // Fires on the step where keeptime plus dt reaches time. For example, time 2, keeptime
            // 1.95 and dt 0.1 fire now.
            if (unit.keeptime + dt < time)
                return;

            // FlattenHierarchy also finds public and protected static methods inherited from base
            // Job classes. G_Assert reports Type.method when no method is found.
            MethodInfo mi = Job.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            GException.G_Assert(mi != null, Job.GetType().Name + "." + method);
            mi.Invoke(null, new object[] { this, true });
            m_bDid = true;
            unit.IsFinished = true;
        }

        public override string GetDesc()
        {
            return desc;
        }
    }
}
