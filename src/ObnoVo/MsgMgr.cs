/*
 * Keeps the live set of game messages, keyed first by the owning thing's ID (-1 when there is no
 * owner) and then by the definition's Type string, so each owner holds at most one message per
 * Type. Definitions are read once from a tab-separated settings table during Init. AddMsg decides
 * whether a new message refreshes, replaces or is blocked by the one already in its slot. DoAddMsg
 * and DoRemoveMsg change the store, while OnAddMsg and OnRemoveMsg keep a per-owner pair of counts
 * in step, and the game window is told separately to show, update or drop each message. Save
 * flattens the store into a list and Load rebuilds it, recounting through OnAddMsg.
 */
namespace ObnoVo
{
    using ObnoVo.SaveLoad;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    public class MsgMgr : IManagerModule
    {
        /// <summary>
        /// Definition per ID, filled by InitDef; a later table row with the same ID overwrites an
        /// earlier one.
        /// </summary>
        private Dictionary<int, MsgDef> mapMsgDefs = new Dictionary<int, MsgDef>();
        /// <summary>
        /// Owner ID to Type to message; messages added without a thing sit under key -1.
        /// </summary>
        private Dictionary<int, Dictionary<string, MsgData>> mapMsgs = new Dictionary<int, Dictionary<string, MsgData>>();
        /// <summary>
        /// Per owner, index 0 counts messages whose Kind is below 1 and index 1 those with Kind of
        /// 1 or more; the entry is removed when both reach zero, so a missing entry means no
        /// counted messages.
        /// </summary>
        private Dictionary<int, int[]> map_NpcMsgCount = new Dictionary<int, int[]>();
        /// <summary>
        /// IDs added since the last Step; AddMsg with checkfram true skips an ID already in this
        /// list.
        /// </summary>
        private List<int> FrameAdd = new List<int>();

        public static MsgMgr Instance { get; private set; }

        public override bool PauseUpdate
        {
            get { return true; }
        }

        public override void Init()
        {
            // Instance is set before the definitions load; MsgData.GetDesc reaches definitions
            // through it.
            Instance = this;
            this.InitDef();
        }

        /// <summary>
        /// Drops the owner's store and counts wholesale instead of going through OnRemoveMsg per
        /// message; only the window is told about each message.
        /// </summary>
        public void RemoveMsgByThing(Thing npc)
        {
            Dictionary<string, MsgData> dictionary = null;
            if (this.mapMsgs.TryGetValue(npc.ID, out dictionary))
            {
                foreach (MsgData data in dictionary.Values)
                {
                    Wnd_GameMain.Instance.RemoveMsg(data);
                }
            }
            this.mapMsgs.Remove(npc.ID);
            this.map_NpcMsgCount.Remove(npc.ID);
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, or null when the owner has no counted
        /// messages.
        /// </summary>
        public int[] CheckNpcMsgCount(Thing npc)
        {
            int[] numArray = null;
            this.map_NpcMsgCount.TryGetValue(npc.ID, out numArray);
            return numArray;
        }

        private void InitDef()
        {
            // Backslashes in the located path are turned into forward slashes before reading.
            string filename = GFileUtil.LocateFile("Settings" + "/" + "Ui" + "/" + "NpcUIEvent.txt");
            string content = GFileUtil.ReadTXT(filename.Replace("\\", "/"), true);
            KTabObject obj2 = KTabReader.OpenString(content, Encoding.UTF8);
            // Reading starts at row 3 and includes the last row, since the bound uses <=.
            for (int row = 3; row <= obj2.Row; row++)
            {
                try
                {
                    MsgDef def = new MsgDef();
                    def.ID = obj2.GetValue<int>(row, "ID", 0);
                    if (def.ID == 0)
                    {
                        continue;
                    }
                    def.Title = obj2.GetValue<string>(row, "Title", null);
                    def.Desc = obj2.GetValue<string>(row, "Desc", null);
                    def.Kind = obj2.GetValue<int>(row, "Kind", 0);
                    def.Level = obj2.GetValue<int>(row, "Level", 0);
                    def.Type = obj2.GetValue<string>(row, "Type", null);
                    // An empty Type falls back to the ID text, e.g. ID 12 gets Type "12", giving
                    // it a slot of its own.
                    if (string.IsNullOrEmpty(def.Type))
                    {
                        def.Type = def.ID.ToString();
                    }
                    // Any stored integer of 1 or more counts as true; 0 or negative counts as
                    // false.
                    def.AutoRemove = obj2.GetValue<int>(row, "AutoRemove", 0) >= 1;
                    def.SpeedSlow = obj2.GetValue<int>(row, "SpeedSlow", 0) >= 1;
                    def.Pop = obj2.GetValue<int>(row, "Pop", 0) >= 1;
                    def.Alone = obj2.GetValue<int>(row, "Alone", 0) >= 1;
                    this.mapMsgDefs[def.ID] = def;
                }
                catch (Exception exception)
                {
                    // A failing row is logged with the file and row number and skipped; its
                    // definition is never stored because the dictionary assignment comes last.
                    KLog.Err(filename + "\nROW:" + row + "\n" + exception.ToString(), new object[0]);
                }
            }
        }

        /// <summary>
        /// Removes whatever message occupies the Type slot of definition id under the owner, even
        /// one with a different ID of the same Type; it returns quietly when the owner or slot is
        /// absent.
        /// </summary>
        public void RemoveMsg(int id, Thing npc = null)
        {
            int num = (npc != null) ? npc.ID : -1;
            MsgDef msgDef = this.GetMsgDef(id);
            Dictionary<string, MsgData> dictionary = null;
            if (!this.mapMsgs.TryGetValue(num, out dictionary))
            {
                return;
            }
            MsgData data = null;
            if (!dictionary.TryGetValue(msgDef.Type, out data))
            {
                return;
            }
            this.DoRemoveMsg(data);
            Wnd_GameMain.Instance.RemoveMsg(data);
        }

        /// <summary>
        /// Same as RemoveMsg but the slot is named by its Type string directly.
        /// </summary>
        public void RemoveMsgByType(string type, Thing npc = null)
        {
            int num = (npc != null) ? npc.ID : -1;
            Dictionary<string, MsgData> dictionary = null;
            if (!this.mapMsgs.TryGetValue(num, out dictionary))
            {
                return;
            }
            MsgData data = null;
            if (!dictionary.TryGetValue(type, out data))
            {
                return;
            }
            this.DoRemoveMsg(data);
            Wnd_GameMain.Instance.RemoveMsg(data);
        }

        /// <summary>
        /// Each message is re-added under the new owner through AddMsg, so Level blocking against
        /// messages the new owner already has still applies; the old owner is then cleared in full.
        /// </summary>
        public void ChangeMsgOwner(Thing from, Thing to)
        {
            Dictionary<string, MsgData> dictionary = null;
            if (this.mapMsgs.TryGetValue(from.ID, out dictionary))
            {
                foreach (KeyValuePair<string, MsgData> pair in dictionary)
                {
                    this.AddMsg(pair.Value.id, to, pair.Value.param, pair.Value.tkey, true, false);
                }
            }
            this.RemoveMsgByThing(from);
        }

        public void AddMsg(int id, Thing npc = null, string param = null, int targetkey = 0, bool updateold = true, bool checkfram = false)
        {
            // In teach mode nothing is added and no event fires.
            if (GameMain.Instance.TeachMode)
            {
                return;
            }
            if (checkfram && this.FrameAdd.Contains(id))
            {
                return;
            }
            MsgDef msgDef = this.GetMsgDef(id);
            GException.G_Assert(msgDef != null, null);
            // A null npc maps to owner key -1, matching the removal methods.
            int num = (npc != null) ? npc.ID : -1;
            Dictionary<string, MsgData> dictionary = null;
            if (!this.mapMsgs.TryGetValue(num, out dictionary))
            {
                dictionary = new Dictionary<string, MsgData>();
                this.mapMsgs[num] = dictionary;
            }
            // Alone definitions skip the slot checks below and go straight to DoAddMsg, which
            // overwrites the Type slot after uncounting its old message.
            if (!msgDef.Alone)
            {
                MsgData data = null;
                // An empty MsgData with id 0 is parked in a free slot; DoAddMsg later fills this
                // same object.
                if (!dictionary.TryGetValue(msgDef.Type, out data))
                {
                    data = new MsgData();
                    dictionary[msgDef.Type] = data;
                }
                // Same ID and same param counts as a refresh: only the target key and owner
                // change, and the window is updated if asked; counts, FrameAdd and the event are
                // left alone.
                if ((data.id == id) && (data.param == param))
                {
                    if (npc != null)
                    {
                        data.tid = npc.ID;
                    }
                    data.tkey = targetkey;
                    if (updateold)
                    {
                        Wnd_GameMain.Instance.UpdateMsg(data);
                    }
                    return;
                }
                // An occupied slot blocks the new message only when the old Level is higher; e.g.
                // old 3 and new 2 keeps the old one, while new 3 replaces it.
                if (data.id != 0)
                {
                    MsgDef def = this.GetMsgDef(data.id);
                    if (def.Level > msgDef.Level)
                    {
                        return;
                    }
                    // This may delete the owner's inner dictionary, so DoAddMsg looks both levels
                    // up again.
                    this.DoRemoveMsg(data);
                }
            }
            this.FrameAdd.Add(id);
            this.DoAddMsg(num, id, param, targetkey);
            // Fires the add event with the message ID, but only on a real add, not on a refresh or
            // a blocked add.
            EventMgr.Instance.EventTrigger(g_emEvent.AddMsg, npc, new object[] { id });
        }

        /// <summary>
        /// Builds one line per message from GetDesc, with Kind 1 or more first in red and the rest
        /// after in orange; an owner without messages yields an empty string.
        /// </summary>
        public string GetNpcMsgs(Npc npc)
        {
            List<MsgData> list = new List<MsgData>();
            List<MsgData> list2 = new List<MsgData>();
            Dictionary<string, MsgData> dictionary = null;
            string str = string.Empty;
            if (this.mapMsgs.TryGetValue(npc.ID, out dictionary) && (dictionary != null))
            {
                foreach (KeyValuePair<string, MsgData> pair in dictionary)
                {
                    MsgDef msgDef = this.GetMsgDef(pair.Value.id);
                    if (msgDef.Kind >= 1)
                    {
                        list.Add(pair.Value);
                    }
                    else
                    {
                        list2.Add(pair.Value);
                    }
                }
                foreach (MsgData data in list)
                {
                    str = str + string.Format("[color=#FF0000]{0}[/color]\n", data.GetDesc(false));
                }
                foreach (MsgData data2 in list2)
                {
                    str = str + string.Format("[color=#D17300]{0}[/color]\n", data2.GetDesc(false));
                }
            }
            return str;
        }

        public void LookAllMsg(Npc npc)
        {
            Dictionary<string, MsgData> dictionary = null;
            if (this.mapMsgs.TryGetValue(npc.ID, out dictionary))
            {
                // Values are copied first because LookMsg can remove entries, and changing a
                // dictionary while enumerating it throws.
                List<MsgData> list = new List<MsgData>();
                foreach (KeyValuePair<string, MsgData> pair in dictionary)
                {
                    list.Add(pair.Value);
                }
                foreach (MsgData data in list)
                {
                    // cleanui false means the window is not asked to drop the messages here.
                    this.LookMsg(data, false);
                }
            }
        }

        /// <summary>
        /// Finds the slot by the definition's Type under data.tid, drops the owner's dictionary
        /// once it is empty, then uncounts; the window is not touched.
        /// </summary>
        private void DoRemoveMsg(MsgData data)
        {
            MsgDef msgDef = this.GetMsgDef(data.id);
            if (this.mapMsgs.ContainsKey(data.tid))
            {
                this.mapMsgs[data.tid].Remove(msgDef.Type);
                if (this.mapMsgs[data.tid].Count == 0)
                {
                    this.mapMsgs.Remove(data.tid);
                }
            }
            this.OnRemoveMsg(data);
        }

        private void DoAddMsg(int npcid, int id, string param = null, int tkey = 0)
        {
            MsgDef msgDef = this.GetMsgDef(id);
            Dictionary<string, MsgData> dictionary = null;
            if (!this.mapMsgs.TryGetValue(npcid, out dictionary))
            {
                dictionary = new Dictionary<string, MsgData>();
                this.mapMsgs[npcid] = dictionary;
            }
            MsgData data = null;
            // An occupied slot's object is reused: its old message is uncounted first, then its
            // fields are overwritten in place.
            if (!dictionary.TryGetValue(msgDef.Type, out data))
            {
                data = new MsgData();
                dictionary[msgDef.Type] = data;
            }
            else if (data.id != 0)
            {
                this.OnRemoveMsg(data);
            }
            data.tid = npcid;
            data.id = id;
            data.param = param;
            // The timer restarts at zero for every add, including replacements.
            data.t = 0f;
            data.tkey = tkey;
            this.OnAddMsg(data);
            // Only Pop definitions reach the window and play a sound; Kind of 1 or more picks the
            // error sound, otherwise the info sound.
            if (msgDef.Pop)
            {
                Wnd_GameMain.Instance.AddMsg(data);
                if (msgDef.Kind >= 1)
                {
                    GameWatch.Instance.PlayUIAudio("Sound/UI/errorpop");
                }
                else
                {
                    GameWatch.Instance.PlayUIAudio("Sound/UI/infopop");
                }
            }
        }

        private void OnAddMsg(MsgData data)
        {
            int[] numArray = null;
            if (!this.map_NpcMsgCount.TryGetValue(data.tid, out numArray))
            {
                // The first message for an owner creates a zeroed pair.
                numArray = new int[2];
                this.map_NpcMsgCount[data.tid] = numArray;
            }
            MsgDef msgDef = this.GetMsgDef(data.id);
            numArray[(msgDef.Kind >= 1) ? 1 : 0]++;
            // Because Load also calls this, loaded SpeedSlow messages change speed too.
            if (msgDef.SpeedSlow)
            {
                MainManager.Instance.ChangeSpeed(1f);
            }
        }

        private void OnRemoveMsg(MsgData data)
        {
            int[] numArray = null;
            // Does nothing when the owner has no count entry.
            if (this.map_NpcMsgCount.TryGetValue(data.tid, out numArray))
            {
                MsgDef msgDef = this.GetMsgDef(data.id);
                numArray[(msgDef.Kind >= 1) ? 1 : 0]--;
                if ((numArray[0] == 0) && (numArray[1] == 0))
                {
                    this.map_NpcMsgCount.Remove(data.tid);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown ID.
        /// </summary>
        public MsgDef GetMsgDef(int id)
        {
            MsgDef def = null;
            this.mapMsgDefs.TryGetValue(id, out def);
            return def;
        }

        public void ClickItem(MsgData data, int bnt)
        {
            // Button 0 focuses the camera on tkey when positive, otherwise on the owning thing,
            // selecting it unless the UI is in individual-command mode; with no owner and no key
            // nothing happens. Button 1 looks at the message, and other values do nothing.
            if (bnt == 0)
            {
                if (data.tkey > 0)
                {
                    MapCamera.Instance.LookKey(data.tkey);
                }
                else if (data.tid > 0)
                {
                    Thing thing = ThingMgr.Instance.FindThingByID(data.tid);
                    if (thing != null)
                    {
                        if (UILogicMgr.Instance.GetCurMode().Mode != g_emUILogicMode.IndividualCommand)
                        {
                            UILogicMode_Select.Instance.SelectThing(thing);
                        }
                        MapCamera.Instance.LookKey(thing.Key);
                    }
                }
            }
            else if (bnt == 1)
            {
                this.LookMsg(data, true);
            }
        }

        public void LookMsg(MsgData data, bool cleanui = true)
        {
            MsgDef msgDef = this.GetMsgDef(data.id);
            // Only AutoRemove definitions are removed on look; with cleanui false only the store
            // and counts change.
            if (msgDef.AutoRemove)
            {
                this.DoRemoveMsg(data);
            }
            if (cleanui && msgDef.AutoRemove)
            {
                Wnd_GameMain.Instance.RemoveMsg(data);
            }
        }

        public void Render(float dt)
        {
        }

        public override void Step(float dt)
        {
            // Clearing here limits the checkfram duplicate guard to the span between two Steps.
            this.FrameAdd.Clear();
        }

        public override void Save(SL_GAME data)
        {
            // A new list is built on each save and holds the live MsgData objects themselves; the
            // owner survives only through each object's tid.
            data.Msg = new SL_MSGS();
            SL_MSGS msg = data.Msg;
            msg.data = new List<MsgData>();
            foreach (KeyValuePair<int, Dictionary<string, MsgData>> pair in this.mapMsgs)
            {
                foreach (KeyValuePair<string, MsgData> pair2 in pair.Value)
                {
                    msg.data.Add(pair2.Value);
                }
            }
        }

        public override IEnumerator Load(SL_GAME Sdata)
        {
            SL_MSGS slMsgs = Sdata.Msg;
            // The existing store is not cleared first; entries are slotted by tid and the
            // definition's Type, and counts rebuilt, while the window is not told here.
            foreach (MsgData data in slMsgs.data)
            {
                Dictionary<string, MsgData> dictionary = null;
                if (!this.mapMsgs.TryGetValue(data.tid, out dictionary))
                {
                    dictionary = new Dictionary<string, MsgData>();
                    this.mapMsgs[data.tid] = dictionary;
                }
                MsgDef def = this.GetMsgDef(data.id);
                dictionary[def.Type] = data;
                this.OnAddMsg(data);
            }
            yield break;
        }

        public override void AfterLoad(SL_GAME data)
        {
            // Clears the ownerless slots of the Types used by definitions 34, 35 and 43 after
            // loading.
            this.RemoveMsg(34, null);
            this.RemoveMsg(35, null);
            this.RemoveMsg(43, null);
        }

        public void ShowAll()
        {
            foreach (KeyValuePair<int, Dictionary<string, MsgData>> pair in this.mapMsgs)
            {
                // Only keys of 0 or below, which include the ownerless key -1, are sent to the
                // window again; owned messages are not.
                if (pair.Key <= 0)
                {
                    foreach (KeyValuePair<string, MsgData> pair2 in pair.Value)
                    {
                        Wnd_GameMain.Instance.AddMsg(pair2.Value);
                    }
                }
            }
        }

        public override void Destroy()
        {
            // The stores are kept; only the static reference is cleared.
            Instance = null;
        }

        /// <summary>
        /// One table row. Kind of 1 or more picks the red colour, the error sound and count index
        /// 1; Level decides which message keeps a shared Type slot.
        /// </summary>
        public class MsgDef
        {
            public int ID;
            public string Title;
            public string Desc;
            public string Type;
            public bool Pop;
            public int Level;
            public int Kind;
            public bool Alone;
            public bool AutoRemove;
            public bool SpeedSlow;
        }

        /// <summary>
        /// A live message: tid is the owner key (-1 for none), id the definition, param the text
        /// argument, t a timer reset on add, and tkey the camera target used by ClickItem.
        /// </summary>
        public class MsgData
        {
            public int tid;
            public int id;
            public string param;
            public float t;
            public int tkey;
            public string Flag;

            /// <summary>
            /// Uses Title as a format string: with an owner above 0, {0} is the owner's name and
            /// {1} is param; otherwise {0} is param, e.g. Title "Low {0}" with param "food" gives
            /// "Low food". desc true appends a newline and Desc.
            /// </summary>
            public string GetDesc(bool desc = false)
            {
                MsgDef def = MsgMgr.Instance.GetMsgDef(this.id);
                if (this.tid > 0)
                {
                    Thing thing = ThingMgr.Instance.FindThingByID(this.tid);
                    return (string.Format(def.Title, thing.GetName(), this.param) + (desc ? ("\n" + def.Desc) : string.Empty));
                }
                return (string.Format(def.Title, this.param) + (desc ? ("\n" + def.Desc) : string.Empty));
            }
        }
    }
}
