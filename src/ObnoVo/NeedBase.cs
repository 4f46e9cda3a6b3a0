/*
 * Base for a numeric NPC need kept within a range and mapped to discrete levels. Step subtracts
 * GetSubValue times dt and writes the clamped result through the Value setter. The setter caches
 * Level, then calls OnLevelChange before OnValueChange. Subclasses supply the rate, the level
 * bands and the reactions.
 */
using System;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    public abstract class NeedBase
    {
        /// <summary>
        /// 值类型
        /// </summary>
        public g_emNeedType NeedType { get; private set; }


        /// <summary>
        /// 值区域
        /// </summary>
        protected Vector2 Range;

        /// <summary>
        /// Subclasses write this field directly to reset a value without firing the setter
        /// callbacks or recomputing Level.
        /// </summary>
        protected float m_fValue;

        /// <summary>
        /// 真实数值
        /// </summary>
        public virtual float RealValue { get { return Value; } }
        /// <summary>
        /// 需求数值
        /// </summary>
        public float Value
        {
            get
            {
                return m_fValue;
            }
            protected set
            {
                if (value == m_fValue)
                {
                    return;
                }
                int oldLevel = Level;
                float oldValue = m_fValue;
                m_fValue = value;
                // GetLevel reads RealValue, which already sees the new value here.
                this.Level = GetLevel();

                // 加载状态不触发
                if (!WorldMgr.Instance.IsLoading)
                {
                    if (Level != oldLevel)
                    {
                        OnLevelChange(Level, oldLevel);
                    }
                    OnValueChange(m_fValue, oldValue);
                }
            }
        }
        /// <summary>
        /// 等级
        /// </summary>
        public int Level { get; protected set; }
        /// <summary>
        /// NPC
        /// </summary>
        public Npc npc { get; private set; }
        public NeedBase(g_emNeedType type, Npc n)
        {
            this.npc = n;
            this.NeedType = type;
            // Runs through the setter before the subclass constructor body, so overrides called
            // from here cannot yet see fields that constructor assigns.
            this.Value = 100;
            this.Range.x = -100;
            this.Range.y = 100;
        }
        /// <summary>
        /// 变化数值，用于直接设定数值
        /// </summary>
        /// <param name="v"></param>
        public void ChangeValue(float v)
        {
            // No lower bound is applied: with a floor of 0, ChangeValue(-5) still stores -5.
            if (v > Range.y)
            {
                v = Range.y;
            }
            Value = v;
        }
        /// <summary>
        /// 获取可用等级
        /// </summary>
        /// <returns></returns>
        public virtual int GetLevel()
        {
            if (RealValue >= 30)
            {
                return 1;
            }
            else if (RealValue >= 20 && RealValue < 30)
            {
                return 2;
            }
            else if (RealValue >= 0.01f && RealValue < 20)
            {
                return 3;
            }
            else
            {
                // Any value below 0.01, negatives included, is level 4; e.g. 25 is level 2 and 10
                // is level 3.
                return 4;
            }
        }
        /// <summary>
        /// 获取子值
        /// </summary>
        /// <returns></returns>
        protected virtual float GetSubValue()
        {
            return 0;
        }
        /// <summary>
        /// 步进
        /// </summary>
        /// <param name="dt">时间差</param>
        public void Step(float dt)
        {
            float sub = GetSubValue() * dt;
            // A negative rate raises the value, e.g. rate -0.01 over dt 2 adds 0.02.
            float newValue = this.Value - sub;
            Value = Mathf.Clamp(newValue, Range.x, Range.y);
            OnStep(dt);
        }

        /// <summary>
        /// 等级的变化事件
        /// </summary>
        /// <param name="level"></param>
        /// <param name="old"></param>
        protected virtual void OnLevelChange(int level, int old)
        {
        }
        /// <summary>
        /// 数值的变化事件
        /// </summary>
        /// <param name="value"></param>
        /// <param name="old"></param>
        protected virtual void OnValueChange(float value, float old)
        {
        }
        /// <summary>
        /// 执行 step 时触发的事件
        /// </summary>
        /// <param name="dt">delta time</param>
        protected virtual void OnStep(float dt)
        {
        }
    }
}
