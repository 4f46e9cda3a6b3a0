/*
 * Shows a modal full-screen overlay with a text title that can hide itself after a countdown.
 * ShowWait and Show(txt, fwait) set the title and the seconds left. OnUpdate counts down, then
 * plays m_leave and hides. ShowWait lets a coroutine wait until the window closes, and
 * Show(Action) runs a callback once on hide.
 */
using FairyGUI;
using System;
using System.Collections;
using UnityEngine;
using ObnoVo.UI.InGame;
using ObnoVo;


public class Wnd_GameStartDesc : Window
{
    UI_WindowGameBegin UIInfo;

    private Action CallBack;

    public float wait;

    public Wnd_GameStartDesc()
    {
    }

    public static Wnd_GameStartDesc Instance
    {
        get => UILogicMgr.GetWindow<Wnd_GameStartDesc>();
    }
    protected override void OnInit()
    {
        UIInfo = UI_WindowGameBegin.CreateInstance();
        contentPane = UIInfo;
        UIInfo.opaque = true;
        UIInfo.touchable = false;

        modal = true;

    }

    public static IEnumerator ShowWait(string txt,float fwait=5)
    {
        Wnd_GameStartDesc.Instance.ShowOrUpdate();
        Wnd_GameStartDesc.Instance.UIInfo.title = txt;
        Wnd_GameStartDesc.Instance.wait = fwait;

        yield return new WaitUntil(() => { return !Wnd_GameStartDesc.Instance.isShowing; });
    }

    /// <summary>
    /// OnShowUpdate resets wait to 0, so the countdown is assigned after ShowOrUpdate.
    /// </summary>
    public void Show(string txt, float fwait = 5)
    {
        Wnd_GameStartDesc.Instance.ShowOrUpdate();
        Wnd_GameStartDesc.Instance.UIInfo.title = txt;
        Wnd_GameStartDesc.Instance.wait = fwait;
    }

    /// <summary>
    /// No countdown is set here, so this window stays up until something else hides it.
    /// </summary>
    public void Show(Action cb)
    {
        CallBack = cb;

        ShowOrUpdate();
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        wait = 0;
        MakeFullScreen();
    }

    protected override void OnUpdate()
    {
        if (wait > 0)
        {
            wait -= Time.deltaTime;
            if (wait <= 0)
            {
                // This runs only on the frame where wait crosses zero. For example, a 5 second
                // wait at 60 fps ends after about 300 frames. m_leave then plays once and Hide
                // runs when it finishes.
                UIInfo.m_leave.Play(1, 0, delegate { Hide(); });
            }
        }

        base.OnUpdate();
    }

    protected override void OnHide()
    {
        if (CallBack != null)
        {
            // CallBack is cleared before the call, so it cannot fire twice and the callback may
            // register a new one.
            Action cb = CallBack;
            CallBack = null;
            cb();
        }
    }
}
