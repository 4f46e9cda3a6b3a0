// Stand-in for Super Tilemap Editor's TilemapGroup (CreativeSpore.SuperTilemapEditor): the tilemaps of its
// children, in their order.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class TilemapGroup : MonoBehaviour
    {
        List<Tilemap> m_Tilemaps = new List<Tilemap>();
        int m_ChildCount = -1;

        void Awake()
        {
            // a copy made by Instantiate finds its own children
            m_Tilemaps = new List<Tilemap>();
            m_ChildCount = -1;
        }

        public List<Tilemap> Tilemaps
        {
            get
            {
                if (m_ChildCount != transform.childCount)
                {
                    m_ChildCount = transform.childCount;
                    m_Tilemaps.Clear();
                    for (int i = 0; i < m_ChildCount; i++)
                    {
                        Tilemap map = transform.GetChild(i).GetComponent<Tilemap>();
                        if (map != null)
                            m_Tilemaps.Add(map);
                    }
                }
                return m_Tilemaps;
            }
        }
    }
}
