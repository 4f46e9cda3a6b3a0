/*
 * Holds area type definitions read from XML. AreaTypeDefs wraps a List element of AreaType
 * entries, and each AreaTypeDef carries name attributes plus int flags that default to
 * int.MinValue.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    public class AreaTypeDef
    {
        [XmlIgnore]
        public bool _Init;

        [XmlAttribute]
        public string Parent;

        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Class;

        public string AreaType;

        /// <summary>
        /// int.MinValue marks the flag as not given, which keeps 0 and 1 free as real values. _Base
        /// sets IsStorage 0 and IsSingle 1 and leaves IsPlant unset.
        /// </summary>
        public int IsStorage = int.MinValue;

        public int IsPlant = int.MinValue;

        public int IsSingle = int.MinValue;

        public AreaTypeDef()
        {

        }

        public static AreaTypeDef _Base = new AreaTypeDef()
        {
            IsStorage = 0,
            IsSingle = 1,
        };

    }

    public class AreaTypeDefs
    {
        [XmlArray("List"), XmlArrayItem("AreaType")]
        public List<AreaTypeDef> types = new List<AreaTypeDef>();

        public AreaTypeDefs()
        {
        }
    }
}
