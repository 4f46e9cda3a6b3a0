/*
 * Base component for windows opened by UIMgr. Awake keeps the window across scene loads, wires
 * event senders and name nodes in its hierarchy, then reports itself to UIMgr. UIMgr pairs it with
 * a pending request or parks it there. SetDepth shifts the sorting order of all child canvases by
 * the change in base depth and returns the next free order, which UIMgr chains across the windows
 * of a layer. Name-path lookups start at child name nodes registered through AddChild, and virtual
 * hooks cover open checks, open, close and UI events.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class UIWnd : UIComponent
    , IUIEventReceiver
    , INameSpliteNode
{
    public string eWndID;
    public void Awake()
    {
        // Event senders and name nodes are set up before OnUILoadFinish, which may call CanOpen
        // and OnOpen right away.
        DontDestroyOnLoad(gameObject);
        BaseEventCreater.CreateAll(gameObject);
        UINameNode.SetAllNameNode(gameObject);
        ObnoVo.UIMgr.OnUILoadFinish(this);
    }
    /// <summary>
    /// The base depth applied last; canvas orders are moved by the difference from it rather than
    /// set outright.
    /// </summary>
    int nLastDepth = 0;
    /// <summary>
    /// -1 marks that no depth was ever applied, forcing the first SetDepth to run even with a zero
    /// offset.
    /// </summary>
    int nMaxDepth = -1;

    /// <summary>
    /// Scratch list shared by all windows and cleared on each use.
    /// </summary>
    static List<Canvas> m_lstCanvas = new List<Canvas>();
    static List<UINameNode> m_lstNameNode = new List<UINameNode>();

    public int SetDepth(int nDepth)
    {
        // Example: canvases at 0 and 5 and a first SetDepth(1000) give 1000 and 1005 and return
        // 1006. A repeated SetDepth(1000) skips the loop and returns 1006 again, and
        // SetDepth(2000) then moves them to 2000 and 2005.
        int nChangeOffsetDepth = nDepth - nLastDepth;
        nLastDepth = nDepth;

        if (nChangeOffsetDepth != 0 || nMaxDepth < 0)
        {
            // Starting from nDepth means a window with no counted canvases still returns nDepth+1.
            nMaxDepth = nDepth;
            m_lstCanvas.Clear();
            // The true argument includes canvases on inactive children.
            GetComponentsInChildren<Canvas>(true, m_lstCanvas);
            for (int nI = 0; nI < m_lstCanvas.Count; ++nI)
            {
                Canvas cSo = m_lstCanvas[nI];
                // Canvases with overrideSorting are left as they are and do not raise nMaxDepth.
                if (cSo.overrideSorting)
                {
                    continue;
                }
                int nSortOrder = cSo.sortingOrder + nChangeOffsetDepth;
                nMaxDepth = Mathf.Max(nMaxDepth, nSortOrder);
                cSo.sortingOrder = nSortOrder;
            }
        }

        return nMaxDepth + 1;
    }

    /// <summary>
    /// Returning false makes UIMgr destroy the loaded window instead of opening it.
    /// </summary>
    virtual public bool CanOpen(params object[] aObjs)
    {
        return true;
    }
    virtual public void OnOpen(params object[] aObjs)
    { }
    virtual public void OnClose()
    { }

    virtual public void OnPointerEnter(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnPointerExit(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnPointerDown(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnPointerUp(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnPointerClick(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Passes the sender's full name path; UIChildWnd passes an extra offset instead.
        OnPointerClick(cSender.NameNode.GetName());

    }
    virtual public void OnBeginDrag(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnInitializePotentialDrag(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnDrag(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnEndDrag(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }

    virtual public void OnDrop(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }
    virtual public void OnScroll(BaseEventSender cSender, UnityEngine.EventSystems.PointerEventData eventData)
    { }

    virtual public void OnUpdateSelected(BaseEventSender cSender, UnityEngine.EventSystems.BaseEventData eventData)
    { }
    virtual public void OnSelect(BaseEventSender cSender, UnityEngine.EventSystems.BaseEventData eventData)
    { }
    virtual public void OnDeselect(BaseEventSender cSender, UnityEngine.EventSystems.BaseEventData eventData)
    { }
    virtual public void OnMove(BaseEventSender cSender, UnityEngine.EventSystems.AxisEventData eventData)
    { }
    virtual public void OnSubmit(BaseEventSender cSender, UnityEngine.EventSystems.BaseEventData eventData)
    { }
    virtual public void OnCancel(BaseEventSender cSender, UnityEngine.EventSystems.BaseEventData eventData)
    { }

    virtual public void OnPointerClick(string[] names)
    {
    }

    virtual public void OnUpdate(float dt)
    {
    }


    //! 节点字典。
    Dictionary<string, UINameNode> m_dictNameNode = new Dictionary<string, UINameNode>();
    /// <summary>
    /// Nodes are keyed by GameObject name, so a later node with the same name replaces the earlier
    /// one.
    /// </summary>
    public void AddChild(UINameNode nameNode)
    {
        if (nameNode != null)
        {
            m_dictNameNode[nameNode.name] = nameNode;
        }
    }
    public void RemoveChild(UINameNode nameNode)
    {
        if (nameNode != null)
        {
            // Removal is by name and drops whatever node is stored under that name.
            m_dictNameNode.Remove(nameNode.name);
        }
    }

    //! 获取UI组件，名子不同用.符号分割,aNames也可以直接从UINameNode.GetName获取，不用手动添加，但需要一个空方法占位，让子类重写。 
    public T Get<T>(params string[] aNames) where T : UnityEngine.Component
    {
        T cNeedGet = null;

        // The first name is looked up among this window's registered nodes. One name returns that
        // node's component; more names need the node to be a UINameSpliteNode, which resolves the
        // rest from index 1. Any miss returns null, e.g. Get<Button>("Panel","Ok") gives null if
        // "Panel" is not a split node.
        if (aNames != null && aNames.Length > 0)
        {
            string szChildPath = aNames[0];
            if (m_dictNameNode.ContainsKey(szChildPath))
            {
                UINameNode item = m_dictNameNode[szChildPath];
                if (aNames.Length == 1)
                {
                    cNeedGet = item.GetComponent<T>();
                }
                else
                {
                    var kSplit = item as UINameSpliteNode;
                    if (kSplit != null)
                    {
                        cNeedGet = kSplit.Get<T>(aNames, 1);
                    }
                }
            }
        }
        return cNeedGet;
    }

    public bool IsNameEqual(string[] aNames, params string[] checknames)
    {
        // Unlike UIChildWnd's version, the whole path must match exactly, with no prefix skipped.
        if (checknames == null || aNames == null)
            return false;
        if (checknames.Length != aNames.Length)
        {
            return false;
        }
        for (int constI = 0; constI < checknames.Length; ++constI)
        {
            if (checknames[constI] != aNames[constI])
            {
                return false;
            }
        }
        return true;
    }

    public GameObject GetGameObject(params string[] aNames)
    {
        GameObject cNeedGet = null;
        // Same lookup as Get, returning the GameObject instead of a component.
        if (aNames != null && aNames.Length > 0)
        {
            string szChildPath = aNames[0];
            if (m_dictNameNode.ContainsKey(szChildPath))
            {
                UINameNode item = m_dictNameNode[szChildPath];
                if (aNames.Length == 1)
                {
                    cNeedGet = item.gameObject;
                }
                else
                {
                    var kSplit = item as UINameSpliteNode;
                    if (kSplit != null)
                    {
                        cNeedGet = kSplit.GetGameObject(aNames, 1);
                    }
                }
            }
        }
        return cNeedGet;
 }
}
