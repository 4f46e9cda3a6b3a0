/*
 * Base for nested UI nodes that take UI events from senders and resolve children by name paths
 * relative to themselves. A click is forwarded as the sender's full name path plus the index where
 * names below this node begin, so subclasses can match only the part under them. Lookups and name
 * checks apply the same relative offset, and the other event handlers are empty virtuals for
 * subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChildWnd : UINameSpliteNode
    , IUIEventReceiver
{
    public UIChildWnd()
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
        // The second argument is this node's own name length. If this node's name is
        // ["Panel","Item"] and the sender's is ["Panel","Item","Btn"], the index 2 points at
        // "Btn".
        OnPointerClick(cSender.NameNode.GetName(), this.GetName().Length);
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

    virtual public void OnPointerClick(string[] names, int nFirstChildNameIdx)
    {
    }

    //! 获取UI组件，名子不同用.符号分割,aNames也可以直接从UINameNode.GetName获取，不用手动添加，但需要一个空方法占位，让子类重写。 
    public T Get<T>(params string[] aNames) where T : UnityEngine.Component
    {
        // With params, a call with no names arrives as an empty array and returns null instead of
        // resolving this node itself.
        if (aNames.Length == 0)
        {
            return null;
        }
        return base.Get<T>(aNames, 0);
    }

    /// <summary>
    /// Only the part of aNames after this node's own name is compared. Example: own name length 2,
    /// aNames ["A","B","Btn"], checknames ["Btn"]: 1+2 equals 3 and aNames[2] is "Btn", so the
    /// result is true.
    /// </summary>
    public bool IsNameEqual(string[] aNames, params string[] checknames)
    {
        int constLen = GetName().Length;
        if (checknames == null || aNames == null)
            return false;
        if (checknames.Length + constLen != aNames.Length)
        {
            return false;
        }
        for (int constI = 0; constI < checknames.Length; ++constI)
        {
            if (checknames[constI] != aNames[constI + constLen])
            {
                return false;
            }
        }
        return true;
    }

    public GameObject GetGameObject(params string[] aNames)
    {
        // As in Get, an empty path gives null; otherwise the base resolves it from index 0.
        if (aNames.Length == 0)
        {
            return null;
        }
        return base.GetGameObject(aNames, 0);
    }
}
