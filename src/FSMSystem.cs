/*
 * Runs a per-NPC finite state machine. A 6x6 table, StateRelation, maps the current state's ID and
 * a transition to a target state ID, where -1 means the move is not allowed. AddState registers
 * states; the first must be Idle and is entered at once. PerformTransition looks up the table,
 * finds the registered target, and calls the leave, reset, Do and enter steps in that order, while
 * Step and RenderUpdate pass frame ticks to the current state.
 */
using System.Collections.Generic;

public class FSMSystem
{
    private List<KFSMState> states;
    /// <summary>
    /// Indexed as [state ID, transition] and holds the target state ID or -1. Both indices must be
    /// below 6, because GetValue and SetValue throw outside the bounds.
    /// </summary>
    public int[,] StateRelation;

    private g_emNpc_StateId currentStateID;
    private KFSMState currentState;

    public FSMSystem(ObnoVo.Npc _obj, string statefile)
    {
        BindObj = _obj;
        states = new List<KFSMState>();
        StateRelation = new int[6, 6];
        KTabObject kt = KTabReader.Open(statefile);
        GException.G_Assert(kt.ColumnCount >= 6);
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                // Cell [i,j] comes from table row i+2 and column j+3, so [0,0] is row 2, column 3.
                // A missing cell reads as 0, not -1.
                StateRelation[i, j] = kt.GetValue<int>(i + 2, j + 3, 0);
            }
        }
    }
    public FSMSystem(ObnoVo.Npc _obj, int[,] stateseting)
    {
        BindObj = _obj;
        states = new List<KFSMState>();
        StateRelation = new int[6, 6];
        GException.G_Assert(stateseting != null);
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                StateRelation[i, j] = stateseting[i, j];
            }
        }
    }

    public g_emNpc_StateId CurrentStateID
    {
        get
        {
            return currentStateID;
        }
    }

    public ObnoVo.Npc BindObj
    {
        get; private set;
    }

    public KFSMState CurrentState
    {
        get
        {
            return currentState;
        }
    }
    public void AddState(KFSMState s)
    {
        if (s == null)
        {
            KLog.Log(KLogLevel.Error, "FSM ERROR: Null reference is not allowed");
            return;
        }

        // The state's me property reads through this back reference.
        s.system = this;

        //当前列表为空需要添加默认状态,默认状态为空闲状态
        if (states.Count == 0)
        {
            // The first state becomes current at once and runs Do with no arguments, so the
            // machine has a current state from its first AddState on.
            GException.G_Assert(s.ID == g_emNpc_StateId.Idle);
            states.Add(s);
            currentState = s;
            currentStateID = s.ID;
            currentState.Do();
            currentState.m_Did = true;
            return;
        }

        //确保状态不可重复添加
        for (int i = 0; i < states.Count; i++)
        {
            if (states[i].ID == s.ID)
            {
                KLog.Log(KLogLevel.Error, "FSM ERROR: Impossible to add state " + s.ID.ToString() + " because state has already been added");
                return;
            }
        }

        states.Add(s);
    }

    public void DeleteState(g_emNpc_StateId id)
    {
        if (id == g_emNpc_StateId.NullID)
        {
            KLog.Log(KLogLevel.Error, "FSM ERROR: NullStateID is not allowed for a real state");
            return;
        }

        for (int i = 0; i < states.Count; i++)
        {
            if (states[i].ID == id)
            {
                states.Remove(states[i]);
                return;
            }
        }

        KLog.Log(KLogLevel.Error, "FSM ERROR: Impossible to delete state " + id.ToString() + ". It was not on the list of states");
    }

    /// <summary>
    /// 测试状态切换
    /// </summary>

    public bool TestTransition(g_emNpc_Transtion trans)
    {
        if (trans == g_emNpc_Transtion.NullTransition)
        {
            return false;
        }

        // Only the table is checked, not whether the target state was added, so PerformTransition
        // can still return false after this returns true.
        int id = (int)StateRelation.GetValue((int)currentState.ID, (int)trans);
        if (id == -1)
            return false;
        return true;
    }

    /// <summary>
    /// 通过一个转换来转换到另一个状态
    /// </summary>
    /// <param name="trans">转换</param>
    /// <returns></returns>
    public bool PerformTransition(g_emNpc_Transtion trans, params object[] list)
    {
        if (trans == g_emNpc_Transtion.NullTransition)
        {
            KLog.Log(KLogLevel.Error, "FSM ERROR: NullTransition is not allowed for a real transition");
            return false;
        }

        int id = (int)StateRelation.GetValue((int)currentState.ID, (int)trans);
        if (id == -1)
            return false;

        g_emNpc_StateId preID = currentStateID;

        //遍历整个状态链表
        for (int i = 0; i < states.Count; i++)
        {
            KFSMState state = states[i];
            // When the target is the current state, OnOverlay can absorb the request and keep the
            // state running with no leave or re-entry. If it returns false, it is asked again on
            // each pass until the matching entry is reached, and the state then re-enters itself.
            if (preID == (g_emNpc_StateId)id && currentState.OnOverlay(list))
                return true;

            if (state.ID == (g_emNpc_StateId)id)
            {
                // This is set before OnBeforeLeaving, so the leaving state already sees the new ID
                // through CurrentStateID.
                currentStateID = (g_emNpc_StateId)id;
                //状态离开前执行
                if (currentState.m_Did)
                {
                    currentState.OnBeforeLeaving(currentStateID);
                    currentState.m_Did = false;
                }

                currentState = state;
                // Frame and time counters restart at zero on every entry, self-transitions
                // included.
                currentState.__SetActiveFrame(0);
                currentState.__SetActiveTime(0);
                currentState.Do(list);
                currentState.m_Did = true;
                //状态进入后执行
                currentState.OnBeforeEntering(preID);
                return true;
            }
        }
        // Reached when the table names a target but no state with that ID was added; the current
        // state stays as it was.
        return false;
    }


    /// <summary>
    /// 更新当前状态
    /// </summary>
    public void Step(float dt)
    {
        if (!currentState.m_Did)
        {
            return;
        }
        currentState.Step(dt);
    }
    public void RenderUpdate(float dt)
    {
        currentState.OnRenderUpdate(dt);
    }
}
