/*
 * Runs one step of a job as a lifecycle driven by repeated Step(dt) calls: the first call enters
 * the current KStateQ unit, later calls check the condition and do the work, and a finished unit
 * leaves and reports Succeeded or Interrupt through FinishEvent. Subclasses plug in through
 * OnEnterToil, OnStepToil, OnCheckCondition and OnLeaveToil. The unit's IsEntered and IsFinished
 * flags, together with m_bDid, decide the outcome. FinishToil and ForceLeave end the toil from
 * outside. LoadSaveData keeps its data so that AfterLoad can resolve the actor and pass that data
 * on to OnAfterLoad.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// Job中的一个步骤。Step自成一体：首次Step时进入，之后每帧检查条件并执行，结束时离开并通知FinishEvent
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ToilBase : SLClassDataAddion<SL_Toil>
    {
        [JsonProperty]
        public string Flag;

        [JsonProperty]
        public g_emJobToilState State;

        public float Progress { get; private set; }

        public Npc npc { get; set; }

        public JobBase Job { get; set; }

        public event Action<ToilBase, g_emJobToilState> FinishEvent;

        /// <summary>
        /// Chooses Succeeded (true) or Interrupt (false) when leaving; it is reset to false on
        /// entry and whenever the condition fails.
        /// </summary>
        [JsonProperty]
        protected bool m_bDid;

        /// <summary>
        /// Kept from LoadSaveData for OnAfterLoad, and may be null.
        /// </summary>
        protected SL_Toil TempLoadData;

        /// <summary>
        /// Holds the current unit's entered and finished flags and its elapsed time; a loaded state
        /// replaces it.
        /// </summary>
        KStateQ m_cState = new KStateQ();

        public ToilBase()
        {
        }

        //开始时播放的动作，空则保持当前动作（如进入建筑后的工作动作）
        public virtual string ToilAnimation
        {
            get { return string.Empty; }
        }

        public virtual bool AlwaysSave
        {
            get { return false; }
        }

        public bool IsFinished
        {
            get { return State == g_emJobToilState.Succeeded || State == g_emJobToilState.Interrupt; }
        }

        public ToilBase SetFlag(string flag)
        {
            Flag = flag;
            return this;
        }

        public void SetProgress(float p)
        {
            // For example, 1.4 becomes 1 and -0.2 becomes 0.
            Progress = Mathf.Clamp(p, 0f, 1f);
        }

        public Npc GetActor()
        {
            // Takes the worker from Job the first time; returns null if both are null.
            if (npc == null && Job != null)
                npc = Job.Worker;
            return npc;
        }

        public virtual string GetDesc()
        {
            return string.Empty;
        }

        public virtual string GetToilKey()
        {
            return string.Empty;
        }

        public virtual void OnAdd2Job()
        {
        }

        public void Step(float dt)
        {
            if (IsFinished)
                return;

            KStateQUnit unit = m_cState.CurState;
            if (!unit.IsEntered)
            {
                //开始前已被FinishToil结束，跳过
                if (unit.IsFinished)
                {
                    // The outcome comes from FinishToil's did argument, and neither OnEnterToil
                    // nor OnLeaveToil runs on this path.
                    State = m_bDid ? g_emJobToilState.Succeeded : g_emJobToilState.Interrupt;
                    if (FinishEvent != null)
                        FinishEvent(this, State);
                    return;
                }
                State = g_emJobToilState.Runing;
                m_bDid = false;
                unit.Enter();
                GetActor();
                // npc is dereferenced here, so an actor must be available through npc or
                // Job.Worker.
                npc.PlayAnimation(ToilAnimation, true);
                OnEnterToil(unit);
                // If the enter hook already led to Leave, for example through ForceLeave, State is
                // final and nothing more runs.
                if (IsFinished)
                    return;
                // A FinishToil call made during the enter hook leaves at once and skips the story
                // trigger.
                if (unit.IsFinished)
                {
                    Leave();
                    return;
                }
                OnNpcStoryTrigger();
            }
            //无时长的一步（随Job或上一个Toil开始）只进入Toil，不做其工
            if (dt <= 0f)
                return;

            // A finish requested between frames is handled before any work is done.
            if (unit.IsFinished)
            {
                Leave();
                return;
            }

            // A failed condition ends the unit with m_bDid false, so Leave reports Interrupt in
            // this same frame.
            if (!OnCheckCondition())
            {
                m_bDid = false;
                unit.IsFinished = true;
            }
            else
            {
                OnStepToil(dt, unit);
                if (IsFinished)
                    return;
                // Time is added only after a step that passed the condition.
                unit.AddTime(dt);
            }

            if (unit.IsFinished)
                Leave();
        }

        /// <summary>
        /// 外部结束当前Toil，下一次Step时离开
        /// </summary>
        public void FinishToil(bool did = true)
        {
            if (IsFinished)
                return;
            m_bDid = did;
            m_cState.CurState.IsFinished = true;
        }

        /// <summary>
        /// Job结束时中断正在运行的Toil，执行其离开的清理
        /// </summary>
        public void ForceLeave()
        {
            // A toil that was never entered has nothing to clean up, and no event fires.
            if (IsFinished || !m_cState.CurState.IsEntered)
                return;
            // A finish already requested through FinishToil keeps its did value; otherwise the
            // toil counts as interrupted.
            if (!m_cState.CurState.IsFinished)
                m_bDid = false;
            m_cState.CurState.IsFinished = true;
            Leave();
        }

        void Leave()
        {
            // The leave hook runs before State is set and the event fires, so handlers see the
            // state after cleanup.
            OnLeaveToil(m_cState.CurState);
            State = m_bDid ? g_emJobToilState.Succeeded : g_emJobToilState.Interrupt;
            if (FinishEvent != null)
                FinishEvent(this, State);
        }

        public void AfterLoad()
        {
            GetActor();
            OnAfterLoad(TempLoadData);
        }

        public override SL_Toil GetSaveData()
        {
            SL_Toil data = new SL_Toil();
            // Only the state queue is stored here; Flag, State and m_bDid are marked for JSON
            // instead.
            data.State = m_cState;
            OnGetSaveData(data);
            return data;
        }

        public override void LoadSaveData(SL_Toil data)
        {
            // Stored even when null, so OnAfterLoad can then receive null.
            TempLoadData = data;
            if (data == null)
                return;
            if (data.State != null)
                m_cState = data.State;
            OnLoadSaveData(data);
        }

        protected virtual void OnEnterToil(KStateQUnit unit)
        {
        }

        protected virtual void OnStepToil(float dt, KStateQUnit unit)
        {
        }

        protected virtual void OnLeaveToil(KStateQUnit unit)
        {
        }

        protected virtual bool OnCheckCondition()
        {
            return true;
        }

        //开始时触发生物剧情，由各Toil按自己的剧情名实现
        protected virtual void OnNpcStoryTrigger()
        {
        }

        protected virtual void OnGetSaveData(SL_Toil data)
        {
        }

        protected virtual void OnLoadSaveData(SL_Toil data)
        {
        }

        protected virtual void OnAfterLoad(SL_Toil data)
        {
        }
    }
}
