/*
 * Stores one value in a tagged form that serializes to JSON: the type goes in T, and the value
 * goes in I, F, S or L. Things and commands are kept as IDs and looked up again on each Get.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 可存档的参数：int（含枚举）、float、bool、string、List&lt;int&gt;，或按 ID 保存的 Thing / Command；读出时类型不变
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ExParam
    {
        public enum ParamType
        {
            NULL,
            INT,
            FLOAT,
            BOOL,
            STRING,
            LIST,
            THING,
            COMMAND,
        }

        [JsonProperty]
        public ParamType T;
        [JsonProperty]
        public int I;
        [JsonProperty]
        public float F;
        [JsonProperty]
        public string S;
        [JsonProperty]
        public List<int> L;

        /// <summary>
        /// Shorthand for a new instance followed by Set.
        /// </summary>
        public static ExParam Create(object v)
        {
            ExParam p = new ExParam();
            p.Set(v);
            return p;
        }

        public ParamType GetT()
        {
            return T;
        }

        public void Set(object v)
        {
            // Clears every slot first, so reusing an instance leaves no value from an earlier type
            // behind.
            T = ParamType.NULL;
            I = 0;
            F = 0;
            S = null;
            L = null;
            if (v == null)
                return;
            // Things and commands are tested before the value types, and bool before the integer
            // types.
            if (v is Thing)
            {
                T = ParamType.THING;
                I = ((Thing)v).ID;
            }
            else if (v is Command)
            {
                T = ParamType.COMMAND;
                I = ((Command)v).ID;
            }
            else if (v is bool)
            {
                T = ParamType.BOOL;
                I = (bool)v ? 1 : 0;
            }
            else if (v is float || v is double)
            {
                T = ParamType.FLOAT;
                // A double is narrowed to float.
                F = Convert.ToSingle(v);
            }
            else if (v is string)
            {
                T = ParamType.STRING;
                S = (string)v;
            }
            else if (v is List<int>)
            {
                T = ParamType.LIST;
                // Keeps the same list instance, so later changes to the caller's list show up
                // here.
                L = (List<int>)v;
            }
            else if (v is int || v is Enum || v is long || v is short || v is byte)
            {
                T = ParamType.INT;
                // Convert.ToInt32 throws OverflowException for a long outside the int range.
                I = Convert.ToInt32(v);
            }
            else
            {
                // An unsupported type is logged and the parameter stays NULL.
                KLog.Err("ExParam can't hold " + v.GetType().Name);
            }
        }

        /// <summary>
        /// 取值；Thing、Command 按 ID 查找（已不存在时为 null）
        /// </summary>
        public object Get()
        {
            switch (T)
            {
                case ParamType.THING:
                    return ThingMgr.Instance != null ? ThingMgr.Instance.FindThingByID(I) : null;
                case ParamType.COMMAND:
                    return CommandMgr.Instance != null ? CommandMgr.Instance.FindCommandByID(I) : null;
                default:
                    return GetOtherValue();
            }
        }

        /// <summary>
        /// The cast must match the stored type exactly. An INT read with Get&lt;long&gt; throws
        /// InvalidCastException, while NULL or a missing thing gives default(T1).
        /// </summary>
        public T1 Get<T1>()
        {
            object v = Get();
            if (v == null)
                return default(T1);
            return (T1)v;
        }

        /// <summary>
        /// 取存放的原值（Thing、Command 取其 ID）
        /// </summary>
        public T1 GetOtherValue<T1>()
        {
            object v = GetOtherValue();
            if (v == null)
                return default(T1);
            return (T1)v;
        }

        private object GetOtherValue()
        {
            switch (T)
            {
                case ParamType.INT:
                case ParamType.THING:
                case ParamType.COMMAND:
                    // For THING and COMMAND this is the saved ID, not the object.
                    return I;
                case ParamType.FLOAT:
                    return F;
                case ParamType.BOOL:
                    return I != 0;
                case ParamType.STRING:
                    return S;
                case ParamType.LIST:
                    return L;
            }
            return null;
        }
    }
}
