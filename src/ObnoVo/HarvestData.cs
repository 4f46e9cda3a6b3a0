/*
 * Holds harvest and drop data read from XML: four item lists, work amounts, value thresholds, a
 * linked story name and a tag list. The lists are read from wrapper elements holding li items and
 * stay null when absent. CheckHarvestTag is the one method, and it answers whether the tag list
 * holds a given tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Linq;


namespace ObnoVo
{
    //数据
    public class HarvestData
    {
        public static HarvestData _Base = new HarvestData
        {
            HarvestWork = 1,
            DropWork = 1,
            LogValueMin = 0,
            HarvestValueMin = 0,
        };


        [XmlArray("HarvestItems"), XmlArrayItemAttribute("li")]
        public List<DropItemData> HarvestItems;
        [XmlArray("DropItems"), XmlArrayItemAttribute("li")]
        public List<DropItemData> DropItems;
        [XmlArray("HighHarvestItems"), XmlArrayItemAttribute("li")]
        public List<DropItemData> HighHarvestItems;
        [XmlArray("HighDropItems"), XmlArrayItemAttribute("li")]
        public List<DropItemData> HighDropItems;

        public int HarvestWork = int.MinValue;
        public int DropWork = int.MinValue;
        public float HarvestValueMin = float.MinValue;
        public float LogValueMin = float.MinValue;
        public string LinkStory;
        /// <summary>
        /// HarvestFailable has no _Base entry, so an omitted element leaves it at int.MinValue.
        /// </summary>
        public int HarvestFailable = int.MinValue;
        [XmlArray("HarvestTag"), XmlArrayItemAttribute("li")]
        public List<g_emHarvestTag> HarvestTag;

        public bool CheckHarvestTag(g_emHarvestTag tag)
        {
            // A def with no HarvestTag element has a null list, so any tag reports false instead
            // of throwing.
            if (HarvestTag == null)
            {
                return false;
            }

            return HarvestTag.Contains(tag);
        }
    }
}
