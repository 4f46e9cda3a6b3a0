/*
 * Opens and closes UI windows by instance name. Window settings come from a tab table, and each
 * open request is queued by name before its prefab is instantiated from Resources. The window's
 * Awake reports back through OnUILoadFinish, which pairs it with the request at the head of the
 * queue. A window whose ID is not at the head is deactivated and parked per ID, and
 * TryCreateFirstLoadWnd hands parked windows out in queue order. Opened windows are kept per layer
 * so their canvases get layer-based sorting orders, and closing calls OnClose, drops the record
 * and destroys the object; all of this state is static.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// One row of the frame table: the window ID, the layer it opens on, and the path passed to
    /// Resources.Load.
    /// </summary>
    public class WndSetting
    {
        public string eWndID;
        public int eLayer;
        public string szRes;
    }

    public class UiSetting : IManagerModule
    {
        public UiSetting() : base()
        {
        }

        static Dictionary<string, WndSetting> dictStaticSetting = new Dictionary<string, WndSetting>();

        static Dictionary<string, WndSetting> dictSetting = new Dictionary<string, WndSetting>();

        //! 获取界面配置。
        static public WndSetting GetWndSetting(string eWndID)
        {
            // Rows loaded by Init win over dictStaticSetting; an ID found in neither dictionary
            // makes the indexer throw KeyNotFoundException.
            return dictSetting.ContainsKey(eWndID) ? dictSetting[eWndID] : dictStaticSetting[eWndID];
        }

        override public void Destroy()
        {

        }

        override public void Init()
        {
            // Clearing first means a second Init reloads the table instead of merging into the old
            // rows.
            dictSetting.Clear();
            KTabObject pTab = KTabReader.Open("Settings/Ui/FrameList.txt");
            // Data starts at row 2 and runs to Row inclusive; if a WndID appears twice, the later
            // row overwrites the earlier one.
            for (int nRow = 2; nRow <= pTab.Row; ++nRow)
            {
                string szWndID = pTab.GetValue<string>(nRow, "WndID", null);
                int eLayer = pTab.GetValue<int>(nRow, "Layer", 0);
                string szRes = pTab.GetValue<string>(nRow, "Resource", null);

                if (string.IsNullOrEmpty(szWndID))
                {
                    continue;
                }
                WndSetting cSetting = new WndSetting();
                cSetting.eLayer = eLayer;
                cSetting.eWndID = szWndID;
                cSetting.szRes = szRes;
                dictSetting[szWndID] = cSetting;
            }
        }
    }

    public class UILoader
    {
        /// <summary>
        /// Set to false after the first load, so the EventSystem check runs once per run.
        /// </summary>
        static bool firstLoad = true;
        static public void LoadUiRes(string szRes)
        {
            // UI input needs an EventSystem; an existing one is kept alive across scene loads, or
            // one with a StandaloneInputModule is created.
            if (firstLoad)
            {
                EventSystem cEventSystem = MonoBase.FindObjectOfType<EventSystem>();
                if (cEventSystem == null)
                {
                    MonoBase.DontDestroyOnLoad(new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)));
                }
                else
                {
                    MonoBase.DontDestroyOnLoad(cEventSystem.gameObject);
                }
                firstLoad = false;
            }
            var constObj = MonoBase.Instantiate(Resources.Load<GameObject>(szRes));
        }
    }

    public class UIMgr
    {
        /// <summary>
        /// A pending open request: the layer, the window ID, the instance name (the ID, or ID-key
        /// for dynamic windows), and the arguments later given to CanOpen and OnOpen.
        /// </summary>
        class UILoadState
        {
            public int eOpenLayer;
            public string eWndID;
            public string szName;
            public object[] aObjs;
        }
        /// <summary>
        /// Names of pending requests in the order they were made; the head is the next one to be
        /// served.
        /// </summary>
        static List<string> m_lstUILoadQueue = new List<string>();
        /// <summary>
        /// Maps each pending name to its latest request.
        /// </summary>
        static Dictionary<string, UILoadState> m_dictLoadState = new Dictionary<string, UILoadState>();
        /// <summary>
        /// Windows that finished loading while no head request wanted their ID, deactivated and
        /// stacked per ID; the last one added is handed out first.
        /// </summary>
        static Dictionary<string, List<UIWnd>> m_dictLoadUI = new Dictionary<string, List<UIWnd>>();

        static private void LoadUI(UILoadState cLoadState)
        {
            string szName = cLoadState.szName;
            // A request for a name that is already pending starts no new load: its state replaces
            // the stored one and the name is taken out of the queue list.
            if (m_dictLoadState.ContainsKey(szName))
            {
                m_lstUILoadQueue.Remove(szName);
                m_dictLoadState[szName] = cLoadState;
            }
            else
            {
                // The request is queued before the resource loads because Instantiate can run the
                // window's Awake, and so OnUILoadFinish, before LoadUiRes returns.
                m_dictLoadState[szName] = cLoadState;
                m_lstUILoadQueue.Add(szName);
                // UICacher.GetUI as shown always returns null, so the resource branch is the one
                // taken.
                UIWnd cUIWnd = m_cUICacher.GetUI(cLoadState.eWndID);
                if (cUIWnd != null)
                {
                    OnUILoadFinish(cUIWnd);
                }
                else
                {
                    WndSetting cSetting = UiSetting.GetWndSetting(cLoadState.eWndID);
                    UILoader.LoadUiRes(cSetting.szRes);
                }
            }
        }
        static UILoadState GetFirstLoadState()
        {
            return m_lstUILoadQueue.Count > 0 ? m_dictLoadState[m_lstUILoadQueue[0]] : null;
        }
        /// <summary>
        /// Only the window ID is compared, so any loaded instance of that window type serves the
        /// head request, whatever its instance name.
        /// </summary>
        static bool IsWaitForOpenWndID(string eWndID)
        {
            var pState = GetFirstLoadState();
            return pState != null && pState.eWndID == eWndID;
        }

        static void RemoveFirstLoadState()
        {
            if (m_lstUILoadQueue.Count > 0)
            {
                var szKey = m_lstUILoadQueue[0];
                m_lstUILoadQueue.RemoveAt(0);
                m_dictLoadState.Remove(szKey);
            }
        }

        /// <summary>
        /// If a parked window has the head request's ID, it is popped, reactivated and opened, then
        /// the method recurses for the new head. It stops at the first head with nothing parked or
        /// when the queue is empty.
        /// </summary>
        static void TryCreateFirstLoadWnd()
        {
            UILoadState cFirstLoadState = GetFirstLoadState();
            if (cFirstLoadState == null)
            {
                return;
            }
            if (m_dictLoadUI.ContainsKey(cFirstLoadState.eWndID))
            {
                List<UIWnd> lstCachedUIWnd = m_dictLoadUI[cFirstLoadState.eWndID];
                UIWnd cUIWnd = lstCachedUIWnd[lstCachedUIWnd.Count - 1];
                lstCachedUIWnd.RemoveAt(lstCachedUIWnd.Count - 1);
                if (lstCachedUIWnd.Count == 0)
                {
                    // Empty lists are removed so that ContainsKey alone tells whether a window of
                    // that ID is parked.
                    m_dictLoadUI.Remove(cFirstLoadState.eWndID);
                }
                RemoveFirstLoadState();
                // Parked windows were deactivated in OnUILoadFinish and must be active again
                // before OnOpen.
                cUIWnd.gameObject.SetActive(true);
                CreateWndState(cUIWnd, cFirstLoadState);
                TryCreateFirstLoadWnd();
            }
        }

        static void CreateWndState(UIWnd cWnd, UILoadState cLoadState)
        {
            // A window that refuses is destroyed through CacheUI; its request has already been
            // dequeued, so it is dropped.
            if (cWnd.CanOpen(cLoadState.aObjs))
            {
                m_cUIData.AddUI(cLoadState, cWnd);
                cWnd.name = cLoadState.szName;
                cWnd.OnOpen(cLoadState.aObjs);
            }
            else
            {
                m_cUICacher.CacheUI(cWnd);
            }
        }

        class UIWndState
        {
            public string szName;
            public int eLayer;
            public string eWndID;
            public UIWnd cWnd;
        }
        class UILayerState
        {
            public int nLayer;
            public List<UIWndState> lstWnd;
            /// <summary>
            /// Windows are numbered from nLayer*1000 in list order, each starting where the
            /// previous one ended. Example: layer 2 starts at 2000, a first window with canvases at
            /// 0 and 3 gets 2000 and 2003 and returns 2004, so the next window starts at 2004.
            /// </summary>
            public void RefreshWndSortingOrder()
            {
                int nSetDepth = nLayer * 1000;
                for (int nI = 0; nI < lstWnd.Count; ++nI)
                {
                    nSetDepth = lstWnd[nI].cWnd.SetDepth(nSetDepth);
                }
            }
        }
        class UIData
        {
            /// <summary>
            /// Kept in ascending layer order by _AddNewLayer.
            /// </summary>
            List<UILayerState> m_lstLayer = new List<UILayerState>();
            Dictionary<int, UILayerState> m_dictLayer = new Dictionary<int, UILayerState>();

            /// <summary>
            /// Opened windows keyed by instance name.
            /// </summary>
            Dictionary<string, UIWndState> m_dictWndState = new Dictionary<string, UIWndState>();
            /// <summary>
            /// Layers are created the first time a window opens on them.
            /// </summary>
            UILayerState GetLayer(int eOpenLayer)
            {
                UILayerState cLayerState = null;
                if (!m_dictLayer.ContainsKey(eOpenLayer))
                {
                    cLayerState = _AddNewLayer(eOpenLayer);
                }
                else
                {
                    cLayerState = m_dictLayer[eOpenLayer];
                }
                return cLayerState;
            }

            UILayerState _AddNewLayer(int eLayer)
            {
                UILayerState cNew = new UILayerState() { lstWnd = new List<UIWndState>(), nLayer = eLayer };
                m_dictLayer[eLayer] = cNew;

                // Inserted before the first layer with a larger number, keeping the list
                // ascending. Example: layers [0,5] with 3 added give index 1 and [0,3,5]; a new
                // highest layer goes at the end.
                int nInsertIdx = m_lstLayer.Count;
                for (int nI = 0; nI < m_lstLayer.Count; ++nI)
                {
                    if (m_lstLayer[nI].nLayer > eLayer)
                    {
                        nInsertIdx = nI;
                        break;
                    }
                }
                m_lstLayer.Insert(nInsertIdx, cNew);
                return cNew;
            }

            UIWndState CreateWndState(UILoadState cLoadState, UIWnd cWnd)
            {
                return new UIWndState() { cWnd = cWnd, eWndID = cLoadState.eWndID, szName = cLoadState.szName, eLayer = cLoadState.eOpenLayer };
            }

            public UIWndState GetUI(string szName)
            {
                return m_dictWndState.ContainsKey(szName) ? m_dictWndState[szName] : null;
            }
            public void DestroyUI(UIWndState cWndState)
            {
                // Null is a no-op. The layer entry must exist, which holds because AddUI created
                // it; sorting orders of the remaining windows are not recomputed.
                if (cWndState == null)
                {
                    return;
                }
                m_dictLayer[cWndState.eLayer].lstWnd.Remove(cWndState);
                m_dictWndState.Remove(cWndState.szName);
            }

            public void AddUI(UILoadState cLoadState, UIWnd cWnd)
            {
                // OpenDynmicWnd closes an open window of the same name before loading, so this
                // holds for requests made through it.
                GException.G_Assert(GetUI(cLoadState.szName) == null);
                UIWndState cWndState = CreateWndState(cLoadState, cWnd);
                m_dictWndState[cWndState.szName] = cWndState;

                UILayerState cLayer = GetLayer(cWndState.eLayer);
                // Appending puts the new window last, so the refresh gives it the highest sorting
                // orders in its layer.
                cLayer.lstWnd.Add(cWndState);
                cLayer.RefreshWndSortingOrder();
            }
        }

        class UICacher
        {
            /// <summary>
            /// Windows are destroyed at once rather than kept; null and already missing objects are
            /// skipped.
            /// </summary>
            public void CacheUI(UIWnd cWnd)
            {
                if (cWnd!=null && cWnd.gameObject != null)
                {
                    MonoBase.DestroyImmediate(cWnd.gameObject);
                }
            }
            public UIWnd GetUI(string eWndID)
            {
                return null;
            }
        }
        static UIData m_cUIData = new UIData();
        static UICacher m_cUICacher = new UICacher();
        /// <summary>
        /// Called from UIWnd.Awake once a window prefab has been instantiated.
        /// </summary>
        static public void OnUILoadFinish(UIWnd cWnd)
        {
            string eWndID = cWnd.eWndID;
            if (IsWaitForOpenWndID(eWndID))
            {
                UILoadState cLoadState = GetFirstLoadState();
                RemoveFirstLoadState();
                // After the head request is served, parked windows may now match the new head, so
                // the queue is drained again.
                CreateWndState(cWnd, cLoadState);
                TryCreateFirstLoadWnd();
            }
            else
            {
                // Hidden until a later request for this ID reaches the head.
                cWnd.gameObject.SetActive(false);
                if (m_dictLoadUI.ContainsKey(eWndID))
                {
                    List<UIWnd> lstUIWnd = m_dictLoadUI[eWndID];
                    lstUIWnd.Add(cWnd);
                }
                else
                {
                    m_dictLoadUI[eWndID] = new List<UIWnd>() { cWnd };
                }
            }
        }


        static string CreateWndName(string eWndID, string szDynmicKey)
        {
            // Example: ("Bag", null) gives "Bag" and ("Bag", "2") gives "Bag-2", so OpenUI("Bag")
            // and a dynamic "Bag" with a key are different instances.
            return string.IsNullOrEmpty(szDynmicKey) ? eWndID.ToString() : string.Format("{0}-{1}", eWndID, szDynmicKey);
        }
        static public void OpenDynmicWnd(string eWndID, string szDynmicKey, params object[] aObjs)
        {
            string szName = CreateWndName(eWndID, szDynmicKey);
            // Reopening an open name closes it first, so the window is rebuilt with the new
            // arguments.
            if (m_cUIData.GetUI(szName)!=null)
            {
                CloseUI(eWndID, szDynmicKey);
            }
            // An unknown ID throws here, before any request is queued.
            WndSetting cSetting = UiSetting.GetWndSetting(eWndID);
            LoadUI(new UILoadState() { szName = szName, eWndID = eWndID, aObjs = aObjs, eOpenLayer = cSetting.eLayer });
        }
        static public void OpenUI(string eWndID, params object[] aObjs)
        {
            // A null key makes the instance name equal to the window ID.
            OpenDynmicWnd(eWndID, null, aObjs);
        }
        /// <summary>
        /// Closing a name that is not open does nothing.
        /// </summary>
        static public void CloseUI(string eWndID, string szDynmicKey = null)
        {
            string szName = CreateWndName(eWndID, szDynmicKey);
            UIWndState cUIWndState = m_cUIData.GetUI(szName);
            if (cUIWndState == null)
            {
                return;
            }
            // OnClose runs while the window is still registered, before its record is removed and
            // its object destroyed.
            cUIWndState.cWnd.OnClose();
            m_cUIData.DestroyUI(cUIWndState);
            m_cUICacher.CacheUI(cUIWndState.cWnd);
        }
    }
}
