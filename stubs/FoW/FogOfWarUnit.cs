// Stand-in for FoW's unit (a fork of it): something that sees the cells within its radius. A Once unit lights them
// until the fog cleans its light, drawing Drawed times more.
using System.Collections.Generic;
using UnityEngine;

namespace FoW
{
    public class FogOfWarUnit : MonoBehaviour
    {
        internal static List<FogOfWarUnit> registeredUnits = new List<FogOfWarUnit>();

        public int OwnerID;
        public float radius = 5;
        public bool Once;
        public int Drawed = 1;
        // layers that block sight; held only, sight here is not blocked
        public LayerMask lineOfSightMask;
        internal List<int> m_LitCells = new List<int>();

        void Awake()
        {
            m_LitCells = new List<int>(); // a copy made by Instantiate lights cells of its own
            registeredUnits.Add(this);
        }

        void OnDestroy()
        {
            registeredUnits.Remove(this);
            if (FogOfWar.current != null)
                FogOfWar.current.CleanLightSharp(this);
        }
    }
}
