/*
 * Shows a modal teaching window with a text and an icon, either as a script step through ShowTeach
 * or for mini-help ids queued by ShowMiniHelp. Queued ids wait in a static list. Each hide of help
 * content shows the next entry, so queued help plays back to back. Game time is paused while the
 * window shows and resumed on hide.
 */
using System.Collections;
using System.Collections.Generic;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_Teach : FairyGUI.Window
    {
        private static Wnd_Teach _Instance;
        private ObnoVo.UI.InGame.UI_WindowTeach UIInfo;
        /// <summary>
        /// Cleared in OnHide; while it is true, ShowMiniHelp only queues the id.
        /// </summary>
        private static bool showing;
        private bool help;
        private bool pause;
        private static List<int> MiniHelps = new List<int>();

        public static ObnoVo.Wnd_Teach Instance => ObnoVo.UILogicMgr.GetWindow<ObnoVo.Wnd_Teach>();

        protected override void OnInit()
        {
            this.UIInfo = (ObnoVo.UI.InGame.UI_WindowTeach)ObnoVo.UI.InGame.UI_WindowTeach.CreateInstance();
            this.contentPane = (FairyGUI.GComponent)this.UIInfo;
            this.UIInfo.opaque = false;
            this.modal = true;
            this.UIInfo.m_n93.onClick.Add(delegate
            {
                this.Hide();
            });
        }

        public void Show(string desc, string icon)
        {
            this.ShowOrUpdate();
            this.UIInfo.title = desc;
            this.UIInfo.icon = icon;
        }

        public static void ShowMiniHelp(int id)
        {
            ObnoVo.Wnd_Teach.MiniHelps.Add(id);
            if (!ObnoVo.Wnd_Teach.showing)
            {
                ObnoVo.Wnd_Teach.Instance.ShowHelp();
            }
        }

        /// <summary>
        /// help is cleared after Show, so closing a teach step does not pull from the help queue.
        /// mode selects the m_Mode controller page, and the coroutine resumes once the window is no
        /// longer showing.
        /// </summary>
        public static System.Collections.IEnumerator ShowTeach(int mode, string desc = null, string icon = null, string voice = null)
        {
            ObnoVo.Wnd_Teach.Instance.Show(desc, icon);
            ObnoVo.Wnd_Teach.Instance.help = false;
            ObnoVo.Wnd_Teach.Instance.UIInfo.m_Mode.selectedIndex = mode;
            ObnoVo.Wnd_Teach.Instance.PlayVoice(voice);
            yield return new UnityEngine.WaitUntil(() => !ObnoVo.Wnd_Teach.Instance.isShowing);
        }

        private void PlayVoice(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                GameWatch.Instance.PlayVoice(path);
            }
        }

        private void ShowHelp()
        {
            // An empty queue or an unknown id hides the window. The id is removed before lookup,
            // so missing entries are dropped.
            if (ObnoVo.Wnd_Teach.MiniHelps.Count == 0)
            {
                this.Hide();
                return;
            }
            ObnoVo.MiniHelpDef miniHelpData = ObnoVo.UILogicMgr.Instance.GetMiniHelpData(ObnoVo.Wnd_Teach.MiniHelps[0]);
            ObnoVo.Wnd_Teach.MiniHelps.RemoveAt(0);
            if (miniHelpData == null)
            {
                this.Hide();
                return;
            }
            ObnoVo.Wnd_Teach.Instance.help = true;
            ObnoVo.Wnd_Teach.Instance.Show(miniHelpData.Txt, miniHelpData.Pic);
            ObnoVo.Wnd_Teach.Instance.PlayVoice(miniHelpData.Voice);
        }

        protected override void OnShowUpdate(params object[] objs)
        {
            ObnoVo.Wnd_Teach.showing = true;
            this.Center();
            this.BringToFront();
            if (!this.pause)
            {
                ObnoVo.MainManager.Instance.Pause(true);
                this.pause = true;
            }
            GameWatch.Instance.PlayUIAudio("Sound/UI/Story");
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
        }

        protected override void OnHide()
        {
            if (this.pause)
            {
                ObnoVo.MainManager.Instance.Play(0f, true);
                this.pause = false;
            }
            // Cleared before ShowHelp runs, so a re-show for the next help entry sets it true
            // again.
            ObnoVo.Wnd_Teach.showing = false;
            if (this.help)
            {
                this.ShowHelp();
            }
        }
    }
}
