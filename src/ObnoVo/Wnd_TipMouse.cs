/*
 * Shows one shared tooltip whose text Show sets. Each frame, OnUpdate places it at the popup
 * position GRoot computes with no target, so it follows the pointer.
 */
using FairyGUI;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_TipMouse : Window
    {
        private ObnoVo.UI.InGame.UI_Tip_Mouse UIInfo;

        public static ObnoVo.Wnd_TipMouse Instance => ObnoVo.UILogicMgr.GetWindow<ObnoVo.Wnd_TipMouse>();

        protected override void OnInit()
        {
            this.UIInfo = (ObnoVo.UI.InGame.UI_Tip_Mouse)ObnoVo.UI.InGame.UI_Tip_Mouse.CreateInstance();
            this.contentPane = (FairyGUI.GComponent)this.UIInfo;
            this.UIInfo.opaque = false;
        }

        public void Show(string txt)
        {
            // Only the first call shows the window; later calls only replace the text.
            if (!this.isShowing)
            {
                this.ShowOrUpdate();
            }
            this.UIInfo.m_title.text = txt;
        }

        protected override void OnShowUpdate(params object[] objs)
        {
        }

        protected override void OnUpdate()
        {
            this.xy = GRoot.inst.GetPoupPosition(contentPane, null, null);
            base.OnUpdate();
        }

        protected override void OnHide()
        {
        }
    }
}
