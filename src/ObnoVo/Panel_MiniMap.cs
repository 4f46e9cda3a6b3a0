/*
 * Draws a 192-pixel minimap made of terrain and fog textures scaled to fit, one icon per NPC
 * placed by map position, and a rectangle tracking the main camera's view. OnUpdate moves the
 * camera rectangle on every call and refreshes NPC icons in throttled batches. Clicking or
 * dragging on the map points the map camera at the chosen cell. UpdateNpc creates icons lazily,
 * and only RemoveNpc destroys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UnityEngine;

namespace ObnoVo
{
    public class Panel_MiniMap : Panel_Base
    {
        private UI.InGame.UI_MiniMap Panel;
        /// <summary>
        /// Icons keyed by NPC ID, one entry for each NPC shown so far and not yet removed.
        /// </summary>
        Dictionary<int, UI.InGame.UI_mini_npc> NpcIcon =new Dictionary<int, UI.InGame.UI_mini_npc>();  

        private Vector2 oldxy;

        float udpatedt = 0.1f;
        /// <summary>
        /// Index of the last NPC refreshed; -1 makes the next batch start at the beginning of the
        /// list.
        /// </summary>
        int lastindex=-1;
        int lastf;
        
        public Panel_MiniMap(UI.InGame.UI_MiniMap p)
        {
            Panel = p;
            Panel.m_n102.image.texture = new NTexture(MapRender.Instance.MiniMap.Undertex);
            Panel.m_up.image.texture = new NTexture(MapRender.Instance.Fog.fogTexture);
            // Both layers are scaled so the whole map fits in 192 pixels; for example, a 384-cell
            // map draws at 0.5.
            Panel.m_n102.image.scale = Vector2.one * 192.0f / World.Instance.map.Size;
            Panel.m_up.image.scale = Vector2.one * 192.0f / World.Instance.map.Size;
            // m_up is draggable so that drag moves keep firing ClickMap, and ClickMap snaps it
            // back to oldxy each time so the image itself stays put.
            Panel.m_up.draggable = true;
            Panel.m_up.onClick.Add(ClickMap);
            Panel.m_up.onDragMove.Add(ClickMap);
            oldxy = Panel.m_up.xy;
        }

        public override void OnShow(object[] objs = null)
        {
        }

        void RollOver(FairyGUI.EventContext context)
        {
            if (Input.GetKey(KeyCode.Mouse0))
            {
                ClickMap(context);
            }
        }

        void ClickMap(FairyGUI.EventContext context)
        {
            Panel.m_up.xy = oldxy;
            // Local pixels are divided by the scale to get map cells, and y is flipped because UI
            // y grows downward. On a 384-cell map, local (96,48) becomes (192,96) and then
            // (192,288).
            var pos = Panel.m_up.GlobalToLocal(context.inputEvent.position);
            float rete = 192.0f / World.Instance.map.Size;
            pos /= rete;
            pos.y = World.Instance.map.Size - pos.y;
            MapCamera.Instance.LookPos(pos);
        }

        public void UpdateNpc(Npc npc)
        {
            UI.InGame.UI_mini_npc icon;
            if (NpcIcon.TryGetValue(npc.ID, out icon) == false)
            {
                icon =  FairyGUI.UIPackage.CreateObjectFromURL("ui://0xrxw6g7nyy5k4") as UI.InGame.UI_mini_npc;
                Panel.AddChild(icon);
                // Non-touchable, so icons do not catch clicks meant for the map underneath.
                icon.touchable = false;
                NpcIcon[npc.ID] = icon;
            }
            float rete = 192.0f / World.Instance.map.Size;
            // Uses the same cell-to-pixel mapping as the camera rectangle: shift by half a cell,
            // flip y, scale, then add a fixed offset of 6 and 7 pixels.
            icon.xy = new Vector2((npc.Pos.x - 0.5f) * rete + 6, (World.Instance.map.Size - (npc.Pos.y - 0.5f)) * rete + 7);
            // Player-camp disciples who are not visitors get mode 4; every other NPC uses its
            // camp's enum value as the mode index.
            if (npc.Camp == Fight.g_emFightCamp.Player && !npc.IsVistor && npc.IsDisciple)
            {
                icon.m_Mode.selectedIndex = 4;
            }
            else
            {
                icon.m_Mode.selectedIndex = (int)npc.Camp;
            }
        }

        public void RemoveNpc(int id)
        {
            UI.InGame.UI_mini_npc icon;
            if (NpcIcon.TryGetValue(id, out icon))
            {
                Panel.RemoveChild(icon);
                icon.Dispose();
                NpcIcon.Remove(id);
            }
        }

        public override void OnHide()
        {
        }
        public override void OnUpdate(float dt)
        {
            UpdateCamera();
            if (lastf == World.Instance.FrameCount)
            {
                return;
            }
            
            // Icons are refreshed at most every 0.1 s, counted with Time.deltaTime rather than dt.
            if (udpatedt > 0)
            {
                udpatedt -= Time.deltaTime;
                return;
            }

            udpatedt = 0.1f;
            var ts = World.Instance.map.Things;
            List<Npc> op = ts.m_lisNpcs;
            // At most 10 NPCs are handled per pass. When the end of the list is reached, the index
            // wraps to -1 and the pass stops, so 25 NPCs take three passes of 10, 10 and 5.
            for (int i = 0; i < 10; i++)
            {
                lastindex++;
                if (lastindex >= op.Count)
                {
                    lastindex = -1;
                    break;
                }
                var n = op[lastindex];
                // A skipped NPC keeps its previous icon. NPCs are skipped when not AtG, invalid, a
                // corpse, flagged MapExploring, or out of light, unless they are enemy Wisdom-race
                // NPCs.
                if(n.AtG==false || n.IsValid ==false||n.IsCorpse||(!n.InLight&&
                    (n.Camp!=Fight.g_emFightCamp.Enemy||n.Race.RaceType!=g_emNpcRaceType.Wisdom))||
                   n.HasSpecialFlag(g_emNpcSpecailFlag.MapExploring))continue;
                UpdateNpc(n);
            }
        }

        void UpdateCamera()
        {
            Camera camera=MapCamera.Instance.MainCamera;
            float rete = 192.0f / World.Instance.map.Size;
            Panel.m_camera.xy =new Vector2((camera.transform.position.x-0.5f)* rete + 6, (World.Instance.map.Size - (camera.transform.position.y-0.5f )) * rete + 7);
            // The orthographic size is half the view height, so the height is twice it and the
            // width follows the screen aspect. Size 10 on a 16:9 screen gives about 35.6 by 20
            // cells, drawn at about 17.8 by 10 pixels on a 384-cell map.
            float size= camera.orthographicSize*2;
            
            float Widh= (Screen.width*1.0f/Screen.height*1.0f)*size;
            
            Panel.m_camera.SetSize(Widh*rete,size*rete);
            
        }
    }
}
