/*
 * Handles map-wide input every update: camera panning with WASD, screen edges and button-2 drags,
 * zoom by scrolling, hover tooltips, Escape handling, and keyboard shortcuts. Right-click either
 * cancels the current selection or returns to Select mode. When the teaching lock is on, panning,
 * zoom, right-click and every keyboard path stop. With LeftControl held, shortcuts pick map
 * commands and store hotkey groups; without it, they toggle windows, change game speed, save, and
 * jump to stored groups. The only state it keeps is the drag start point and the Tab cycling
 * index.
 */
using System.Linq;
using FairyGUI;
using UnityEngine;

namespace ObnoVo
{
    public class UILogicMode_Global : UILogicModeBase
    {

        public UILogicMode_Global()
        {
        }
        /// <summary>
        /// Right-click does nothing under the teaching lock. In Select mode it cancels the
        /// selection; from any other mode it switches back to Select.
        /// </summary>
        public override void OnClickMap(Vector3 v, int k, int bnt)
        {
            if (bnt == (int) TouchButton.G_TouchButton_B_Right)
            {
                if (TeachExMgr.Instance.IsLockInput)
                {
                    return;
                }
                if (UILogicMgr.Instance.GetCurMode().Mode == g_emUILogicMode.Select)
                {
                    Wnd_GameMain.Instance.CancelSelect();
                }
                else
                { 
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
                }
            }
        
        }
        public override void OnDestroy()
        {
        }
        /// <summary>
        /// lastindex keeps its value between Tab presses, so each press moves to the next NPC; it
        /// starts at -1, so the first press picks index 0.
        /// </summary>
        private int lastindex = -1;
        private int lastkey=-1;
        /// <summary>
        /// The loop body always returns on its first pass, so each call advances by exactly one and
        /// wraps past the end. For example, with 3 NPCs and lastindex 2, it becomes 3 and wraps to
        /// 0. A null or empty list selects nothing.
        /// </summary>
        private void SelectNpc()
        {
            var npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            if (npcs != null)
            {
                for (int i = 0; i < npcs.Count; i++)
                {
                    lastindex++;
                    if (lastindex >= npcs.Count)
                    {
                        lastindex = 0;
                    }

                    Npc npc = npcs[lastindex];
                    

                    UILogicMode_Select.Instance.SelectThing(npc);
                    
                    return;

                }
            }
        }
        private Vector3 dragbegin;
        private bool isdraging;
        
        /// <summary>
        /// Only button value 2 starts a camera drag; other buttons leave dragbegin alone.
        /// </summary>
        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            if (bnt != 2)
                return;
            isdraging= true;
            dragbegin = pos;
        }
        
