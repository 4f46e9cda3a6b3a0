/*
 * Maps a command type entry from XML, with fixed fields plus free-form extra elements that
 * GetParam reads by tag name. CommandTypeDefs is the root that holds the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class CommandTypeDef
    {
        [XmlAttribute]
        public string Class;                 //类名
        [XmlAttribute]
        public string Name;                  //数据名
        public string Icon;                  //图标
        public g_emBehaviourWorkKind Kind;  //工作类型
        public int SingleInKind;             //同一种工作可做数量
        public float IconScale = 1;             //图标大小
        public int Single = 1;               //是个人做的
        public int Param;                   //行动优先级
        /// <summary>
        /// Unmapped child elements are collected here for GetParam.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement[] Params = new System.Xml.XmlElement[0];

        /// <summary>
        /// Returns the converted InnerText of the first element named name, or def when Params is
        /// null, empty or lacks that name. A later element with the same tag is never reached.
        /// </summary>
        public T GetParam<T>(string name, T def = default(T))
        {
            if (Params == null || Params.Length == 0)
            {
                return def;
            }
            for (int i = 0; i < Params.Length; ++i)
            {
                if (Params[i].Name == name)
                {
                    string txt = Params[i].InnerText;
                    return GameUlt.String2Value<T>(txt, def);
                }
            }
            return def;
        }
    }
    /// <summary>
    /// Expects &lt;CommandTypes&gt;&lt;List&gt;&lt;CommandType
    /// …/&gt;&lt;/List&gt;&lt;/CommandTypes&gt;.
    /// </summary>
    [XmlRoot("CommandTypes")]
    public class CommandTypeDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("CommandType")]
        public List<CommandTypeDef> types = new List<CommandTypeDef>();
    }
}
