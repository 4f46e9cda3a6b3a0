/*
 * Decouples event senders from handlers. PushEvent records an event type and its arguments in a
 * locked queue, and Step drains that queue in order, invoking the handler chain registered for
 * each type. Only the queue is locked; the handler map is read and changed by RegisterEvent,
 * RemoveEvent and Step without a lock.
 */
using System;
using System.Collections.Generic;
using ObnoVo;

/// <summary>
/// 全局事件：PushEvent 可在任意线程投递，Step（逻辑帧）中依次分发给注册者
/// </summary>
public class GlobleEvent
{
    private static GlobleEvent m_Instance;
    public static GlobleEvent Instance
    {
        get
        {
            if (m_Instance == null)
                m_Instance = new GlobleEvent();
            return m_Instance;
        }
    }

    private class EventData
    {
        public g_emGlobleEventType Type;
        public object[] Objs;
    }

    //雾和窗口(插件)的消息转为全局事件
    private GlobleEvent()
    {
        // These hooks are attached only when Instance is first read, so fog and window
        // notifications raised before that never become events.
        FoW.FogOfWar.onUnfogged += delegate (int key, int id) { PushEvent(g_emGlobleEventType.Fog_Open, key, id); };
        FairyGUI.Window.onOpened += delegate (FairyGUI.Window w) { PushEvent(g_emGlobleEventType.OpenWindow, w); };
    }

    private Dictionary<g_emGlobleEventType, Action<object[]>> m_mapEvents = new Dictionary<g_emGlobleEventType, Action<object[]>>();
    private Queue<EventData> m_queEvents = new Queue<EventData>();

    public void RegisterEvent(g_emGlobleEventType type, Action<object[]> act)
    {
        Action<object[]> old;
        m_mapEvents.TryGetValue(type, out old);
        // Removing before adding keeps each delegate in the chain at most once, so registering the
        // same handler twice still calls it once per event.
        m_mapEvents[type] = old - act + act;
    }

    public void RemoveEvent(g_emGlobleEventType type, Action<object[]> act)
    {
        Action<object[]> old;
        if (m_mapEvents.TryGetValue(type, out old))
        {
            old -= act;
            // When the last handler goes, the key is dropped, and Step then discards events of
            // that type.
            if (old == null)
                m_mapEvents.Remove(type);
            else
                m_mapEvents[type] = old;
        }
    }

    public void PushEvent(g_emGlobleEventType type, params object[] objs)
    {
        lock (m_queEvents)
        {
            m_queEvents.Enqueue(new EventData() { Type = type, Objs = objs });
        }
    }

    public void Step()
    {
        while (true)
        {
            EventData e;
            lock (m_queEvents)
            {
                // The lock covers only the dequeue, so handlers run outside it and may push
                // further events, which this same Step call then handles.
                if (m_queEvents.Count == 0)
                    return;
                e = m_queEvents.Dequeue();
            }
            Action<object[]> act;
            if (m_mapEvents.TryGetValue(e.Type, out act))
            {
                // A throwing handler is logged and the loop goes on to the next event. Handlers
                // after it in the same chain are skipped for that event.
                try
                {
                    act(e.Objs);
                }
                catch (Exception ex)
                {
                    KLog.Err("GlobleEvent " + e.Type + ": " + ex);
                }
            }
        }
    }
}
