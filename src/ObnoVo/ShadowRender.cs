/*
 * Keeps one shadow object per grid key, scaled to the largest footprint that any id has registered
 * under that key. Adding or removing an entry re-runs UpdateShadow. That method creates the object
 * on first use from the "ShadowObject" resource at the key's world position and parents it under a
 * shared root. It shows the object only while the key still has entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    public class ShadowRender
    {
        private GameObject shadowroot;
        private Dictionary<int, GameObject> m_mapShadowobjs = new Dictionary<int, GameObject>();
        /// <summary>
        /// Per grid key, the width and height registered by each id; a repeated id overwrites its
        /// earlier size.
        /// </summary>
        private Dictionary<int, Dictionary<int, Vector2>> m_ShadowDatas = new Dictionary<int, Dictionary<int, Vector2>>();

        public ShadowRender(Map m)
        {
            shadowroot = new GameObject("_shadowObjs");
        }

        private Map map
        {
            get { return World.Instance.map; }
        }

        public void AddGridShadow(int key, int id, float w = 1f, float h = 2f)
        {
            Dictionary<int, Vector2> datas;
            if (!m_ShadowDatas.TryGetValue(key, out datas))
            {
                datas = new Dictionary<int, Vector2>();
                m_ShadowDatas[key] = datas;
            }
            datas[id] = new Vector2(w, h);
            UpdateShadow(key);
        }

        private void UpdateShadow(int key)
        {
            GameObject obj;
            if (!m_mapShadowobjs.TryGetValue(key, out obj))
            {
                // Created once per key and kept afterwards, even after all of the key's entries
                // are removed.
                obj = Object.Instantiate(Resources.Load("ShadowObject"), map.World.Key2Position(key), Quaternion.identity) as GameObject;
                obj.transform.SetParent(shadowroot.transform);
                m_mapShadowobjs.Add(key, obj);
            }
            // Hidden first, so a key with no entries ends up with an inactive object.
            obj.SetActive(false);

            Dictionary<int, Vector2> datas;
            if (!m_ShadowDatas.TryGetValue(key, out datas))
            {
                return;
            }
            if (datas.Count == 0)
            {
                return;
            }

            // The maxima start at zero, so sizes of zero or below give a zero scale. Example:
            // entries (1, 2) and (1.5, 1) give a width of 1.5 and a height of 2.
            float maxWidth = 0f;
            float maxHeight = 0f;
            foreach (KeyValuePair<int, Vector2> kv in datas)
            {
                if (kv.Value.x > maxWidth)
                {
                    maxWidth = kv.Value.x;
                }
                if (kv.Value.y > maxHeight)
                {
                    maxHeight = kv.Value.y;
                }
            }
            obj.SetActive(true);
            // Width fills both x and y and height goes to z, giving (1.5, 1.5, 2) for the example
            // above.
            obj.transform.localScale = new Vector3(maxWidth, maxWidth, maxHeight);
        }

        public void RemoveGridShadow(int key, int id)
        {
            Dictionary<int, Vector2> datas;
            if (!m_ShadowDatas.TryGetValue(key, out datas))
            {
                return;
            }
            // The object is refreshed only when the id was actually present under the key.
            if (datas.Remove(id))
            {
                UpdateShadow(key);
            }
        }
    }
}
