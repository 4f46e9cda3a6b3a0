/*
 * Exposes the Wnd_SelectGongs window obtained from UILogicMgr and adds no behaviour of its own.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_SelectGongs : Window
    {
        public static Wnd_SelectGongs Instance
        {
            get
            {
                return UILogicMgr.GetWindow<Wnd_SelectGongs>();
            }
        }
    }
}
