/*
 * Gives each manager module a set of empty virtual lifecycle hooks, so a subclass overrides only
 * the stages it uses.
 */
using System.Collections;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 管理器模块基类：MainManager按注册顺序初始化、更新、存读档
    /// </summary>
    public abstract class IManagerModule
    {
        //暂停时是否仍然更新
        public virtual bool PauseUpdate
        {
            get { return false; }
        }

        public virtual void Init()
        {
        }

        public virtual void PreRun()
        {
        }

        public virtual void Step(float dt)
        {
        }

        public virtual void Save(SL_GAME data)
        {
        }

        /// <summary>
        /// Loading is a coroutine, so a module can spread its work over several frames, and the
        /// default finishes at once.
        /// </summary>
        public virtual IEnumerator Load(SL_GAME data)
        {
            yield break;
        }

        public virtual void AfterLoad(SL_GAME data)
        {
        }

        public virtual void AfterLoad2(SL_GAME data)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
