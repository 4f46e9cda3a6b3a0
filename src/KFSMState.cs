/*
 * Base for the states that FSMSystem drives. Subclasses implement Do, which runs on entry with the
 * transition's arguments, and OnStep, which runs each tick; they may also override the enter,
 * leave, overlay, render and before-step hooks. Step runs OnStep only when OnBeforeStep allows it
 * and counts the frames and time the state has been active. Transitions are written into the
 * owning machine's StateRelation table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public abstract class KFSMState
{
    protected g_emNpc_StateId stateID;

    protected Dictionary<g_emNpc_Transtion, g_emNpc_StateId> map = new Dictionary<g_emNpc_Transtion, g_emNpc_StateId>();
    protected int m_ActiveFrame;
    protected float m_ActiveTime;
    /// <summary>
    /// True from the moment Do runs until the machine leaves this state; FSMSystem calls
    /// OnBeforeLeaving and Step only while it is set.
    /// </summary>
    public bool m_Did = false;
    public FSMSystem system;

    public abstract void Do(params object[] arrObj);
    public abstract void OnStep(float dt);
    public KFSMState()
    {

    }
    protected KFSMState(g_emNpc_StateId id)
    {
        stateID = id;
    }

    public g_emNpc_StateId ID
    {
        get
        {
            return stateID;
        }
    }

    /// <summary>
    /// Reads through system, which FSMSystem.AddState assigns; until then system is null.
    /// </summary>
    public ObnoVo.Npc me
    {
        get
        {
            return system.BindObj;
        }
    }

    public int ActiveFrame
    {
        get
        {
            return m_ActiveFrame;
        }
    }
    public float ActiveTime
    {
        get
        {
            return m_ActiveTime;
        }
    }
    public void __SetActiveFrame(int count)
    {
        m_ActiveFrame = count;
    }
    public void __SetActiveTime(float t)
    {
        m_ActiveTime = t;
    }
    public void AddTransition(FSMSystem sys, g_emNpc_Transtion trans, g_emNpc_StateId id)
    {
        if (trans == g_emNpc_Transtion.NullTransition)
        {
            KLog.Log(KLogLevel.Error, "FSMState ERROR: NullTransition is not allowed for a real transition");
            return;
        }

        if (id == g_emNpc_StateId.NullID)
        {
            KLog.Log(KLogLevel.Error, "FSMState ERROR: NullStateID is not allowed for a real ID");
            return;
        }

        // Array.SetValue(value, row, column) stores id in StateRelation[this state's ID, trans],
        // the same cell FSMSystem reads for this state and transition.
        sys.StateRelation.SetValue((int)id, (int)stateID, (int)trans);
    }
    public void DeleteTransition(FSMSystem sys, g_emNpc_Transtion trans)
    {
        if (trans == g_emNpc_Transtion.NullTransition)
        {
            KLog.Log(KLogLevel.Error, "FSMState ERROR: NullTransition is not allowed");
            return;
        }
        // FSMSystem reads -1 as no transition from this state.
        sys.StateRelation.SetValue(-1, (int)stateID, (int)trans);
    }
    public g_emNpc_StateId GetOutputState(g_emNpc_Transtion trans)
    {
        if (map.ContainsKey(trans))
        {
            return map[trans];
        }
        return g_emNpc_StateId.NullID;
    }
    public void Step(float dt)
    {
        if (OnBeforeStep(dt))
        {
            OnStep(dt);
            // The counters advance only when OnStep ran. For example, three ticks of 0.02 with
            // OnBeforeStep returning true give ActiveFrame 3 and ActiveTime 0.06.
            __SetActiveFrame(ActiveFrame + 1);
            __SetActiveTime(ActiveTime + dt);
        }
    }
    public virtual void OnBeforeEntering(g_emNpc_StateId eFromState)
    {
    }
    public virtual void OnBeforeLeaving(g_emNpc_StateId eToState)
    {
    }
    public virtual void OnRenderUpdate(float dt)
    {

    }
    public virtual bool OnOverlay(params object[] arrObj)
    {
        return false;
    }

    public virtual bool OnBeforeStep(float dt)
    {
        return true;
    }
}
