/*
 * Runs an NPC's job as a sequence of toils, advanced one frame at a time. A job is set up with
 * SetDef and Init. Start then binds the worker, locks the command, builds the toil list from
 * GetToilList and runs the first Step. Each Step checks the command and the failure condition,
 * advances the current toil, and either moves to the next toil or ends the job. EndJob is the
 * single exit: it releases the toil, the lock and the command work, then fires EventJobFinish.
 * GetSaveData, LoadSaveData and LoadStart carry a running job across a save.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// NPC的工作：由JobMgr创建，JobNpcEngine开始并每帧Step，按顺序执行Toil，成功、失败、中断或完成时结束
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class JobBase : SLClassDataAddion<SL_Job>
    {
        [JsonProperty]
        public int ID;

        public JobDef jobdef;

        [JsonProperty]
        protected string m_sDefName;

        public Command CMD { get; set; }

        public Npc Worker;

        [JsonProperty]
        public bool Did;

        /// <summary>
        /// The flag is stored inverted, so the serialised default of false means the command is
        /// needed.
        /// </summary>
        [JsonProperty]
        protected bool m_bNoNeedCMD;

        /// <summary>
        /// 命令失效时Job失败
        /// </summary>
        public bool NeedCMD
        {
            get { return !m_bNoNeedCMD; }
            set { m_bNoNeedCMD = !value; }
        }

        [JsonProperty]
        public bool CantInterruptJob;

        [JsonProperty]
        public int BehavioursSort;

        [JsonProperty]
        public g_emBehaviourWorkKind BehaviourWorkKind;

        [JsonProperty]
        public int ParentJobID;

        [JsonProperty]
        public string ParentAni;

        [JsonProperty]
        public bool DontDrop;

        [JsonProperty]
        public bool IsFinished;

        [JsonProperty]
        public g_emJobToilState State;

        public event Action<JobBase, g_emJobToilState> EventJobFinish;

        protected List<ToilBase> m_lisToils = new List<ToilBase>();

        /// <summary>
        /// Index of the running toil. Once all toils have finished it equals the toil count, and
        /// GetCurToil then returns null.
        /// </summary>
        protected int curTolisIndex;

        protected KStateQ state = new KStateQ();

        /// <summary>
        /// m_bLocked records whether this job holds the command lock, so EndJob releases it only
        /// once. m_bEnding stops EndJob being re-entered from the callbacks it triggers.
        /// m_cLoadData holds the save data between LoadSaveData and LoadStart.
        /// </summary>
        bool m_bLocked;
        bool m_bEnding;
        SL_Job m_cLoadData;

        public JobBase()
        {
        }

        public void Init(params object[] objs)
        {
            // Resets every runtime field and clears the event subscribers, so calling Init again
            // leaves the job as if newly created. OnInit runs last and sees any CMD assigned
            // beforehand.
            Did = false;
            NeedCMD = true;
            CantInterruptJob = false;
            ParentJobID = 0;
            ParentAni = null;
            DontDrop = false;
            IsFinished = false;
            State = g_emJobToilState.Pause;
            m_lisToils = new List<ToilBase>();
            curTolisIndex = 0;
            state = new KStateQ();
            m_bLocked = false;
            m_bEnding = false;
            EventJobFinish = null;
            if (jobdef != null)
                m_sDefName = jobdef.Name;
            OnInit(objs);
        }

        public void SetDef(JobDef def)
        {
            jobdef = def;
            m_sDefName = def != null ? def.Name : null;
        }

        public void SetParentJob(JobBase parent)
        {
            ParentJobID = parent != null ? parent.ID : 0;
        }

        public bool CanInterruptJob()
        {
            return !CantInterruptJob;
        }

        public ToilBase GetCurToil()
        {
            if (curTolisIndex >= 0 && curTolisIndex < m_lisToils.Count)
                return m_lisToils[curTolisIndex];
            return null;
        }

        public virtual string GetDesc()
        {
            ToilBase toil = GetCurToil();
            if (toil != null)
            {
                string desc = toil.GetDesc();
                if (!string.IsNullOrEmpty(desc))
                    return desc;
            }
            return jobdef != null ? jobdef.DisplayName : string.Empty;
        }

        protected ToilBase AddToil(ToilBase toil)
        {
            m_lisToils.Add(toil);
            BindToil(toil);
            toil.OnAdd2Job();
            return toil;
        }

        void BindToil(ToilBase toil)
        {
            toil.Job = this;
            toil.npc = Worker;
        }

        protected void G_Assert(bool b)
        {
            GException.G_Assert(b, GetType().Name);
        }

        public void Start(Npc npc)
        {
            Worker = npc;
            IsFinished = false;
            State = g_emJobToilState.Runing;
            OnPreStart(npc);
            // OnPreStart may end the job, and in that case the command is never locked or joined.
            if (IsFinished)
                return;

            LockCommand();
            m_bLocked = true;
            if (CMD != null)
                CMD.AddWorkOn(Worker);

            m_lisToils = new List<ToilBase>();
            curTolisIndex = 0;
            List<ToilBase> list = GetToilList();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    AddToil(list[i]);
                    // A toil's OnAdd2Job can end the job, and the remaining toils are then not
                    // added.
                    if (IsFinished)
                        return;
                }
            }

            state.CurState.Enter();
            OnEnterJob(state.CurState);
            //第一个Toil随Job开始：已完成的（如走到脚下的格子）当即结束Job
            Step(0f);
        }

        /// <summary>
        /// 读档后重新开始：恢复Worker、命令与Toil
        /// </summary>
        public void LoadStart(Npc npc)
        {
            Worker = npc;
            if (m_cLoadData == null)
                return;
            SL_Job data = m_cLoadData;
            m_cLoadData = null;
            if (data.CMD > 0 && CommandMgr.Instance != null)
                CMD = CommandMgr.Instance.FindCommandByID(data.CMD);
            if (jobdef == null && !string.IsNullOrEmpty(m_sDefName))
                jobdef = JobMgr.Instance.GetDef(m_sDefName);
            // The loaded job is treated as still holding its command lock, so a later EndJob
            // releases it.
            m_bLocked = true;
            // Toils are rebound to this job and worker before any AfterLoad call, so AfterLoad can
            // use both.
            for (int i = 0; i < m_lisToils.Count; i++)
                BindToil(m_lisToils[i]);
            for (int i = 0; i < m_lisToils.Count; i++)
                m_lisToils[i].AfterLoad();
            OnAfterLoad(data);
        }

        public void Step(float dt)
        {
            if (IsFinished)
                return;

            // These checks run before any toil work each frame. An invalid command fails the job
            // only while NeedCMD is set, and then the subclass failure condition is tested.
            if (NeedCMD && CMD != null && !CMD.IsValid())
            {
                EndJob(false);
                return;
            }

            if (!OnCheckFaildCondition())
            {
                EndJob(false);
                return;
            }
            // Each hook below may end the job itself, so IsFinished is checked again after every
            // call.
            if (IsFinished)
                return;

            KStateQUnit unit = state.CurState;
            unit.AddTime(dt);
            OnStepJob(dt, unit);
            if (IsFinished)
                return;
            // A finished state unit ends the job as a success even when toils remain.
            if (unit.IsFinished)
            {
                EndJob(true);
                return;
            }

            ToilBase toil = GetCurToil();
            if (toil == null)
            {
                EndJob(true);
                return;
            }

            // A toil still in Pause has not started yet, so OnToilBegin runs once, just before its
            // first Step.
            if (toil.State == g_emJobToilState.Pause)
            {
                OnToilBegin(toil);
                if (IsFinished)
                    return;
            }

            toil.Step(dt);
            if (IsFinished || !toil.IsFinished)
                return;

            g_emJobToilState ts = toil.State;
            OnToilFinish(toil, ts);
            if (IsFinished)
                return;
            // Any toil result other than Succeeded fails the whole job.
            if (ts != g_emJobToilState.Succeeded)
            {
                EndJob(false);
                return;
            }

            // Calling Step(0f) recursively lets several instant toils finish in one frame, and the
            // depth is bounded by the number of toils left.
            curTolisIndex++;
            if (curTolisIndex >= m_lisToils.Count)
                EndJob(true);
            else //下一个Toil随之开始：当即完成的（锁定、解锁）不空等一帧
                Step(0f);
        }

        /// <summary>
        /// 立即成功完成
        /// </summary>
        public void FinishJob()
        {
            EndJob(true);
        }

        public bool InterruptJob(string msg = "", bool checkInterrupt = true)
        {
            // Returns true when the job is already ending or finished, or when the interrupt
            // succeeds. It returns false only when CantInterruptJob is set and checkInterrupt was
            // requested.
            if (IsFinished || m_bEnding)
                return true;
            if (checkInterrupt && CantInterruptJob)
                return false;
            if (!string.IsNullOrEmpty(msg))
                KLog.Dbg("InterruptJob {0} {1}", GetType().Name, msg);
            EndJob(false);
            return true;
        }

        void EndJob(bool did)
        {
            // This guard makes EndJob run only once, even if a callback inside it interrupts or
            // finishes the job again.
            if (IsFinished || m_bEnding)
                return;
            m_bEnding = true;

            ToilBase toil = GetCurToil();
            if (toil != null)
                toil.ForceLeave();

            Did = did;
            // OnLeaveJob runs after Did is set, so subclasses can tell success from failure, and
            // before the lock and command are released.
            OnLeaveJob(state.CurState);
            if (m_bLocked)
            {
                UnLockCommand();
                m_bLocked = false;
            }
            if (CMD != null && Worker != null)
                CMD.RemoveWorkOn(Worker);
            //中断时放下手中的物品（插入的子Job如被击中不放下）
            if (!did && !DontDrop && Worker != null && Worker.ItemInHand != null)
                Worker.ClearHand();

            // The finish flags are set before the event fires, so handlers see the final State,
            // which is Succeeded or Interrupt.
            state.CurState.IsFinished = true;
            IsFinished = true;
            State = did ? g_emJobToilState.Succeeded : g_emJobToilState.Interrupt;
            m_bEnding = false;
            if (EventJobFinish != null)
                EventJobFinish(this, State);
        }

        /// <summary>
        /// 喜爱的工作增加心情
        /// </summary>
        public void DoLoveJob()
        {
            if (Worker == null || !GameDefine.BehaviourLinkSkill.ContainsKey(BehaviourWorkKind))
                return;
            int love = Worker.PropertyMgr.SkillData.GetSkillLove(GameDefine.BehaviourLinkSkill[BehaviourWorkKind]);
            // The mood key carries the love level: for example, a love of 2 adds "LoveJob2".
            if (love > 0)
                Worker.AddMood("LoveJob" + love);
        }

        public void RandomDamage()
        {
            if (Worker == null || jobdef == null || jobdef.Damages == null || jobdef.Damages.Count == 0)
                return;
            GameDefine.RandomDamage(Worker, jobdef.Damages, 1f, jobdef.DisplayName);
        }

        public override SL_Job GetSaveData()
        {
            SL_Job data = new SL_Job();
            // The command is saved by ID, with 0 meaning none, and LoadStart resolves it again.
            data.CMD = CMD != null ? CMD.ID : 0;
            data.State = new KStateQ();
            data.State.CurState = state.CurState;
            // Toils before the current one are dropped unless marked AlwaysSave, so Index is
            // recomputed as a position in the saved list. For example, with toils A, B, C and
            // current index 1, saving gives [B, C] with Index 0, or [A, B, C] with Index 1 if A is
            // AlwaysSave.
            for (int i = 0; i < m_lisToils.Count; i++)
            {
                if (i == curTolisIndex)
                    data.State.Index = data.Toils.Count;
                if (i >= curTolisIndex || m_lisToils[i].AlwaysSave)
                    data.Toils.Add(m_lisToils[i]);
            }
            // A job that is past its last toil saves an Index equal to the saved count, so it
            // stays past the end after loading.
            if (curTolisIndex >= m_lisToils.Count)
                data.State.Index = data.Toils.Count;
            OnGetSaveData(data);
            return data;
        }

        public override void LoadSaveData(SL_Job data)
        {
            // The data is kept until LoadStart, which needs the worker and the command lookup to
            // finish restoring.
            m_cLoadData = data;
            if (data == null)
                return;
            if (data.State != null)
            {
                state.CurState = data.State.CurState ?? new KStateQUnit();
                curTolisIndex = data.State.Index;
            }
            m_lisToils = data.Toils ?? new List<ToilBase>();
            if (!string.IsNullOrEmpty(m_sDefName) && JobMgr.Instance != null)
                jobdef = JobMgr.Instance.GetDef(m_sDefName);
        }

        protected virtual void OnInit(params object[] objs)
        {
        }

        protected virtual void OnPreStart(Npc npc)
        {
        }

        protected virtual List<ToilBase> GetToilList()
        {
            return new List<ToilBase>();
        }

        protected virtual bool OnCheckFaildCondition()
        {
            return true;
        }

        protected virtual void OnEnterJob(KStateQUnit unit)
        {
        }

        protected virtual void OnStepJob(float dt, KStateQUnit unit)
        {
        }

        protected virtual void OnLeaveJob(KStateQUnit unit)
        {
        }

        protected virtual void OnToilBegin(ToilBase toil)
        {
        }

        protected virtual void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected virtual void LockCommand()
        {
            if (CMD != null)
                CMD.Lock(Worker, 1);
        }

        protected virtual void UnLockCommand()
        {
            if (CMD != null)
                CMD.UnLock(Worker, 1);
        }

        protected virtual void OnGetSaveData(SL_Job data)
        {
        }

        protected virtual void OnAfterLoad(SL_Job data)
        {
        }
    }
}
