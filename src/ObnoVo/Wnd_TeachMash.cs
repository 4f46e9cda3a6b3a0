/*
 * Draws a full-screen tutorial mask whose hole sits over one UI object or over a world-space
 * rectangle. While the mask shows, the game is paused and other input is locked. LockObject tweens
 * the hole onto the object over 0.2 seconds, captures the object's click, points an arrow at it
 * and blocks window moving. After the size tween ends, OnUpdate keeps the hole on the object every
 * frame. Clicking the bound object hides the mask, and OnHide releases the locks, arrow and
 * capture and resumes the game. LockObjectWait wraps LockObject for coroutines.
 */
using System.Collections;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_TeachMash : FairyGUI.Window
    {
        private ObnoVo.UI.InGame.UI_WindowTeachMask UIInfo;
        private FairyGUI.GObject BindObj;
        private bool pause;
        private FairyGUI.GTweener EnterT;
        private int oldselect;

        public static ObnoVo.Wnd_TeachMash Instance => ObnoVo.UILogicMgr.GetWindow<ObnoVo.Wnd_TeachMash>();

        protected override void OnInit()
        {
            this.UIInfo = (ObnoVo.UI.InGame.UI_WindowTeachMask)ObnoVo.UI.InGame.UI_WindowTeachMask.CreateInstance();
            this.contentPane = (FairyGUI.GComponent)this.UIInfo;
            this.UIInfo.opaque = false;
            this.modal = false;
            // The hole starts out covering the whole mask.
            this.UIInfo.m_Hole.SetXY(0f, 0f);
            this.UIInfo.m_Hole.width = this.UIInfo.width;
            this.UIInfo.m_Hole.height = this.UIInfo.height;
        }

        public void LockThing(ObnoVo.Thing t)
        {
        }

        public static System.Collections.IEnumerator LockObjectWait(FairyGUI.GObject obj)
        {
            ObnoVo.Wnd_TeachMash.Instance.LockObject(obj);
            yield return new UnityEngine.WaitUntil(() => !ObnoVo.Wnd_TeachMash.Instance.isShowing);
        }

        public void LockObject(FairyGUI.GObject obj)
        {
            this.ShowOrUpdate();
            this.oldselect = ObnoVo.UILogicMode_Select.Instance.JustThing;
            ObnoVo.UILogicMode_Select.Instance.JustThing = -1;
            ObnoVo.TeachExMgr.Instance.LockInput();
            // Any previously bound object loses its capture first, so only one object at a time
            // can close the mask.
            if (this.BindObj != null)
            {
                this.BindObj.onClick.RemoveCapture(new FairyGUI.EventCallback1(this.OnClickObj));
                this.BindObj = null;
            }
            ObnoVo.UILogicMgr.Instance.NoClick = true;
            UnityEngine.Vector2 pos = this.UIInfo.GlobalToLocal(obj.LocalToGlobal(UnityEngine.Vector2.zero));
            this.UIInfo.m_Hole.pivotX = obj.pivotX;
            this.UIInfo.m_Hole.pivotY = obj.pivotY;
            UnityEngine.Vector2 vector21 = obj.GetGlobleScale();
            // A dimension over 50 units gets a hole 10 smaller and shifted 5 inward, which leaves
            // a 5-unit margin on each side. A 200x40 button at scale 1 gets a 190x40 hole offset
            // by (5, 0).
            this.EnterT = this.UIInfo.m_Hole.TweenResize(new UnityEngine.Vector2(obj.width * vector21.x - (obj.width > 50f ? 10 : 0), obj.height * vector21.y - (obj.height > 50f ? 10 : 0)), 0.2f);
            pos.x += obj.width > 50f ? 5 : 0;
            pos.y += obj.height > 50f ? 5 : 0;
            this.UIInfo.m_Hole.TweenMove(pos, 0.2f);
            this.BindObj = obj;
            // Hooked in the capture phase, so the mask sees the click before the object's own
            // bubbling handlers.
            obj.onClick.AddCapture(new FairyGUI.EventCallback1(this.OnClickObj));
            if (this.BindObj != null)
            {
                Wnd_Arrow.Instance.ArrowUI(obj, 2);
                FairyGUI.Window.NoMove = true;
            }
        }

        /// <summary>
        /// Projects the world point to screen space and flips y from Unity's bottom-left origin to
        /// the UI's top-left origin, then centres a w by h hole on it. No click capture is added
        /// here.
        /// </summary>
        public void LockRect(UnityEngine.Vector3 pos, float w, float h)
        {
            this.ShowOrUpdate();
            if (this.BindObj != null)
            {
                this.BindObj.onClick.RemoveCapture(new FairyGUI.EventCallback1(this.OnClickObj));
                this.BindObj = null;
            }
            UnityEngine.Vector3 vector = MapCamera.Instance.MainCamera.WorldToScreenPoint(pos);
            vector.y = UnityEngine.Screen.height - vector.y;
            pos = this.UIInfo.GlobalToLocal(vector);
            pos.x -= w / 2f;
            pos.y -= h / 2f;
            this.UIInfo.m_Hole.TweenMove(pos, 0.2f);
            this.UIInfo.m_Hole.TweenResize(new UnityEngine.Vector2(w, h), 0.2f);
        }

        private void OnClickObj(FairyGUI.EventContext context)
        {
            // The hole collapses to nothing before the mask hides.
            this.UIInfo.m_Hole.SetSize(0f, 0f);
            this.Hide();
        }

        protected override void OnShowUpdate(params object[] objs)
        {
            this.MakeFullScreen();
            FairyGUI.GRoot.inst.LockBringTop = true;
            if (!this.pause)
            {
                ObnoVo.MainManager.Instance.Pause(true);
                this.pause = true;
            }
        }

        protected override void OnUpdate()
        {
            // Tracking waits for the resize tween to finish so it does not overwrite the tween's
            // values. It uses the same over-50 margin rule as LockObject.
            if (this.BindObj != null && (this.EnterT == null || !this.EnterT.IsPlaying()))
            {
                UnityEngine.Vector2 vector = this.UIInfo.GlobalToLocal(this.BindObj.LocalToGlobal(UnityEngine.Vector2.zero));
                this.UIInfo.m_Hole.pivotX = this.BindObj.pivotX;
                this.UIInfo.m_Hole.pivotY = this.BindObj.pivotY;
                vector.x += this.BindObj.width > 50f ? 5 : 0;
                vector.y += this.BindObj.height > 50f ? 5 : 0;
                this.UIInfo.m_Hole.position = vector;
                UnityEngine.Vector2 vector2 = this.BindObj.GetGlobleScale();
                this.UIInfo.m_Hole.SetSize(this.BindObj.width * vector2.x - (this.BindObj.width > 50f ? 10 : 0), this.BindObj.height * vector2.y - (this.BindObj.height > 50f ? 10 : 0));
            }
            base.OnUpdate();
        }

        protected override void OnHide()
        {
            ObnoVo.UILogicMgr.Instance.NoClick = false;
            FairyGUI.GRoot.inst.LockBringTop = false;
            ObnoVo.UILogicMode_Select.Instance.JustThing = -1;
            // TeachExMgr may be gone by the time the mask hides, so it is null-checked before
            // input is unlocked.
            if (ObnoVo.TeachExMgr.Instance != null)
            {
                ObnoVo.TeachExMgr.Instance.UnLockInput();
            }
            if (this.BindObj != null)
            {
                Wnd_Arrow.Instance.Hide();
                FairyGUI.Window.NoMove = false;
                this.BindObj.onClick.RemoveCapture(new FairyGUI.EventCallback1(this.OnClickObj));
                this.BindObj = null;
            }
            if (this.pause)
            {
                ObnoVo.MainManager.Instance.Play(0f, true);
                this.pause = false;
            }
        }
    }
}
