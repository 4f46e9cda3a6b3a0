/*
 * Defines small character stories from XML as a rated list of events, each pointing to a map story
 * or a story.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //人物小故事定义
    public class NpcStoryDef
    {
        /// <summary>
        /// Attributes left out default to rate 1, rank None and JustHot 0; MapStory and Story are
        /// child elements.
        /// </summary>
        public class StoryData
        {
            [XmlAttribute]
            public float Rate = 1f;
            [XmlAttribute]
            public g_emNpcRank Rank = g_emNpcRank.None;
            [XmlAttribute]
            public int JustHot;         //只有热门人物才会发生
            public string MapStory;
            public string Story;
        }
        public static NpcStoryDef _Base = new NpcStoryDef
        {
            Rate = 1f,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public float Rate = float.MinValue;
        [XmlArrayItem("li")]
        public List<StoryData> Events;
    }

    /// <summary>
    /// Root shape is NpcStories, then List, then NpcStory elements.
    /// </summary>
    [XmlRoot("NpcStories")]
    public class NpcStoryDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("NpcStory")]
        public List<NpcStoryDef> Defs = new List<NpcStoryDef>();
    }
}
