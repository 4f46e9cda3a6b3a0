/*
 * Loads skill effect definitions from a tab file in Start and indexes their IDs by target team,
 * skill shape and element. RandomEffect draws an ID from that index and relaxes team and element
 * when nothing matches. GetEffect spawns a pooled host whose EffectHelper loads the definition's
 * prefab, and BindEffect attaches such a host to a named bone on an Npc. Instance is set in Awake
 * and cleared by Clear or OnDestroy, and both maps stay empty until Start has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
    public class EffectPool : MonoBehaviour
    {
        /// <summary>
        /// One table row. Color is true when the row's Color value is above zero.
        /// </summary>
        public class EffectDef
        {
            public int ID;
            public g_emSkillShape Shape;
            public string Path;
            public g_emFightSkillTargetTeam Feel;
            public g_emElementKind Element;
            public bool Color;
        }


        /// <summary>
        /// Maps ID to definition, and GetEffect checks requested IDs against it.
        /// </summary>
        private Dictionary<int, EffectDef> m_mapEffectDefs = new Dictionary<int, EffectDef>();

        /// <summary>
        /// Index of team, then shape, then element, leading to every ID with that combination.
        /// </summary>
        private Dictionary<g_emFightSkillTargetTeam, Dictionary<g_emSkillShape, Dictionary<g_emElementKind, List<int>>>> m_mapEffectMap = new Dictionary<g_emFightSkillTargetTeam, Dictionary<g_emSkillShape, Dictionary<g_emElementKind, List<int>>>>();



        public static EffectPool Instance
        {
            get; private set;
        }
        void Awake()
        {
            Instance = this;
        }
        void Start()
        {
            LoadFile();
        }

        /// <summary>
        /// Empties both maps and drops Instance without reloading the file.
        /// </summary>
        public void Clear()
        {
            m_mapEffectDefs.Clear();
            m_mapEffectMap.Clear();
            Instance = null;
        }

        void LoadFile()
        {
            var path = GFileUtil.LocateFile("Settings/Fight/SkillEffect.txt");
            var txt = GFileUtil.ReadTXT(path.Replace("\\", "/"), true);

            KTabObject data = KTabReader.OpenString(txt, Encoding.UTF8);
            // Rows are read from 3 up to data.Row inclusive, and a row whose ID is 0 or absent is
            // skipped.
            for (int row = 3; row <= data.Row; row++)
            {
                try
                {
                    EffectDef def = new EffectDef();
                    def.ID = data.GetValue<int>(row, "ID", 0);
                    if (def.ID == 0) continue;
                    def.Feel = data.GetValue<g_emFightSkillTargetTeam>(row, "Feel", g_emFightSkillTargetTeam.None);
                    def.Path = data.GetValue<string>(row, "Path", null);
                    def.Color = data.GetValue<int>(row, "Color", 0) > 0;
                    def.Shape = data.GetValue<g_emSkillShape>(row, "Shape", g_emSkillShape.None);
                    def.Element = data.GetValue<g_emElementKind>(row, "Element", g_emElementKind.None);

                    // A duplicate ID makes Add throw. The catch logs the file and row, and that
                    // row never reaches the index.
                    m_mapEffectDefs.Add(def.ID, def);

                    // Missing levels are created on demand, so each accepted row lands in exactly
                    // one list.
                    Dictionary<g_emSkillShape, Dictionary<g_emElementKind, List<int>>> action_map = null;
                    if (!m_mapEffectMap.TryGetValue(def.Feel, out action_map))
                    {
                        action_map = new Dictionary<g_emSkillShape, Dictionary<g_emElementKind, List<int>>>();
                        m_mapEffectMap[def.Feel] = action_map;
                    }

                    Dictionary<g_emElementKind, List<int>> elment_map = null;
                    if (!action_map.TryGetValue(def.Shape, out elment_map))
                    {
                        elment_map = new Dictionary<g_emElementKind, List<int>>();
                        action_map[def.Shape] = elment_map;
                    }
                    List<int> list = null;
                    if (!elment_map.TryGetValue(def.Element, out list))
                    {
                        list = new List<int>();
                        elment_map[def.Element] = list;
                    }
                    list.Add(def.ID);
                }
                catch (Exception e)
                {
                    KLog.Err(path + "\nROW:" + row + "\n" + e.ToString());
                }
            }

        }

        /// <summary>
        /// Enemy always becomes None, and Friendly becomes None when World.RandomRate(0.3f) passes.
        /// A specific element is dropped by the same test, so matching requests sometimes draw
        /// generic effects.
        /// </summary>
        public int RandomEffect(g_emSkillShape shape, g_emFightSkillTargetTeam feel = g_emFightSkillTargetTeam.None, g_emElementKind element = g_emElementKind.None)
        {
            if (feel == g_emFightSkillTargetTeam.Enemy || (feel == g_emFightSkillTargetTeam.Friendly && World.RandomRate(0.3f)))
            {
                feel = g_emFightSkillTargetTeam.None;
            }
            if (element != g_emElementKind.None && World.RandomRate(0.3f))
            {
                element = g_emElementKind.None;
            }

            Dictionary<g_emSkillShape, Dictionary<g_emElementKind, List<int>>> action_map = null;
            // A missing team or shape retries with team and element None. A missing element
            // retries with the same team and element None. Each retry moves toward None, so
            // recursion ends, returning 0 when even that has no entry.
            if (!m_mapEffectMap.TryGetValue(feel, out action_map))
            {
                if (feel != g_emFightSkillTargetTeam.None)
                    return RandomEffect(shape, g_emFightSkillTargetTeam.None, g_emElementKind.None);
                return 0;
            }
            Dictionary<g_emElementKind, List<int>> elment_map = null;
            if (!action_map.TryGetValue(shape, out elment_map))
            {
                if (feel != g_emFightSkillTargetTeam.None)
                    return RandomEffect(shape, g_emFightSkillTargetTeam.None, g_emElementKind.None);

                return 0;
            }
            List<int> list;
            if (!elment_map.TryGetValue(element, out list))
            {
                if (element != g_emElementKind.None)
                    return RandomEffect(shape, feel, g_emElementKind.None);

                return 0;
            }
            // Picks one ID from the list using World.RandomRange over 0 and list.Count.
            return list[World.RandomRange(0, list.Count)];
        }

        public GameObject GetEffect(int id, Vector3? pos = null, float autodestory = 0f, bool norot = false)
        {
            // Unknown IDs are logged and fall back to ID 1, so ID 1 must exist in the table or the
            // lookup below throws.
            if (!m_mapEffectDefs.ContainsKey(id))
            {
                KLog.Err("GetEffect " + id);
                id = 1;
            }
            // norot picks the EffectNoRot host, and no position means the world origin.
            var obj = ResourceLoader.Inst.NewGameObject(norot?"EffectNoRot":"Effect", pos.HasValue ? pos.Value : Vector3.zero);
            var def = m_mapEffectDefs[id];
            // Init loads asynchronously, so the returned host has no effect child until loading
            // finishes.
            obj.GetComponent<EffectHelper>().Init(def);
            if (autodestory > 0)
            {
                // A positive autodestory hands the host back to ResourceLoader with that time.
                ResourceLoader.Inst.Recycle(obj, autodestory);
            }
            return obj;
        }

        public GameObject BindEffect(int id, Npc npc, string bip, float autodestory = 0f, bool norot = false)
        {
            // Returns null when the npc, its view or the named bone is missing.
            if (npc == null || npc.view == null)
                return null;
            var bone = npc.view.GetBip(bip);
            if (bone == null)
                return null;
            var obj = GetEffect(id, bone.transform.position, autodestory, norot);
            if (obj != null)
            {
                // Parenting after spawn makes the effect follow the bone, and the offsets are
                // reset so it sits exactly on it.
                obj.transform.SetParent(bone.transform);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
            }
            return obj;
        }


        private void OnDestroy()
        {
            Instance = null;
            KLog.Dbg("EffectPool Destroy!");
        }
    }

}
