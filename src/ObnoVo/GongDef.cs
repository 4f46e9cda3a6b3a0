/*
 * Describes a cultivation method read from XML, with its ordered stages, plus helpers that map a
 * logical level to a stage index and parse the five base attribute needs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    //功法定义
    public class GongDef
    {
        /// <summary>
        /// Supplies Hide = 0 through GameUlt.InheritClass when the XML leaves Hide at int.MinValue,
        /// which counts as unset.
        /// </summary>
        public static GongDef _Base = new GongDef
        {
            Hide = 0,
        };
        [XmlIgnore]
        public bool _Init = false;
        [XmlAttribute]
        public string Parent;
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string Desc;
        public string SelectDesc;               //选择此功法时的确认提示
        public int Hide = int.MinValue;         //不在选择界面中出现
        public g_emElementKind ElementKind;
        public string FiveBase;                 //五项基础属性需求，如"5,-1,3,-1,-1"，小于0为无需求
        [XmlArrayItem("Stage")]
        public List<GongStage> Stages;

        //达到逻辑等级level需要提升的阶段数
        public int GetLogic2Stage(int level)
        {
            if (Stages == null || Stages.Count == 0)
                return 0;
            for (int i = 0; i < Stages.Count; i++)
            {
                if (Stages[i].Level >= level)
                    return i;
            }
            return Stages.Count - 1;
        }

        public int[] GetFiveBaseNeed()
        {
            return ParseFiveBase(FiveBase);
        }

        public static int[] ParseFiveBase(string fivebase)
        {
            // Missing or non-numeric entries stay -1, and entries beyond the fifth are ignored.
            // Example: "5,-1,3" gives [5,-1,3,-1,-1].
            int[] ret = new int[5] { -1, -1, -1, -1, -1 };
            if (string.IsNullOrEmpty(fivebase))
                return ret;
            string[] vs = fivebase.Split(',');
            for (int i = 0; i < ret.Length && i < vs.Length; i++)
            {
                int v;
                if (int.TryParse(vs[i].Trim(), out v))
                    ret[i] = v;
            }
            return ret;
        }
    }

    [XmlRoot("Gongs")]
    public class GongDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Gong")]
        public List<GongDef> Gongs = new List<GongDef>();
    }
}
