/*
 * Shows dialogue lines and queued mini-help entries in one shared bottom panel that types its text
 * out. The first click anywhere reveals the rest of the text and the next click hides the panel.
 * Talk and ShowTalk set the title, text and voice, and ShowTalk yields until hiding starts.
 * ShowMiniHelp adds ids to a static queue that ShowHelp takes from one at a time. When help
 * content is hidden, the end of the hide tween loads the next queued entry instead of closing.
 * Game time stays paused while the panel is up.
 */
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_TalkPanel : Window
    {
        /// <summary>
        /// Set on show and cleared when the hide tween completes; while it is true, ShowMiniHelp
        /// only queues the id.
        /// </summary>
        private static bool showing;
        private ObnoVo.UI.InGame.UI_WindowTalk UIInfo;
        /// <summary>
        /// Pending hide tween; a re-show kills it with complete set to false and drops it.
        /// </summary>
        private FairyGUI.GTweener HideT;
        private bool bHide;
        /// <summary>
        /// True when the current content came from the help queue, so the hide tween's completion
        /// tries the next queued entry.
        /// </summary>
        private bool help;
        private string Txt;
        private string Icon;
        /// <summary>
        /// Count of Txt characters the typewriter has revealed.
        /// </summary>
        private int index;
        private bool pause;
        private static List<int> MiniHelps = new List<int>();

        public static ObnoVo.Wnd_TalkPanel Instance => ObnoVo.UILogicMgr.GetWindow<ObnoVo.Wnd_TalkPanel>();

        protected override void OnInit()
        {
            this.UIInfo = (ObnoVo.UI.InGame.UI_WindowTalk)ObnoVo.UI.InGame.UI_WindowTalk.CreateInstance();
            this.contentPane = (FairyGUI.GComponent)this.UIInfo;
            this.UIInfo.opaque = false;
            this.modal = true;
        }

        public static void ShowMiniHelp(int id)
        {
            ObnoVo.Wnd_TalkPanel.MiniHelps.Add(id);
            if (!ObnoVo.Wnd_TalkPanel.showing)
            {
                ObnoVo.Wnd_TalkPanel.Instance.ShowHelp();
            }
        }

        public static void Talk(string title, string txt, string voice = null)
        {
            ObnoVo.Wnd_TalkPanel.Instance.ShowOrUpdate();
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_n74.visible = false;
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_Title.text = title;
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_icon.url = null;
            ObnoVo.Wnd_TalkPanel.Instance.Txt = txt;
            ObnoVo.Wnd_TalkPanel.Instance.PlayVoice(voice);
        }

        public static System.Collections.IEnumerator ShowTalk(string title, string txt, string voice = null)
        {
            ObnoVo.Wnd_TalkPanel.Instance.help = false;
            ObnoVo.Wnd_TalkPanel.Instance.ShowOrUpdate();
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_n74.visible = false;
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_Title.text = title;
            ObnoVo.Wnd_TalkPanel.Instance.Txt = txt;
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_icon.url = null;
            ObnoVo.Wnd_TalkPanel.Instance.PlayVoice(voice);
            // Resumes as soon as DoHideAnimation sets bHide, which happens when hiding starts, not
            // when the tween finishes.
            yield return new UnityEngine.WaitUntil(() => ObnoVo.Wnd_TalkPanel.Instance.bHide);
        }

        private void PlayVoice(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                GameWatch.Instance.PlayVoice(path);
            }
        }

        private bool ShowHelp()
        {
            // An empty queue or an id without data hides the panel and returns false, and the hide
            // handler then falls through to the normal hide.
            if (ObnoVo.Wnd_TalkPanel.MiniHelps.Count == 0)
            {
                this.Hide();
                return false;
            }
            ObnoVo.MiniHelpDef miniHelpData = ObnoVo.UILogicMgr.Instance.GetMiniHelpData(ObnoVo.Wnd_TalkPanel.MiniHelps[0]);
            // The id is removed before it is used, so an id with no data is dropped rather than
            // retried.
            ObnoVo.Wnd_TalkPanel.MiniHelps.RemoveAt(0);
            if (miniHelpData == null)
            {
                this.Hide();
                return false;
            }
            ObnoVo.Wnd_TalkPanel.Instance.help = true;
            ObnoVo.Wnd_TalkPanel.Instance.ShowOrUpdate();
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_n74.visible = !string.IsNullOrEmpty(miniHelpData.Pic);
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_n75.visible = !string.IsNullOrEmpty(miniHelpData.Link);
            if (ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_n75.visible)
            {
                // Set replaces the previous handler, so the link button never stacks handlers from
                // earlier entries.
                ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_n75.onClick.Set(delegate
                {
                    Wnd_Help.ShowHelp(miniHelpData.Link);
                    this.Hide();
                });
            }
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_Title.text = "提示";
            ObnoVo.Wnd_TalkPanel.Instance.Txt = miniHelpData.Txt;
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_icon.url = miniHelpData.Pic;
            ObnoVo.Wnd_TalkPanel.Instance.PlayVoice(miniHelpData.Voice);
            ObnoVo.UI.InGame.UI_WindowTalk uIInfo = ObnoVo.Wnd_TalkPanel.Instance.UIInfo;
            FairyGUI.GGroup m_n74 = uIInfo.m_n74;
            FairyGUI.GRoot inst = FairyGUI.GRoot.inst;
            // If the panel sits flush with the screen bottom, this offset centres the group
            // vertically on screen: with a screen height of 1080, a group height of 400 and a
            // panel height of 300, num is 340 + 400 - 300 = 440, putting the group's top at 780 -
            // 440 = 340.
            float num = (inst.height - m_n74.height) / 2f + m_n74.height - base.height;
            ObnoVo.Wnd_TalkPanel.Instance.UIInfo.m_n74.SetXY(m_n74.x, -(int)num);
            return true;
        }

        protected override void OnShowUpdate(params object[] objs)
        {
            this.MidBottom();
            ObnoVo.Wnd_TalkPanel.showing = true;
            GameWatch.Instance.PlayUIAudio("Sound/UI/Story");
            this.index = 0;
            this.bHide = false;
            this.UIInfo.m_n69.visible = false;
            if (this.HideT != null)
            {
                this.HideT.Kill(false);
                this.HideT = null;
            }
            if (!this.pause)
            {
                ObnoVo.MainManager.Instance.Pause(true);
                this.pause = true;
            }
            FairyGUI.GRoot.inst.onClick.Add(new FairyGUI.EventCallback0(this.Click));
        }

        private void Click()
        {
            // Mid-typing, index jumps to Length-1 and the full text is shown. OnUpdate then
            // advances index to Length and rewrites the full text. A later click finds index at or
            // beyond Length-1 and hides the panel.
            if (this.index < this.Txt.Length - 1)
            {
                this.index = this.Txt.Length - 1;
                this.UIInfo.m_Txt.text = this.Txt;
                this.UIInfo.m_n69.visible = true;
            }
            else
            {
                this.Hide();
            }
        }

        private float dt;

        protected override void OnUpdate()
        {
            // dt counts frames, not seconds, so the text advances once every second frame.
            this.dt++;
            if (dt >= 2 && this.index < this.Txt.Length)
            {
                dt = 0;
                this.GoNextIndex();
                this.UIInfo.m_Txt.text = this.Txt.Substring(0, this.index);
                if (this.index == this.Txt.Length - 1)
                {
                    this.UIInfo.m_n69.visible = true;
                }
            }
            base.OnUpdate();
        }

        /// <summary>
        /// Advances one character, but when the character just passed is '[' it skips past the
        /// matching ']' and one more character, so tags appear whole. For Txt "a[b]cd" with index
        /// 1, index becomes 2, IndexOf(']', 2) is 3, and index becomes 5, which shows "a[b]c".
        /// </summary>
        private void GoNextIndex()
        {
            this.index++;
            if (this.index == this.Txt.Length)
            {
                return;
            }
            if (this.Txt[this.index - 1] == '[')
            {
                this.index = this.Txt.IndexOf(']', this.index) + 2;
            }
            this.index = UnityEngine.Mathf.Clamp(this.index, 0, this.Txt.Length);
        }

        /// <summary>
        /// Unhooks the root click and sets bHide right away, then runs a 0.1-second alpha tween. On
        /// completion, help content that loads another queued entry keeps the window open; any
        /// other case runs the base hide.
        /// </summary>
        protected override void DoHideAnimation()
        {
            FairyGUI.GRoot.inst.onClick.Remove(new FairyGUI.EventCallback0(this.Click));
            this.bHide = true;
            this.HideT = this.TweenFade(1f, 0.1f);
            this.HideT.OnComplete(delegate
            {
                ObnoVo.Wnd_TalkPanel.showing = false;
                if (this.help && this.ShowHelp())
                {
                    this.HideT = null;
                    return;
                }
                base.DoHideAnimation();
                this.HideT = null;
                return;
            });
        }

        protected override void OnHide()
        {
            base.OnHide();
            if (this.pause)
            {
                ObnoVo.MainManager.Instance.Play(0f, true);
                this.pause = false;
            }
        }
    }
}
