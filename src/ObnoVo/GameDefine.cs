/*
 * Holds the game's shared constants and small helpers. These are name and description tables keyed
 * by enums, balance tables indexed by mind state, realm, season or rank, and threshold tables
 * stored as SortedList that GetValueByMap reads by taking the value of the last key not above the
 * input. Rank-indexed arrays are built once during static initialization by ByRank from
 * dictionaries. Story text passes through two pieces of shared static state, the sTempDesc line
 * buffer and the sFixedStoryTempDic replacements, which callers fill, read through TempDesc or
 * GetFixedStory, and clear themselves. The remaining helpers format durations, paths, recipes and
 * wither reasons, roll body damage, rank bed and room sharing, and walk a grid line to test sight.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

namespace ObnoVo
{
    //游戏中的常量表与通用的小功能
    public static class GameDefine
    {
        /// <summary>
        /// Holds the display name and the best facing for one room kind, as filled in
        /// m_RoomKindData.
        /// </summary>
        public class RoomKindData
        {
            public string Name;
            public g_emThingDir Dir;    //该类房间最好的朝向
        }

        #region 通用
        //按阈值查表：取不大于value的最大阈值对应的值，小于所有阈值时取第一个
        public static T GetValueByMap<T>(SortedList<float, T> map, float value)
        {
            // Starting from the first value covers inputs below every key, while an empty map has
            // no Values[0] and throws. Keys are sorted ascending, so the loop keeps the value of
            // the last key that is not above the input. For example, GoldDanLevel with 11000
            // passes 10000, which holds 5, and stops at 12000, so the result is 5.
            T ret = map.Values[0];
            for (int i = 0; i < map.Count; i++)
            {
                if (value < map.Keys[i])
                    break;
                ret = map.Values[i];
            }
            return ret;
        }

        //数值、人物的属性名或者lua表达式
        public static float GetValueFromSting(string s, Npc npc)
        {
            // A null or empty string counts as 0 and does not touch the npc.
            if (string.IsNullOrEmpty(s))
                return 0f;
            float v;
            // A plain number is tried first, so "3" or "-0.5" never reaches the property or Lua
            // paths. Parsing uses the thread's current culture.
            if (float.TryParse(s, out v))
                return v;
            // A string shaped like an identifier (a letter, then letters, digits or underscores)
            // is read as a property name, for example Luck_2. Anything else, such as a+1 or 1x, is
            // run as Lua.
            bool property = char.IsLetter(s[0]);
            for (int i = 1; i < s.Length && property; i++)
                property = char.IsLetterOrDigit(s[i]) || s[i] == '_';
            if (property)
                return npc.GetProperty(s);
            // The Lua result goes through Convert.ToSingle, so a result that can't be converted to
            // a number throws here.
            return Convert.ToSingle(LuaMgr.Instance.NpcDoLuaWithResult(npc, s));
        }

        public static string BindUBBColor(Color c, string txt)
        {
            // Wraps the text in a UBB color tag, using the hex text that GameUlt.Color2HtmlString
            // gives for the color.
            return string.Format("[color=#{0}]{1}[/color]", GameUlt.Color2HtmlString(c), txt);
        }

        public static string Time2String(float second, bool showhour = true)
        {
            // Negative durations are shown as zero.
            if (second < 0)
                second = 0;
            // Game time runs 25 seconds per hour and 24 hours per day, which is 600 seconds. The
            // unit shown is a two-hour period, hence the division by 2 below. For example, 1300 s
            // gives 52 hours, which is 2 days and 4 hours, shown as 2天2时辰.
            int hours = (int)(second / 25f);                //一小时25秒，一天600秒
            int days = hours / 24;
            hours %= 24;
            if (days > 0)
                return showhour && hours > 0 ? string.Format("{0}天{1}时辰", days, hours / 2) : string.Format("{0}天", days);
            // For less than a day with showhour false, at least one period is printed, so 30 s
            // gives 1时辰. With showhour true, periods are printed from two hours up, and anything
            // shorter gets the "less than one period" text.
            if (!showhour || hours >= 2)
                return string.Format("{0}时辰", Mathf.Max(1, hours / 2));
            return "不足一个时辰";
        }

        public static string GetFixedPath(string path, int index = -1)
        {
            // A path without a {0} slot comes back unchanged and the index is ignored. Otherwise a
            // negative index, including the default -1, is formatted as 0.
            if (string.IsNullOrEmpty(path) || !path.Contains("{0}"))
                return path;
            return string.Format(path, Mathf.Max(0, index));
        }
        #endregion

        #region 故事文本
        /// <summary>
        /// Shared buffer for a multi-line description. Callers append with AddTempDescLine, read
        /// TempDesc, and must call ClearTempDesc before starting the next description, or the old
        /// lines carry over.
        /// </summary>
        static StringBuilder sTempDesc = new StringBuilder();
        /// <summary>
        /// Tag-to-text replacements that every GetFixedStory call applies until
        /// ClearFixedStoryTempDic runs. A key added twice keeps the later value.
        /// </summary>
        static Dictionary<string, string> sFixedStoryTempDic = new Dictionary<string, string>();

        public static string TempDesc
        {
            // Each read builds a new string and leaves the buffer as it is.
            get { return sTempDesc.ToString(); }
        }

        public static void AddTempDescLine(string line)
        {
            // Empty lines are skipped without adding a separator, and "\n" is placed only between
            // lines, so the text never starts or ends with a newline.
            if (string.IsNullOrEmpty(line))
                return;
            if (sTempDesc.Length > 0)
                sTempDesc.Append("\n");
            sTempDesc.Append(line);
        }

        public static void ClearTempDesc()
        {
            // Setting Length to 0 empties the builder but keeps its capacity for reuse.
            sTempDesc.Length = 0;
        }

        public static void AddFixedStoryTempDic(string key, string value)
        {
            // Uses indexer assignment, so a repeated key overwrites the old value instead of
            // throwing.
            sFixedStoryTempDic[key] = value;
        }

        public static void ClearFixedStoryTempDic()
        {
            sFixedStoryTempDic.Clear();
        }

        //替换文本中的[SCHOOL][PLACE]等标签，并按人物解析故事标签
        public static string GetFixedStory(Npc npc, string txt, Npc him = null, string ex = null, string displayPlace = null, Dictionary<string, string> other = null)
        {
            // Null or empty text is returned as is.
            if (string.IsNullOrEmpty(txt))
                return txt;
            // Replacements run in a fixed order: [PLACE] first, then the caller's own pairs, then
            // the shared temp pairs, and only then story-tag parsing. A value inserted by an
            // earlier step can itself contain a key that a later step replaces.
            if (displayPlace != null)
                txt = txt.Replace("[PLACE]", displayPlace);
            if (other != null)
            {
                // Pairs are applied in the dictionary's enumeration order, so the result for
                // overlapping keys depends on that order.
                foreach (var kv in other)
                    txt = txt.Replace(kv.Key, kv.Value);
            }
            foreach (var kv in sFixedStoryTempDic)
                txt = txt.Replace(kv.Key, kv.Value);
            // Tag parsing runs only when there is an npc and a '[' remains. If the parser returns
            // null or empty, the text with only the plain replacements is returned instead.
            if (npc != null && txt.Contains("["))
            {
                string s = GMyUBB.inst.ParseStory(txt, npc, him, ex);
                if (!string.IsNullOrEmpty(s))
                    return s;
            }
            return txt;
        }

        public static string GetBackStoryLogicDesc(NpcBackstoryData story)
        {
            // Lists every nonzero base-property change and skill change on its own line. Each line
            // begins with "\n", so a non-empty result starts with a newline.
            string ret = string.Empty;
            for (int i = 0; i < story.BaseProperty.Length; i++)
            {
                if (story.BaseProperty[i] != 0)
                    ret += string.Format("\n{0}{1:+#;-#}", GetBasePropertyName((g_emNpcBasePropertyType)i), story.BaseProperty[i]);
            }
            // Skill index 0 is the "none" entry and is skipped. The loop stops at whichever ends
            // first, the array or the skill enum's _Count.
            for (int i = 1; i < story.SkillLevel.Length && i < (int)g_emNpcSkillType._Count; i++)
            {
                if (story.SkillLevel[i] != 0)
                    ret += string.Format("\n{0}{1:+#;-#}", GetSkillName((g_emNpcSkillType)i), story.SkillLevel[i]);
            }
            return ret;
        }
        #endregion

        #region 人物
        public static string GetBasePropertyName(g_emNpcBasePropertyType type)
        {
            switch (type)
            {
                case g_emNpcBasePropertyType.Perception: return "感知";
                case g_emNpcBasePropertyType.Physique: return "体魄";
                case g_emNpcBasePropertyType.Charisma: return "魅力";
                case g_emNpcBasePropertyType.Intelligence: return "悟性";
                case g_emNpcBasePropertyType.Luck: return "机缘";
                case g_emNpcBasePropertyType.Pain: return "疼痛";
                case g_emNpcBasePropertyType.Consciousness: return "意识";
                case g_emNpcBasePropertyType.Meridian: return "经脉";
                case g_emNpcBasePropertyType.Movement: return "活动";
                case g_emNpcBasePropertyType.Operation: return "操作";
                case g_emNpcBasePropertyType.Feeling: return "感受";
            }
            // Any type without a case falls back to its enum name.
            return type.ToString();
        }

        public static string[] BasePDesc = new string[]
        {
            "感知影响人物的观察、社交与战斗中的命中。",
            "体魄影响人物的生命、负重与劳作的效率。",
            "魅力影响人物的社交与他人对其的好感。",
            "悟性影响人物学习技能与参悟功法的速度。",
            "机缘影响人物的奇遇与各种事件的成败。",
            "潜力决定了人物各项能力的成长上限。",
        };

        /// <summary>
        /// Both name arrays are indexed by the skill enum's int value and have the same length and
        /// order, with index 0 as the "none" text. Keep them in step when adding a skill.
        /// </summary>
        static string[] sSkillNames = new string[] { "无", "战斗", "气功", "社交", "医术", "烹饪", "建造", "种植", "采矿", "艺术", "手工", "斗法", "丹器", "法宝", "神通", "护体" };
        static string[] sSkillDiscipleNames = new string[] { "无", "武学", "炼气", "论道", "岐黄", "膳道", "营造", "灵植", "探矿", "琴棋", "匠艺", "斗法", "丹器", "法宝", "神通", "护体" };

        public static string GetSkillName(g_emNpcSkillType type, bool disciple = false)
        {
            int i = (int)type;
            // Values outside the arrays fall back to the enum name rather than throwing.
            if (i < 0 || i >= sSkillNames.Length)
                return type.ToString();
            return disciple ? sSkillDiscipleNames[i] : sSkillNames[i];
        }

        public static string GetSkillIcon(g_emNpcSkillType type, bool disciple = false)
        {
            // The icon path is built from the lower-cased enum name, so Fight gives
            // res/Sprs/ui/skill_fight.
            return string.Format("res/Sprs/ui/skill_{0}", type.ToString().ToLower());
        }

        public static string GetSkillDesc(g_emNpcSkillType type, Npc npc)
        {
            // Disciples get the alternative skill names. With no npc only the name is returned,
            // because the level is read from the npc's skill data.
            string name = GetSkillName(type, npc != null && npc.IsDisciple);
            if (npc == null)
                return name;
            return string.Format("{0} 等级:{1}", name, npc.PropertyMgr.SkillData.GetSkillLevel(type));
        }

        //工作关联的技能
        public static Dictionary<g_emBehaviourWorkKind, g_emNpcSkillType> BehaviourLinkSkill = new Dictionary<g_emBehaviourWorkKind, g_emNpcSkillType>
        {
            { g_emBehaviourWorkKind.Hunting, g_emNpcSkillType.Fight },
            { g_emBehaviourWorkKind.Treat, g_emNpcSkillType.Medicine },
            { g_emBehaviourWorkKind.Mine, g_emNpcSkillType.Mining },
            { g_emBehaviourWorkKind.Cooking, g_emNpcSkillType.Cooking },
            { g_emBehaviourWorkKind.Build, g_emNpcSkillType.Building },
            { g_emBehaviourWorkKind.Smithing, g_emNpcSkillType.Manual },
            { g_emBehaviourWorkKind.Sew, g_emNpcSkillType.Manual },
            { g_emBehaviourWorkKind.Handwork, g_emNpcSkillType.Art },
            { g_emBehaviourWorkKind.Plant, g_emNpcSkillType.Farming },
            { g_emBehaviourWorkKind.Cutoff, g_emNpcSkillType.Farming },
        };
        /// <summary>
        /// Refers to the same dictionary object as BehaviourLinkSkill, not a copy, so adding or
        /// changing an entry through either name changes both.
        /// </summary>
        public static Dictionary<g_emBehaviourWorkKind, g_emNpcSkillType> BehaviourWorkSkilldescDic = BehaviourLinkSkill;

        /// <summary>
        /// Display names for work kinds. Any kind missing here falls back to its enum name in
        /// GetWorkName.
        /// </summary>
        static Dictionary<g_emBehaviourWorkKind, string> sWorkNames = new Dictionary<g_emBehaviourWorkKind, string>
        {
            { g_emBehaviourWorkKind.None, "无" },
            { g_emBehaviourWorkKind.OutFire, "灭火" },
            { g_emBehaviourWorkKind.Xiulian, "修炼" },
            { g_emBehaviourWorkKind.Rest, "休息" },
            { g_emBehaviourWorkKind.Clean, "清洁" },
            { g_emBehaviourWorkKind.Care, "照料" },
            { g_emBehaviourWorkKind.Carry, "搬运" },
            { g_emBehaviourWorkKind.Hunting, "狩猎" },
            { g_emBehaviourWorkKind.Treat, "医疗" },
            { g_emBehaviourWorkKind.Mine, "采矿" },
            { g_emBehaviourWorkKind.Cooking, "烹饪" },
            { g_emBehaviourWorkKind.Build, "建造" },
            { g_emBehaviourWorkKind.Smithing, "锻造" },
            { g_emBehaviourWorkKind.Sew, "裁缝" },
            { g_emBehaviourWorkKind.Handwork, "手工" },
            { g_emBehaviourWorkKind.Plant, "种植" },
            { g_emBehaviourWorkKind.Cutoff, "砍伐" },
        };

        public static Dictionary<g_emBehaviourWorkKind, string> workBehaviourDesc = new Dictionary<g_emBehaviourWorkKind, string>
        {
            { g_emBehaviourWorkKind.None, string.Empty },
            { g_emBehaviourWorkKind.OutFire, "扑灭门派中的火焰。" },
            { g_emBehaviourWorkKind.Xiulian, "打坐修炼，提升修为。" },
            { g_emBehaviourWorkKind.Rest, "休息以恢复体力。" },
            { g_emBehaviourWorkKind.Clean, "清扫门派中的污秽。" },
            { g_emBehaviourWorkKind.Care, "照料卧床的伤病者。" },
            { g_emBehaviourWorkKind.Carry, "把物品搬运到需要的地方。" },
            { g_emBehaviourWorkKind.Hunting, "猎杀野兽，获取肉食和皮毛。" },
            { g_emBehaviourWorkKind.Treat, "为伤病者治疗。" },
            { g_emBehaviourWorkKind.Mine, "开采矿石和岩石。" },
            { g_emBehaviourWorkKind.Cooking, "烹饪食物，炼制丹药。" },
            { g_emBehaviourWorkKind.Build, "建造和拆除建筑。" },
            { g_emBehaviourWorkKind.Smithing, "锻造兵器和器具。" },
            { g_emBehaviourWorkKind.Sew, "缝制衣物。" },
            { g_emBehaviourWorkKind.Handwork, "制作木石器具和艺术品。" },
            { g_emBehaviourWorkKind.Plant, "播种和收获作物。" },
            { g_emBehaviourWorkKind.Cutoff, "砍伐树木。" },
        };

        public static string GetWorkName(g_emBehaviourWorkKind kind, bool skill = true)
        {
            string name;
            // Unlisted kinds use their enum name.
            if (!sWorkNames.TryGetValue(kind, out name))
                name = kind.ToString();
            g_emNpcSkillType sk;
            // The linked skill's name is appended only when it differs from the work name.
            // Smithing gives 锻造(手工) and Hunting gives 狩猎(战斗), while Mine stays 采矿 because its
            // skill has the same name. The comparison uses the plain, non-disciple skill names.
            if (skill && BehaviourLinkSkill.TryGetValue(kind, out sk) && GetSkillName(sk) != name)
                name = string.Format("{0}({1})", name, GetSkillName(sk));
            return name;
        }

        public static string GetWork(int kind)
        {
            // Casts a raw int to the work enum and returns the bare name without the skill suffix.
            // An int with no enum member shows as its number, through the enum's ToString.
            return GetWorkName((g_emBehaviourWorkKind)kind, false);
        }

        //生产类型对应的工作
        public static Dictionary<g_emProduceKind, g_emBehaviourWorkKind> ProdeceLinkWork = new Dictionary<g_emProduceKind, g_emBehaviourWorkKind>
        {
            { g_emProduceKind.None, g_emBehaviourWorkKind.None },
            { g_emProduceKind.Cooking, g_emBehaviourWorkKind.Cooking },
            { g_emProduceKind.Smithing, g_emBehaviourWorkKind.Smithing },
            { g_emProduceKind.Handwork, g_emBehaviourWorkKind.Handwork },
            { g_emProduceKind.Sew, g_emBehaviourWorkKind.Sew },
            { g_emProduceKind.StoneWork, g_emBehaviourWorkKind.Handwork },
            { g_emProduceKind.DrugProduct, g_emBehaviourWorkKind.Treat },
            { g_emProduceKind.CutWood, g_emBehaviourWorkKind.Handwork },
            { g_emProduceKind.RefiningDan, g_emBehaviourWorkKind.Cooking },
        };

        public static Dictionary<g_emBodyPartKind, string> BodyPartTxt = new Dictionary<g_emBodyPartKind, string>
        {
            { g_emBodyPartKind.None, "全身" },
            { g_emBodyPartKind.Any, "任意" },
            { g_emBodyPartKind.Bone, "骨骼" },
            { g_emBodyPartKind.Flesh, "血肉" },
            { g_emBodyPartKind.Organ, "脏腑" },
            { g_emBodyPartKind.Meridian, "经脉" },
            { g_emBodyPartKind.Body, "躯干" },
            { g_emBodyPartKind.Head, "头部" },
        };

        //按伤害包给人物造成伤病，每项以其Rate*ratep的概率发生
        public static void RandomDamage(Npc npc, List<NpcDamagePackUnit> damages, float p, string from = null, bool makemood = true, float ratep = 1f)
        {
            // Does nothing for a null npc, a null list or a dead npc.
            if (npc == null || damages == null || npc.IsDeath)
                return;
            for (int i = 0; i < damages.Count; i++)
            {
                NpcDamagePackUnit u = damages[i];
                // Each unit rolls on its own, with its Rate scaled by ratep, so one call can add
                // several damages or none.
                if (!World.RandomRate(u.Rate * ratep))
                    continue;
                // The body part is picked at random within the unit's Part. If no part is found,
                // that unit is skipped and the loop goes on.
                NpcBodyData.NpcBodyPart part = npc.PropertyMgr.BodyData.RandomPart(u.Part);
                if (part == null)
                    continue;
                // The damage amount is p times the unit's Value, so p 2 and Value 5 give 10.
                NpcBodyData.NpcDamage d = npc.PropertyMgr.BodyData.AddDamage(part, u.Name, p * u.Value, makemood);
                // The source text is stored only when a damage was actually created and a source
                // was given.
                if (d != null && from != null)
                    d.From = from;
            }
        }

        //同床的人：0不该同床 1独自 2夫妻 3情人
        public static int CanShareThisBed(BuildingThing bed, Npc npc)
        {
            // The rank starts at 1, meaning alone, and the npc's own entry in Owners is skipped.
            int rank = 1;
            foreach (Npc other in bed.Owners)
            {
                if (other == npc)
                    continue;
                // Relations are read from the npc's side toward each of the other owners.
                List<string> rs = npc.PropertyMgr.RelationData.GetRelationShip(other);
                // Any spouse sets the rank to 2. A lover sets it to 3 only if no spouse has been
                // found yet, so a spouse outranks lovers whatever the order. For example, the
                // owners self, a lover and a spouse give 3 and then 2. An owner who is neither
                // returns 0 at once.
                if (rs != null && rs.Contains("Spouse"))
                    rank = 2;
                else if (rs != null && rs.Contains("Lover"))
                    rank = rank == 2 ? 2 : 3;
                else
                    return 0;
            }
            // Reached only when every other owner is a spouse or a lover, or when there are no
            // other owners, which gives 1.
            return rank;
        }

        public static bool CanShareThisRoom(AreaRoom room, Npc npc)
        {
            // A null room can't be shared.
            if (room == null)
                return false;
            foreach (Npc other in room.m_lisOwner)
            {
                if (other == npc)
                    continue;
                List<string> rs = npc.PropertyMgr.RelationData.GetRelationShip(other);
                // A single owner without a Spouse or Lover tie makes the room unshareable. An
                // owner list with no one else in it allows sharing.
                if (rs == null || (!rs.Contains("Spouse") && !rs.Contains("Lover")))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Keyed by a relation level from -3 to 3. Each row holds seven weights in the order of the
        /// header comment, and every row's values add up to 100.
        /// </summary>
        public static Dictionary<int, float[]> SocialContactRate = new Dictionary<int, float[]>
        {   //打招呼 交谈 深谈 冷落 争吵 侮辱 打架(累计百分比)
            { -3, new float[] { 5, 5, 0, 30, 30, 20, 10 } },
            { -2, new float[] { 10, 10, 0, 30, 30, 15, 5 } },
            { -1, new float[] { 20, 20, 5, 30, 20, 5, 0 } },
            { 0, new float[] { 30, 40, 10, 15, 5, 0, 0 } },
            { 1, new float[] { 20, 50, 20, 10, 0, 0, 0 } },
            { 2, new float[] { 10, 50, 35, 5, 0, 0, 0 } },
            { 3, new float[] { 5, 45, 50, 0, 0, 0, 0 } },
        };
        /// <summary>
        /// Two weights per relation level, rising from the lowest level to the highest.
        /// </summary>
        public static Dictionary<int, float[]> LoverSocialContactRate = new Dictionary<int, float[]>
        {   //亲密 温柔
            { -3, new float[] { 0, 0 } },
            { -2, new float[] { 0, 5 } },
            { -1, new float[] { 5, 10 } },
            { 0, new float[] { 10, 20 } },
            { 1, new float[] { 20, 30 } },
            { 2, new float[] { 30, 40 } },
            { 3, new float[] { 40, 50 } },
        };
        public static Dictionary<int, float[]> LikeSocialContactRate = new Dictionary<int, float[]>
        {   //表白 娱乐
            { -3, new float[] { 0, 0 } },
            { -2, new float[] { 0, 5 } },
            { -1, new float[] { 0, 10 } },
            { 0, new float[] { 2, 20 } },
            { 1, new float[] { 5, 30 } },
            { 2, new float[] { 10, 40 } },
            { 3, new float[] { 20, 40 } },
        };

        //师承关系[辈分差][同宗程度]
        public static Dictionary<int, string[]> ApprenticeRelations = new Dictionary<int, string[]>
        {
            { -2, new string[] { "PracticeMasterMaster", "PracticeMasterMaster", "PracticeOtherMasterMaster", "PracticeOtherMasterMaster", "PracticeOtherMasterMaster" } },
            { -1, new string[] { "PracticeMaster", "PracticeMaster", "PracticeOtherMaster", "PracticeOtherMaster", "PracticeOtherMaster" } },
            { 0, new string[] { "PracticeBrother", "PracticeBrother", "PracticeOtherBrother", "PracticeOtherBrother", "PracticeOtherBrother" } },
            { 1, new string[] { "PracticeChild", "PracticeChild", "PracticeOtherChild", "PracticeOtherChild", "PracticeOtherChild" } },
            { 2, new string[] { "PracticeChildChild", "PracticeChildChild", "PracticeOtherChildChild", "PracticeOtherChildChild", "PracticeOtherChildChild" } },
        };

        //开局的新手弟子 性别 姓 名
        public static string[][] NewbeeNpcs = new string[][]
        {
            new string[] { "1", "李", "青云" },
            new string[] { "2", "苏", "婉儿" },
            new string[] { "1", "王", "大壮" },
            new string[] { "2", "林", "小雨" },
        };

        //按财富等级装备人物：品质加成下限 上限 最低品阶 最高品阶
        public static Dictionary<g_emNpcRichLable, float[]> mapNpcMakeRichData = new Dictionary<g_emNpcRichLable, float[]>
        {
            { g_emNpcRichLable.Poorest, new float[] { 0f, 0.1f, 0, 1 } },
            { g_emNpcRichLable.Poor, new float[] { 0f, 0.2f, 0, 2 } },
            { g_emNpcRichLable.Normal, new float[] { 0.1f, 0.3f, 1, 4 } },
            { g_emNpcRichLable.Rich, new float[] { 0.2f, 0.5f, 3, 6 } },
            { g_emNpcRichLable.Richest, new float[] { 0.4f, 0.8f, 5, 9 } },
        };

        //敌人强度：总战力下限 上限 最高境界 领头数 领头境界上限 领头装备品质加成(百分比) 领头每岁灵气上限
        public static List<int[]> mapPowerLevel2Data = new List<int[]>
        {
            new int[] { 1, 3, 0, 0, 0, 0, 0 },
            new int[] { 3, 6, 1, 0, 0, 0, 0 },
            new int[] { 5, 10, 2, 1, 2, 5, 1 },
            new int[] { 10, 20, 3, 1, 3, 10, 2 },
            new int[] { 20, 40, 4, 2, 4, 15, 3 },
            new int[] { 40, 80, 6, 2, 6, 20, 5 },
            new int[] { 80, 160, 8, 3, 8, 30, 8 },
            new int[] { 160, 320, 10, 3, 10, 40, 12 },
            new int[] { 320, 640, 12, 4, 12, 50, 20 },
        };

        //逻辑境界对应的战力
        public static int GetNpcGongPower(int level)
        {
            // Power doubles with each realm level. Level 0 or below gives 1, and level 3 gives 8.
            // The shift is capped at 20, which is 1048576, so the result stays well inside int.
            if (level <= 0)
                return 1;
            return 1 << Mathf.Min(level, 20);
        }
        #endregion

        #region 心境
        /// <summary>
        /// Eight mind states, from index 0 (worst) to 7 (best). Every MindState2* array here has
        /// eight entries in that order, with the calm state at index 3 holding 1 for factors and 0
        /// for Demon and Refining.
        /// </summary>
        public static string[] MindState2Txt = new string[] { "崩溃", "烦躁", "低落", "平静", "安定", "愉悦", "空明", "通透" };
        public static string[] MindState2MoodName = new string[] { "MindState0", "MindState1", "MindState2", "MindState3", "MindState4", "MindState5", "MindState6", "MindState7" };
        public static float[] MindState2PracticeSpeed = new float[] { 0.2f, 0.5f, 0.8f, 1f, 1.1f, 1.2f, 1.4f, 1.6f };
        public static float[] MindState2TreeExp = new float[] { 0.2f, 0.5f, 0.8f, 1f, 1.1f, 1.2f, 1.4f, 1.6f };
        public static float[] MindState2BrokenNeck = new float[] { 0.7f, 0.8f, 0.9f, 1f, 1.05f, 1.1f, 1.15f, 1.2f };
        public static float[] MindState2GoldDan = new float[] { 0.5f, 0.7f, 0.9f, 1f, 1.05f, 1.1f, 1.2f, 1.3f };
        /// <summary>
        /// Demon goes the other way from the factors: the bad states hold positive values, the good
        /// states negative ones, and the calm state holds 0.
        /// </summary>
        public static float[] MindState2Demon = new float[] { 3f, 1.5f, 0.5f, 0f, -0.5f, -1f, -1.5f, -2f };
        public static float[] MindState2Refining = new float[] { -0.3f, -0.2f, -0.1f, 0f, 0.05f, 0.1f, 0.15f, 0.2f };
        public static float[] MindState2RefiningRate = new float[] { 0.5f, 0.7f, 0.9f, 1f, 1.05f, 1.1f, 1.2f, 1.3f };
        //心境每秒的变化[心境等级][修炼行为]，正数为下降
        public static float[][] MindStateChangeSpeeds = new float[][]
        {   //无 修炼 静思 练习功法
            new float[] { -0.02f, 0f, -0.05f, 0f },
            new float[] { -0.01f, 0.005f, -0.04f, 0.005f },
            new float[] { -0.005f, 0.01f, -0.03f, 0.01f },
            new float[] { 0f, 0.01f, -0.02f, 0.01f },
            new float[] { 0.005f, 0.015f, -0.01f, 0.015f },
            new float[] { 0.01f, 0.02f, -0.005f, 0.02f },
            new float[] { 0.015f, 0.025f, 0f, 0.025f },
            new float[] { 0.02f, 0.03f, 0.01f, 0.03f },
        };
        //弟子的修炼安排[修炼行为][修炼 练功 娱乐, 心境等级]
        public static float[][,] MindState2Job = new float[][,]
        {
            new float[,] { { 0.3f, 0.5f, 0.6f, 0.7f, 0.7f, 0.7f, 0.8f, 0.8f }, { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.1f, 0.1f }, { 0.5f, 0.3f, 0.2f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f } },
            new float[,] { { 0.4f, 0.6f, 0.8f, 0.9f, 0.9f, 0.9f, 0.95f, 0.95f }, { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f }, { 0.6f, 0.4f, 0.2f, 0.1f, 0.1f, 0.1f, 0.05f, 0.05f } },
            new float[,] { { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f }, { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f }, { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f } },
            new float[,] { { 0.1f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f }, { 0.4f, 0.6f, 0.7f, 0.75f, 0.75f, 0.75f, 0.8f, 0.8f }, { 0.5f, 0.2f, 0.1f, 0.05f, 0.05f, 0.05f, 0f, 0f } },
        };
        #endregion

        #region 修炼
        public static Dictionary<g_emGongStageLevel, string> GongStageLevelTxt = new Dictionary<g_emGongStageLevel, string>
        {
            { g_emGongStageLevel.None, "凡人" },
            { g_emGongStageLevel.Qi, "炼气" },
            { g_emGongStageLevel.Dan1, "金丹" },
            { g_emGongStageLevel.Dan2, "元婴" },
            { g_emGongStageLevel.God, "化神" },
            { g_emGongStageLevel.God2, "天人" },
        };

        //逻辑境界(1-12)对应的大境界
        public static g_emGongStageLevel GetGongStageLevel(int level)
        {
            // Levels fall into bands of three: 1 to 3 is Qi, 4 to 6 is Dan1 and 7 to 9 is Dan2. A
            // level of 0 or below is mortal.
            if (level <= 0)
                return g_emGongStageLevel.None;
            if (level <= 3)
                return g_emGongStageLevel.Qi;
            if (level <= 6)
                return g_emGongStageLevel.Dan1;
            if (level <= 9)
                return g_emGongStageLevel.Dan2;
            // Level 10 and above all map to God, so God2 is never returned here.
            return g_emGongStageLevel.God;
        }

        public static int RandomGLevelFromGongLevel(g_emGongStageLevel level)
        {
            // Picks a level inside the stage's band, the reverse of GetGongStageLevel. The upper
            // argument is one past the band, as when NpcStoryDefine passes an array length, so Qi
            // gives 1 to 3. God2 is fixed at 12, and any other stage gives 0.
            switch (level)
            {
                case g_emGongStageLevel.Qi: return World.RandomRange(1, 4);
                case g_emGongStageLevel.Dan1: return World.RandomRange(4, 7);
                case g_emGongStageLevel.Dan2: return World.RandomRange(7, 10);
                case g_emGongStageLevel.God: return World.RandomRange(10, 13);
                case g_emGongStageLevel.God2: return 12;
            }
            return 0;
        }

        //境界提升时随机学会的功法树节点数[下限,上限)
        public static int[][] StageLevel2RandomSkillPoint = new int[][]
        {
            new int[] { 0, 0 },
            new int[] { 0, 2 },
            new int[] { 1, 3 },
            new int[] { 2, 4 },
            new int[] { 3, 5 },
            new int[] { 4, 6 },
        };
        //击杀敌人获得的参悟值[大境界]
        public static float[] TREEEXP_KILL = new float[] { 5f, 10f, 20f, 40f, 80f, 160f };

        public static Dictionary<g_emPracticeResourceType, string> PracticeResourcTxts = new Dictionary<g_emPracticeResourceType, string>
        {
            { g_emPracticeResourceType.None, "无" },
            { g_emPracticeResourceType.Ling, "灵气" },
            { g_emPracticeResourceType.Experience, "历练" },
            { g_emPracticeResourceType.Understand, "悟性" },
            { g_emPracticeResourceType.Stage, "修为" },
            { g_emPracticeResourceType.Age, "寿元" },
        };

        //金丹品级(一品最好)的灵气下限
        public static float[] GoldDanValue = new float[] { 18000f, 16000f, 14000f, 12000f, 10000f, 8000f, 6000f, 4000f, 2000f };
        /// <summary>
        /// Read through GetValueByMap. Grade 1 is best and needs 18000, each grade below needs 2000
        /// less, and anything under 4000 is grade 9, so 9000 gives grade 6. GoldDanValue holds the
        /// same thresholds by grade, with index 0 for grade 1.
        /// </summary>
        public static SortedList<float, float> GoldDanLevel = new SortedList<float, float>
        {
            { float.MinValue, 9 }, { 4000f, 8 }, { 6000f, 7 }, { 8000f, 6 }, { 10000f, 5 }, { 12000f, 4 }, { 14000f, 3 }, { 16000f, 2 }, { 18000f, 1 },
        };
        //金丹对突破的影响[品级][元婴前,元婴后]
        public static float[][] GlodDanEffectBroken = new float[][]
        {
            new float[] { 1f, 1f },
            new float[] { 1.5f, 1.3f },
            new float[] { 1.4f, 1.2f },
            new float[] { 1.3f, 1.1f },
            new float[] { 1.2f, 1f },
            new float[] { 1.1f, 0.9f },
            new float[] { 1f, 0.8f },
            new float[] { 0.9f, 0.6f },
            new float[] { 0.8f, 0.4f },
            new float[] { 0.7f, 0.2f },
        };

        //所在处五行之力与修炼效率、突破成功率
        public static SortedList<float, float> ElementPower2PracticeEfficiency = new SortedList<float, float>
        {
            { float.MinValue, 0.5f }, { 0f, 0.8f }, { 0.2f, 1f }, { 0.5f, 1.2f }, { 1f, 1.5f },
        };
        /// <summary>
        /// A threshold table like the efficiency table above. Power 0.3 gives efficiency 1 there
        /// and 0 here, and negative power gives 0.5 there and -0.2 here.
        /// </summary>
        public static SortedList<float, float> ElementPower2BrokenRate = new SortedList<float, float>
        {
            { float.MinValue, -0.2f }, { 0f, -0.1f }, { 0.2f, 0f }, { 0.5f, 0.05f }, { 1f, 0.1f },
        };
        /// <summary>
        /// Mood names by practice ling: under 50 gives the first name, 50 up to 150 the second, 150
        /// up to 300 the third, and 300 or more the last.
        /// </summary>
        public static SortedList<float, string> PracticeLing2MoonNameMap = new SortedList<float, string>
        {
            { float.MinValue, "PracticeLing1" }, { 50f, "PracticeLing2" }, { 150f, "PracticeLing3" }, { 300f, "PracticeLing4" },
        };
        public static SortedList<float, string> PracticeElement2MoonNameMap = new SortedList<float, string>
        {
            { float.MinValue, "PracticeElement1" }, { 0.2f, "PracticeElement2" }, { 0.5f, "PracticeElement3" }, { 1f, "PracticeElement4" },
        };
        //季节对修炼和突破的影响[五行-1，混沌不受季节影响][季节点0-8：春初 春末 夏初 夏末 秋初 秋末 冬初 冬末 春初]
        public static float[][] mapSeasonPractice = new float[][]
        {
            new float[] { 0.9f, 0.9f, 0.8f, 0.8f, 1.2f, 1.2f, 1f, 1f, 0.9f },
            new float[] { 1.2f, 1.2f, 1f, 1f, 0.9f, 0.9f, 0.8f, 0.8f, 1.2f },
            new float[] { 1f, 1f, 0.9f, 0.9f, 0.8f, 0.8f, 1.2f, 1.2f, 1f },
            new float[] { 1f, 1f, 1.2f, 1.2f, 0.9f, 0.9f, 0.8f, 0.8f, 1f },
            new float[] { 1f, 1f, 1.1f, 1.1f, 1f, 1f, 0.9f, 0.9f, 1f },
            new float[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f },
        };
        /// <summary>
        /// Same shape as mapSeasonPractice: six rows and nine season points, with the last column
        /// repeating the first in every row so the year closes. Here 0 is neutral, where
        /// mapSeasonPractice uses 1.
        /// </summary>
        public static float[][] mapSeasonBroken = new float[][]
        {
            new float[] { 0f, 0f, -0.05f, -0.05f, 0.1f, 0.1f, 0.05f, 0.05f, 0f },
            new float[] { 0.1f, 0.1f, 0.05f, 0.05f, 0f, 0f, -0.05f, -0.05f, 0.1f },
            new float[] { 0.05f, 0.05f, 0f, 0f, -0.05f, -0.05f, 0.1f, 0.1f, 0.05f },
            new float[] { 0.05f, 0.05f, 0.1f, 0.1f, 0f, 0f, -0.05f, -0.05f, 0.05f },
            new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.05f, 0.05f, 0f, 0f, 0.05f },
            new float[] { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f },
        };
        //秘法数值的随机档次(0少量 1较多 2大量 3巨量)，按0到16的随机数
        public static SortedList<float, int> EsotericaRandomLevel = new SortedList<float, int>
        {
            { float.MinValue, 0 }, { 5f, 1 }, { 10f, 2 }, { 14f, 3 },
        };
        //法宝灵气对品阶的提升
        public static SortedList<float, float> Ling2FabaoRate = new SortedList<float, float>
        {
            { float.MinValue, 0 }, { 500f, 1 }, { 2000f, 2 }, { 5000f, 3 },
        };
        #endregion

        #region 五行
        //生我者
        public static int[] ReverseElementBornMap = new int[] { 0, 5, 3, 1, 2, 4, 6 };
        //克我者
        public static int[] ReverseElementContraryMap = new int[] { 0, 4, 1, 5, 3, 2, 6 };

        public static g_emElementRelation CheckElementRelation(g_emElementKind a, g_emElementKind b)
        {
            int ia = (int)a, ib = (int)b;
            // Only elements 1 to 5 are compared. Anything outside that range, or the same element
            // passed twice, counts as Same.
            if (ia < 1 || ia > 5 || ib < 1 || ib > 5 || ia == ib)
                return g_emElementRelation.Same;
            // The generating map is checked both ways, so Born doesn't depend on argument order.
            // Every other pair of distinct elements is Contrary.
            if (ReverseElementBornMap[ia] == ib || ReverseElementBornMap[ib] == ia)
                return g_emElementRelation.Born;
            return g_emElementRelation.Contrary;
        }

        public static Color GetElementColor(g_emElementKind kind)
        {
            switch (kind)
            {
                case g_emElementKind.Jin: return new Color(1f, 0.85f, 0.3f);
                case g_emElementKind.Mu: return new Color(0.3f, 0.8f, 0.3f);
                case g_emElementKind.Shui: return new Color(0.3f, 0.5f, 1f);
                case g_emElementKind.Huo: return new Color(1f, 0.3f, 0.2f);
                case g_emElementKind.Tu: return new Color(0.7f, 0.5f, 0.25f);
            }
            // Kinds that are not one of the five elements are shown white.
            return Color.white;
        }
        #endregion

        #region 风水
        /// <summary>
        /// Turns a rank-keyed dictionary into an array indexed by the rank's int value and sized to
        /// the largest rank plus one. Ranks the dictionary leaves out keep the type's default: 0
        /// for float, null for arrays, and fully clear black for Color. For example,
        /// BuildingFengshui2Efficiency has no Normal entry, so Normal reads 0.
        /// </summary>
        static T[] ByRank<T>(Dictionary<g_emFengshuiRank, T> values)
        {
            int max = 0;
            foreach (g_emFengshuiRank r in Enum.GetValues(typeof(g_emFengshuiRank)))
                max = Mathf.Max(max, (int)r);
            T[] ret = new T[max + 1];
            foreach (var kv in values)
                ret[(int)kv.Key] = kv.Value;
            return ret;
        }

        public static Dictionary<g_emFengshuiRank, string> FengshuiTxts = new Dictionary<g_emFengshuiRank, string>
        {
            { g_emFengshuiRank.None, "无" }, { g_emFengshuiRank.Best, "大吉" }, { g_emFengshuiRank.VeryGood, "中吉" }, { g_emFengshuiRank.Good, "小吉" },
            { g_emFengshuiRank.Normal, "平" }, { g_emFengshuiRank.Bad, "小凶" }, { g_emFengshuiRank.VeryBad, "中凶" }, { g_emFengshuiRank.Worst, "大凶" },
        };
        public static Dictionary<g_emFengshuiRank, string> SchoolFengshuiTxts = new Dictionary<g_emFengshuiRank, string>
        {
            { g_emFengshuiRank.None, "无" }, { g_emFengshuiRank.Best, "洞天福地" }, { g_emFengshuiRank.VeryGood, "钟灵毓秀" }, { g_emFengshuiRank.Good, "藏风聚气" },
            { g_emFengshuiRank.Normal, "平平无奇" }, { g_emFengshuiRank.Bad, "气散不聚" }, { g_emFengshuiRank.VeryBad, "阴煞缠身" }, { g_emFengshuiRank.Worst, "绝地凶煞" },
        };
        //门派风水的影响[风水]：修炼 突破 心境 好感 噩梦 美梦
        public static float[][] SchoolFengShuiEffect = ByRank(new Dictionary<g_emFengshuiRank, float[]>
        {
            { g_emFengshuiRank.None, new float[] { 0f, 0f, 0f, 0f, 0f, 0f } },
            { g_emFengshuiRank.Best, new float[] { 0.1f, 0.1f, 0.1f, 0.1f, -0.1f, 0.1f } },
            { g_emFengshuiRank.VeryGood, new float[] { 0.06f, 0.06f, 0.06f, 0.06f, -0.06f, 0.06f } },
            { g_emFengshuiRank.Good, new float[] { 0.03f, 0.03f, 0.03f, 0.03f, -0.03f, 0.03f } },
            { g_emFengshuiRank.Normal, new float[] { 0f, 0f, 0f, 0f, 0f, 0f } },
            { g_emFengshuiRank.Bad, new float[] { -0.03f, -0.03f, -0.03f, -0.03f, 0.03f, -0.03f } },
            { g_emFengshuiRank.VeryBad, new float[] { -0.06f, -0.06f, -0.06f, -0.06f, 0.06f, -0.06f } },
            { g_emFengshuiRank.Worst, new float[] { -0.1f, -0.1f, -0.1f, -0.1f, 0.1f, -0.1f } },
        });
        /// <summary>
        /// Best to Worst run symmetric around zero. None and Normal are absent here and read 0
        /// through ByRank.
        /// </summary>
        public static float[] BuildingFengshui2Efficiency = ByRank(new Dictionary<g_emFengshuiRank, float>
        {
            { g_emFengshuiRank.Best, 0.3f }, { g_emFengshuiRank.VeryGood, 0.2f }, { g_emFengshuiRank.Good, 0.1f },
            { g_emFengshuiRank.Bad, -0.1f }, { g_emFengshuiRank.VeryBad, -0.2f }, { g_emFengshuiRank.Worst, -0.3f },
        });
        public static float[] BuildingFengshui2Success = ByRank(new Dictionary<g_emFengshuiRank, float>
        {
            { g_emFengshuiRank.Best, 0.15f }, { g_emFengshuiRank.VeryGood, 0.1f }, { g_emFengshuiRank.Good, 0.05f },
            { g_emFengshuiRank.Bad, -0.05f }, { g_emFengshuiRank.VeryBad, -0.1f }, { g_emFengshuiRank.Worst, -0.15f },
        });
        public static float[] BuildingFengshui2Q = ByRank(new Dictionary<g_emFengshuiRank, float>
        {
            { g_emFengshuiRank.Best, 3f }, { g_emFengshuiRank.VeryGood, 2f }, { g_emFengshuiRank.Good, 1f },
            { g_emFengshuiRank.Bad, -1f }, { g_emFengshuiRank.VeryBad, -2f }, { g_emFengshuiRank.Worst, -3f },
        });
        public static float[] FengShuiRefining = ByRank(new Dictionary<g_emFengshuiRank, float>
        {
            { g_emFengshuiRank.Best, 3f }, { g_emFengshuiRank.VeryGood, 2f }, { g_emFengshuiRank.Good, 1f },
            { g_emFengshuiRank.Bad, -1f }, { g_emFengshuiRank.VeryBad, -2f }, { g_emFengshuiRank.Worst, -3f },
        });
        //建筑风水对房间风水的贡献
        public static float[] Building2RoomFengshui = ByRank(new Dictionary<g_emFengshuiRank, float>
        {
            { g_emFengshuiRank.Best, 3f }, { g_emFengshuiRank.VeryGood, 2f }, { g_emFengshuiRank.Good, 1f },
            { g_emFengshuiRank.Bad, -1f }, { g_emFengshuiRank.VeryBad, -2f }, { g_emFengshuiRank.Worst, -3f },
        });
        /// <summary>
        /// None is fully transparent, so cells without a rank draw nothing visible.
        /// </summary>
        public static Color[] FengshuiColors = ByRank(new Dictionary<g_emFengshuiRank, Color>
        {
            { g_emFengshuiRank.None, new Color(1f, 1f, 1f, 0f) },
            { g_emFengshuiRank.Best, new Color(0f, 1f, 0.3f, 0.5f) }, { g_emFengshuiRank.VeryGood, new Color(0.3f, 1f, 0.4f, 0.4f) }, { g_emFengshuiRank.Good, new Color(0.6f, 1f, 0.6f, 0.3f) },
            { g_emFengshuiRank.Normal, new Color(1f, 1f, 1f, 0.2f) },
            { g_emFengshuiRank.Bad, new Color(1f, 0.6f, 0.6f, 0.3f) }, { g_emFengshuiRank.VeryBad, new Color(1f, 0.4f, 0.3f, 0.4f) }, { g_emFengshuiRank.Worst, new Color(1f, 0f, 0f, 0.5f) },
        });
        //房间风水对住户的状态
        public static Dictionary<g_emFengshuiRank, string> RoomFengshui2Npc = new Dictionary<g_emFengshuiRank, string>
        {
            { g_emFengshuiRank.Best, "RoomFengshui_Best" }, { g_emFengshuiRank.VeryGood, "RoomFengshui_VeryGood" }, { g_emFengshuiRank.Good, "RoomFengshui_Good" },
            { g_emFengshuiRank.Bad, "RoomFengshui_Bad" }, { g_emFengshuiRank.VeryBad, "RoomFengshui_VeryBad" }, { g_emFengshuiRank.Worst, "RoomFengshui_Worst" },
        };

        /// <summary>
        /// Maps a value to seven ranks by symmetric steps. A value at or above 3, 2 or 1 steps
        /// gives Best, VeryGood or Good, and a value strictly inside plus or minus one step is
        /// Normal. The negative side mirrors this with strict bounds. With step 0.5, 1.2 is
        /// VeryGood, 0.5 is Good, -0.5 is Bad and -1.0 is VeryBad.
        /// </summary>
        static g_emFengshuiRank Value2Fengshui(float v, float step)
        {
            if (v >= step * 3) return g_emFengshuiRank.Best;
            if (v >= step * 2) return g_emFengshuiRank.VeryGood;
            if (v >= step) return g_emFengshuiRank.Good;
            if (v > -step) return g_emFengshuiRank.Normal;
            if (v > -step * 2) return g_emFengshuiRank.Bad;
            if (v > -step * 3) return g_emFengshuiRank.VeryBad;
            return g_emFengshuiRank.Worst;
        }

        //建筑风水值是其所在处五行之力的比例(约-2到3)
        public static g_emFengshuiRank GetBuildingFengshui(float value)
        {
            // Building values use half-unit steps, so 1.5 or more is Best and -1.5 or less is
            // Worst.
            return Value2Fengshui(value, 0.5f);
        }

        //房间风水值是建筑风水、布局与朝向之和，没有风水建筑的房间为-99999
        public static g_emFengshuiRank GetRoomFengshui(float value)
        {
            // Values at or below -9999 mark a room with no fengshui building and give None before
            // any step check. Otherwise the steps are 2, so 5 is VeryGood.
            if (value <= -9999f)
                return g_emFengshuiRank.None;
            return Value2Fengshui(value, 2f);
        }

        public static Dictionary<g_emRoomKind, RoomKindData> m_RoomKindData = new Dictionary<g_emRoomKind, RoomKindData>
        {
            { g_emRoomKind.None, new RoomKindData { Name = "普通房间", Dir = g_emThingDir.Down } },
            { g_emRoomKind.BedRoom, new RoomKindData { Name = "卧房", Dir = g_emThingDir.Down } },
            { g_emRoomKind.AncestorRoom, new RoomKindData { Name = "祖师堂", Dir = g_emThingDir.Down } },
            { g_emRoomKind.WorkRoom, new RoomKindData { Name = "工坊", Dir = g_emThingDir.Right } },
            { g_emRoomKind.BaoRoom, new RoomKindData { Name = "藏宝阁", Dir = g_emThingDir.Up } },
            { g_emRoomKind.DanRoom, new RoomKindData { Name = "丹房", Dir = g_emThingDir.Left } },
            { g_emRoomKind.Kitchen, new RoomKindData { Name = "厨房", Dir = g_emThingDir.Left } },
            { g_emRoomKind.StorageRoom, new RoomKindData { Name = "仓库", Dir = g_emThingDir.Up } },
        };

        //房间布局：家具占地的比例越大越拥挤
        public static SortedList<float, float> LayoutValueLevel = new SortedList<float, float>
        {
            { float.MinValue, 1f }, { 0.15f, 2f }, { 0.3f, 0f }, { 0.45f, -1f }, { 0.6f, -3f },
        };
        /// <summary>
        /// Shares its thresholds with LayoutValueLevel above, so a ratio of 0.2 reads as 2 there
        /// and 适中 here. Keep both tables in step.
        /// </summary>
        public static SortedList<float, string> LayoutValueDesc = new SortedList<float, string>
        {
            { float.MinValue, "宽敞" }, { 0.15f, "适中" }, { 0.3f, "略挤" }, { 0.45f, "拥挤" }, { 0.6f, "拥挤不堪" },
        };
        public static SortedList<float, string> ImpressionValueDesc = new SortedList<float, string>
        {
            { float.MinValue, "简陋" }, { 1f, "普通" }, { 3f, "精致" }, { 6f, "华丽" }, { 10f, "奢华" },
        };
        public static SortedList<float, string> BeautyValueDesc = new SortedList<float, string>
        {
            { float.MinValue, "丑陋" }, { -1f, "难看" }, { 0f, "普通" }, { 1f, "美观" }, { 3f, "赏心悦目" },
        };
        #endregion

        #region 门派
        public static Dictionary<g_emSchoolLevel, string> SchoolLevelTxts = new Dictionary<g_emSchoolLevel, string>
        {
            { g_emSchoolLevel.None, "无" }, { g_emSchoolLevel.Zhai, "山寨" }, { g_emSchoolLevel.Pai, "门派" }, { g_emSchoolLevel.Dong, "洞天" },
        };

        /// <summary>
        /// Gives 24 and 36 for the two listed levels, and 12 for every other level, None and Zhai
        /// included.
        /// </summary>
        public static int GetSchoolMaxNpc(g_emSchoolLevel level)
        {
            switch (level)
            {
                case g_emSchoolLevel.Pai: return 24;
                case g_emSchoolLevel.Dong: return 36;
            }
            return 12;
        }

        /// <summary>
        /// Score bands read through GetValueByMap: 2000 gives 2, and 40000 or more gives 7.
        /// </summary>
        public static SortedList<float, float> SchoolScore2EnemeyLevel = new SortedList<float, float>
        {
            { float.MinValue, 0 }, { 500f, 1 }, { 1500f, 2 }, { 3000f, 3 }, { 6000f, 4 }, { 10000f, 5 }, { 20000f, 6 }, { 40000f, 7 },
        };
        /// <summary>
        /// Eight texts, one for each result 0 to 7 of the table above.
        /// </summary>
        public static string[] SchoolScoreLevelTxts = new string[] { "籍籍无名", "小有名气", "声名鹊起", "远近闻名", "名动一方", "威震四方", "名满天下", "一代宗门" };

        public static Dictionary<g_emPrestigeRank, string> PrestigeTxts = new Dictionary<g_emPrestigeRank, string>
        {
            { g_emPrestigeRank.None, "无名" },
            { g_emPrestigeRank.Rank0, "中立" }, { g_emPrestigeRank.Rank11, "正直" }, { g_emPrestigeRank.Rank12, "侠义" }, { g_emPrestigeRank.Rank13, "名门正派" },
            { g_emPrestigeRank.Rank01, "亦正亦邪" }, { g_emPrestigeRank.Rank21, "邪异" }, { g_emPrestigeRank.Rank22, "邪道" }, { g_emPrestigeRank.Rank23, "魔门" },
        };

        public static Dictionary<g_emTimePlanning, string> TimePlanTxt = new Dictionary<g_emTimePlanning, string>
        {
            { g_emTimePlanning.None, "自由" }, { g_emTimePlanning.Sleep, "睡觉" }, { g_emTimePlanning.Eat, "进食" }, { g_emTimePlanning.Practice, "修炼" },
        };
        #endregion

        #region 物品与环境
        /// <summary>
        /// Index 0 is a placeholder and 1 to 4 run from spring to winter.
        /// NpcStoryDefine.GetTimeDesc indexes this with the season enum.
        /// </summary>
        public static string[] sessontxt = new string[] { "无", "春", "夏", "秋", "冬" };

        static Dictionary<g_emItemLable, string> sItemLableNames = new Dictionary<g_emItemLable, string>
        {
            { g_emItemLable.None, "无" }, { g_emItemLable.Wood, "木材" }, { g_emItemLable.WoodBlock, "木块" }, { g_emItemLable.Rock, "石料" },
            { g_emItemLable.RockBlock, "石砖" }, { g_emItemLable.Metal, "金属" }, { g_emItemLable.Plant, "植物" }, { g_emItemLable.PlantProduct, "植物产物" },
            { g_emItemLable.Ingredient, "食材" }, { g_emItemLable.Meat, "肉类" }, { g_emItemLable.Leather, "皮革" }, { g_emItemLable.Cloth, "布料" },
            { g_emItemLable.Bone, "骨头" }, { g_emItemLable.Weapon, "兵器" }, { g_emItemLable.FightFabao, "攻击法宝" }, { g_emItemLable.TreasureFabao, "护身法宝" },
            { g_emItemLable.Hat, "帽子" }, { g_emItemLable.Clothes, "衣服" }, { g_emItemLable.Trousers, "裤子" }, { g_emItemLable.Food, "食物" },
            { g_emItemLable.Drug, "药品" }, { g_emItemLable.Dan, "丹药" }, { g_emItemLable.Spell, "符咒" }, { g_emItemLable.Tool, "工具" },
            { g_emItemLable.MetalBlock, "金属锭" }, { g_emItemLable.Esoterica, "秘籍" }, { g_emItemLable.LeftoverMaterial, "边角料" }, { g_emItemLable.SpellPaper, "符纸" },
            { g_emItemLable.LingStone, "灵石" }, { g_emItemLable.Garbage, "垃圾" }, { g_emItemLable.SoulCrystal, "魂晶" }, { g_emItemLable.Other, "其他" },
        };

        public static string GetItemLalbeName(g_emItemLable lable)
        {
            string name;
            // Unlisted labels fall back to the enum name.
            if (sItemLableNames.TryGetValue(lable, out name))
                return name;
            return lable.ToString();
        }

        //仓库分类[物品分类]包含的标签
        public static Dictionary<g_emItemKind, List<g_emItemLable>> ItemKindLinkLables = new Dictionary<g_emItemKind, List<g_emItemLable>>
        {
            { g_emItemKind.None, new List<g_emItemLable> { g_emItemLable.Other, g_emItemLable.Garbage, g_emItemLable.LeftoverMaterial } },
            { g_emItemKind.Material, new List<g_emItemLable> { g_emItemLable.Wood, g_emItemLable.WoodBlock, g_emItemLable.Rock, g_emItemLable.RockBlock, g_emItemLable.Metal, g_emItemLable.MetalBlock, g_emItemLable.Plant, g_emItemLable.PlantProduct, g_emItemLable.Leather, g_emItemLable.Cloth, g_emItemLable.Bone, g_emItemLable.SpellPaper } },
            { g_emItemKind.Equipment, new List<g_emItemLable> { g_emItemLable.Weapon, g_emItemLable.FightFabao, g_emItemLable.TreasureFabao, g_emItemLable.Hat, g_emItemLable.Clothes, g_emItemLable.Trousers, g_emItemLable.Tool } },
            { g_emItemKind.Consumable, new List<g_emItemLable> { g_emItemLable.Ingredient, g_emItemLable.Meat, g_emItemLable.Food, g_emItemLable.Drug } },
            { g_emItemKind.Practice, new List<g_emItemLable> { g_emItemLable.Dan, g_emItemLable.Spell, g_emItemLable.Esoterica, g_emItemLable.LingStone, g_emItemLable.SoulCrystal } },
        };

        public static string GetItemCostDataName(ItemCostData cost)
        {
            // A named item takes priority and shows its def's ThingName. Without a name, the raw
            // tag is shown.
            if (!string.IsNullOrEmpty(cost.name))
                return ThingMgr.Instance.GetDef(g_emThingType.Item, cost.name).ThingName;
            return cost.tag;
        }

        public static string GetBeMadeTip(ThingBeMadeData data)
        {
            // A null recipe gives an empty tip.
            if (data == null)
                return string.Empty;
            string ret = string.Empty;
            if (data.StuffCategories != null && data.StuffCategories.Count > 0)
            {
                string names = string.Empty;
                // Alternative stuff labels are joined with 或, so Wood and Rock with a count of 5
                // give 木材或石料x5.
                for (int i = 0; i < data.StuffCategories.Count; i++)
                    names += (i > 0 ? "或" : string.Empty) + GetItemLalbeName(data.StuffCategories[i].name);
                ret += string.Format("材料：{0}x{1}\n", names, data.CostStuffCount);
            }
            if (data.CostItems != null)
            {
                foreach (ItemCostData c in data.CostItems)
                    ret += string.Format("需要：{0}x{1}\n", GetItemCostDataName(c), c.count);
            }
            // The workload always ends the tip, with no trailing newline. N0 groups thousands and
            // rounds away decimals in the current culture, so 12345.6 gives 12,346 under the
            // invariant culture.
            ret += string.Format("工作量：{0:N0}", data.WorkToMake);
            return ret;
        }

        public static string GetWitherReason(g_emPlantWitherReason reason)
        {
            string ret = string.Empty;
            // Each set flag adds its text and a space. TrimEnd then drops the last space, and no
            // flags give an empty string.
            if ((reason & g_emPlantWitherReason.Temp) != 0) ret += "温度不适 ";
            if ((reason & g_emPlantWitherReason.Ling) != 0) ret += "灵气不足 ";
            if ((reason & g_emPlantWitherReason.Fertility) != 0) ret += "肥力不足 ";
            if ((reason & g_emPlantWitherReason.Sesson) != 0) ret += "季节不宜 ";
            return ret.TrimEnd();
        }

        /// <summary>
        /// Seven colors from grey to red, picked by GetRateColor.
        /// </summary>
        static Color[] sRateColors = new Color[]
        {
            new Color(0.6f, 0.6f, 0.6f), new Color(1f, 1f, 1f), new Color(0.3f, 0.85f, 0.3f), new Color(0.3f, 0.55f, 1f),
            new Color(0.7f, 0.35f, 1f), new Color(1f, 0.6f, 0.1f), new Color(1f, 0.25f, 0.25f),
        };

        //品阶(1-12)的颜色
        public static Color GetRateColor(int rate)
        {
            // Each pair of rates shares a color: (rate+1)/2 maps 1 and 2 to index 1, 3 and 4 to
            // index 2, and so on up to 11 and 12 at index 6. A rate of 0 or below gives index 0,
            // and anything over 12 stays at 6.
            int i = Mathf.Clamp((rate + 1) / 2, 0, sRateColors.Length - 1);
            return sRateColors[i];
        }

        public static SortedList<float, string> Rate2Txt = new SortedList<float, string>
        {
            { float.MinValue, "凡品" }, { 3f, "良品" }, { 5f, "上品" }, { 7f, "灵品" }, { 9f, "宝品" }, { 11f, "仙品" },
        };
        /// <summary>
        /// Quality2Txt and Quality2Color share their thresholds, so a quality's text and color
        /// always match. Beauty2Txt and Beauty2Color below do the same.
        /// </summary>
        public static SortedList<float, string> Quality2Txt = new SortedList<float, string>
        {
            { float.MinValue, "粗糙" }, { 0.2f, "普通" }, { 0.5f, "精良" }, { 0.7f, "优秀" }, { 0.9f, "完美" },
        };
        public static SortedList<float, string> Quality2Color = new SortedList<float, string>
        {
            { float.MinValue, "#999999" }, { 0.2f, "#FFFFFF" }, { 0.5f, "#4CD94C" }, { 0.7f, "#4C8CFF" }, { 0.9f, "#FF9A1A" },
        };
        public static SortedList<float, string> Beauty2Txt = new SortedList<float, string>
        {
            { float.MinValue, "丑陋" }, { -1f, "难看" }, { 0f, "普通" }, { 1f, "美观" }, { 3f, "华美" },
        };
        public static SortedList<float, string> Beauty2Color = new SortedList<float, string>
        {
            { float.MinValue, "#FF4040" }, { -1f, "#FF9A1A" }, { 0f, "#FFFFFF" }, { 1f, "#4CD94C" }, { 3f, "#4C8CFF" },
        };
        public static SortedList<float, string> FertilityDesc = new SortedList<float, string>
        {
            { float.MinValue, "贫瘠" }, { 0.5f, "一般" }, { 1f, "肥沃" }, { 1.5f, "非常肥沃" },
        };
        public static SortedList<float, string> BeautyDesc = new SortedList<float, string>
        {
            { float.MinValue, "丑陋" }, { -1f, "难看" }, { 0f, "普通" }, { 1f, "美观" }, { 3f, "优美" },
        };
        /// <summary>
        /// Temperature bands are read the same way, so 20 falls between 15 and 28 and gives 温暖.
        /// </summary>
        public static SortedList<float, string> TemperatureDesc = new SortedList<float, string>
        {
            { float.MinValue, "严寒" }, { -10f, "寒冷" }, { 5f, "凉爽" }, { 15f, "温暖" }, { 28f, "炎热" }, { 38f, "酷热" },
        };
        public static SortedList<float, string> LightDesc = new SortedList<float, string>
        {
            { float.MinValue, "黑暗" }, { 50f, "昏暗" }, { 120f, "明亮" },
        };

        public static Color FireColor = new Color(0.35f, 0.2f, 0.15f);

        //瓦片朝向(默认朝下)
        public static eTileFlags Dir2TileFlag(g_emThingDir dir)
        {
            // Tiles face down by default. Up uses both flips, which is a half turn, and Right adds
            // both flips to Left's quarter turn, which points it the opposite way.
            switch (dir)
            {
                case g_emThingDir.Left: return eTileFlags.Rotate90;
                case g_emThingDir.Up: return eTileFlags.FlipH | eTileFlags.FlipV;
                case g_emThingDir.Right: return eTileFlags.Rotate90 | eTileFlags.FlipH | eTileFlags.FlipV;
            }
            return eTileFlags.None;
        }

        //两格之间的视线是否被阻挡
        public static bool CanSee(int k1, int k2)
        {
            // A cell always sees itself.
            if (k1 == k2)
                return true;
            Map map = World.Instance.map;
            // Keys are turned into grid coordinates through GridMgr, and back into keys for the
            // walkability check.
            int[] p1 = GridMgr.Inst.Key2P(k1);
            int[] p2 = GridMgr.Inst.Key2P(k2);
            int x = p1[0], y = p1[1];
            // Bresenham line walk from p1 toward p2, using the error form with dy kept negative,
            // so a diagonal step moves both axes in one pass.
            int dx = Mathf.Abs(p2[0] - x), dy = -Mathf.Abs(p2[1] - y);
            int sx = x < p2[0] ? 1 : -1, sy = y < p2[1] ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x += sx; }
                if (e2 <= dx) { err += dx; y += sy; }
                // Reaching the target returns true before its own cell is checked, and the start
                // cell is never checked, so only cells strictly between the two can block. For
                // example, (0,0) to (3,1) checks (1,0) and (2,1), then stops at (3,1).
                if (x == p2[0] && y == p2[1])
                    return true;
                // Any cell in between that is not walkable blocks sight.
                if (!map.CheckDatakeyWalkAble(GridMgr.Inst.P2Key(x, y)))
                    return false;
            }
        }
        #endregion
    }
}
