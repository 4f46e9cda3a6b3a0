/*
 * The world map window shows unlocked places as buttons, an info panel for the selected place, and
 * markers for disciples out on explorations. Each time the window shows, it adds buttons for newly
 * unlocked places, drops a selection that has become locked, and rebuilds the info panel. Each
 * frame, UpdateNpcs moves the markers and sets m_CurExplore, which both the recall button and the
 * disciple panel read. OnGoExplore opens a disciple picker and gives each chosen disciple a
 * command to explore the selected place.
 */
using System.Collections.Generic;
using FairyGUI;
using ObnoVo.UI.InGame;
using UnityEngine;

namespace ObnoVo
{
    //世界地图：已知的地点，选中地点的信息、产出和秘闻，派弟子前往历练，召回历练中的弟子
    public class Wnd_World : Window
    {
        public static Wnd_World Instance
        {
            get
            {
                return UILogicMgr.GetWindow<Wnd_World>();
            }
        }
        private UI_WindowPlaces UIInfo;
        /// <summary>
        /// Holds the key of the selected place. A null or empty value means nothing is selected,
        /// and the info panels are hidden.
        /// </summary>
        private string m_szSelect;
        /// <summary>
        /// UpdateNpcs sets this every frame to the first exploration at the selected place, or null
        /// if there is none.
        /// </summary>
        private PlacesMgr.MapExploreData m_CurExplore;
        /// <summary>
        /// Buttons are keyed by place and never removed, so later opens add only the places
        /// unlocked since then.
        /// </summary>
        private Dictionary<string, UI_BntPlace> m_mapPlaceBnts = new Dictionary<string, UI_BntPlace>();
        /// <summary>
        /// This pool grows to the largest number of explorations seen at once. Extra markers are
        /// hidden, not destroyed.
        /// </summary>
        private List<UI_BntPlace_Npc> m_lisNpcBnts = new List<UI_BntPlace_Npc>();

        protected override void OnInit()
        {
            UIInfo = UI_WindowPlaces.CreateInstance();
            this.contentPane = UIInfo;
            closeButton = UIInfo.m_close;
            UIInfo.m_title.text = "世界";
            UIInfo.m_goexp.title = "前往历练";
            UIInfo.m_goexp.onClick.Add(OnGoExplore);
            UIInfo.m_callbacknpc.title = "召回";
            UIInfo.m_callbacknpc.onClick.Add(() =>
            {
                if (m_CurExplore != null)
                    PlacesMgr.Instance.CallBackNpc(m_CurExplore);
            });
            Center();
        }

        protected override void OnShowUpdate(params object[] objs)
        {
            UpdatePlaces();
            if (m_szSelect != null && PlacesMgr.Instance.IsLocked(m_szSelect))
                m_szSelect = null;
            UpdateInfo();
        }

        protected override void OnUpdate()
        {
            UpdateNpcs();
        }

        private void UpdatePlaces()
        {
            foreach (var kv in PlacesMgr.Instance.Places)
            {
                // Skips places that are still locked and places that already have a button.
                if (!kv.Value.UnLock || m_mapPlaceBnts.ContainsKey(kv.Key))
                    continue;
                PlaceDef def = PlacesMgr.Instance.GetPlaceDef(kv.Key);
                UI_BntPlace bnt = UI_BntPlace.CreateInstance();
                UIInfo.m_map.AddChild(bnt);
                bnt.SetXY(def.Location.X, def.Location.Y);
                bnt.title = def.DisplayName;
                bnt.m_school.text = GetSchoolName(kv.Value.School);
                // The place key is stored on the button, and the click handler reads it back from
                // the sender instead of capturing the loop variable.
                bnt.data = kv.Key;
                bnt.onClick.Add((EventContext context) =>
                {
                    m_szSelect = (context.sender as GObject).data as string;
                    UpdateInfo();
                });
                m_mapPlaceBnts[kv.Key] = bnt;
            }
        }

        private static string GetSchoolName(int school)
        {
            // A school id of zero or less means no school and shows blank text.
            if (school <= 0)
                return string.Empty;
            SchoolData sd = SchoolGlobleMgr.Instance.GetSchoolData(school);
            return sd == null ? string.Empty : sd.Name;
        }

