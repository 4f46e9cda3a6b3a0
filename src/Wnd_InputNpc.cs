/*
 * Shows a modal dialog for a first name, a last name and a sex. OK is usable only while both names
 * are filled. It passes them to the stored callback and hides the window. InputName prefills both
 * names and switches m_Mode to 1, while Show opens the dialog empty.
 */
using FairyGUI;
using System;
using UnityEngine;
using ObnoVo.UI.InGame;
using ObnoVo;


public class Wnd_InputNpc : Window
{
    UI_Wnd_InputNpc UIInfo;
    Action<string, string, string, g_emNpcSex> cb;
    public Wnd_InputNpc() { }

    public static Wnd_InputNpc Instance
    {
        get => UILogicMgr.GetWindow<Wnd_InputNpc>();
    }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_InputNpc.CreateInstance();
        contentPane = UIInfo;
        UIInfo.opaque = false;
        modal = true;
        closeButton = UIInfo.m_frame.m_n5;

        UIInfo.m_L.m_title.inputTextField.ValidateJumpTab = false;
        UIInfo.m_F.m_title.inputTextField.ValidateJumpTab = false;


        // Enter or Tab in the first-name field moves focus to the last-name field.
        UIInfo.m_F.m_title.onSubmit.Add(delegate { UIInfo.m_L.m_title.RequestFocus(); });
        UIInfo.m_F.m_title.onKeyDown.Add((context) =>
        {
            if (context.inputEvent.keyCode == KeyCode.Tab)
            {
                UIInfo.m_L.m_title.RequestFocus();
                
            }
        });
        
        UIInfo.m_ok.onClick.Add(delegate{
            if (cb != null)
            {
                // The third value is always null. Sex is selectedIndex + 1, so the first option
                // maps to enum value 1.
                cb(UIInfo.m_F.text, UIInfo.m_L.text,null,(g_emNpcSex)(UIInfo.m_sex.selectedIndex + 1));
            }
            Hide();
        });
    }

    public void Show(Action<string, string, string, g_emNpcSex> callback)
    {
        cb = callback;
        ShowOrUpdate();
    }

    public void InputName(Action<string, string, string, g_emNpcSex> callback, string f, string l)
    {
        cb = callback;
        ShowOrUpdate(f, l);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        UIInfo.m_L.text = null;
        UIInfo.m_F.text = null;
        UIInfo.m_sex.selectedIndex = 0;
        UIInfo.m_Mode.selectedIndex = 0;
        // Only InputName passes arguments, always the first and last name in that order.
        if (objs.Length > 0)
        {
            UIInfo.m_F.text = (string)objs[0];
            UIInfo.m_L.text = (string)objs[1];

            UIInfo.m_Mode.selectedIndex = 1;
        }

        Center();
    }

    protected override void OnUpdate()
    {
        // OK is disabled each frame and re-enabled only when both names are non-empty. The early
        // returns also skip base.OnUpdate for those frames.
        UIInfo.m_ok.enabled = false;
        if (string.IsNullOrEmpty(UIInfo.m_F.text))
        {
            return;
        }
        if (string.IsNullOrEmpty(UIInfo.m_L.text))
        {
            return;
        }
        UIInfo.m_ok.enabled = true;
        base.OnUpdate();
    }
    
    protected override void OnHide()
    {
        
    }
}
