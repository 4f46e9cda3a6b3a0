/*
 * Owns one XLua environment. Init publishes the manager as Instance, InitGloble exposes a world
 * helper as the Lua global world, and Step ticks the environment at most once per GCInterval
 * seconds. NPC scripts run with the NPC's helper bound to the global me, plus optional extra
 * globals, and all of these are reset to nil after the chunk. Destroy disposes the environment and
 * clears Instance.
 */
using System.Collections.Generic;
using XLua;
using UnityEngine;

namespace ObnoVo
{
    public class LuaMgr : IManagerModule
    {
        private float lastGCTime = 0;
        private const float GCInterval = 1;//1 second 
        private LuaEnv luaEnv = new LuaEnv();
        public LuaEnv Env
        {
            get{
                return luaEnv;
            }
        }

        public static LuaMgr Instance
        {
            get;
            private set;
        }

        public LuaMgr()
        {
        }

        public override void Init()
        {
            Instance = this;
        }
        public void InitGloble()
        {
            WorldLuaHelper worldLuaHelper = new WorldLuaHelper();
            SetGlobal("world", worldLuaHelper);
        }

        public override void Destroy()
        {
            luaEnv.Dispose();
            luaEnv = null;
            Instance = null;
        }
        public override void Step(float dt)
        {
            // Time.time is in seconds, so with GCInterval at 1 the Tick runs about once per second
            // however often Step is called.
            if (Time.time - lastGCTime > GCInterval)
            {
                luaEnv.Tick();
                lastGCTime = Time.time;
            }
        }

        public void SetGlobal(string name, object obj)
        {
            luaEnv.Global.Set<string, object>(name, obj);
        }

        public object NpcDoLuaWithResult(Npc npc, string txt, Dictionary<string, object> Gs = null)
        {
            luaEnv.Global.Set<string, NpcLuaHelper>("me", npc.LuaHelper);
            if (Gs != null)
            {
                foreach (KeyValuePair<string, object> k in Gs)
                {
                    luaEnv.Global.Set<string, object>(k.Key, k.Value);
                }
            }
            // Wrapping the text in return {...} makes it a table constructor. For 1 + 2, DoString
            // yields the table {3}, and element 1, which is 3, is returned.
            object[] result = luaEnv.DoString("return {" + txt + "}", "chunk", null);
            object r = null;
            if (result[0] is LuaTable)
            {
                r = ((LuaTable)result[0]).Get<int, object>(1);
            }
            else
            {
                // A first result that is not a table is returned as is.
                r = result[0];
            }
            // Globals are set to nil afterwards, so any earlier global with the same name is lost.
            luaEnv.Global.Set<string, object>("me", null);
            if (Gs != null)
            {
                foreach (KeyValuePair<string, object> k in Gs)
                {
                    luaEnv.Global.Set<string, object>(k.Key, null);
                }
            }
            return r;
        }
        public void NpcDoLua(Npc npc, string txt, Dictionary<string, object> Gs = null)
        {
            luaEnv.Global.Set<string, NpcLuaHelper>("me", npc.LuaHelper);
            if (Gs != null)
            {
                foreach (KeyValuePair<string, object> k in Gs)
                {
                    luaEnv.Global.Set<string, object>(k.Key, k.Value);
                }
            }
            luaEnv.DoString(txt, "chunk", null);
            luaEnv.Global.Set<string, object>("me", null);
            if (Gs != null)
            {
                foreach (KeyValuePair<string, object> k in Gs)
                {
                    luaEnv.Global.Set<string, object>(k.Key, null);
                }
            }
        }
    }


}
