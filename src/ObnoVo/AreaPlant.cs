/*
 * Farm area that tends its cells on each space step. A cell where a building entered is queued in
 * m_lisRemoveList and dropped from the area on its next step. When PlantName is set, a cell with
 * no plant, the wrong plant, a dead plant or a non-HighPlant past Riped gets a Plant command if
 * its terrain allows that plant, and a ripe matching plant gets a Harvest command. Adding and
 * removing cells is mirrored in the map's life-area marks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AreaPlant :AreaBase
    {
        [JsonProperty]
        public bool IsDisciple;

        /// <summary>
        /// Left empty, the area plants and harvests nothing and only processes pending removals.
        /// </summary>
        [JsonProperty]
        public string PlantName = string.Empty;

        public AreaPlant() : base("PlantSpace")
        {
        }

        protected override int TiledID => -32;

        protected override void OnInit(AreaTypeDef def)
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = "农田";
            }
            HasHUD = true;
        }

        protected override void OnAfterLoad()
        {
            // Replays OnAddGird for every restored cell, so the map's life-area marks match the
            // loaded cells.
            foreach(int k in m_lisGrids)
            {
                OnAddGird(k);
            }
        }
        /// <summary>
        /// Saved, so removals still pending when the game is saved are carried out after loading.
        /// </summary>
        [JsonProperty]
        public List<int> m_lisRemoveList = new List<int>();

        protected override void OnBuildingEnter(int key, BuildingThing thing)
        {
            m_lisRemoveList.Add(key);
        }

        protected override void OnRemoveGird(int key)
        {
            map.RemoveLifeArea(key, false);
        }

        protected override void OnAddGird(int key)
        {
            map.AddLifeArea(key, false);
        }

        public override void SpaceStep(float dt, SpaceThing t)
        {
            // A queued cell is removed on its own step, and nothing else is done for it that step.
            if (m_lisRemoveList.Contains(t.Key))
            {
                m_lisRemoveList.Remove(t.Key);
                RemoveGrid(t.Key);
                return;
            }

            if (string.IsNullOrEmpty(PlantName))
            {
                return;
            }

            PlantThing thing = t.CurThing as PlantThing;

            //此格下的东西和规定的植物不同
            if (t.CurThing == null || t.CurThing.def.Name != PlantName || (!thing.IsAlive || (thing.def.Plant.Kind != g_emPlantKind.HighPlant && thing.PlantState > g_emPlantState.Riped)))
            {
                TerrainDef topTer   = map.Terrain.GetTerrain(t.Key);
                ThingDef def   = ThingMgr.Instance.GetDef(g_emThingType.Plant, PlantName);

                //如果地形是植物可以种的地形
                if (!topTer.CheckVaild(def.Plant.SowPlaceKind))
                {
                    return;
                }

               // The Plant command is requested through AddCommandIfNotExist, and its plant name
               // is set again on every such step.
               CommandPlant cplant = t.AddCommandIfNotExist("Plant") as CommandPlant;
                cplant.PlantName = def.Name;
            }
            else
            {
                // A living, matching plant that is ripe is given a Harvest command.
                if (t.CurThing != null && thing.IsRiped)
                {
                    thing.AddCommandIfNotExist("Harvest");
                }
            }
        }
    }
}
