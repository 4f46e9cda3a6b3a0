/*
 * Groups entries by name, counting them and summing their values, and keeps each group's distinct
 * descriptions and attached data. It then hands the groups to a callback, sorted ascending by
 * value or by a supplied key, together with a display label and the joined description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoVo
{
    public class ListFix
    {
        public class ListFixItem
        {
            public string name;
            public int count = 0;
            public float value = 0.0f;
            public List<string> desc = new List<string>();
            public List<object> datas = new List<object>();
        }
        /// <summary>
        /// Keyed by the name given to AddItem; GetItems returns this live dictionary, not a copy.
        /// </summary>
        Dictionary<string, ListFixItem> m_mapDatas = new Dictionary<string, ListFixItem>();
        private bool showcount = true;

        public ListFix(bool _showcount = true)
        {
            showcount = _showcount;
        }

        /// <summary>
        /// Example: AddItem("A", 2, "x") followed by AddItem("A", 3, "x") leaves one item with
        /// count 2, value 5, desc ["x"] and datas [null, null]. A null des is stored once, and
        /// ItemDid skips it later.
        /// </summary>
        public void AddItem(string name,float value,string des = null,object itemdata = null)
        {
            ListFixItem item;
            if (false == m_mapDatas.TryGetValue(name,out item))
            {
                item = new ListFixItem();
                item.name = name;
                m_mapDatas[name] = item;
            }
            item.count++;
            item.value += value;
            item.datas.Add(itemdata);
            if (!item.desc.Contains(des))
            {
                item.desc.Add(des);
            }
        }

        public Dictionary<string, ListFixItem> GetItems()
        {
            return m_mapDatas;
        }

        public void ItemDid(Action<string, float, string, List<object>> func,Func<KeyValuePair<string, ListFixItem>, float> sortfunc = null)
        {
            if(null == sortfunc)
            {
                sortfunc = d => d.Value.value;
            }
            // OrderBy sorts ascending, so the entry with the smallest key comes first.
            var sorItem = m_mapDatas.OrderBy(sortfunc);
            foreach(var data in sorItem)
            {
                string dotlieview = string.Empty;
                // With count 2 and showcount on, the label for "A" is "[2]A"; otherwise it is just
                // "A".
                if (data.Value.count>1 && showcount)
                {
                    dotlieview = string.Format("[{1}]{0}" , data.Value.name , data.Value.count);
                }
                else
                {
                    dotlieview = string.Format("{0}", data.Value.name);
                }
                string desview = string.Empty;
                string used = string.Empty;
                for(int i = 0;i  < data.Value.desc.Count;i++)
                {
                    string one = data.Value.desc[i];
                    if (string.IsNullOrEmpty(one))
                    {
                        continue;
                    }
                    // Each kept description is followed by a blank line, so ["x", "y"] gives
                    // "x\n\ny\n\n".
                    if (one == used)
                    {
                        continue;
                    }
                    desview += one + "\n\n";
                    used = one;
                }
                func(dotlieview, data.Value.value, desview, data.Value.datas);
            }
        }
    }
}
