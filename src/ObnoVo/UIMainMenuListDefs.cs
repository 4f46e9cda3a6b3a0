/*
 * Holds the main-menu list read from XML: a MainList root whose List holds Data entries described
 * entirely by attributes. Def is not serialized and starts null, and ObjName chooses between
 * ExName and Name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;


namespace ObnoVo
{
    public class UIMainMenuListDef_Data
    {
        [XmlAttribute]
        public string Kind;
        [XmlAttribute]
        public int Unlock;//1解锁
        [XmlAttribute]
        public string Type;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string ExName;
        [XmlAttribute]
        public string CMDType;
        [XmlAttribute]
        public string Display;
        [XmlAttribute]
        public string Desc;
        [XmlAttribute]
        public string Icon;
        /// <summary>
        /// UnLockShow is true when the attribute is omitted.
        /// </summary>
        [XmlAttribute]
        public bool UnLockShow = true;
        [XmlIgnore]
        public ThingDef Def;

        [XmlIgnore]
        public string ObjName
        {
            get
            {
                // ExName is returned only when GameWatch.Instance.WG_P is true and ExName is
                // non-empty. Otherwise Name is returned, even if it is null.
                if (GameWatch.Instance.WG_P && !string.IsNullOrEmpty(ExName))
                {
                    return ExName;
                }

                return Name;
            }
        }
    }

    [XmlRoot("MainList")]
    public class UIMainMenuListDefs
    {
        [XmlArray("List"), XmlArrayItemAttribute("Data")]
        public List<UIMainMenuListDef_Data> Datas;
    }
}