        private void UpdateInfo()
        {
            bool has = !string.IsNullOrEmpty(m_szSelect);
            UIInfo.m_lilian.visible = has;
            UIInfo.m_chanchu.visible = has;
            // Starts on page 0 and switches to 1 below only if at least one secret is listed.
            UIInfo.m_miwen.selectedIndex = 0;
            if (!has)
            {
                UIInfo.m_name.title = "请选择地点";
                UIInfo.m_desc.text = string.Empty;
                return;
            }
            PlaceDef def = PlacesMgr.Instance.GetPlaceDef(m_szSelect);
            PlacesMgr.PlaceData data = PlacesMgr.Instance.GetPlaceData(m_szSelect);
            UIInfo.m_name.title = def.DisplayName;
            UIInfo.m_desc.text = def.Desc;
            UIInfo.m_school.text = data == null ? string.Empty : GetSchoolName(data.School);
            // The distance is rounded to a whole number with group separators, so 12345.6 shows as
            // "12,346" before the unit.
            UIInfo.m_ling.text = string.Format("{0:N0}里", PlacesMgr.Instance.GetDistance(m_szSelect));

            // Both lists return their items to the pool before refilling, so repeated selection
            // reuses the same objects.
            UIInfo.m_n79.RemoveChildrenToPool();
            if (def.Produce != null)
            {
                foreach (DropItemData d in def.Produce)
                {
                    GObject item = UIInfo.m_n79.AddItemFromPool();
                    item.text = ThingMgr.Instance.GetDef(g_emThingType.Item, d.ThingDef).ThingName;
                }
            }

            UIInfo.m_miwenlist.RemoveChildrenToPool();
            foreach (SecretData s in MapStoryMgr.Instance.GetSecretsByPlace(m_szSelect))
            {
                SecretDef sdef = MapStoryMgr.Instance.GetSecretDef(s.ID);
                UI_BntPlaceMiWen item = UIInfo.m_miwenlist.AddItemFromPool() as UI_BntPlaceMiWen;
                item.title = sdef.Name;
                item.tooltips = GameDefine.GetFixedStory(null, sdef.Desc, null, null, def.DisplayName);
            }
            if (UIInfo.m_miwenlist.numChildren > 0)
                UIInfo.m_miwen.selectedIndex = 1;
        }

        //历练中的弟子在地图上的位置和选中地点的弟子信息
        private void UpdateNpcs()
        {
            List<PlacesMgr.MapExploreData> explores = PlacesMgr.Instance.MapExplors;
            while (m_lisNpcBnts.Count < explores.Count)
            {
                UI_BntPlace_Npc b = UI_BntPlace_Npc.CreateInstance();
                UIInfo.m_map.AddChild(b);
                m_lisNpcBnts.Add(b);
            }
            // Cleared each frame, so it becomes null as soon as the selection changes or the
            // exploration ends.
            m_CurExplore = null;
            for (int i = 0; i < m_lisNpcBnts.Count; i++)
            {
                UI_BntPlace_Npc b = m_lisNpcBnts[i];
                b.visible = i < explores.Count;
                if (!b.visible)
                    continue;
                PlacesMgr.MapExploreData data = explores[i];
                Npc npc = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
                PlaceDef def = PlacesMgr.Instance.GetPlaceDef(data.Place);
                // t is the fraction of the path from our place to the destination. It rises in
                // stage 0, falls in stage 2, and stays at 1 otherwise. With NeedTime 60 and StageP
                // 15, t is 0.25 going out and 0.75 coming back, and Clamp01 keeps the marker on
                // the path.
                float t = 1f;
                if (data.Stage == 0)
                    t = data.StageP / data.NeedTime;
                else if (data.Stage == 2)
                    t = 1f - data.StageP / data.NeedTime;
                Vector2 pos = Vector2.Lerp(World.Instance.OurPlace, new Vector2(def.Location.X, def.Location.Y), Mathf.Clamp01(t));
                b.SetXY(pos.x, pos.y);
                b.title = npc == null ? string.Empty : npc.GetName();
                // Only the first matching exploration is kept, so when several disciples are at
                // one place the panel shows the earliest in the list.
                if (data.Place == m_szSelect && m_CurExplore == null)
                    m_CurExplore = data;
            }
            UIInfo.m_npc.visible = m_CurExplore != null;
            if (m_CurExplore == null)
                return;
            Npc cur = ThingMgr.Instance.FindThingByID(m_CurExplore.NpcID) as Npc;
            UIInfo.m_npcname.text = cur == null ? string.Empty : cur.GetName();
            float left = 0f;
            switch (m_CurExplore.Stage)
            {
                case 0:
                    UIInfo.m_doing.text = "前往中";
                    left = m_CurExplore.NeedTime - m_CurExplore.StageP;
                    break;
                case 1:
                    UIInfo.m_doing.text = "历练中";
                    // The time left in stage 1 is counted against a fixed 120 rather than
                    // NeedTime, so a StageP of 45 leaves 75.
                    left = 120f - m_CurExplore.StageP;
                    break;
                default:
                    UIInfo.m_doing.text = "返回中";
                    left = m_CurExplore.NeedTime - m_CurExplore.StageP;
                    break;
            }
            UIInfo.m_dotime.text = GameDefine.Time2String(left, false);
            // Recall is offered only before the return trip starts.
            UIInfo.m_callbacknpc.visible = m_CurExplore.Stage != 2;
        }

        private void OnGoExplore()
        {
            if (string.IsNullOrEmpty(m_szSelect))
                return;
            // The place is copied so the picker callback uses the place selected when it opened,
            // even if the selection changes later.
            string place = m_szSelect;
            Wnd_SelectNpc.Instance.Select((List<int> ids) =>
            {
                if (ids == null)
                    return;
                foreach (int id in ids)
                {
                    Npc npc = ThingMgr.Instance.FindThingByID(id) as Npc;
                    if (npc != null)
                        npc.AddCommand("GoMapExplore", place);
                }
            }, g_emNpcRank.Disciple, 1, 1, null, (Npc n) =>
            {
                // A disciple is offered only if it has no pending GoMapExplore command and no
                // current exploration, so the same disciple cannot be sent twice.
                return n.CheckCommandSingle("GoMapExplore") == null && !PlacesMgr.Instance.MapExplors.Exists((d) => { return d.NpcID == n.ID; });
            }, "选择前往历练的弟子");
        }
    }
}
