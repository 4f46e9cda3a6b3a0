/*
 * Defines a mood loaded from XML, with its value, stacking, duration, deepening and random chance.
 * Numeric fields stay at their type's MinValue when left out. _Base gives one stack at full ratio,
 * a duration of 1 and zero for the rest.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //心情定义
    public class NpcMoodDef
    {
        public static NpcMoodDef _Base = new NpcMoodDef
        {
            Value = 0f,
            MaxStack = 1,
            StackRatio = 1f,
            Duration = 1f,
            Deepen = 0f,
            DeeponMax = 0,
            HappenChance = 0f,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public string StoryDesc;                    //故事中的描述，以|分隔随机取
        public string Group;                        //同组的心情互相替换
        public float Value = float.MinValue;        //心情值
        public int MaxStack = int.MinValue;         //最大叠加层数
        public float StackRatio = float.MinValue;   //叠加时每层的效果比例
        public float Duration = float.MinValue;     //持续时间(天,x600秒)
        public float Deepen = float.MinValue;       //永久心情每隔多少秒加深一层
        public int DeeponMax = int.MinValue;        //最多加深的层数
        public float HappenChance = float.MinValue; //随机发生的概率
        /// <summary>
        /// Trait names are read as li strings; the list is null when its element is absent.
        /// </summary>
        [XmlArrayItem("li")]
        public List<string> MutexFeatures;          //有这些特性时不会产生
    }

    /// <summary>
    /// Root shape is Moods, then List, then Mood elements.
    /// </summary>
    [XmlRoot("Moods")]
    public class NpcMoodDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Mood")]
        public List<NpcMoodDef> Defs = new List<NpcMoodDef>();
    }
}
