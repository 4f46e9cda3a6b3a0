/*
 * Loads animation settings rows from a tab-separated text file into a lookup keyed by ID, and
 * keeps per-NPC base properties built from a base value, flat and percent bonuses and an optional
 * override. Init must run before GetAnimationData, or every lookup returns null. Each property
 * setter recomputes and caches the result in value, and GetValue reads that cache unless a base
 * value is passed, then adjusts and clamps it by property kind. Consciousness reads Pain, and
 * Movement, Operation and Feeling read Consciousness, so the getter calls itself.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ObnoVo

{
    public class NpcAnimations
    {
        Dictionary<string, AniData> mapAnis = new Dictionary<string, AniData>();

        public NpcAnimations()
        {
        }
        public void Init()
        {
            var path = GFileUtil.LocateFile("Settings/Display/NpcAnimations.txt");
            string text = GFileUtil.ReadTXT(path.Replace("\\", "/"), true);
            var dat = KTabReader.OpenString(text, Encoding.UTF8);
            // Data rows are read from index 3 through dat.Row inclusive; rows before index 3 are
            // never read.
            for (var i = 3; i <= dat.Row; i++)
            {
                AniData data = new AniData();
                data.ani = dat.GetValue<string>(i, "Name");
                data.sound = dat.GetValue<string>(i, "Sound");
                data.length = dat.GetValue(i, "Length", 0f);
                // Integer flag columns count as true only when greater than zero, so a missing
                // cell, which defaults to 0, reads as false.
                data.loop = dat.GetValue(i, "Loop", 0)>0;                
                data.hasf = dat.GetValue(i, "HasF", 0) > 0;
                data.san = dat.GetValue(i, "Umbrella", 0) > 0;
                data.eye = dat.GetValue(i, "CloseEye", 0) > 0;
                var index = 1;
                // Attachment columns are probed as Attchment1, Attchment2 and so on until a column
                // number is not positive; the spelling must match the file header as written. An
                // empty cell is skipped without ending the scan, so gaps between numbered columns
                // are allowed.
                while (dat.GetColumnNumber("Attchment"+index)>0)
                {
                    string path2 = dat.GetValue<string>(i, "Attchment" + index);
                    if(string.IsNullOrEmpty(path2))
                    {
                        index++;
                        continue;
                    }
                    AniData.AttachmentData temp = new AniData.AttachmentData();
                    temp.path = path2;
                    temp.bone = dat.GetValue<string>(i, "AttchmentBone" + index);
                    data.bind.Add(temp);
                    index++;
                }
                // Dictionary.Add throws on a duplicate ID, so IDs must be unique in the file, and
                // calling Init a second time throws on the first row.
                mapAnis.Add(dat.GetValue<string>(i, "ID"), data);
            }
            
        }
        public AniData GetAnimationData(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            AniData data = null;
            // On a missing key TryGetValue leaves data null, so callers must handle a null result.
            mapAnis.TryGetValue(name, out data);
            return data;
        }
        public class AniData
        {
            public string ani;
            public float length;
            public bool loop;
            public bool hasf;
            public bool eye;
            public bool san;
            public string sound;
            public List<AttachmentData> bind = new List<AttachmentData>();
            public class AttachmentData
            {
                public string path;
                public string bone;
            }
        }
    }

    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class NpcBaseProperty
    {
        [Newtonsoft.Json.JsonProperty]
        Dictionary<int, NpcBasePropertyData> m_mapData = new Dictionary<int, NpcBasePropertyData>();
        /// <summary>
        /// Charisma, Pain and Consciousness lookups dereference me, so Init must be called with an
        /// Npc before those reads.
        /// </summary>
        public Npc me { get; private set; }

        public void Init(Npc npc)
        {
            me = npc;
        }

        public void SetBaseValue(g_emNpcBasePropertyType t, float v)
        {
            NpcBasePropertyData data;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                data = new NpcBasePropertyData();
                m_mapData[(int)t] = data;
            }
            data.basevalue = v;
            // Passing make as true skips the cached value, so the stored value is rebuilt from the
            // new base.
            data.value = (float?)data.GetValue(null, true);
        }

        public void AddAddion(g_emNpcBasePropertyType t, float addv = 0f, float addp = 0f)
        {
            NpcBasePropertyData data;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                data = new NpcBasePropertyData();
                m_mapData[(int)t] = data;
            }
            data.addv += addv;
            data.addp += addp;
            data.value = (float?)data.GetValue(null, true);
            // Only bonus changes raise the property-change event; base and override setters do
            // not.
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, me, t.ToString());
        }

        public void OverWrite(g_emNpcBasePropertyType t, float v)
        {
            NpcBasePropertyData data;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                data = new NpcBasePropertyData();
                m_mapData[(int)t] = data;
            }
            data.overwrite = v;
            data.value = (float?)data.GetValue(null, true);
        }

        public void CleanOverwrite(g_emNpcBasePropertyType t)
        {
            NpcBasePropertyData data = null;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                return;
            }
            data.overwrite = null;
            data.value = (float?)data.GetValue(null, true);
        }

        public float GetValue(g_emNpcBasePropertyType t, float? basevalue = null)
        {
            NpcBasePropertyData data = null;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                return 0f;
            }

            float v = data.GetValue(basevalue);
            // Types ordered before PR are clamped to 0 through 10, and the rest to 0 through 1.
            if ((int)t < (int)g_emNpcBasePropertyType.PR)
            {
                if (t == g_emNpcBasePropertyType.Charisma)
                {
                    var part = me.PropertyMgr.BodyData.GetPart("Face");
                    if (part != null)
                    {
                        // Face damage cuts Charisma by up to half: with Integrity 0.6 the factor
                        // is 1 - 0.4 * 0.5 = 0.8, so 5 becomes 4.
                        v*=(1-(1-part.Integrity)*0.5f);
                    }
                }
                return Mathf.Clamp(v, 0, 10);
            }
            else
            {

                if (t == g_emNpcBasePropertyType.Pain)
                {
                    if (me.IsPuppet || me.IsZombie) return 0;
                    else return v;
                }
                if (t == g_emNpcBasePropertyType.Consciousness)
                {
                    // Pain is taken as a fraction of the NPC's PainTolerance; above 0.2 the excess
                    // is subtracted, so Pain 30 against tolerance 100 gives 0.3 and lowers
                    // Consciousness by 0.1.
                    var painpercent = GetValue(g_emNpcBasePropertyType.Pain) / me.GetProperty("PainTolerance");
                    if (painpercent > 0.2f)
                    {
                        v -= (painpercent - 0.2f);
                    }
                }
                else if (t == g_emNpcBasePropertyType.Movement || t == g_emNpcBasePropertyType.Operation || t == g_emNpcBasePropertyType.Feeling)
                {
                    var consciousness = GetValue(g_emNpcBasePropertyType.Consciousness);
                    // Consciousness arrives already clamped to 0 through 1, so it scales these
                    // values down and never up.
                    v *= consciousness;
                }
                return Mathf.Clamp(v, 0, 1);
            }
        }

        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class NpcBasePropertyData
        {
            [Newtonsoft.Json.JsonProperty]
            public float basevalue;
            [Newtonsoft.Json.JsonProperty]
            public float addv;
            [Newtonsoft.Json.JsonProperty]
            public float addp;
            [Newtonsoft.Json.JsonProperty]
            public float? overwrite;
            [Newtonsoft.Json.JsonProperty]
            public float? value;

            public float GetValue(float? bvalue = null, bool make = false)
            {
                // The cache is used only when no base value is supplied and a rebuild is not
                // forced; a supplied base always recomputes.
                if (bvalue == null  && value!=null && !make)
                {
                    return value.Value;
                }
                // An override wins over both the stored base and any supplied base value.
                if (overwrite != null)
                {
                    return overwrite.Value;
                }
                if (bvalue == null)
                {
                    bvalue = basevalue;
                }
                // Percent bonus scales the base before the flat bonus is added: base 10, addp 0.2
                // and addv 3 give 10 * 1.2 + 3 = 15.
                return (bvalue.Value * (1 + addp) + addv);
            }
        }

    }
}
