// Stand-in for XLua's LuaEnv: a Lua state of NLua (Lua 5.4) where the chunks run for real; C# objects set as
// globals are reached from Lua by reflection (obj:Method(...), obj.field), as NLua does.
using System;
using System.Text;

namespace XLua
{
    public class LuaEnv : IDisposable
    {
        NLua.Lua m_Lua;
        LuaTable m_Global;
        NLua.LuaFunction m_LoadWithEnv;

        public LuaEnv()
        {
            m_Lua = new NLua.Lua();
            m_Lua.State.Encoding = Encoding.UTF8;
            m_Global = new LuaTable((NLua.LuaTable)m_Lua.DoString("return _G")[0]);
        }

        public LuaTable Global
        {
            get { return m_Global; }
        }

        // runs the chunk (in env's table when given) and returns what it returns
        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            object[] results;
            if (env == null)
            {
                results = m_Lua.DoString(chunk, chunkName);
            }
            else
            {
                if (m_LoadWithEnv == null)
                    m_LoadWithEnv = (NLua.LuaFunction)m_Lua.DoString(
                        "return function(s, n, e) local f, err = load(s, n, 't', e) if not f then error(err, 0) end return f() end")[0];
                results = m_LoadWithEnv.Call(chunk, chunkName, env.m_Table);
            }
            if (results == null)
                return new object[0];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = LuaTable.Wrap(results[i]);
            }
            return results;
        }

        public LuaTable NewTable()
        {
            return new LuaTable((NLua.LuaTable)m_Lua.DoString("return {}")[0]);
        }

        // a step of Lua's garbage collection, for the tables and objects Lua no longer holds
        public void Tick()
        {
            m_Lua.State.GarbageCollector(KeraLua.LuaGC.Step, 0);
        }

        public void Dispose()
        {
            if (m_Lua == null)
                return;
            m_Lua.Dispose();
            m_Lua = null;
        }
    }
}
