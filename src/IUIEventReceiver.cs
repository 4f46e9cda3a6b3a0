/*
 * Declares one callback for each kind of UGUI EventSystems event (pointer, drag, drop, scroll,
 * selection, move, submit and cancel). Each callback also receives the sender that relayed it, so
 * a single receiver can tell which child control raised the event. Pointer, drag, drop and scroll
 * callbacks get PointerEventData, OnMove gets AxisEventData, and the selection, submit and cancel
 * callbacks get BaseEventData.
 */
using UnityEngine.EventSystems;

//! 事件接收者：BaseEventSender把UGUI事件转给父节点上的接收者(UIWnd, UIChildWnd)。
public interface IUIEventReceiver
{
    void OnPointerEnter(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerExit(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerDown(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerUp(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerClick(BaseEventSender cSender, PointerEventData eventData);
    void OnBeginDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnInitializePotentialDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnEndDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnDrop(BaseEventSender cSender, PointerEventData eventData);
    void OnScroll(BaseEventSender cSender, PointerEventData eventData);
    void OnUpdateSelected(BaseEventSender cSender, BaseEventData eventData);
    void OnSelect(BaseEventSender cSender, BaseEventData eventData);
    void OnDeselect(BaseEventSender cSender, BaseEventData eventData);
    void OnMove(BaseEventSender cSender, AxisEventData eventData);
    void OnSubmit(BaseEventSender cSender, BaseEventData eventData);
    void OnCancel(BaseEventSender cSender, BaseEventData eventData);
}
