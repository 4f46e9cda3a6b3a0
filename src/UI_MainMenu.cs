/*
 * Main menu window whose open and select hooks are empty overrides.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_MainMenu : UIWnd
{
    public override void OnOpen(params object[] aObjs)
    {

    }

    public override void OnSelect(BaseEventSender cSender, UnityEngine.EventSystems.BaseEventData eventData)
    {
    }
}
