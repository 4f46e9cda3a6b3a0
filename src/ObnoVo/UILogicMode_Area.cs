/*
 * Mode for painting storage, plant or disciple-plant areas onto grids: on entry the first argument
 * chooses the command type, which sets the tile id and area name and shows the existing areas of
 * that name. Drag handling inherited from the base class filters grids through CheckThing and adds
 * the survivors through Apply2Thing. New grids join the area found at the drag's anchor grid, or a
 * new area started at the current grid. Plain clicks do nothing here, and when a drag finishes,
 * the area display is refreshed and a matching tip may be shown.
 */
using FairyGUI;
using UnityEngine;

namespace ObnoVo
{
    public class UILogicMode_Area : UILogicMode_SelectThingsBase
    {
        g_emUICommandType cmdtype;

        public UILogicMode_Area() : base()
        {
            Mode = g_emUILogicMode.Area;
        }
        Map map;
        public override void OnModeEnter(params object[] objs)
        {
            base.OnModeEnter(objs);
            this.map = WorldMgr.Instance.curWorld.map;
            this.SelectThing = false;
            // objs[0] must be a g_emUICommandType. Any value other than the three area commands
            // fails the assertion.
            this.cmdtype = (g_emUICommandType)objs[0];
            switch (this.cmdtype)
            {
                case g_emUICommandType.AreaStorage:
                    this.TiledID = -34;
                    this.AreaName = "Storage";
                    break;
                case g_emUICommandType.AreaPlant:
                    this.TiledID = -32;
                    this.AreaName = "Plant";
                    break;
                case g_emUICommandType.DiscipleAreaPlant:
                    this.TiledID = -33;
                    this.AreaName = "DisciplePlant";
                    break;
                default:
                    GException.G_Assert(false);
                    break;
            }
            AreaMgr.Instance.ShowAllArea(this.AreaName);
        }

        public override void OnModeLeave()
        {
            // Passing null clears the area overlay shown on entry.
            AreaMgr.Instance.ShowAllArea(null);
            base.OnModeLeave();
        }

        public override void OnClickMap(Vector3 v, int key, int bnt)
        {
        }

        /// <summary>
        /// Anchor grid of the current drag, used to look up the area that new grids should join. It
        /// is set at drag begin and moved whenever a new area is started or a different area is
        /// met.
        /// </summary>
        private int BeginKey;
        private string AreaName;


        protected override void Apply2Thing(int key, Thing t)
        {
            AreaBase a = null;


            // The area is looked up at the anchor grid rather than at the current key, so every
            // grid in one drag extends the same area.
            a = AreaMgr.Instance.CheckArea(BeginKey, AreaName);

            // Grids holding a Space thing are never added.
            if (map.Things.GetThingAtGrid(key, g_emThingType.Space) != null)
            {
                return;
            }


            if (a != null)
            {
                // When the anchor belongs to an area with a different definition name, the anchor
                // moves here and this grid is skipped. A later grid can then create or extend an
                // area from this point.
                if (a.def.Name != AreaName)
                {
                    BeginKey = key;
                    return;
                }
            }
            else
            {
                // Starts a new area at this grid and makes it the anchor, so the rest of the drag
                // extends it. Nothing is added if creation fails.
                a = AreaMgr.Instance.CreateArea(AreaName, key, map);
                BeginKey = key;
                if(a == null)
                {
                    return;
                }
            }


            a.AddGrid(key);

        }

        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            // Only drags with button 0 that start on a non-zero grid key begin a paint; other
            // drags never reach the base handler.
            if (bnt != 0 || key == 0)
                return;

            BeginKey = key;
            base.OnDragBegin(pos, key, bnt);
        }


        protected override void OnApplyFinish(bool did)
        {
            AreaMgr.Instance.ShowAllArea(AreaName);

            // Storage shows tip 17 and Plant shows tip 16; DisciplePlant shows no tip.
            // ShowMiniHelp still applies its own mode and seen-before checks.
            switch (AreaName)
            {
                case "Storage":
                    UILogicMgr.Instance.ShowMiniHelp(17);
                    break;
                case "Plant":
                    UILogicMgr.Instance.ShowMiniHelp(16);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Rejects grids without terrain and grids already in an area of the same AreaType. Every
        /// command type also needs a walkable grid with no building, and plant areas further need
        /// terrain fertility above 0.
        /// </summary>
        protected override bool CheckThing(int key, Thing t)
        {
            TerrainDef td = map.Terrain.GetTerrain(key);

            if (td == null)
                return false;

            AreaTypeDef def = AreaMgr.Instance.GetDef(AreaName);

            if (AreaMgr.Instance.CheckType(key, def.AreaType))
                return false;


            switch (this.cmdtype)
            {
                case g_emUICommandType.AreaStorage:
                    if (!map.CheckGridWalkAble(key))
                    {
                        return false;
                    }
                    if (map.Things.GetThingAtGrid(key, g_emThingType.Building) != null)
                    {
                        return false;
                    }
                    break;
                case g_emUICommandType.DiscipleAreaPlant:
                    if (!map.CheckGridWalkAble(key))
                    {
                        return false;
                    }
                    if (map.Things.GetThingAtGrid(key, g_emThingType.Building) != null)
                    {
                        return false;
                    }
                    break;
                case g_emUICommandType.AreaPlant:
                    if (!map.CheckGridWalkAble(key))
                    {
                        return false;
                    }
                    if (td.Fertility <= 0f)
                    {
                        return false;
                    }
                    if (map.Things.GetThingAtGrid(key, g_emThingType.Building) != null)
                    {
                        return false;
                    }
                    break;
                default:
                    GException.G_Assert(false);
                    break;
            }
            return true;
        }

        protected override g_emThingType GetThingType()
        {
            return g_emThingType.Plant;
        }
    }



}
