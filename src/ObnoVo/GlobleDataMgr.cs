/*
 * Keeps data that is kept outside any single save slot: NPC event records, seen foods, shown
 * mini-help ids, keyed float and string values, per-save times, player school snapshots, and save
 * and autosave counters. Mutators set a dirty flag, and SaveData serializes only the members
 * marked JsonProperty, encrypts the text with AES and writes it to saves/GlobalData.gsave, but
 * only while that flag is set. LoadData assigns the static Instance, so it has to run before
 * SaveData or any caller of Instance. It reads either a plain JSON .data file or the encrypted
 * save, and it swaps in a fresh, dirty instance when the stored user key does not match.
 */
namespace ObnoVo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;
    using static Assets.USecurity;
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public partial class GlobleDataMgr : IManagerModule
    {
        /// <summary>
        /// Base name of the encrypted .gsave file, used by both SaveData and LoadData.
        /// </summary>
        private static string filename = "GlobalData";
        /// <summary>
        /// Dirty flag. It carries no JsonProperty, so under opt-in serialization it is never
        /// written and a deserialized instance starts with it false. SaveData returns without
        /// writing unless it is set.
        /// </summary>
        private bool modifier;
        [JsonProperty]
        public int AutoSave;
        [JsonProperty]
        public List<NpcData> NpcDatas = new List<NpcData>();
        [JsonProperty]
        public int NewCount;
        [JsonProperty]
        public List<string> NewFood = new List<string>();
        /// <summary>
        /// Private yet persisted, since JsonProperty opts it in regardless of visibility.
        /// </summary>
        [JsonProperty]
        private List<int> MiniHelp = new List<int>();
        /// <summary>
        /// Numeric values by key. SetInt and SetFloat share this map, so a float stored under a key
        /// reads back truncated through GetInt.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, float> Datas = new Dictionary<string, float>();
        [JsonProperty]
        public Dictionary<string, string> Datas_S = new Dictionary<string, string>();
        /// <summary>
        /// Value passed as tol for each save id, recorded only in HardCore mode; GetSaveID also
        /// skips any id present here.
        /// </summary>
        [JsonProperty]
        public Dictionary<int, float> SaveT = new Dictionary<int, float>();
        [JsonProperty]
        public Dictionary<string, SchoolData> PlayerSchools = new Dictionary<string, SchoolData>();
        /// <summary>
        /// Copied from GetUserKey on every save and compared with it on load to decide whether the
        /// stored data is kept.
        /// </summary>
        [JsonProperty]
        public string UserKey;
        /// <summary>
        /// Last save id returned by GetSaveID.
        /// </summary>
        [JsonProperty]
        public int SaveID;

        /// <summary>
        /// Assigned by LoadData; Init leaves it untouched.
        /// </summary>
        public static GlobleDataMgr Instance
        {
            get;
            private set;
        }

        public override void Init()
        {
        }

        public void SetSaveTime(int id, float tol)
        {
            // Only HardCore games with a positive id are recorded; anything else returns without
            // marking the data dirty.
            if (World.Instance.GameMode != g_emGameMode.HardCore || id <= 0)
            {
                return;
            }
            if (SaveT == null)
            {
                SaveT = new Dictionary<int, float>();
            }
            // The indexer overwrites an existing entry for the same id.
            SaveT[id] = tol;
            modifier = true;
        }

        public bool CheckSaveVaild()
        {
            // With the remote HackCheck setting off, every save passes.
            if (!RemoteSettings.GetBool("HackCheck"))
            {
                return true;
            }
            if (World.Instance.GameMode == g_emGameMode.HardCore)
            {
                // In HardCore a save is valid only when the world's user id equals this manager's
                // GetUserKey result; other modes always pass.
                if (World.Instance.UserID != GetUserKey())
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        public void SetMiniHelp(int id)
        {
            if (MiniHelp == null)
            {
                MiniHelp = new List<int>();
            }
            // There is no duplicate check, so repeated ids add repeated entries; CheckMiniHelp
            // only tests membership.
            MiniHelp.Add(id);
            modifier = true;
        }

        public void ClearMiniHelp()
        {
            // Leaves the dirty flag as is, so the cleared list is written only alongside a later
            // change.
            MiniHelp.Clear();
        }

        public bool CheckMiniHelp(int id)
        {
            if (MiniHelp == null)
            {
                return false;
            }
            return MiniHelp.Contains(id);
        }

        public void CleanFood()
        {
            // Empties the list without setting the dirty flag, so the change is written only
            // alongside a later modification.
            if (NewFood != null)
            {
                NewFood.Clear();
            }
        }

        public bool AddNewFood(string name)
        {
            if (NewFood == null)
            {
                NewFood = new List<string>();
            }
            // Returns false for a name already present, so each food appears once and true means
            // it was newly added.
            if (NewFood.Contains(name))
            {
                return false;
            }
            NewFood.Add(name);
            modifier = true;
            return true;
        }

        public int GetSaveID()
        {
            SaveID++;
            // Advances past any id already used as a key in SaveT. For example, SaveID 3 with
            // SaveT holding 4 and 5 steps to 4, then to 5, then returns 6.
            while (SaveT != null && SaveT.ContainsKey(SaveID))
            {
                SaveID++;
            }
            modifier = true;
            return SaveID;
        }

        public int GetAutoSaveIndex()
        {
            // Cycles through slots 1 to 5. From 5 it goes to 6, which wraps to 1; from 0 the first
            // call gives 1.
            AutoSave++;
            if (AutoSave > 5)
            {
                AutoSave = 1;
            }
            modifier = true;
            return AutoSave;
        }

        public int GetAutoSaveIndexNoAdd()
        {
            // Same wrap as GetAutoSaveIndex, but nothing is stored or dirtied, so it returns the
            // slot the next GetAutoSaveIndex call will give.
            int result = AutoSave + 1;
            if (result > 5)
            {
                result = 1;
            }
            return result;
        }

        public override void Destroy()
        {
        }

        public void AddNpcData(Npc npc, NpcDataEvent kind)
        {
            // Appends one record per call with the NPC's current name and age; repeated events for
            // the same NPC are kept as separate entries.
            NpcDatas.Add(new NpcData
            {
                name = npc.PropertyMgr.Name, 
                age = npc.Age, 
                type = kind
            });
            modifier = true;
        }

        public void AddPlayerSchool()
        {
            if (PlayerSchools == null)
            {
                PlayerSchools = new Dictionary<string, SchoolData>();
            }
            var schoolData = new SchoolData();
            schoolData.Name = SchoolMgr.Instance.Name;
            schoolData.GMaster = SchoolMgr.Instance.GrandMaster;
            schoolData.Level = SchoolMgr.Instance.Level;
            schoolData.Rank = SchoolMgr.Instance.PrestigeRank;
            // Twice the school level plus World.RandomRange(4, 8); for example, level 3 gives 6
            // plus that random value.
            schoolData.GLevel = World.RandomRange(4, 8) + (int)SchoolMgr.Instance.Level * 2;
            // Keyed by the school prefix, so a later call for the same prefix replaces the earlier
            // snapshot.
            PlayerSchools[SchoolMgr.Instance.Prefix] = schoolData;
            modifier = true;
        }

        public void SetInt(string k, int v)
        {
            // Stored as float, so ints beyond 16,777,216 in magnitude may not round-trip exactly
            // through GetInt.
            if (Datas.ContainsKey(k))
            {
                Datas[k] = (float)v;
            }
            else
            {
                Datas.Add(k, (float)v);
            }
            modifier = true;
        }

        public int GetInt(string k, int d = 0)
        {
            float num = 0;
            if (!Datas.TryGetValue(k, out num))
            {
                return d;
            }
            // The cast truncates toward zero: 2.7 stored via SetFloat reads back as 2, and -2.7
            // reads back as -2.
            return (int)num;
        }

        public void SetFloat(string k, float v)
        {
            if (Datas.ContainsKey(k))
            {
                Datas[k] = v;
            }
            else
            {
                Datas.Add(k, v);
            }
            modifier = true;
        }

        public float GetFloat(string k, float d = 0)
        {
            float result = 0;
            if (!Datas.TryGetValue(k, out result))
            {
                return d;
            }
            return result;
        }

        public void SetString(string k, string v)
        {
            if (Datas_S.ContainsKey(k))
            {
                Datas_S[k] = v;
            }
            else
            {
                Datas_S.Add(k, v);
            }
            modifier = true;
        }

        public string GetString(string k, string d = null)
        {
            string result = null;
            // Missing keys return d, but a key stored with a null value returns null rather than
            // d.
            if (!Datas_S.TryGetValue(k, out result))
            {
                return d;
            }
            return result;
        }

        public void DeleteKey(string key)
        {
            // Removes the key from both maps; Dictionary.Remove ignores keys that are not present.
            Datas_S.Remove(key);
            Datas.Remove(key);
            modifier = true;
        }

        public void RemoveAll(string key)
        {
            // Clears every string and numeric value.
            Datas_S.Clear();
            Datas.Clear();
            modifier = true;
        }

        public static void SaveData()
        {
            // Skips the write when nothing has changed.
            if (!Instance.modifier)
            {
                return;
            }
            Instance.modifier = false;
            // Creates the saves folder if it is missing; an existing folder is left as is.
            Directory.CreateDirectory(GFileUtil.LocateFile(string.Format("/saves")));
            var text = GFileUtil.LocateFile(string.Format("/saves/{0}.gsave", filename));
            var str = string.Empty;
            try
            {
                // Refreshes the stored user key so the next LoadData can match it.
                Instance.UserKey = Instance.GetUserKey();
                // Null members are omitted and self-references skipped. Members equal to their
                // default are omitted on write and filled back with defaults on read. LoadData
                // uses the same settings.
                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                jsonSerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                jsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Ignore | DefaultValueHandling.Populate;
                str = JsonConvert.SerializeObject((object)Instance, jsonSerializerSettings);
            }
            catch (Exception ex)
            {
                KLog.Log(KLogLevel.Err, ex.ToString());
            }
            // A failed or empty serialization leaves the existing file unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            // A StreamWriter opened on a path overwrites any existing file.
            StreamWriter streamWriter = new StreamWriter(text);
            // Encrypted with the same key that LoadData passes to AES.Decrypt2Str.
            str = AES.Encrypt(str, "SAVE_ENCRYPTION_KEY_PLACEHOLDER");
            streamWriter.Write(str);
            streamWriter.Close();
        }

        public static void LoadData()
        {
            // Looks first for a plain JSON GlobleData.data file, which is read without decryption.
            var path = GFileUtil.LocateFile(string.Format("/saves/{0}.data", "GlobleData"));
            GlobleDataMgr globleDataMgr = null;
            if (File.Exists(path))
            {
                StreamReader streamReader = new StreamReader(path);
                try
                {
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    jsonSerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                    jsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Ignore | DefaultValueHandling.Populate;
                    globleDataMgr = JsonConvert.DeserializeObject<GlobleDataMgr>(streamReader.ReadToEnd(), jsonSerializerSettings);
                    streamReader.Close();
                    streamReader.Dispose();
                    // The file is deleted after parsing, so this branch runs once per file; the
                    // keyed values it held are dropped by the two resets below.
                    File.Delete(path);
                    globleDataMgr.Datas = new Dictionary<string, float>();
                    globleDataMgr.Datas_S = new Dictionary<string, string>();
                    // Instance is set before SaveData because SaveData reads only the static
                    // Instance.
                    Instance = globleDataMgr;
                    SaveData();
                }
                catch (Exception ex)
                {
                    KLog.Log(KLogLevel.Err, ex.ToString());
                    streamReader.Close();
                    streamReader.Dispose();
                }
            }
            else
            {
                // Otherwise falls back to the encrypted .gsave file written by SaveData.
                path = GFileUtil.LocateFile(string.Format("/saves/{0}.gsave", filename));
                if (File.Exists(path))
                {
                    StreamReader streamReader2 = new StreamReader(path);
                    try
                    {
                        var text = streamReader2.ReadToEnd();
                        // Any exception while decrypting or parsing is logged and leaves
                        // globleDataMgr null, which leads to a fresh instance below.
                        text = AES.Decrypt2Str(text, "SAVE_ENCRYPTION_KEY_PLACEHOLDER");
                        JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                        jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                        jsonSerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                        jsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Ignore | DefaultValueHandling.Populate;
                        globleDataMgr = JsonConvert.DeserializeObject<GlobleDataMgr>(text, jsonSerializerSettings);
                        streamReader2.Close();
                        streamReader2.Dispose();
                    }
                    catch (Exception ex2)
                    {
                        KLog.Log(KLogLevel.Err, ex2.ToString());
                        streamReader2.Close();
                        streamReader2.Dispose();
                    }
                }
            }
            if (globleDataMgr != null)
            {
                // Data carrying a user key that differs from the current one is discarded; an
                // empty stored key is accepted.
                if (!string.IsNullOrEmpty(globleDataMgr.UserKey) && globleDataMgr.UserKey != globleDataMgr.GetUserKey())
                {
                    Instance = new GlobleDataMgr();
                    // The replacement is marked dirty so the next SaveData overwrites the
                    // mismatched file.
                    Instance.modifier = true;
                    return;
                }
                Instance = globleDataMgr;
                return;
            }
            // With no file, or after a failed load, start empty and dirty so the first SaveData
            // creates the file.
            Instance = new GlobleDataMgr();
            Instance.modifier = true;
        }

        /// <summary>
        /// One NPC event entry as stored in NpcDatas.
        /// </summary>
        public class NpcData
        {
            public string name;

            public float age;

            public NpcDataEvent type;
        }

        /// <summary>
        /// Kind of NPC event recorded; None is the default value.
        /// </summary>
        public enum NpcDataEvent
        {
            None,

            Kill,

            Help
        }
    }
}
