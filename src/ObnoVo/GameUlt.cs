/*
 * Static helpers shared across the game. The largest part uses reflection to fill unset fields of
 * a definition object from a parent and from its type's static _Base, recursing into nested
 * definitions. The rest turns text into values and colours, writes numbers in Chinese, formats
 * rates, checks text against a ban list read on first use, copies JsonProperty members, tests
 * generic ancestry and reads the encrypted head of a save file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 通用工具
    /// </summary>
    public static class GameUlt
    {
        #region 定义继承
        /// <summary>
        /// Caches the inheritable fields of each type, filled by GetInheritFields on first use.
        /// </summary>
        private static Dictionary<Type, FieldInfo[]> m_mapInheritFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// 用父定义和本类的静态 _Base 填补 child 中未设置的字段（null、int.MinValue、float.MinValue、为 0 的枚举等），
        /// 就地修改并返回同一个实例。带 _Base 的子对象（如 ThingDef.Item）逐字段递归继承。ignore 中的字段不继承
        /// </summary>
        public static T InheritClass<T>(T child, T parent, List<string> ignore = null)
        {
            // A null child is returned as is, with no work done.
            if (child == null)
                return child;
            Inherit(child, parent, ignore, 0);
            return child;
        }

        /// <summary>
        /// The parent is applied first, so its values win over _Base, and _Base then fills only
        /// what is still unset, without recursing. A depth above 16 stops nested recursion. Sources
        /// that are the child itself, or a _Base that is the parent, are skipped.
        /// </summary>
        private static void Inherit(object child, object parent, List<string> ignore, int depth)
        {
            if (depth > 16)
                return;
            if (parent != null && !ReferenceEquals(parent, child))
                FillFrom(child, parent, ignore, depth, true);
            object basedef = GetBase(child.GetType());
            if (basedef != null && !ReferenceEquals(basedef, child) && !ReferenceEquals(basedef, parent))
                FillFrom(child, basedef, ignore, depth, false);
        }

        private static void FillFrom(object child, object src, List<string> ignore, int depth, bool recurse)
        {
            FieldInfo[] fields = GetInheritFields(child.GetType());
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo f = fields[i];
                // A field is used only if src is an instance of the type that declares it. A
                // parent of a base type therefore supplies only the base type's fields.
                if (!f.DeclaringType.IsInstanceOfType(src))
                    continue;
                if (ignore != null && ignore.Contains(f.Name))
                    continue;
                object cv = f.GetValue(child);
                object sv = f.GetValue(src);
                // Copies only when the child's value is unset and the source's value is set.
                // Reference values are assigned as the same object, so child and source then share
                // it.
                if (IsUnset(f.FieldType, cv))
                {
                    if (!IsUnset(f.FieldType, sv))
                        f.SetValue(child, sv);
                }
                else if (recurse && cv != null && !f.FieldType.IsValueType && GetBase(f.FieldType) != null && !ReferenceEquals(cv, sv))
                {
                    // A nested object that is already set and whose type has a _Base is filled in
                    // its turn from the source's matching object, which may be null, and then from
                    // its own _Base.
                    Inherit(cv, sv, null, depth + 1);
                }
            }
        }

        /// <summary>
        /// 字段未设置：引用为 null，数值为 MinValue，枚举为 0，结构体为默认值；布尔无法判断，视为已设置
        /// （所以子定义要把枚举设回 0 得另用标记，如 ThingDef.NoElementKind）
        /// </summary>
        private static bool IsUnset(Type t, object v)
        {
            // Examples: an int left at int.MinValue counts as unset, while 0 counts as set.
            // Primitives without a case here, such as bool, short or byte, and decimal always
            // count as set.
            if (v == null)
                return true;
            if (t == typeof(int))
                return (int)v == int.MinValue;
            if (t == typeof(float))
                return (float)v == float.MinValue;
            if (t == typeof(double))
                return (double)v == double.MinValue;
            if (t == typeof(long))
                return (long)v == long.MinValue;
            if (t.IsEnum)
                return Convert.ToInt64(v) == 0;
            // Other structs count as unset when they equal their default value.
            if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t != typeof(decimal))
                return v.Equals(Activator.CreateInstance(t));
            return false;
        }

        /// <summary>
        /// Strings and any IEnumerable have no base, which keeps collections from being recursed
        /// into. The _Base field may be inherited, and its type must be related to t in either
        /// direction.
        /// </summary>
        private static object GetBase(Type t)
        {
            if (t == typeof(string) || typeof(IEnumerable).IsAssignableFrom(t))
                return null;
            FieldInfo f = t.GetField("_Base", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (f == null || !f.FieldType.IsAssignableFrom(t) && !t.IsAssignableFrom(f.FieldType))
                return null;
            return f.GetValue(null);
        }

        /// <summary>
        /// Collects public instance fields, including inherited ones, and leaves out readonly and
        /// const fields.
        /// </summary>
        private static FieldInfo[] GetInheritFields(Type t)
        {
            FieldInfo[] fields;
            if (m_mapInheritFields.TryGetValue(t, out fields))
                return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.IsInitOnly || f.IsLiteral)
                    continue;
                list.Add(f);
            }
            fields = list.ToArray();
            m_mapInheritFields[t] = fields;
            return fields;
        }
        #endregion

        /// <summary>
        /// 文本转为 T（数字、布尔、枚举、字符串），失败时返回 def
        /// </summary>
        public static T String2Value<T>(string txt, T def)
        {
            // An empty text gives def before the type is checked, so this holds even when T is
            // string. The trim happens after the string case, so strings keep their spaces.
            if (string.IsNullOrEmpty(txt))
                return def;
            try
            {
                Type t = typeof(T);
                if (t == typeof(string))
                    return (T)(object)txt;
                txt = txt.Trim();
                if (t.IsEnum)
                    return (T)Enum.Parse(t, txt, true);
                // Only "1" or "true" in any case give true. Any other text gives false, not def.
                if (t == typeof(bool))
                    return (T)(object)(txt == "1" || txt.Equals("true", StringComparison.OrdinalIgnoreCase));
                // An int is parsed through double and cast, so "3.7" gives 3.
                if (t == typeof(int))
                    return (T)(object)(int)double.Parse(txt, CultureInfo.InvariantCulture);
                // Any other type goes through ChangeType with the invariant culture, and any
                // exception returns def.
                return (T)Convert.ChangeType(txt, t, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return def;
            }
        }

        public static T String2Enum<T>(string name) where T : struct
        {
            T v;
            // Matching is trimmed and ignores case. On failure the error is logged and default(T)
            // is returned.
            if (name != null && Enum.TryParse<T>(name.Trim(), true, out v))
                return v;
            KLog.Err("String2Enum: {0} is not a {1}", name, typeof(T).Name);
            return default(T);
        }

        /// <summary>
        /// "RRGGBB"、"RRGGBBAA"、"RGB"（可带 #）转为颜色，无法解析时为白色
        /// </summary>
        public static Color HtmlString2Color(string txt)
        {
            if (string.IsNullOrEmpty(txt))
                return Color.white;
            string s = txt.Trim().TrimStart('#');
            // Short forms are doubled digit by digit, so "F80" becomes "FF8800".
            if (s.Length == 3 || s.Length == 4)
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in s)
                    sb.Append(c).Append(c);
                s = sb.ToString();
            }
            uint v;
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                return Color.white;
            // Six digits get an alpha of FF appended. Example: "FF8800" becomes 0xFF8800FF, giving
            // r 1, g 136/255, b 0 and a 1.
            if (s.Length == 6)
                v = (v << 8) | 0xFF;
            return new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
        }

        /// <summary>
        /// 颜色转为 "RRGGBB"
        /// </summary>
        public static string Color2HtmlString(Color c)
        {
            // Alpha is dropped.
            return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
        }

        private static int ToByte(float f)
        {
            // Out-of-range channels are clamped, so 1.2 gives 306, which becomes 255.
            return Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255);
        }

        #region 数字转中文
        private static readonly string[] m_arrChineseNum = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
        private static readonly string[] m_arrChineseUnit = { "", "十", "百", "千" };
        private static readonly string[] m_arrBigNum = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
        private static readonly string[] m_arrBigUnit = { "", "拾", "佰", "仟" };

        /// <summary>
        /// 数字转中文小写，如 21 为 二十一
        /// </summary>
        public static string Num2Chinese(int n)
        {
            return Num2String(n, m_arrChineseNum, m_arrChineseUnit, true);
        }

        /// <summary>
        /// 数字转中文大写，如 3 为 叁
        /// </summary>
        public static string Num2BigString(int n)
        {
            return Num2String(n, m_arrBigNum, m_arrBigUnit, false);
        }

        /// <summary>
        /// 逐位转为中文大写，如 305 为 叁零伍
        /// </summary>
        public static string Nums2BigString(int n)
        {
            // Each decimal digit is mapped on its own, with no units, after a leading 负 for
            // negative numbers.
            StringBuilder sb = new StringBuilder();
            if (n < 0)
            {
                sb.Append("负");
                n = -n;
            }
            foreach (char c in n.ToString(CultureInfo.InvariantCulture))
                sb.Append(m_arrBigNum[c - '0']);
            return sb.ToString();
        }

        /// <summary>
        /// Zero and negative values are handled here, before the grouped conversion. With shortten,
        /// a leading 一十 loses its 一, so 15 gives 十五 and 100015 gives 十万零一十五.
        /// </summary>
        private static string Num2String(long n, string[] nums, string[] units, bool shortten)
        {
            if (n == 0)
                return nums[0];
            if (n < 0)
                return "负" + Num2String(-n, nums, units, shortten);
            string res = Big2String(n, nums, units);
            //十几 省去 一
            if (shortten && res.StartsWith(nums[1] + units[1], StringComparison.Ordinal))
                res = res.Substring(1);
            return res;
        }

        /// <summary>
        /// Splits into 亿 and 万 groups. A 零 is inserted when the lower part has fewer digits than a
        /// full group. Example: 10005 gives 一万零五.
        /// </summary>
        private static string Big2String(long n, string[] nums, string[] units)
        {
            if (n >= 100000000)
            {
                long lo = n % 100000000;
                return Big2String(n / 100000000, nums, units) + "亿" + (lo == 0 ? string.Empty : (lo < 10000000 ? nums[0] : string.Empty) + Big2String(lo, nums, units));
            }
            if (n >= 10000)
            {
                long lo = n % 10000;
                return Group2String((int)(n / 10000), nums, units) + "万" + (lo == 0 ? string.Empty : (lo < 1000 ? nums[0] : string.Empty) + Group2String((int)lo, nums, units));
            }
            return Group2String((int)n, nums, units);
        }

        /// <summary>
        /// Walks four digits from thousands to units. Leading zeros are skipped because nothing has
        /// been written yet, one 零 stands for any run of inner zeros, and trailing zeros are
        /// dropped. Examples: 1005 gives 一千零五 and 1200 gives 一千二百.
        /// </summary>
        private static string Group2String(int group, string[] nums, string[] units)
        {
            StringBuilder sb = new StringBuilder();
            bool zero = false;
            for (int i = 3; i >= 0; i--)
            {
                int d = (group / (int)Math.Pow(10, i)) % 10;
                if (d == 0)
                {
                    if (sb.Length > 0)
                        zero = true;
                    continue;
                }
                if (zero)
                {
                    sb.Append(nums[0]);
                    zero = false;
                }
                sb.Append(nums[d]).Append(units[i]);
            }
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// 概率显示为百分比（限制在 0~100%）
        /// </summary>
        public static string GetRateString(float rate)
        {
            // Example: 0.1234 gives "12.3%", and 1.5 is clamped to "100%".
            return string.Format(CultureInfo.InvariantCulture, "{0:0.#}%", Mathf.Clamp01(rate) * 100f);
        }

        /// <summary>
        /// Read once, on the first WordCheck call.
        /// </summary>
        private static List<string> m_lisBanWords;

        /// <summary>
        /// 文字中含有屏蔽词（Settings/Ui/BanWords.txt，每行一个）时为真
        /// </summary>
        public static bool WordCheck(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            if (m_lisBanWords == null)
            {
                m_lisBanWords = new List<string>();
                // Lines are split on newlines and trimmed, which also removes carriage returns,
                // and blank lines are skipped.
                foreach (string line in GFileUtil.ReadTXT("Settings/Ui/BanWords.txt", false).Split('\n'))
                {
                    string w = line.Trim();
                    if (w.Length > 0)
                        m_lisBanWords.Add(w);
                }
            }
            for (int i = 0; i < m_lisBanWords.Count; i++)
            {
                // Uses a plain ordinal substring test, so matching is case-sensitive.
                if (text.Contains(m_lisBanWords[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 把 type（及其基类）中标了 JsonProperty 的字段和属性从 src 复制到 dst
        /// </summary>
        public static void CopyJsonProperty(Type type, object src, object dst)
        {
            if (src == null || dst == null)
                return;
            // DeclaredOnly, together with walking the base types, reaches the private members of
            // each level once. Values are copied as they are, so reference members end up shared.
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsDefined(typeof(JsonPropertyAttribute), true) && !f.IsInitOnly)
                        f.SetValue(dst, f.GetValue(src));
                }
                foreach (PropertyInfo p in t.GetProperties(flags))
                {
                    // Indexers are skipped, and a property needs both a getter and a setter,
                    // public or not.
                    if (!p.IsDefined(typeof(JsonPropertyAttribute), true) || p.GetIndexParameters().Length > 0)
                        continue;
                    MethodInfo set = p.GetSetMethod(true);
                    MethodInfo get = p.GetGetMethod(true);
                    if (set != null && get != null)
                        set.Invoke(dst, new object[] { get.Invoke(src, null) });
                }
            }
        }

        /// <summary>
        /// givenType 是否继承或实现泛型定义 genericType（如 SLClassDataAddion&lt;&gt;）
        /// </summary>
        public static bool IsAssignableToGenericType(Type givenType, Type genericType)
        {
            if (givenType == null || genericType == null)
                return false;
            // Interfaces are checked first, then the class chain starting with givenType itself.
            foreach (Type it in givenType.GetInterfaces())
            {
                if (it.IsGenericType && it.GetGenericTypeDefinition() == genericType)
                    return true;
            }
            for (Type t = givenType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == genericType)
                    return true;
            }
            return false;
        }

        private const int SAVE_HEAD_LENGTH = 100;

        /// <summary>
        /// 读存档文件头（前 100 字节，加密的 SaveHead）；读不出时版本为 0
        /// </summary>
        public static SaveMgr.SaveHead GetFileHead(string path)
        {
            SaveMgr.SaveHead head = new SaveMgr.SaveHead();
            try
            {
                // Up to 100 bytes are read, decoded as UTF-8, and trimmed of whitespace and NUL
                // padding. The result is decrypted and parsed as JSON. Any failure is logged and
                // leaves the freshly created head in place.
                byte[] data = new byte[SAVE_HEAD_LENGTH];
                int len;
                using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    len = f.Read(data, 0, SAVE_HEAD_LENGTH);
                }
                string txt = Encoding.UTF8.GetString(data, 0, len).Trim().Trim('\0');
                string js = Assets.USecurity.AES.Decrypt2Str(txt, "SAVE_HEAD_KEY_PLACEHOLDER");
                head = JsonConvert.DeserializeObject<SaveMgr.SaveHead>(js);
            }
            catch (Exception e)
            {
                KLog.Warn("GetFileHead " + path + ": " + e.Message);
            }
            return head;
        }
    }
}
