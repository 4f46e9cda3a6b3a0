/*
 * Shows one NPC's equipment window: nine fixed slot buttons keyed by equipment type, a pooled list
 * of tool slots, an auto-wear toggle and a render-texture preview of the NPC. UpdateData picks the
 * NPC and hands the preview camera over to it. OnShow refreshes the window and subscribes to
 * equipment-change and NPC-selection events, which re-run UpdateDate. OnHide releases the camera,
 * unsubscribes and clears the NPC. Clicking a filled slot asks for confirmation and then unequips
 * it.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    public class Panel_Equpt:Panel_Base
    {
        UI.InGame.UI_WindowEquip UIInfo;
        Npc npc;
        /// <summary>
        /// Fixed slot buttons by equipment type, filled once in the constructor; each type may
        /// appear only once, since Add throws on a duplicate key.
        /// </summary>
        Dictionary<g_emEquipType,UI.InGame.UI_Bnt_EquipItem> bnts =new Dictionary<g_emEquipType,UI.InGame.UI_Bnt_EquipItem>();
        public Panel_Equpt(UI.InGame.UI_WindowEquip ui)
        {
            UIInfo=ui;
            bnts.Add(g_emEquipType.AtkFabao,UIInfo.m_AtkFabao);
            bnts.Add(g_emEquipType.Clothes,UIInfo.m_clothes);
            bnts.Add(g_emEquipType.Hat,UIInfo.m_hat);
            bnts.Add(g_emEquipType.Trousers,UIInfo.m_trousers);
            bnts.Add(g_emEquipType.Weapon,UIInfo.m_Weapon);
            bnts.Add(g_emEquipType.Esoterica,UIInfo.m_miji);
            bnts.Add(g_emEquipType.Fu1,UIInfo.m_fu1);
            bnts.Add(g_emEquipType.Fu2,UIInfo.m_fu2);
            bnts.Add(g_emEquipType.Fu3,UIInfo.m_fu3);
            
            // The toggle writes straight to whichever NPC is current when it changes, so npc must
            // already be set by then.
            UIInfo.m_n97.onChanged.Add(()=>{
                npc.AutoWear=UIInfo.m_n97.selected;
            });
            foreach (var item in bnts)
            {
                // Each button's data holds its own slot type, and OnClick reads it back from the
                // event sender to know which slot to unequip.
                item.Value.data=item.Key;
            }
            UIInfo.m_mod.texture= new FairyGUI.NTexture(RenderPool.Instance.NpcViewTex);
        }
        
        /// <summary>
        /// 切换到不同人的时候会有刷新
        /// </summary>
        public void UpdateData(Npc me)
        {
            // Only the shown NPC's view camera stays enabled: the previous one is switched off
            // before the field is replaced, and NPCs without a view are skipped.
            if(npc!=null&&npc.view!=null)npc.view.ViewCamera.enabled=false;
    
            npc=me;
            if(npc.view!=null)
                npc.view.ViewCamera.enabled = true;
        }
        public override void OnShow(object[] objs = null)
        {
            // UpdateDate dereferences npc, so UpdateData must be called before the panel is shown,
            // because OnHide sets npc back to null.
            UpdateDate();
            EventMgr.Instance.RegisterEvent(g_emEvent.EquipUpdate,OnEquipUpdate);
            EventMgr.Instance.RegisterEvent(g_emEvent.SelectNpc,OnSelectNpc);
        }

        public override void OnUpdate(float dt)
        {
            if (npc == null || !npc.IsValid || npc.Equip == null || npc.IsHide||npc.Race.HasEquip<=0)
            {
                Hide();
                return;
            }
        }
        void Hide()
        {
        }
        void OnSelectNpc(Thing t, params object[] objs)
        {
            Npc n = t as Npc;
            // An NPC that cannot show equipment (invalid, hidden, without Equip, or of a race
            // whose HasEquip is zero or less) leaves the current selection and camera untouched.
            if (n == null || !n.IsValid || n.Equip == null || n.IsHide||n.Race.HasEquip<=0)
            {
                Hide();
                return;
            }
            if(npc!=null&&npc.view!=null)npc.view.ViewCamera.enabled=false;
    
            npc=n;
            if(npc.view!=null)npc.view.ViewCamera.enabled=true;
    
            UpdateDate();
        }
        void OnEquipUpdate(Thing t, params object[] objs)
        {
            // Events for any other thing are ignored, so only the NPC on display triggers a
            // refresh.
            if(t!=npc)return;
            UpdateDate();
        }
        void UpdateDate()
        {
            // Mode page 1 is used when the NPC has a Gong under Practice, otherwise page 0.
            UIInfo.m_Mode.selectedIndex=npc.PropertyMgr.Practice.Gong!=null?1:0;
            // Auto-wear can only be edited for player-owned, non-visitor Wisdom-race NPCs that are
            // neither puppets nor zombies; otherwise the toggle is disabled but still shows the
            // stored value.
            UIInfo.m_n97.enabled= npc.IsPlayerThing&&!npc.IsVistor&&npc.Race.RaceType==g_emNpcRaceType.Wisdom&&!npc.IsPuppet&&!npc.IsZombie;
            UIInfo.m_n97.selected=npc.AutoWear;
            UIInfo.m_frame.title=npc.GetName();
            foreach (var item in bnts)
            {
                ItemThing it =npc.Equip.GetEquipReal(item.Key);
                // An empty slot, or one holding an item that IsNormalWeapon accepts, is shown
                // blank with its tooltip binding and click handler removed.
                if(it==null||npc.Equip.IsNormalWeapon(it))
                {
                    item.Value.icon=string.Empty;
                    Wnd_TipPopPanel.Instance.RemoveBind(item.Value);
                    item.Value.onClick.Remove(OnClick);
                }
                else
                {
                    item.Value.icon=string.Format("thingid://{0}",it.ID);
                    Wnd_TipPopPanel.Instance.AddBind(item.Value,it , npc);
                    item.Value.onClick.Add(OnClick);
                }
            }
            
            // Tool slots are rebuilt from the pool on each refresh, one entry for each type from
            // Tool1 up to but not including Max, and each is tagged with its type like the fixed
            // buttons.
            UIInfo.m_n87.RemoveChildrenToPool();
            for (g_emEquipType eq = g_emEquipType.Tool1; eq < g_emEquipType.Max; eq++)
            {
                UI.InGame.UI_Bnt_EquipItem tool= UIInfo.m_n87.AddItemFromPool() as UI.InGame.UI_Bnt_EquipItem;
                tool.data=eq;
                ItemThing t= npc.Equip.GetEquipReal(eq);
                if(t==null)
                {
                    tool.icon=string.Empty;
                    Wnd_TipPopPanel.Instance.RemoveBind(tool);
                    tool.onClick.Remove(OnClick);
                }
                else
                {
                    tool.icon=string.Format("thingid://{0}",t.ID);
                    Wnd_TipPopPanel.Instance.AddBind(tool,t,npc);
                    tool.onClick.Add(OnClick);
                }
            }
        }

        void OnClick(FairyGUI.EventContext context)
        {
            // Unequipping is refused for NPCs not owned by the player, in combat, flagged
            // FLAG_CANNOT_UNEQUPT, or visiting.
            if(npc.IsPlayerThing==false||npc.FightBody.IsFighting||npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT)||npc.IsVistor)return;
            g_emEquipType eq= (g_emEquipType) (context.sender as FairyGUI.GComponent).data;
            // eq is captured before the dialog opens, so the answer applies to the clicked slot;
            // the string "1" counts as confirmation, and the tip popup is hidden whatever the
            // answer.
            Wnd_Message.Show("卸下这个装备吗？", 2, delegate(string obj)
            {
                if (obj == "1")
                {
                    npc.Equip.UnEquipItem(eq, true, 0);
                }
                Wnd_TipPopPanel.Instance.Hide();
            }, true, "装备", 0, 0, string.Empty);
        }

        public override void OnHide()
        {
            // Undoes OnShow: releases the preview camera and both event subscriptions, then clears
            // npc.
            if(npc!=null&&npc.view!=null)npc.view.ViewCamera.enabled=false;

            EventMgr.Instance.RemoveEvent(g_emEvent.EquipUpdate,OnEquipUpdate);
            EventMgr.Instance.RemoveEvent(g_emEvent.SelectNpc,OnSelectNpc);
            npc = null;
        }
    }
}
