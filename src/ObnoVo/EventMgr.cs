/*
 * Publish/subscribe hub that keeps a list of handlers per event ID, deduplicated and called in
 * registration order. Events are dropped while the world is missing or loading. Registrations and
 * removals made during a dispatch are held as net counts. They are applied once the outermost
 * dispatch has finished, so a list is never changed while a foreach is iterating it, which would
 * throw InvalidOperationException.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    public class EventMgr:IManagerModule
    {
        public delegate void EventHandler(Thing sender, object[] obs);
        Dictionary<int, List<EventHandler>> m_mapEvents = new Dictionary<int, List<EventHandler>>();

        /// <summary>
        /// Pending net change per handler during dispatch: positive registers and negative removes.
        /// Zero, for example a register followed by a remove, changes nothing.
        /// </summary>
        Dictionary<int, Dictionary<EventHandler, int>> m_TempEvent = new Dictionary<int, Dictionary<EventHandler, int>>();
        public static EventMgr Instance {get;private set;}
        public override void Init()
        {
            Instance = this;
        }

        /// <summary>
        /// Stays true through nested dispatches. A nested call restores the previous value and
        /// returns without flushing, so only the outermost call applies pending changes.
        /// </summary>
        bool triggering = false;
        public void EventTrigger(g_emEvent id, Thing t = null, params object[] objs)
        {
            if (WorldMgr.Instance == null || WorldMgr.Instance.IsLoading)
            {
                return;
            }

            List<EventHandler> actions = null;
            if (m_mapEvents.TryGetValue((int)id, out actions))
            {
                if (actions != null)
                {
                    bool wasTriggering = triggering;
                    triggering = true;
                    foreach (var e in actions)
                    {
                        if (e != null)
                        {
                            e.Invoke(t, objs);
                        }
                    }
                    triggering = wasTriggering;
                    if (wasTriggering)
                    {
                        return;
                    }
                    // Pending changes are flushed only after an event that has a handler list, and
                    // handlers run in this flush are added or removed directly because triggering
                    // is false by now.
                    foreach (var d in m_TempEvent)
                    {
                        foreach (var cc in d.Value)
                        {
                            if (cc.Value > 0)
                            {
                                RegisterEvent((g_emEvent)d.Key, cc.Key);
                            }
                            else if (cc.Value < 0)
                            {
                                RemoveEvent((g_emEvent)d.Key, cc.Key);
                            }
                        }
                    }
                    m_TempEvent.Clear();
                }
            }
        }

        /// <summary>
        /// While dispatching, the call only counts the request. Otherwise it adds the handler
        /// unless it is already registered.
        /// </summary>
        public void RegisterEvent(g_emEvent id, EventHandler act)
        {
            if (triggering)
            {
                Dictionary<EventHandler, int> acts = null;
                if (!m_TempEvent.TryGetValue((int)id, out acts))
                {
                    m_TempEvent[(int)id] = new Dictionary<EventHandler, int>();
                }
                if (!m_TempEvent[(int)id].ContainsKey(act))
                {
                    m_TempEvent[(int)id][act] = 1;
                }
                else
                {
                    m_TempEvent[(int)id][act]++;
                }
                return;
            }
            var t = (int)id;
            List<EventHandler> actions = null;
            if (!m_mapEvents.TryGetValue(t, out actions))
            {
                m_mapEvents[t] = new List<EventHandler>();
            }
            if (!m_mapEvents[t].Contains(act))
            {
                m_mapEvents[t].Add(act);
            }
        }

        /// <summary>
        /// While dispatching, the call only counts the request. Otherwise it removes the handler,
        /// and an unknown event or handler does nothing.
        /// </summary>
        public void RemoveEvent(g_emEvent id, EventHandler act)
        {
            if (triggering)
            {
                Dictionary<EventHandler, int> acts = null;
                if (!m_TempEvent.TryGetValue((int)id, out acts))
                {
                    m_TempEvent[(int)id] = new Dictionary<EventHandler, int>();
                }
                if(!m_TempEvent[(int)id].ContainsKey(act))
                {
                    m_TempEvent[(int)id][act] = -1;
                }
                else
                {
                    m_TempEvent[(int)id][act]--;
                }
                return;
            }
            List<EventHandler> actions = null;
            if (!m_mapEvents.TryGetValue((int)id, out actions))
            {
                return;
            }
            actions.Remove(act);
        }

        public override void Destroy()
        {
            Instance = null;
        }
    }

}
