/*
 * Tracks an NPC's tiredness for each fun type and picks a leisure job. AddFun creates FunBase
 * entries with increasing IDs. GetFun sorts them from least to most tired and returns the first
 * job any of them offers. Step slowly lowers every recorded tiredness. The values live in
 * m_mapTired, Keys lists the names Step walks, and GetSaveData and AfterLoad copy them to and from
 * SL_Npc.
 */
using System;
using System.Collections.Generic;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    public class NpcFun
    {

        /// <summary>
        /// The next FunBase ID; it starts at 1 and is counted separately for each instance.
        /// </summary>
        private int sID = 1;
        private Dictionary<string, float> m_mapTired = new Dictionary<string, float>();
        private List<FunBase> m_lisFuns = new List<FunBase>();
        private List<string> Keys = new List<string>();
        /// <summary>
        /// Countdown to the next decay: the first comes after 0.1 seconds, then one every second.
        /// </summary>
        private float tt = 0.1f;

        public NpcFun(Npc n)
        {
            npc = n;
        }

        public Npc npc { get; private set; }

        /// <summary>
        /// Adds entries to data.Funs, so that collection must already exist.
        /// </summary>
        public void GetSaveData(SL_Npc data)
        {
            foreach (var kv in m_mapTired)
            {
                data.Funs.Add(kv.Key, kv.Value);
            }
        }

        public void AfterLoad(SL_Npc data)
        {
            if (data.Funs == null)
                return;
            foreach (var kv in data.Funs)
            {
                m_mapTired[kv.Key] = kv.Value;
                // Loaded names are added to Keys so Step decays them too.
                Keys.Add(kv.Key);
            }
        }

        public void AddFun(string name)
        {
            FunBase b = FunDefine.Instance.CreateFun(name);
            b.ID = sID++;
            m_lisFuns.Add(b);
        }

        public FunBase GetFunBase(int id)
        {
            return m_lisFuns.Find((FunBase f) => { return f.ID == id; });
        }

        // 获取疲惫度
        public float GetTired(string typename)
        {
            // An unknown type reads as -0.2, the same as the clamp floor.
            float temp = -0.2f;
            if (!m_mapTired.TryGetValue(typename, out temp)) temp = -0.2f;
            return temp;
        }

        public void AddTired(string typename, float value)
        {
            float t = GetTired(typename);
            // Example: 0.8 plus 0.1 clamps to 0.85.
            t = Mathf.Clamp(t + value, -0.2f, 0.85f);
            m_mapTired[typename] = t;
            if (!Keys.Contains(typename))
            {
                Keys.Add(typename);
            }
        }

        public JobBase GetFun(out FunBase fun, bool nobuilding = false)
        {
            fun = null;
            // Sorted from least to most tired; equal tiredness gets a random comparison.
            m_lisFuns.Sort((FunBase fun1, FunBase fun2) =>
            {
                float f1 = GetTired(fun1.FunDef.FunType);
                float f2 = GetTired(fun2.FunDef.FunType);
                if (f1 == f2)
                    return World.RandomRange(-1, 1);
                return f1.CompareTo(f2);
            });
            for (int i = 0; i < m_lisFuns.Count; i++)
            {
                FunBase fb = m_lisFuns[i];
                if (nobuilding && !string.IsNullOrEmpty(fb.FunDef.NeedBuilding))
                    continue;
                JobBase j = fb.TryGetJob(npc);
                if (j != null)
                {
                    fun = fb;
                    return j;
                }

            }
            return null;
        }

        public void Step(float dt)
        {
            if (tt > 0)
            {
                tt -= dt;
                if (tt <= 0)
                {
                    tt = 1;
                    foreach (string name in Keys)
                    {
                        // Decaying by 0.001 each second takes 1050 seconds to go from 0.85 down to
                        // -0.2.
                        m_mapTired[name] = Mathf.Clamp(m_mapTired[name] - 0.001f, -0.2f, 0.85f);
                    }
                }
            }
        }
    }
}
