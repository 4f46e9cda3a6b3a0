/*
 * Describes a favour one character can hold toward another, loaded from XML. GetRealDef can
 * redirect it to another definition depending on the current favour value. Numeric fields stay at
 * their type's MinValue when left out; _Base gives value 0, duration 0, one stack and
 * RecordBeFavour 0.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //好感定义
    public class NpcFavourDef
    {
        public enum emFacourType
        {
            Normal,
            Trigger,    //两人相识时由Trigger判断是否产生
        }
        //好感度在[Min,Max)之间时改用Def
        public class FavourBranch
        {
            /// <summary>
            /// Without attributes, a branch covers from float.MinValue up to, but not including,
            /// float.MaxValue.
            /// </summary>
            [XmlAttribute]
            public float Min = float.MinValue;
            [XmlAttribute]
            public float Max = float.MaxValue;
            [XmlAttribute]
            public string Def;
        }
        public static NpcFavourDef _Base = new NpcFavourDef
        {
            Value = 0f,
            Duration = 0f,
            MaxStack = 1,
            RecordBeFavour = 0,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public emFacourType Type;
        public string Trigger;                          //lua表达式
        public float Value = float.MinValue;            //好感值
        public float Duration = float.MinValue;         //持续天数 0为永久
        public int MaxStack = int.MinValue;
        public int RecordBeFavour = int.MinValue;       //对方记录被好感
        [XmlArrayItem("li")]
        public List<string> MutexFeatures;
        [XmlArrayItem("li")]
        public List<FavourBranch> Branches;

        /// <summary>
        /// Walks Branches in list order and returns the first branch where Min &lt;= value &lt; Max
        /// and Def is set, resolved by name through NpcMgr; if none matches, it returns this.
        /// Example: branches [0,50)-&gt;A and [50,100)-&gt;B with value 50 give B, and value 100
        /// gives this.
        /// </summary>
        public NpcFavourDef GetRealDef(float value)
        {
            if (Branches != null)
            {
                for (int i = 0; i < Branches.Count; i++)
                {
                    FavourBranch b = Branches[i];
                    if (value >= b.Min && value < b.Max && !string.IsNullOrEmpty(b.Def))
                        return NpcMgr.Instance.GetFavourDef(b.Def);
                }
            }
            return this;
        }
    }

    [XmlRoot("Favours")]
    public class NpcFavourDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Favour")]
        public List<NpcFavourDef> Defs = new List<NpcFavourDef>();
    }
}
