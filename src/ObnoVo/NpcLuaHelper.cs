/*
 * Exposes one Npc to Lua event scripts, which read its properties, skills, practice, school and
 * story state and apply effects to it or to global managers. The effects cover damage, modifiers,
 * school scores and relations, joiners and enemies, item drops, secrets, places and gong unlocks.
 * Most of them also append a line through GameDefine.AddTempDescLine, so each outcome shows up in
 * the event text. Every reward item goes to the map at the NPC's Key when IsHide is false;
 * otherwise it goes through AddAwardItem. Some effects apply only to NPCs whose Rank is Disciple,
 * or only after the school exists. The test flag silences story triggers and messages.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// XLua's LuaCallCSharp attribute makes this class callable from Lua, so every public member
    /// and its signature is part of what scripts call.
    /// </summary>
    [XLua.LuaCallCSharp]
    public class NpcLuaHelper
    {
        /// <summary>
        /// When true, TriggerStory, AddMsg and ShowMsgBox do nothing; damage, rewards, unlocks and
        /// score changes still apply.
        /// </summary>
        public bool test;
        /// <summary>
        /// When set, TriggerStory uses its Place instead of the place field and passes the secret
        /// along with the selection.
        /// </summary>
        public SecretData secret;
        public string place;
        /// <summary>
        /// Set to true by TriggerStory after it triggers a selection; nothing in this class clears
        /// it.
        /// </summary>
        public bool jump;
        /// <summary>
        /// The NPC that every getter reads and every effect targets; the constructor sets it once.
        /// </summary>
        private Npc me;

        public NpcLuaHelper(Npc npc)
        {
            me = npc;
        }

        public void Destroy()
        {
        }

        public float GetPhysique()
        {
            return me.PropertyMgr.Physique;
        }

        public float GetPerception()
        {
            return me.PropertyMgr.Perception;
        }

        public float GetCharisma()
        {
            return me.PropertyMgr.Charisma;
        }

        public float GetIntelligence()
        {
            return me.PropertyMgr.Intelligence;
        }

        public float GetLuck()
        {
            return me.PropertyMgr.Luck;
        }

        /// <summary>
        /// An NPC that is not in a room gives 0; otherwise the room's FengShui is cast to int.
        /// </summary>
        public int GetRoomFengshui()
        {
            if (me.AtRoom == null)
            {
                return 0;
            }

            return (int) me.AtRoom.FengShui;
        }

        public float GetAge()
        {
            return me.Age;
        }

        public int GetSex()
        {
            return (int) me.Sex;
        }

        public int GetDaoHang()
        {
            return me.PropertyMgr.Practice.GetDaoHang();
        }

        public float GetMood()
        {
            return me.PropertyMgr.MoodData.CurMoodValue;
        }

        public bool IsDisciple()
        {
            return me.IsDisciple;
        }

        public float GetGodPenalty()
        {
            return me.PropertyMgr.Practice.GetPenalty();
        }

        public bool CheckFearture(string name)
        {
            return me.PropertyMgr.CheckFearture(name);
        }

        /// <summary>
        /// The name is parsed with GameUlt.String2Enum into g_emNpcSkillType, so it must match a
        /// member name of that enum; GetSillLove parses the same way.
        /// </summary>
        public int GetSkillLevel(string name)
        {
            return me.PropertyMgr.SkillData.GetSkillLevel(GameUlt.String2Enum<g_emNpcSkillType>(name));
        }

        public int GetSillLove(string name)
        {
            return me.PropertyMgr.SkillData.GetSkillLove(GameUlt.String2Enum<g_emNpcSkillType>(name));
        }

        public int GetGLevel()
        {
            return me.PropertyMgr.Practice.LogicStage;
        }

        public int GetGElementKind()
        {
            return (int) me.PropertyMgr.Practice.Gong.ElementKind;
        }

        /// <summary>
        /// This asks the global MapStoryMgr, so the answer is the same whichever NPC the helper
        /// wraps.
        /// </summary>
        public bool HasSecret(int id)
        {
            return MapStoryMgr.Instance.HasSecret(id);
        }

        /// <summary>
        /// kind 0 gives Score, 1 BaseScore, 2 GoodScore and 3 BadScore; any other kind, and any
        /// kind before the school is created, gives 0.
        /// </summary>
        public float GetSchoolScore(int kind)
        {
            if (!SchoolMgr.Instance.Created)
            {
                return 0f;
            }

            switch (kind)
            {
                case 0:
                    return SchoolMgr.Instance.Score;
                case 1:
                    return SchoolMgr.Instance.BaseScore;
                case 2:
                    return SchoolMgr.Instance.GoodScore;
                case 3:
                    return SchoolMgr.Instance.BadScore;
            }

            return 0;
        }

        /// <summary>
        /// id 0 reads this school's PrestigeRank (0 before the school exists); any other id is
        /// looked up in SchoolGlobleMgr, and an unknown school gives 0.
        /// </summary>
        public int GetSchoolRank(int id = 0)
        {
            if (id == 0)
            {
                //本门派
                if (!SchoolMgr.Instance.Created)
                {
                    return 0;
                }

                return (int) SchoolMgr.Instance.PrestigeRank;
            }

            var sd = SchoolGlobleMgr.Instance.GetSchoolData(id);
            if (sd != null)
            {
                return (int) sd.Rank;
            }

            return 0;
        }

        public bool IsHotNpc()
        {
            return NpcMgr.Instance.IsHotNpc(me.ID);
        }

        public float GetSchoolRelation(int id)
        {
            return SchoolMgr.Instance.GetSchoolRelation(id);
        }

        /// <summary>
        /// Script flag indexes are shifted by 100000 into the NPC's special flag space, so index 3
        /// reads flag 100003; SetFlag applies the same shift, so the two always address the same
        /// flag.
        /// </summary>
        public int GetFlag(int index)
        {
            return me.CheckSpecialFlag(index + 100000);
        }

        public void SetFlag(int index, int value)
        {
            me.SetSpecialFlag(index + 100000, value);
        }

        public void Kill()
        {
        }

        /// <summary>
        /// partname is passed to me.AddDamage before name. The From tag and the message are added
        /// only when a damage record comes back, and the part is then looked up by partname for its
        /// display name.
        /// </summary>
        public void AddDamage(string name, string partname, float p = 0.5f, string from = "历练")
        {
            var dd = me.AddDamage(partname, name, p, false);
            if (dd != null)
            {
                dd.From = from;
                var part = me.PropertyMgr.BodyData.GetPart(partname);
                GameDefine.AddTempDescLine($"{me.GetName()}的{part.def.DisplayName}受伤了!");
            }
        }

        /// <summary>
        /// kind is cast to g_emBodyPartKind and one part of that kind is picked at random; if no
        /// part is found, nothing is damaged and no line is added.
        /// </summary>
        public void AddDamageRandomPart(int kind, string name, float p = 0.5f, string from = "历练")
        {
            g_emBodyPartKind pk = (g_emBodyPartKind) kind;

            var part = me.PropertyMgr.BodyData.RandomPart(pk);
            if (part != null)
            {
                var dd = me.PropertyMgr.BodyData.AddDamage(part, name, p, true, false);
                if (dd != null)
                {
                    dd.From = from;
                    GameDefine.AddTempDescLine($"{me.GetName()}的{part.def.DisplayName}受伤了!");
                }
            }
        }

        /// <summary>
        /// The round count comes from World.RandomRange(1, maxcount + 1); maxcount 3 gives
        /// RandomRange(1, 4). Each round makes one GameDefine.RandomDamage call with the same
        /// cache, p and from. A null cache logs an error and returns before any damage. Otherwise a
        /// single summary line is added, whatever the count.
        /// </summary>
        public void AddDamgeFromCache(List<NpcDamagePackUnit> cache, int maxcount = 1, float p = 0.5f,
            string from = null)
        {
            if (cache == null)
            {
                KLog.Err("Cache is null");
                return;
            }

            int count = World.RandomRange(1, maxcount + 1);
            for (int i = 0; i < count; i++)
            {
                GameDefine.RandomDamage(me, cache, p, from);
            }

            GameDefine.AddTempDescLine($"{me.GetName()}受伤了!");
        }


        public void AddMemery(string name)
        {
            me.AddMemery(name);
        }

        public string ParseNpcStory(string txt)
        {
            return GMyUBB.inst.ParseStory(txt, me);
        }

        /// <summary>
        /// With lockjob, the modifier's LockJobID takes the NPC's current job id, and a current id
        /// of 0 becomes -1, so a locked modifier never stores 0. The description line is added only
        /// when a modifier came back and its ModifierDesc is not empty.
        /// </summary>
        public void AddModifier(string name, bool lockjob = false)
        {
            var mod = me.AddModifier(name);
            if (lockjob && mod != null)
            {
                mod.LockJobID = me.JobEngine.CurJobID;
                if (mod.LockJobID == 0)
                {
                    mod.LockJobID = -1;
                }
            }

            if (mod != null && !string.IsNullOrEmpty(mod.ModifierDesc))
            {
                GameDefine.AddTempDescLine(mod.ModifierDesc);
            }
        }

        /// <summary>
        /// Nothing happens before the school is created. Types 1 to 3 add v to BaseScore, GoodScore
        /// or BadScore. Type 0 reaches GException.G_Assert(false, null) and changes no score. The
        /// message line is added after the switch for every type, including unknown ones.
        /// </summary>
        public void AddSchoolScore(int type, float v)
        {
            if (!SchoolMgr.Instance.Created)
            {
                return;
            }

            switch (type)
            {
                case 0:
                    GException.G_Assert(false, null);
                    break;
                case 1:
                    SchoolMgr.Instance.BaseScore += v;
                    break;
                case 2:
                    SchoolMgr.Instance.GoodScore += v;
                    break;
                case 3:
                    SchoolMgr.Instance.BadScore += v;
                    break;
            }

            GameDefine.AddTempDescLine($"{v}点 门派声望");
        }

        /// <summary>
        /// The relation is changed first and the school is looked up only for the message; an
        /// unknown id leaves the name slot in the message empty through the null-conditional.
        /// </summary>
        public void AddSchoolRelation(int id, float value)
        {
            SchoolMgr.Instance.AddSchoolRelation(id, value);
            var sc = SchoolGlobleMgr.Instance.GetSchoolData(id);
            GameDefine.AddTempDescLine($"{value}点 [{sc?.Name}]好感度");
        }

        /// <summary>
        /// Only disciples gain resources. typename is parsed into g_emPracticeResourceType, and the
        /// same enum value picks the label from GameDefine.PracticeResourcTxts.
        /// </summary>
        public void AddPracticeResource(string typename, float v)
        {
            if (me.Rank != g_emNpcRank.Disciple)
            {
                return;
            }

            g_emPracticeResourceType type = GameUlt.String2Enum<g_emPracticeResourceType>(typename);
            me.PropertyMgr.Practice.AddResource(type, v);
            GameDefine.AddTempDescLine($"{v}点 {GameDefine.PracticeResourcTxts[type]}");
        }

        /// <summary>
        /// When level is 0, it becomes the SchoolScore2EnemeyLevel map value at the current Score
        /// plus 2; a map value of 4 gives level 6. fb1 to fb5 are packed into one five-element
        /// array. A delay of 0 adds the joiners now. Any other delay is multiplied by 600 for
        /// AddDelayJoiner, so delay 2 passes 1200.
        /// </summary>
        public void AddJoiners(int count, int level, float delay = 0f, float fb1 = 0f, float fb2 = 0f, float fb3 = 0f,
            float fb4 = 0f, float fb5 = 0f)
        {
            if (level == 0)
            {
                level = (int) GameDefine.GetValueByMap<float>(GameDefine.SchoolScore2EnemeyLevel, SchoolMgr.Instance.Score) + 2;
            }

            float[] fb = new float[] {fb1, fb2, fb3, fb4, fb5,};
            if (delay == 0)
            {
                me.map.AddJoiner("Human", count, level, fb: fb);
            }
            else
            {
                me.map.AddDelayJoiner("Human", count, level, delay * 600, fb: fb);
            }

            GameDefine.AddTempDescLine($"{me.GetName()}引荐了几个弟子");
        }

        /// <summary>
        /// Powerlevel is an offset on the SchoolScore2EnemeyLevel map value; map 3 plus Powerlevel
        /// 2 gives 5. With delay 0, the enemy comes at a side cast to g_emThingDir from
        /// World.RandomRange(1, 5). Otherwise one delayed enemy is scheduled at delay * 600.
        /// rachlable is parsed into g_emNpcRichLable in both branches.
        /// </summary>
        public void AddEnemy(int Powerlevel, float delay, float atktime = 100f, string rachlable = "Normal")
        {
            Powerlevel = (int) GameDefine.GetValueByMap<float>(GameDefine.SchoolScore2EnemeyLevel, SchoolMgr.Instance.Score) +
                         Powerlevel;
            if (delay == 0)
            {
                me.map.AddEnemyAtSide("Human", (g_emThingDir) World.RandomRange(1, 5), Powerlevel,
                    GameUlt.String2Enum<g_emNpcRichLable>(rachlable), 60f, atktime);
            }
            else
            {
                me.map.AddDelayEnemy("Human", 1, Powerlevel, delay * 600,
                    GameUlt.String2Enum<g_emNpcRichLable>(rachlable), atktime);
            }
        }

        /// <summary>
        /// The place handed to MapStoryMgr is secret.Place when a secret is set and the place field
        /// otherwise.
        /// </summary>
        public void TriggerStory(string name)
        {
            if (!test)
            {
                MapStoryMgr.Instance.TriggerStorySelection(name, me, this.secret != null ? secret.Place : place,
                    this.secret);
                this.jump = true;
            }
        }

        /// <summary>
        /// txt is filled in with string.Format, then passed through GameDefine.GetFixedStory with
        /// this NPC before it is appended; a placeholder index with no matching argument in objs
        /// makes string.Format throw a FormatException.
        /// </summary>
        public void AddMsg(string txt, params object[] objs)
        {
            if (!test)
            {
                GameDefine.AddTempDescLine(GameDefine.GetFixedStory(me, string.Format(txt, objs)));
            }
        }

        public void ShowMsgBox(string txt, string title)
        {
            if (!test)
            {
                Wnd_Message.Show(txt, 1, null, true, title);
            }
        }

        /// <summary>
        /// min and max go to World.RandomRange unchanged; RandomFloat does the same with floats.
        /// </summary>
        public int RandomInt(int min, int max)
        {
            return World.RandomRange(min, max);
        }

        public float RandomFloat(float min, float max)
        {
            return World.RandomRange(min, max);
        }


        public string GetGongName()
        {
            var g = me.PropertyMgr.Practice.Gong;
            return g?.Name;
        }

        /// <summary>
        /// An empty name comes back as null, so scripts see a single value for "nothing learned".
        /// </summary>
        public string GetRandomEsotericName()
        {
            var ename = me.PropertyMgr.Practice.RandomLearnedEsoteric();
            if (string.IsNullOrEmpty(ename))
            {
                return null;
            }

            return ename;
        }

        public bool IsLearnedEsoteric(string name)
        {
            return me.PropertyMgr.Practice.CheckIsLearnedEsoteric(name);
        }

        /// <summary>
        /// Only disciples learn. The system esoterica is looked up before learning, and only its
        /// DisplayName is used, in the message.
        /// </summary>
        public void LearnEsoteric(string name)
        {
            if (me.Rank != g_emNpcRank.Disciple)
            {
                return;
            }

            var ed = EsotericaMgr.Instance.GetSysEsoterica(name);
            me.PropertyMgr.Practice.LearnEsotericaEx(name, 0f, true);
            GameDefine.AddTempDescLine($"习得秘籍：[{ed.DisplayName}]");
        }

        /// <summary>
        /// The message shows the value that AddTreeExp returns, not v, formatted with F0; a return
        /// of 12.6 shows as 13.
        /// </summary>
        public void AddTreeExp(float v)
        {
            var value = me.PropertyMgr.Practice.AddTreeExp(v);
            GameDefine.AddTempDescLine($"获得参悟经验：{value:F0}点");
        }

        public int CheckItemEquptCount(string name, string tag = null, int tmin = 1, int tmax = 999)
        {
            return me.Equip.CheckEquptCount(name, tag, tmin, tmax);
        }

        /// <summary>
        /// With a name, p is the third argument and -1 the fourth. With an empty name, a value from
        /// World.RandomRange(-1000000, 1000000) is the third argument and p the fourth. A null item
        /// ends the call without a message.
        /// </summary>
        public void DropSpell(int level, string name, float p)
        {
            ItemThing it = null;
            if (!string.IsNullOrEmpty(name))
            {
                it = PracticeMgr.Instance.RandomSpellItem(null, name, p, -1, level);
            }
            else
            {
                it = PracticeMgr.Instance.RandomSpellItem(null, name, World.RandomRange(-1000000, 1000000), p, level);
            }

            if (it == null)
            {
                return;
            }

            if (me.IsHide == false)
            {
                me.map.DropItem(it, me.Key, true, true, false, true);
            }
            else
            {
                me.AddAwardItem(it);
            }

            var msg = $"获得符咒：{it.GetName()} X {it.Count}";
            GameDefine.AddTempDescLine(msg);
        }

        /// <summary>
        /// The item is created on World.Instance.map rather than me.map, and then dropped or
        /// awarded by the same IsHide rule as the other drops.
        /// </summary>
        public void DropEsoteric(string name)
        {
            var it = ThingMgr.Instance.AddSysEsotericaItem(0, name, World.Instance.map);
            if (it == null)
            {
                return;
            }

            if (me.IsHide == false)
            {
                me.map.DropItem(it, me.Key, true, true, false, true);
            }
            else
            {
                me.AddAwardItem(it);
            }

            var msg = $"获得秘籍：{it.GetName()} X {it.Count}";
            GameDefine.AddTempDescLine(msg);
        }

        /// <summary>
        /// kind 0 asks for a TreasureFabao and any other kind a FightFabao, in the range 0 to 12
        /// with quality q. name and desc replace the generated ones only when they are not empty.
        /// godcount is added to the item's Fabao before the item is dropped or awarded.
        /// </summary>
        public void DropFabao(int kind, string oitemname, string osutff = null, string name = null, string desc = null,
            float q = 0, int rate = 0, int godcount = 0)
        {
            var it = ItemRandomMachine.RandomFabao(kind == 0 ? g_emItemLable.TreasureFabao : g_emItemLable.FightFabao, 0, 12, q,
                oitemname, osutff, rate);
            if (it == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(name))
            {
                it.SetName(name);
            }

            if (!string.IsNullOrEmpty(desc))
            {
                it.SetDesc(desc);
            }

            it.Fabao.AddGodCount(godcount);
            if (me.IsHide == false)
            {
                me.map.DropItem(it, me.Key, true, true, false, true);
            }
            else
            {
                me.AddAwardItem(it);
            }

            var msg = $"{it.GetName()} X {it.Count}";
            GameDefine.AddTempDescLine(msg);
        }

        /// <summary>
        /// ArtIndex -1 or less sets no art data, 0 picks random art data for name, and n above 0
        /// asks GetArtData for index n - 1, so ArtIndex 2 reads index 1. A q of 0 or less keeps
        /// each item's quality. ListFix gathers the names and counts, and its ItemDid callback
        /// builds the single message line.
        /// </summary>
        public void DropAwardItem(string name, int count, string stuff = null, int ArtIndex = -1, float q = -1f)
        {
            ArtItemDef.ArtItemData artd = null;
            if (ArtIndex >= 0)
            {
                if (ArtIndex == 0)
                {
                    artd = ThingMgr.Instance.RandomArtData(name);
                }
                else
                {
                    artd = ThingMgr.Instance.GetArtData(name, ArtIndex - 1);
                }
            }

            List<ItemThing> items = me.map.DropItems(name, stuff, count, 0);
            if (items == null)
            {
                return;
            }

            string msg = string.Empty;
            ListFix fix = new ListFix();
            foreach (var item in items)
            {
                if (artd != null)
                {
                    item.SetArtData(artd);
                }

                if (q > 0)
                {
                    item.SetQuality(q);
                }

                if (me.IsHide == false)
                {
                    me.map.DropItem(item, me.Key, true, true, false, true);
                }
                else
                {
                    me.AddAwardItem(item);
                }

                fix.AddItem(item.GetName(), item.Count);
            }

            fix.ItemDid((n, value, des, d) => { msg += $"{n} X {value:N0}"; });
            GameDefine.AddTempDescLine(msg);
        }

        /// <summary>
        /// Each of the count rounds picks names in one of two ways. In mode 0, every entry is
        /// rolled on its own with World.RandomRate(Rate), so a round can add none, one or many
        /// names. In any other mode, a weighted pick adds at most one name. The chosen names are
        /// dropped only after all rounds.
        /// </summary>
        public void DropEsotericFromCache(List<ObnoVo.DropItemData> cache, int mode = 0, int count = 1)
        {
            if (cache == null)
            {
                return;
            }

            List<string> names = new List<string>();
            for (int i = 0; i < count; i++)
            {
                if (mode == 0)
                {
                    for (int j = 0; j < cache.Count; j++)
                    {
                        var dd = cache[j];
                        if (World.RandomRate(dd.Rate))
                        {
                            names.Add(dd.ThingDef);
                        }
                    }
                }
                else
                {
                    // Both passes skip entries with an empty ThingDef or a Rate of 0 or less, so
                    // the running total t ends exactly at the sum sp.
                    float sp = 0;
                    for (int j = 0; j < cache.Count; j++)
                    {
                        DropItemData dd = cache[j];
                        if (string.IsNullOrEmpty(dd.ThingDef))
                        {
                            continue;
                        }

                        if (dd.Rate <= 0)
                        {
                            continue;
                        }

                        sp += dd.Rate;
                    }

                    // Rates of 1 and 3 give sp 4. A roll of 2.5 passes the first entry (t 1) and
                    // picks the second (t 4 >= 2.5).
                    float rr = World.RandomRange(0, sp);
                    float t = 0f;
                    for (int j = 0; j < cache.Count; j++)
                    {
                        DropItemData dd = cache[j];
                        if (string.IsNullOrEmpty(dd.ThingDef))
                        {
                            continue;
                        }

                        if (dd.Rate <= 0)
                        {
                            continue;
                        }

                        t += dd.Rate;
                        if (t >= rr)
                        {
                            names.Add(dd.ThingDef);
                            break;
                        }
                    }
                }
            }

            // Each chosen name goes through DropEsoteric, which skips names that yield no item and
            // adds one message per item.
            foreach (var name in names)
            {
                DropEsoteric(name);
            }
        }
        
        /// <summary>
        /// An unknown gong name gives 0; otherwise the result is NpcPractice.GetFiveBaseEfficiency
        /// for this NPC.
        /// </summary>
        public float GetMatchingWithGong(string name)
        {
            var g = PracticeMgr.Instance.GetGongDef(name);
            if (g != null)
            {
                return NpcPractice.GetFiveBaseEfficiency(g, me);
            }

            return 0;
        }
        
        public bool IsLearnedMagic(string name)
        {
            return me.PropertyMgr.Practice.CheckMagic(name);
        }

        /// <summary>
        /// Each of the count rounds asks me.map.DropItems to roll the cache in the given mode; a
        /// round that returns null is skipped. All items are then tallied in one ListFix, and a
        /// single line is added even if nothing dropped.
        /// </summary>
        public void DropAwardItemFromCache(List<ObnoVo.DropItemData> cache, int mode = 0, int count = 1)
        {
            if (cache == null)
            {
                return;
            }

            ListFix fix = new ListFix();
            for (int i = 0; i < count; i++)
            {
                var items = me.map.DropItems(cache, me, 0, 1f, false, false, 0, mode);
                if (items == null)
                {
                    continue;
                }

                foreach (var item in items)
                {
                    if (me.IsHide == false)
                    {
                        me.map.DropItem(item, me.Key, true, true, false, false);
                    }
                    else
                    {
                        me.AddAwardItem(item);
                    }

                    fix.AddItem(item.GetName(), item.Count);
                }
            }

            var msg = string.Empty;
            fix.ItemDid((n, value, des, d) => { msg += $"{n} X {value:N0}"; });
            GameDefine.AddTempDescLine(msg);
        }


        public string GetSchoolName(int id)
        {
            var sc = SchoolGlobleMgr.Instance.GetSchoolData(id);
            return sc?.Name;
        }


        public float GetProperty(string name)
        {
            return me.GetProperty(name);
        }

        public void ModifierProperty(string name, float addv = 0, float addp = 0)
        {
            me.PropertyMgr.ModifierProperty(name, addv, addp);
        }

        /// <summary>
        /// lable must be a g_emItemLable member name; minr and maxr default to 0 and 12, the same
        /// range DropFabao uses.
        /// </summary>
        public void DropRandomItem(string lable, int minr = 0, int maxr = 12)
        {
            var it = ItemRandomMachine.RandomItem(GameUlt.String2Enum<g_emItemLable>(lable), minr, maxr);
            if (it == null)
            {
                return;
            }

            if (me.IsHide == false)
            {
                me.map.DropItem(it, me.Key, true, true, false, false);
            }
            else
            {
                me.AddAwardItem(it);
            }

            var msg = $"{it.GetName()} X {it.Count}";
            GameDefine.AddTempDescLine(msg);
        }

        public void AddSecret(int id)
        {
            MapStoryMgr.Instance.AddSecret(id);
        }

        /// <summary>
        /// One id is picked by index World.RandomRange(0, cache.Count) and added to the global
        /// MapStoryMgr; a null cache does nothing.
        /// </summary>
        public void AddSecretFromCache(List<int> cache)
        {
            if (cache == null)
            {
                return;
            }

            MapStoryMgr.Instance.AddSecret(cache[World.RandomRange(0, cache.Count)]);
        }

        /// <summary>
        /// Returns true and announces the place only when PlacesMgr.UnLockPlace gives back data. An
        /// empty name returns false without a message. Any other failure returns false and adds the
        /// "already known" line.
        /// </summary>
        public bool UnLockPlace(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            var pd = PlacesMgr.Instance.UnLockPlace(name);
            if (pd != null)
            {
                PlaceDef def = PlacesMgr.Instance.GetPlaceDef(name);
                var msg = $"发现新的地点：{def.DisplayName}";
                GameDefine.AddTempDescLine(msg);
                return true;
            }
            else
            {
                GameDefine.AddTempDescLine($"但是这个地点你已经知道了");
            }

            return false;
        }

        /// <summary>
        /// Each linked place goes through UnLockPlace, so every link that is already known adds its
        /// own "already known" line.
        /// </summary>
        public void OpenPlaceLinks(string place)
        {
            if (string.IsNullOrEmpty(place))
            {
                return;
            }

            PlaceDef def = PlacesMgr.Instance.GetPlaceDef(place);
            if (def.Links == null)
            {
                return;
            }

            foreach (var name in def.Links)
            {
                UnLockPlace(name);
            }
        }

        /// <summary>
        /// Makes count separate attempts. An empty name from GetRandomUnLockPlace makes UnLockPlace
        /// return false without a message.
        /// </summary>
        public void UnLockRandomChild(string place, int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                var name = PlacesMgr.Instance.GetRandomUnLockPlace(place);
                UnLockPlace(name);
            }
        }

        /// <summary>
        /// Replays the names in SchoolMgr.GongListBak through UnLockGong, which adds a line only
        /// for gongs that SchoolMgr reports as newly unlocked.
        /// </summary>
        public void UnLockOldGong()
        {
            if (SchoolMgr.Instance.GongListBak != null)
            {
                foreach (var gname in SchoolMgr.Instance.GongListBak)
                {
                    UnLockGong(gname);
                }
            }
        }

        public void UnLockGong(string name)
        {
            if (SchoolMgr.Instance.UnLockGong(name))
            {
                var g = PracticeMgr.Instance.GetGongDef(name);
                var msg = $"[color=#306BC7]获得了新的修炼功法：{g.DisplayName}[/color]";
                GameDefine.AddTempDescLine(msg);
            }
        }

        /// <summary>
        /// Unlike UnLockPlace, a place that is already known adds no line here. The name is picked
        /// by index World.RandomRange(0, cache.Count).
        /// </summary>
        public bool UnLockPlaceFromCache(List<string> cache)
        {
            if (cache != null)
            {
                var name = cache[World.RandomRange(0, cache.Count)];
                PlacesMgr.PlaceData pd = PlacesMgr.Instance.UnLockPlace(name);
                if (pd != null)
                {
                    PlaceDef def = PlacesMgr.Instance.GetPlaceDef(name);
                    var msg = $"发现新的地点：{def.DisplayName}";
                    GameDefine.AddTempDescLine(msg);
                    return true;
                }
            }

            return false;
        }

        public void UnLockPlaceFromSchool(int id)
        {
            var place = PlacesMgr.Instance.GetSchoolPlace(id);
            if (!string.IsNullOrEmpty(place))
            {
                UnLockPlace(place);
            }
        }

        /// <summary>
        /// Acts only on a disciple whose practice has TouchNeck set. Only Chance and Explore
        /// bottlenecks are broken here, and the line is added only when BrokenNeck returns true.
        /// </summary>
        public void NeckBroken()
        {
            if (me.Rank != g_emNpcRank.Disciple || !me.PropertyMgr.Practice.TouchNeck)
            {
                return;
            }

            var ns = me.PropertyMgr.Practice.CurNeck;
            if (ns != null)
            {
                if (ns.Kind == g_emGongBottleNeckType.Chance || ns.Kind == g_emGongBottleNeckType.Explore)
                {
                    if (me.PropertyMgr.Practice.BrokenNeck())
                    {
                        GameDefine.AddTempDescLine($"[{ns.DisplayName}]瓶颈已突破");
                    }
                }
            }
        }


        /// <summary>
        /// Non-disciples always get false; for disciples the result is their practice's TouchNeck
        /// flag.
        /// </summary>
        public bool IsTouchNeck()
        {
            if (me.Rank != g_emNpcRank.Disciple || !me.PropertyMgr.Practice.TouchNeck)
            {
                return false;
            }

            return me.PropertyMgr.Practice.TouchNeck;
        }
    }
}
