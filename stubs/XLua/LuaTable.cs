// Stand-in for XLua's LuaTable: a Lua table of the NLua state behind LuaEnv.
using System;

namespace XLua
{
    public class LuaTable : IDisposable
    {
        internal NLua.LuaTable m_Table;

        internal LuaTable(NLua.LuaTable table)
        {
            m_Table = table;
        }

        internal static object Wrap(object o)
        {
            NLua.LuaTable t = o as NLua.LuaTable;
            return t != null ? new LuaTable(t) : o;
        }

        public TValue Get<TKey, TValue>(TKey key)
        {
            object o = Wrap(m_Table[key]);
            if (o == null)
                return default(TValue);
            if (o is TValue)
                return (TValue)o;
            return (TValue)Convert.ChangeType(o, typeof(TValue));
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            object o = value;
            LuaTable t = o as LuaTable;
            m_Table[key] = t != null ? t.m_Table : o;
        }

        public void Dispose()
        {
            m_Table.Dispose();
        }
    }
}
