/*
 * Maps tag names to integer levels, serialized as a JSON dictionary. A missing tag and level 0
 * both read as absent to callers. SetTag ignores null or empty names and overwrites duplicates, so
 * later list entries win.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 标签及其等级（等级 0 视为没有该标签）
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TagData
    {
        [JsonProperty]
        public Dictionary<string, int> m_mapTags = new Dictionary<string, int>();

        public TagData(List<TagDef> tags)
        {
            if (tags != null)
            {
                foreach (TagDef t in tags)
                    SetTag(t.Name, t.Level);
            }
        }

        /// <summary>
        /// 标签的等级；没有该标签或等级不在 [min, max] 内时为 0
        /// </summary>
        public int CheckTag(string tag, int min = 0, int max = 9999)
        {
            int lv;
            // A null tag returns 0 instead of querying the dictionary.
            if (tag == null || !m_mapTags.TryGetValue(tag, out lv))
                return 0;
            // Out-of-range levels read as 0: level 3 with min 5 gives 0.
            if (lv < min || lv > max)
                return 0;
            return lv;
        }

        public void SetTag(string tag, int level)
        {
            if (string.IsNullOrEmpty(tag))
                return;
            m_mapTags[tag] = level;
        }

        /// <summary>
        /// tags 为空，或其中（逗号、| 或 ; 分隔）任一标签存在时为真
        /// </summary>
        public bool CheckTagString(string tags)
        {
            if (string.IsNullOrEmpty(tags))
                return true;
            // Empty pieces such as "a,,b" are dropped, and spaces around names are trimmed.
            foreach (string t in tags.Split(new char[] { ',', '|', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only a positive level passes, so a tag stored with a negative level counts as
                // absent here.
                if (CheckTag(t.Trim()) > 0)
                    return true;
            }
            return false;
        }
    }
}
