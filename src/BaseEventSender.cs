/*
 * Relays UGUI event-system callbacks to a receiver found higher up the hierarchy. BaseEventCreater
 * checks a handler component. For each event interface that handler implements, it attaches the
 * matching sender component to the same GameObject and has that sender look up its receiver. When
 * the event system calls a sender, the sender passes the call to that receiver along with itself
 * as the source, so the receiver can tell senders apart. FindReceiver must have run before any
 * event reaches a sender, because the callbacks use iReceiver without a check.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BaseEventCreater
{
    /// <summary>
    /// 创建所有的基本事件
    /// </summary>
    /// <param name="iHandler">I handler.</param>
    public static void Create(object iHandler)
    {
        // Null input is ignored and adds nothing.
        if (iHandler == null)
            return;
        // Both checks are needed: the senders are placed on the handler's GameObject, which only a
        // MonoBehaviour provides, and the interface tests below only matter for event handlers.
        if (iHandler is MonoBehaviour && iHandler is IEventSystemHandler)
        {
            // All senders go on the handler's own GameObject. A handler that implements only
            // IPointerClickHandler and IDragHandler gets just PointerClickEventSender and
            // DragEventSender, because every other _Create test fails.
            GameObject obj = (iHandler as MonoBehaviour).gameObject;
            _Create<IPointerEnterHandler, PointerEnterEventSender>(iHandler, obj);
            _Create<IPointerExitHandler, PointerExitEventSender>(iHandler, obj);
            _Create<IPointerDownHandler, PointerDownEventSender>(iHandler, obj);
            _Create<IPointerUpHandler, PointerUpEventSender>(iHandler, obj);
            _Create<IPointerClickHandler, PointerClickEventSender>(iHandler, obj);
            _Create<IBeginDragHandler, BeginDragEventSender>(iHandler, obj);
            _Create<IInitializePotentialDragHandler, InitializePotentialDragEventSender>(iHandler, obj);
            _Create<IDragHandler, DragEventSender>(iHandler, obj);
            _Create<IEndDragHandler, EndDragEventSender>(iHandler, obj);
            _Create<IDropHandler, DropEventSender>(iHandler, obj);
            _Create<IScrollHandler, ScrollEventSender>(iHandler, obj);
            _Create<IUpdateSelectedHandler, UpdateSelectedEventSender>(iHandler, obj);
            _Create<ISelectHandler, SelectEventSender>(iHandler, obj);
            _Create<IDeselectHandler, DeselectEventSender>(iHandler, obj);
            _Create<IMoveHandler, MoveEventSender>(iHandler, obj);
            _Create<ISubmitHandler, SubmitEventSender>(iHandler, obj);
            _Create<ICancelHandler, CancelEventSender>(iHandler, obj);
        }
    }
    /// <summary>
    /// 为子对象做初始化为子对象创建事件脚本
    /// </summary>
    public static void CreateAll(GameObject obj)
    {
        // includeInactive is true, so disabled children are prepared too, and the search also
        // covers obj itself. Create still filters out results that are not MonoBehaviours.
        Component[] arr = obj.GetComponentsInChildren(typeof(IEventSystemHandler), true);
        for (int i = 0; i < arr.Length; i++)
        {
            Create(arr[i]);
        }
    }

    /// <summary>
    /// T is the event interface tested against the handler and V is the sender that relays it.
    /// FindReceiver runs on whatever AddMissingComponent returns, so the receiver is looked up
    /// again on each call.
    /// </summary>
    static void _Create<T, V>(object t, GameObject obj) where T : IEventSystemHandler where V : BaseEventSender
    {
        if (t is T)
            obj.AddMissingComponent<V>().FindReceiver();
    }
}

/// <summary>
/// Unity adds a UINameNode whenever a sender is added, so NameNode's GetComponent lookup has a
/// component to find.
/// </summary>
[RequireComponent(typeof(UINameNode))]
public class BaseEventSender : MonoBehaviour
{
    private UINameNode m_NameNode;
    public UINameNode NameNode
    {
        get
        {
            // The component is looked up on first access and then cached. A destroyed component
            // compares equal to null in Unity, so it would be looked up again.
            if (m_NameNode == null)
                m_NameNode = GetComponent<UINameNode>();
            return m_NameNode;
        }
    }

    public IUIEventReceiver iReceiver;

    public void FindReceiver()
    {
        // GetComponentInParent checks this GameObject first and then its ancestors, so the nearest
        // IUIEventReceiver is used. If none exists, iReceiver is left null.
        iReceiver = (gameObject.GetComponentInParent(typeof(IUIEventReceiver))) as IUIEventReceiver;
    }
}

public class BeginDragEventSender : BaseEventSender, IBeginDragHandler
{
    public void OnBeginDrag(PointerEventData eventData)
    {
        iReceiver.OnBeginDrag(this, eventData);
    }
}

public class CancelEventSender : BaseEventSender, ICancelHandler
{
    public void OnCancel(BaseEventData eventData)
    {
        iReceiver.OnCancel(this, eventData);
    }
}

public class DeselectEventSender : BaseEventSender, IDeselectHandler
{
    public void OnDeselect(BaseEventData eventData)
    {
        iReceiver.OnDeselect(this, eventData);
    }
}

public class DragEventSender : BaseEventSender, IDragHandler
{
    public void OnDrag(PointerEventData eventData)
    {
        iReceiver.OnDrag(this, eventData);
    }
}

public class DropEventSender : BaseEventSender, IDropHandler
{
    public void OnDrop(PointerEventData eventData)
    {
        iReceiver.OnDrop(this, eventData);
    }
}

public class EndDragEventSender : BaseEventSender, IEndDragHandler
{
    public void OnEndDrag(PointerEventData eventData)
    {
        iReceiver.OnEndDrag(this, eventData);
    }
}

public class InitializePotentialDragEventSender : BaseEventSender, IInitializePotentialDragHandler
{
    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        iReceiver.OnInitializePotentialDrag(this, eventData);
    }
}

public class MoveEventSender : BaseEventSender, IMoveHandler
{
    /// <summary>
    /// Move is the only sender whose data is AxisEventData, which carries the navigation direction.
    /// The select, submit and cancel senders pass BaseEventData, and the pointer and drag senders
    /// pass PointerEventData.
    /// </summary>
    public void OnMove(AxisEventData eventData)
    {
        iReceiver.OnMove(this, eventData);
    }
}

public class PointerClickEventSender : BaseEventSender, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        iReceiver.OnPointerClick(this, eventData);
    }
}

public class PointerDownEventSender : BaseEventSender, IPointerDownHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        iReceiver.OnPointerDown(this, eventData);
    }
}

public class PointerEnterEventSender : BaseEventSender, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        iReceiver.OnPointerEnter(this, eventData);
    }
}

public class PointerExitEventSender : BaseEventSender, IPointerExitHandler
{
    public void OnPointerExit(PointerEventData eventData)
    {
        iReceiver.OnPointerExit(this, eventData);
    }
}

public class PointerUpEventSender : BaseEventSender, IPointerUpHandler
{
    public void OnPointerUp(PointerEventData eventData)
    {
        iReceiver.OnPointerUp(this, eventData);
    }
}

public class ScrollEventSender : BaseEventSender, IScrollHandler
{
    public void OnScroll(PointerEventData eventData)
    {
        iReceiver.OnScroll(this, eventData);
    }
}

public class SelectEventSender : BaseEventSender, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        iReceiver.OnSelect(this, eventData);
    }
}

public class SubmitEventSender : BaseEventSender, ISubmitHandler
{
    public void OnSubmit(BaseEventData eventData)
    {
        iReceiver.OnSubmit(this, eventData);
    }
}

public class UpdateSelectedEventSender : BaseEventSender, IUpdateSelectedHandler
{
    public void OnUpdateSelected(BaseEventData eventData)
    {
        iReceiver.OnUpdateSelected(this, eventData);
    }
}
