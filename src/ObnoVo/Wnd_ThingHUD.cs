/*
 * Floats a name label over one thing or one area on the map and follows it on screen. Get creates
 * a separate HUD window for each target. UpdateBase builds the label, and it reruns whenever a
 * ThingUpdate, UpdateThingHUD or AreaUpdate event names this HUD's target. OnUpdate repositions
 * the label each frame and shows it only at suitable camera zoom, when the thing is selected, or
 * when the area is the one AreaMgr is showing. Event handlers are registered in OnInit and removed
 * in OnHide.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_ThingHUD : FairyGUI.Window
    {
        private ObnoVo.UI.InGame.UI_ThingHUD UIInfo;
        private ObnoVo.Thing thing;
        private ObnoVo.AreaBase area;
        /// <summary>
        /// Camera position plus the thing's ViewPos at the last reposition; together with osize
        /// this lets CheckChange skip recomputing the screen position when nothing moved.
        /// </summary>
        private UnityEngine.Vector3 lastpos;
        private float osize;

        public static ObnoVo.Wnd_ThingHUD Get(ObnoVo.Thing t = null, ObnoVo.AreaBase a = null)
        {
            ObnoVo.Wnd_ThingHUD Wnd_ThingHUD = new ObnoVo.Wnd_ThingHUD();
            Wnd_ThingHUD.thing = t;
            Wnd_ThingHUD.area = a;
            Wnd_ThingHUD.Show();
            // Index 1 places the HUD low among root's children, so windows with higher indices
            // draw above it.
            Wnd_ThingHUD.root.SetChildIndex(Wnd_ThingHUD, 1);
            return Wnd_ThingHUD;
        }

        protected override void OnInit()
        {
            this.UIInfo = (ObnoVo.UI.InGame.UI_ThingHUD)ObnoVo.UI.InGame.UI_ThingHUD.CreateInstance();
            this.contentPane = (FairyGUI.GComponent)this.UIInfo;
            this.UIInfo.opaque = false;
            this.UIInfo.touchable = false;
            ObnoVo.EventMgr.Instance.RegisterEvent(ObnoVo.g_emEvent.ThingUpdate, new ObnoVo.EventMgr.EventHandler(this.OnThingUpdateData));
            ObnoVo.EventMgr.Instance.RegisterEvent(ObnoVo.g_emEvent.UpdateThingHUD, new ObnoVo.EventMgr.EventHandler(this.OnThingHUDUpdate));
            ObnoVo.EventMgr.Instance.RegisterEvent(ObnoVo.g_emEvent.AreaUpdate, new ObnoVo.EventMgr.EventHandler(this.OnAreaUpdate));
        }

        private void OnThingHUDUpdate(ObnoVo.Thing t, params object[] objs)
        {
            if (this.thing != null && t == this.thing)
            {
                this.UpdateBase();
            }
        }

        private void OnThingUpdateData(ObnoVo.Thing t, params object[] objs)
        {
            if (this.thing != null && t == this.thing)
            {
                this.UpdateBase();
            }
        }

        private void OnAreaUpdate(ObnoVo.Thing t, params object[] objs)
        {
            // Area events carry the area as their first extra argument; the thing parameter is not
            // used.
            ObnoVo.AreaBase areaBase = objs[0] as ObnoVo.AreaBase;
            if (this.area != null && areaBase == this.area)
            {
                this.UpdateBase();
            }
        }

        protected override void OnShowUpdate(params object[] objs)
        {
            if (this.thing != null)
            {
                if (this.thing.ThingType == ObnoVo.g_emThingType.Npc)
                {
                    // Mode pages are 0 for a player NPC, 3 for any other NPC, 1 for an item and 2
                    // for an area; a thing of another type keeps the current page.
                    this.UIInfo.m_Mode.selectedIndex = this.thing.IsPlayerThing ? 0 : 3;
                }
                if (this.thing.ThingType == ObnoVo.g_emThingType.Item)
                {
                    this.UIInfo.m_Mode.selectedIndex = 1;
                }
            }
            else if (this.area != null)
            {
                this.UIInfo.m_Mode.selectedIndex = 2;
            }
            this.UpdateBase();
        }

        private void UpdateBase()
        {
            string text = string.Empty;
            if (this.thing != null)
            {
                // Rate 3 or higher wraps the name in a colour tag chosen by rate. A stack over one
                // appends x and the count with no space, so a thing named Bolt with Count 5 shows
                // Boltx5.
                if (this.thing.Rate >= 3)
                {
                    UnityEngine.Color rateColor = ObnoVo.GameDefine.GetRateColor(this.thing.Rate);
                    text = string.Format("[color=#{0}]{1}[/color]", ObnoVo.GameUlt.Color2HtmlString(rateColor), this.thing.GetName());
                }
                else
                {
                    text = this.thing.GetName();
                }
                if (this.thing.Count > 1)
                {
                    text = text + "x" + this.thing.Count;
                }
            }
            else if (this.area != null)
            {
                text = this.area.Name;
            }
            this.UIInfo.title = text;
        }

        private bool CheckChange()
        {
            // Returns true and stores the new values when either the camera-plus-ViewPos sum or
            // the zoom changed; it is called only while thing is set.
            if (MapCamera.Instance.transform.position + this.thing.ViewPos != lastpos || MapCamera.Instance.MainCamera.orthographicSize != osize)
            {
                lastpos = MapCamera.Instance.transform.position + this.thing.ViewPos;
                osize = MapCamera.Instance.MainCamera.orthographicSize;
                return true;
            }
            return false;
        }

        protected override void OnUpdate()
        {
            UnityEngine.Camera mainCamera = MapCamera.Instance.MainCamera;
            if (this.thing != null)
            {
                // A thing in darkness hides the whole window and returns before base.OnUpdate.
                if (this.thing.InDark)
                {
                    this.visible = false;
                    return;
                }
                else if (this.thing.ThingType == ObnoVo.g_emThingType.Npc)
                {
                    // NPC labels show at orthographic size 10 or less and item labels at 6 or
                    // less; a selected thing shows at any zoom.
                    if (mainCamera.orthographicSize <= 10f || this.thing.IsSelected)
                    {
                        if (this.CheckChange())
                        {
                            UnityEngine.Vector3 screen = mainCamera.WorldToScreenPoint(this.thing.ViewPos);
                            // Flips y because Unity screen coordinates start at the bottom while
                            // the UI's start at the top.
                            screen.y = UnityEngine.Screen.height - screen.y;
                            UnityEngine.Vector2 v = GRoot.inst.GlobalToLocal(screen);
                            this.xy = v;
                        }
                        ObnoVo.Npc npc = this.thing as ObnoVo.Npc;
                        // The bar shows the part of the current toil still left: progress 0.25
                        // fills 0.75, and zero progress hides the bar.
                        if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.GetCurToil().Progress != 0f)
                        {
                            this.UIInfo.m_Progress.visible = true;
                            this.UIInfo.m_Progress.fillAmount = 1f - npc.JobEngine.CurJob.GetCurToil().Progress;
                        }
                        else
                        {
                            this.UIInfo.m_Progress.visible = false;
                        }

                        this.visible = true;
                    }
                    else
                    {
                        this.visible = false;
                    }
                }
                else if (this.thing.ThingType == ObnoVo.g_emThingType.Item)
                {
                    if (mainCamera.orthographicSize <= 6f || this.thing.IsSelected)
                    {
                        if (this.CheckChange())
                        {
                            UnityEngine.Vector3 screen = mainCamera.WorldToScreenPoint(this.thing.ViewPos);
                            screen.y = UnityEngine.Screen.height - screen.y;
                            UnityEngine.Vector2 v = GRoot.inst.GlobalToLocal(screen);
                            this.xy = v;
                        }
                        this.visible = true;
                    }
                    else
                    {
                        this.visible = false;
                    }
                }
            }
            if (this.area != null)
            {
                // Areas follow the opposite zoom rule and show at size 16 or more. They toggle
                // UIInfo rather than the window and reposition every frame without CheckChange.
                if (mainCamera.orthographicSize >= 16f || ObnoVo.AreaMgr.Instance.Showing == this.area.def.Name)
                {
                    UnityEngine.Vector3 screen = mainCamera.WorldToScreenPoint(this.area.Center);
                    screen.y = UnityEngine.Screen.height - screen.y;
                    UnityEngine.Vector2 v = GRoot.inst.GlobalToLocal(screen);
                    this.xy = v; 
                    this.UIInfo.visible = true;
                }
                else
                {
                    this.UIInfo.visible = false;
                }
            }
            base.OnUpdate();
        }

        protected override void OnHide()
        {
            ObnoVo.EventMgr.Instance.RemoveEvent(ObnoVo.g_emEvent.ThingUpdate, new ObnoVo.EventMgr.EventHandler(this.OnThingUpdateData));
            ObnoVo.EventMgr.Instance.RemoveEvent(ObnoVo.g_emEvent.AreaUpdate, new ObnoVo.EventMgr.EventHandler(this.OnAreaUpdate));
            ObnoVo.EventMgr.Instance.RemoveEvent(ObnoVo.g_emEvent.UpdateThingHUD, new ObnoVo.EventMgr.EventHandler(this.OnThingHUDUpdate));
        }
    }
}
