/*
 * Base class for per-building behaviours. Init stores the owning building and then calls OnInit.
 * Every other virtual is an empty hook that subclasses override to react to saving and loading,
 * stepping, placement and removal, NPC entry and exit, drive start and end, and drawing.
 */
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class BuildingHelperBase
    {
        public BuildingHelperBase()
        {
        }

        public BuildingThing Building { get; private set; }

        /// <summary>
        /// OnInit runs after Building is assigned, so overrides can use it.
        /// </summary>
        public void Init(BuildingThing b)
        {
            Building = b;
            OnInit();
        }

        public virtual void OnGetSaveData(SL_Building data)
        {
        }

        public virtual void OnLoadSaveData(SL_Building data)
        {
        }

        public virtual void OnAfterLoad(SL_Building data)
        {
        }

        public virtual void OnStep(float dt)
        {
        }

        /// <summary>
        /// ui完成时
        /// </summary>
        public virtual void OnPutDown()
        {
        }

        /// <summary>
        /// Thing 销毁前
        /// </summary>
        public virtual void OnPickUp()
        {
        }

        /// <summary>
        /// 初始化时
        /// </summary>
        public virtual void OnInit()
        {
        }

        /// <summary>
        /// Npc 进来时
        /// </summary>
        public virtual void OnNpcJumpIn(Npc npc)
        {
        }

        /// <summary>
        /// Npc 离开时
        /// </summary>
        public virtual void OnNpcJumpOut(Npc npc)
        {
        }

        public virtual void OnDirveBegin()
        {

        }

        public virtual void OnDriveEnd()
        {

        }

        public virtual void OnNpcEnter(Npc npc)
        {
        }

        public virtual void OnNpcLeave(Npc npc)
        {
        }

        public virtual void OnDraw(bool f)
        {
        }
    }
}