        /// <summary>
        /// Under the teaching lock the method returns right after the pan check, so hover tips,
        /// Escape and every hotkey below are skipped as well.
        /// </summary>
        public override void OnUpdate(int key, float dt)
        {
            if (!TeachExMgr.Instance.IsLockInput)
            {
                MapRender.Instance.MouseLight.transform.position = UI_WorldLayer.Instance.MousePostion;

                // Keys give each axis -1, 0 or +1, and the screen-edge test adds to that. For
                // example, W held with the pointer at the top edge gives fz = 2, which doubles the
                // pan speed.
                float fx = 0;
                float fz = 0;
                if (Input.GetKey(KeyCode.W))
                {
                    fz++;
                }
                if (Input.GetKey(KeyCode.S))
                {
                    fz--;
                }
                if (Input.GetKey(KeyCode.A))
                {
                    fx--;
                }
                if (Input.GetKey(KeyCode.D))
                {
                    fx++;
                }

                Vector3 vEdge = Input.mousePosition;
                // The edge band spans 10 pixels on either side of each screen border; at the top
                // in full screen it widens to 15 pixels inside the screen.
                if (vEdge.x < 10 && vEdge.x >= -10)
                {
                    fx--;
                }
                else if (vEdge.x > Screen.width - 10 && vEdge.x <= Screen.width + 10)
                {
                    fx++;
                }
                if (vEdge.y < 10 && vEdge.y >= -10)
                {
                    fz--;
                }
                else if (vEdge.y > Screen.height - (Screen.fullScreen ? 15:10) && vEdge.y <= Screen.height + 10)
                {
                    fz++;
                }

                // The dt / Time.timeScale term keeps the pan rate in real time when dt is scaled
                // by game speed. The Lerp factor runs from 0.5 at orthographic size 6 to 1 at size
                // 20, matching the zoom clamp in OnScroll. For example, at size 13 with dt 0.02,
                // timeScale 1 and fx 1, the camera moves 1 × 20 × 0.02 × 0.75 = 0.3 units.
                MapCamera.Instance.transform.position += new Vector3(fx, fz, 0) * 20 * dt / Time.timeScale * Mathf.Lerp(0.5f, 1f, (MapCamera.Instance.MainCamera.orthographicSize - 6)/14);
            }
            else
            {
                return;
            }


            // Hover tips appear only when the pointer is off the UI, over a valid grid, and that
            // grid is not dark. The priority is a puppet or zombie NPC first, then a building, an
            // item, and finally a plant, skipping any that are hidden.
            if (!Stage.isTouchOnUI)
            {
                key = UI_WorldLayer.Instance.MouseGridKey;
                if (GridMgr.Inst.KeyVaild(key))
                {
                    if (!World.Instance.map.IsInDark(key,true))
                    {

                        // The second argument is a Physics2D layer mask, so only colliders on the
                        // layers it selects can be hit.
                        Collider2D c2d = Physics2D.OverlapPoint(UI_WorldLayer.Instance.MousePostion,
                            1024);
                        Npc npc = null;
                        if (c2d != null)
                        {
                            // A hit NPC that is neither a puppet nor a zombie is discarded, so the
                            // building, item and plant lookups run instead.
                            npc = c2d.GetComponentInParent<NpcView>().npc;
                            if (npc == null || (!npc.IsPuppet && !npc.IsZombie))
                            {
                                npc = null;
                            }
                        }

                        if (npc != null)
                        {
                            Wnd_TipPopPanel.Instance.ShowOrUpdate(npc);
                        }

                        else
                        {
                            Thing building = World.Instance.map.Things.GetThingAtGrid(key , g_emThingType.Building);
                            if (building != null && !building.IsHide)
                            {
                                Wnd_TipPopPanel.Instance.ShowOrUpdate(building);
                            }
                            else
                            {
                                Thing item = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Item);
                                if (item != null && !item.IsHide)
                                {
                                    Wnd_TipPopPanel.Instance.ShowOrUpdate(item);
                                }
                                else
                                {
                                    Thing plant = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Plant);
                                    if (plant != null && !plant.IsHide)
                                    {
                                        Wnd_TipPopPanel.Instance.ShowOrUpdate(plant);
                                    }
                                }
                            }
                        }
                    
                    
                    }
                }
            }
            
            
            // Escape hides the top window when it has a close button. Otherwise, in Select mode
            // with nothing selected and no popup, it opens the main menu; with something selected
            // it clears the selection; and from any other mode it returns to Select. None of this
            // runs in TeachMode.
            if (!GameMain.Instance.TeachMode && Input.GetKeyDown(KeyCode.Escape))
            {
                Window w = GRoot.inst.GetTopWindow();
                if (w != null && w.closeButton != null)
                {
                    w.Hide();
                }
                else
                {
                    if (UILogicMgr.Instance.GetCurMode().Mode == g_emUILogicMode.Select)
                    {
                        if (UILogicMode_Select.Instance.CurSelectArea == null && UILogicMode_Select.Instance.CurSelectThing == null && !GRoot.inst.hasAnyPopup)
                        {
                            Wnd_GameMain.Instance.ShowMainMenu();
                        }
                        else
                        {
                            Wnd_GameMain.Instance.CancelSelect();
                            UILogicMode_Select.Instance.ClearSelect();
                        }
                    }
                    else
                    {
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
                    }
                }
            }

            // While a text input has focus, all shortcuts below are skipped, so typing never
            // triggers them.
            if (Stage.inst.focus != null)
            {
                if(Stage.inst.focus is InputTextField)
                    return;
            }
                
            
            // Within each else-if chain only the first matching key acts in a frame. Most Ctrl
            // shortcuts pick a command by name; U enters Command mode directly, passing
            // RemoveFloor as the extra argument along with the menu data.
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.D))
                {
                    Wnd_GameMain.Instance.SelectCMD("CancelCMD");
                }
                else if (Input.GetKeyDown(KeyCode.F))
                {
                    Wnd_GameMain.Instance.SelectCMD("Explore");
                }
                else if (Input.GetKeyDown(KeyCode.C))
                {
                    Wnd_GameMain.Instance.SelectCMD("Dismantle");
                }
                else if (Input.GetKeyDown(KeyCode.G))
                {
                    Wnd_GameMain.Instance.SelectCMD("Harvest");
                }
                else if (Input.GetKeyDown(KeyCode.X))
                {
                    Wnd_GameMain.Instance.SelectCMD("Log");
                }
                else if (Input.GetKeyDown(KeyCode.T))
                {
                    Wnd_GameMain.Instance.SelectCMD("Mine");
                }
                else if (Input.GetKeyDown(KeyCode.E))
                {
                    Wnd_GameMain.Instance.SelectCMD("Cutoff");
                }
                else if (Input.GetKeyDown(KeyCode.Y))
                {
                    Wnd_GameMain.Instance.SelectCMD("Melting");
                }
                else if (Input.GetKeyDown(KeyCode.H))
                {
                    Wnd_GameMain.Instance.SelectCMD("Hunting");
                }
                else if (Input.GetKeyDown(KeyCode.U))
                {
                    UIMainMenuListDef_Data data = new UIMainMenuListDef_Data();
                    data.Icon = $"res/Sprs/ui/icon_dismantle1a";
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Command, data, g_emUICommandType.RemoveFloor);
                }
                else if (Input.GetKeyDown(KeyCode.V))
                {
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build);
                }
                else if (UILogicMode_Select.Instance.CurSelectThing != null)
                {
                    // Alpha0 to Alpha9 are consecutive key codes, so kv - Alpha0 gives the digit;
                    // for example, Alpha3 stores group 3. A multi-selection uses the list
                    // overload, and a single selection uses the thing overload.
                    for (KeyCode kv = KeyCode.Alpha0; kv <= KeyCode.Alpha9; kv++)
                    {
                        if (Input.GetKeyDown(kv))
                        {
                            if (UILogicMode_Select.Instance.SelectThings.Count > 1)
                            {
                                ThingMgr.Instance.SetHotKey(UILogicMode_Select.Instance.SelectThings,(int)(kv-KeyCode.Alpha0));
                            }
                            else
                            {
                                if(UILogicMode_Select.Instance.CurSelectThing!=null)
                                    ThingMgr.Instance.SetHotKey(UILogicMode_Select.Instance.CurSelectThing, (int) (kv - KeyCode.Alpha0));
                            }
                        }
                    }
                }

                // Both the Ctrl and plain branches raise the HotKey event for any key pressed this
                // frame, whether or not a shortcut matched.
                if (Input.anyKeyDown)
                {
                    EventMgr.Instance.EventTrigger(g_emEvent.HotKey);
                }
            }
            else
            {

                if ((GameWatch.Instance.Mode == g_emGameMode.Build ||
                    (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt))) &&
                    Input.GetKeyDown(KeyCode.F10))
                {
                    UILogicMgr.GetWindow<Wnd_GM>().Show();
                }
                else if (Input.GetKeyDown(KeyCode.F11))
                {
                    // The argument is the inverse of the stage camera's enabled state, so each
                    // press flips the UI between shown and hidden.
                    UILogicMgr.Instance.HideOrShowUI(!StageCamera.main.enabled);
                }
                else if (Input.GetKeyDown(KeyCode.F9) && World.Instance.GameMode != g_emGameMode.HardCore)
                {
                    // Saving with F9 is refused in HardCore and while the story selection window
                    // is on top.
                    Window win = GRoot.inst.GetTopWindow();
                    if(win!=null && win.GetType().Name == $"Wnd_StorySelect")
                    {
                        return;
                    }
                    MainManager.Instance.DoSave();
                }else if (GameMain.Instance.TeachMode)
                {
                    // In TeachMode the remaining plain shortcuts are ignored, and returning here
                    // also skips the HotKey event below.
                    return;
                }
                else
                {
                    // F1, T, G and M each toggle a window using its isShowing state. Space pauses
                    // or resumes, Tab cycles player NPCs, Q and E change speed, and B opens the
                    // build menu.
                    if (Input.GetKeyDown(KeyCode.F1))
                    {
                        if (Wnd_Help.Instance.isShowing)
                        {
                            Wnd_Help.Instance.Hide();
                        }
                        else
                        {
                            Wnd_Help.Instance.ShowOrUpdate();
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.T))
                    {
                        if (Wnd_NpcWork.Instance.isShowing)
                        {
                            Wnd_NpcWork.Instance.Hide();
                        }
                        else
                        {
                            Wnd_NpcWork.Instance.ShowOrUpdate();
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.G))
                    {
                        if (Wnd_School.Instance.isShowing)
                        {
                            Wnd_School.Instance.Hide();
                        }
                        else
                        {
                            Wnd_School.Instance.ShowOrUpdate();
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.M))
                    {
                        if (Wnd_World.Instance.isShowing)
                        {
                            Wnd_World.Instance.Hide();
                        }
                        else
                        {
                            Wnd_World.Instance.ShowOrUpdate();
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.Space))
                    {
                        if (MainManager.Instance.Runing)
                        {
                            MainManager.Instance.Pause();
                        }
                        else
                        {
                            MainManager.Instance.Play();
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.Tab))
                    {
                        SelectNpc();
                    }
                    else if (Input.GetKeyDown(KeyCode.Q))
                    {
                        Wnd_GameMain.Instance.SpeedP();
                    }
                    else if (Input.GetKeyDown(KeyCode.E))
                    {
                        Wnd_GameMain.Instance.SpeedN();
                    }
                    else if (Input.GetKeyDown(KeyCode.B))
                    {
                        Wnd_GameMain.Instance.OpenBuild();
                    }
                    else
                    {
                        // A plain digit jumps to the group stored earlier with Ctrl plus the same
                        // digit.
                        for (KeyCode kv = KeyCode.Alpha0; kv <= KeyCode.Alpha9; kv++)
                        {
                            if (Input.GetKeyDown(kv))
                            {
                                ThingMgr.Instance.Jump2HotKey((int)(kv-KeyCode.Alpha0));
                            }
                        }
                    }

                    

                }

                

                if (Input.anyKeyDown)
                {
                    EventMgr.Instance.EventTrigger(g_emEvent.HotKey);
                }
            }
            
        }
        /// <summary>
        /// The offset is measured from the point where the drag began, and it is scaled by -1.5 so
        /// the view moves against the pointer's direction.
        /// </summary>
        public override void OnDraging(Vector3 pos, int key, int bnt)
        {
            if (bnt != 2)
                return;
            Vector3 offset = pos - dragbegin;
            offset *= -1.5f;
            if (!TeachExMgr.Instance.IsLockInput)
            {
                MapCamera.Instance.LookPos(MapCamera.Instance.transform.position + offset);
                MapCamera.Instance.LockAtThing();
            }
        }
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {
            isdraging = false;
        }
        /// <summary>
        /// Each unit of scroll changes the orthographic size by 0.5, clamped to 6..20, and
        /// scrolling up zooms in. For example, size 10 with offset.y 2 becomes 9, while size 6
        /// cannot shrink further.
        /// </summary>
        public override void OnScroll(Vector2 offset)
        {
            if (TeachExMgr.Instance.IsLockInput)
            {
                return;
            }
                
            MapCamera.Instance.MainCamera.orthographicSize = Mathf.Clamp(MapCamera.Instance.MainCamera.orthographicSize - offset.y * 0.5f, 6, 20);
        }

        public override void OnModeLeave()
        {
            base.OnModeLeave();
        }

        /// <summary>
        /// Entering this mode does nothing, not even a base call, whereas OnModeLeave forwards to
        /// the base.
        /// </summary>
        public override void OnModeEnter(params object[] objs)
        {
        }
    }
    
}
