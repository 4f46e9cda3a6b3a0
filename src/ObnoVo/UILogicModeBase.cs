/*
 * Abstract base for a map input mode. A subclass receives click, drag, scroll and per-frame
 * callbacks that carry a world position, a grid key and a button index, and it also gets enter,
 * leave and destroy hooks. Every hook has an empty default except OnClickMap and OnDestroy, which
 * each concrete mode must implement.
 */
using UnityEngine;

namespace ObnoVo
{
    public abstract class UILogicModeBase
    {
        protected UILogicModeBase()
        {

        }
        public g_emUILogicMode Mode { get; protected set; }
        public string icon;
        public abstract void OnClickMap(Vector3 v, int key, int bnt);

        public virtual void OnModeEnter(params object[] objs)
        {

        }


        public virtual void OnModeStep(int key, float dt)
        {
        }
        public virtual void OnModeLeave()
        {

        }
        public abstract void OnDestroy();
        public virtual void OnDragBegin(Vector3 pos, int key, int bnt)
        {

        }
        public virtual void OnDraging(Vector3 pos, int key, int bnt)
        {

        }
        public virtual void OnDragEnd(Vector3 pos, int key, int bnt)
        {

        }
        public virtual void OnScroll(Vector2 offset)
        {

        }
        public virtual void OnUpdate(int key,float dt)
        {
        }

        public virtual bool TurnBack() { return true; }
    }
}
