/*
 * Provides only a shared instance accessor through UILogicMgr. It defines no content, init or show
 * logic of its own.
 */
using FairyGUI;
using FairyGUI.Utils;
using System.Threading.Tasks;
using System.Timers;
using Task = System.Threading.Tasks.Task;
using UnityEngine;
using ObnoVo.UI.InGame;
using ObnoVo;


public class Wnd_GetDisciple : Window
{
    public Wnd_GetDisciple()
    {
    }

    public static Wnd_GetDisciple Instance
    {
        get => UILogicMgr.GetWindow<Wnd_GetDisciple>();
    }
}
