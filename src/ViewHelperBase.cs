/*
 * The base behaviour for view helpers on thing prefabs. It tracks whether the thing is working and
 * whether Fengshui is shown, and Init clears both. Work begin sets the working flag; work end and
 * work finished clear it whatever the result. ChangeState enables the component only in the
 * Working state.
 */
using ObnoVo;
using UnityEngine;

//挂在实物预制体上的表现助手，ThingViewBase在Init时取得并转发状态
public class ViewHelperBase : MonoBehaviour
{
    public Thing thing;

    protected bool m_bWorking;
    protected bool m_bShowFengshui;

    public virtual void Init()
    {
        m_bWorking = false;
        m_bShowFengshui = false;
    }

    public virtual void ShowFengshui()
    {
        m_bShowFengshui = true;
    }

    public virtual void CloseShowFengshui()
    {
        m_bShowFengshui = false;
    }

    public virtual void RefushSpr()
    {
    }

    public virtual void OnWorkBegin()
    {
        m_bWorking = true;
    }

    public virtual void OnWorkEnd()
    {
        m_bWorking = false;
    }

    public virtual void OnWorkFinished(bool b)
    {
        m_bWorking = false;
    }

    public virtual void OnFire()
    {
    }

    public virtual void ChangeState(g_emBuildingState state)
    {
        enabled = state == g_emBuildingState.Working;
    }
}
