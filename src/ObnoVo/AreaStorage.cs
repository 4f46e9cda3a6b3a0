/*
 * A storage area filters which items may stay on its spaces by element, label, rate range and
 * quality band. CheckItemVaild applies these filters. CleanExcludeItems issues Carry commands for
 * items that fail them, or for all items, and removing a grid also carries its item away.
 * OnAfterLoad migrates the older label list and restores default arrays that are missing from a
 * save.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{

    [JsonObject(MemberSerialization.OptIn)]
    public class AreaStorage : AreaBase
    {


        /// <summary>
        /// Read only by OnAfterLoad, which copies it into ExcludeItemLable as ints and then nulls
        /// it.
        /// </summary>
        [JsonProperty]
        public List<g_emItemLable> ExcludeItemLables;       //弃用


        //过滤
        [JsonProperty]
        public int Priority = 0; //储存优先级
        /// <summary>
        /// Accepted rates are above x and at most y. With (0, 12), a rate of 0 is refused and a
        /// rate of 12 accepted.
        /// </summary>
        [JsonProperty]
        public Vector2 IncludeItemRate = new Vector2(0, 12);  //包括默认all
        /// <summary>
        /// Indexed by the item's ElementKind cast to int, so it needs an entry for every element.
        /// </summary>
        [JsonProperty]
        public bool[] IncludeElement = new bool[] { true, true, true, true, true, true};  //包括默认 金木水火土珠
        [JsonProperty]
        public List<int> ExcludeItemLable = new List<int>();
        /// <summary>
        /// Indexed by quality band: quality -1 uses 0, below 0.3 uses 1, below 0.6 uses 2, below
        /// 0.9 uses 3, and the rest use 4.
        /// </summary>
        [JsonProperty]
        public bool[] IncludeItemQ = new bool[]{ true,true, true, true, true}; // 屏蔽 未知，破损，凡品，正品，上品。

        public AreaStorage() : base("StorageSpace") { }

        protected override int TiledID => -34;

        protected override void OnInit(AreaTypeDef def)
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = "仓库";
            }
            HasHUD = true;
            // A newly placed storage starts by excluding corpses with priority 1; a loaded one
            // keeps its saved values.
            if (!WorldMgr.Instance.IsLoading)
            {
                ExcludeItemLable.Add((int)g_emItemLable.Corpse);
                Priority = 1;
            }
        }
        

        /// <summary>
        /// Only spaces holding a valid thing are checked. Passing all sends every stored item away,
        /// whether or not it passes the filters.
        /// </summary>
        public void CleanExcludeItems(bool all = false)
        {
            for (int i = 0; i < m_lisSpace.Count; i++)
            {
                var si = m_lisSpace[i];
                if (si.CurThing != null && si.CurThing.IsValid)
                {
                    if (all || !CheckItemVaild(si.CurThing as ItemThing) )
                    {
                        var cmd = si.CurThing.AddCommandIfNotExist("Carry");
                        if (cmd != null)
                        {
                            cmd.ClearCreateTime();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null items fail. For example, an item of quality 0.5 that passes element, label and rate
        /// returns IncludeItemQ[2].
        /// </summary>
        public bool CheckItemVaild(ItemThing thing)
        {
            if (thing == null || 
                !IncludeElement[(int)thing.ElementKind] ||
                ExcludeItemLable.Contains((int)thing.def.Item.Lable) ||
                thing.Rate <= IncludeItemRate.x || thing.Rate > IncludeItemRate.y)
            {
                return false;
            }
            var q = thing.GetQuality();
            if (q == -1f)
            {
                return IncludeItemQ[0];
            } else if (q < 0.3f)
            {
                return IncludeItemQ[1];
            } else if (q < 0.6f)
            {
                return IncludeItemQ[2];
            } else if (q < 0.9f)
            {
                return IncludeItemQ[3];
            } else
            {
                return IncludeItemQ[4];
            }
        }
        protected override void OnAfterLoad()
        {
            foreach (int key in m_lisGrids)
            {
                OnAddGird(key);
            }
            if (ExcludeItemLables != null)
            {
                ExcludeItemLable = new List<int>();
                foreach (var item in ExcludeItemLables)
                {
                    ExcludeItemLable.Add((int)item);
                }
                ExcludeItemLables = null;
            }
            // Saves without these arrays get the all-true defaults, so indexing in CheckItemVaild
            // does not meet null.
            if (IncludeItemQ == null)
            {
                IncludeItemQ = new bool[] { true, true, true, true, true };
            }
            if (IncludeElement == null)
            {
                IncludeElement = new bool[] { true, true, true, true, true, true };
            }
        }

        /// <summary>
        /// The item on a removed grid gets a Carry command and is unlinked from its space.
        /// </summary>
        protected override void OnRemoveGird(int key)
        {
            map.RemoveLifeArea(key, false);
            var st = m_lisSpace.Find(t=>t.Key == key);
            if(st != null && st.CurThing != null && st.CurThing.IsValid)
            {
                st.CurThing.AddCommandIfNotExist("Carry");
                st.CurThing.SpaceThing = null;
            }
        }

        protected override void OnAddGird(int key)
        {
            map.AddLifeArea(key, false);
        }

        /// <summary>
        /// A building on a space takes it out of the free list; OnBuildingLeave puts it back.
        /// </summary>
        protected override void OnBuildingEnter(int key, BuildingThing thing)
        {
            var st = m_lisSpace.Find(t => t.Key == key);
            m_lisFreeSpace.Remove(st);
        }

        protected override void OnBuildingLeave(int key, BuildingThing thing)
        {
            var st = m_lisSpace.Find(t => t.Key == key);
            m_lisFreeSpace.Add(st);
        }
    }
}
