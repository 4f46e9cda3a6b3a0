/*
 * Runs a selection-driven command mode: the player picks grids or things on the map, and each
 * accepted target gets the command chosen on entry. OnModeEnter reads the command type from its
 * first argument into cmdtype, and every later override switches on that one field. It also sets
 * the base selection flags and shows area overlays for the area-removal commands; OnModeLeave
 * hides them again. GetThingType reports which kind of thing a command aims at, and CheckThing
 * decides whether a grid key and thing qualify. Apply2Thing then carries the command out by
 * tagging the thing with a named command, removing it at once, or queuing a grid command through
 * CommandMgr.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    
    public class UILogicMode_Command : UILogicMode_SelectThingsBase
    {
        /// <summary>
        /// Tags this instance with the Command mode value; nothing else is set until OnModeEnter
        /// supplies the command type.
        /// </summary>
        public UILogicMode_Command() : base()
        {
            Mode = g_emUILogicMode.Command;
        }
        
        /// <summary>
        /// Written only in OnModeEnter; Apply2Thing, CheckThing, GetThingType and OnApplyFinish all
        /// branch on it, so before the first entry they see the enum's default value.
        /// </summary>
        private g_emUICommandType cmdtype;
        public override void OnModeEnter(params object[]objs)
        {
            // The base call runs first, so the flag values assigned next are the ones this mode is
            // left with.
            base.OnModeEnter(objs);            
            SelectThing=true;
            CanDrag=true;
            CheckFog=true;
            CheckMapVaild=true;
            // objs[0] must be a boxed g_emUICommandType: an empty argument list throws
            // IndexOutOfRangeException and another type throws InvalidCastException.
            cmdtype = (g_emUICommandType)objs[0];         
            // Each area-removal command shows only the overlay whose tag it later passes to
            // CheckArea, so the visible areas are exactly the ones a click can shrink.
            if(cmdtype == g_emUICommandType.RemoveStorageArea)
            {                
                AreaMgr.Instance.ShowAllArea("Storage");
            }
            if(cmdtype == g_emUICommandType.RemovePlantArea)
            {
                AreaMgr.Instance.ShowAllArea("Plant");                
            }
            if(cmdtype == g_emUICommandType.RemoveDiscipleAreaPlant)
            {
                AreaMgr.Instance.ShowAllArea("DisciplePlant");                
            }
            // Explore clears all three of the flags set above, leaving CheckMapVaild as the only
            // check still on for this command.
            if(cmdtype == g_emUICommandType.Explore)
            {
                CheckFog = false;
                SelectThing = false;
                CanDrag = false;
            }
            // CheckMapVaild is already true from above; the only change CancelCMD makes is
            // dropping the fog check.
            if(cmdtype == g_emUICommandType.CancelCMD)
            {
                CheckMapVaild = true;
                CheckFog = false;
            }
            // Both tests rely on the numeric order of g_emUICommandType: every value from Log
            // through Harvest gets mini help 2, and every value from Hunting upward gets 3.
            // Reordering the enum changes which commands fall in each group.
            if (cmdtype >= g_emUICommandType.Log && cmdtype <= g_emUICommandType.Harvest)
            {
                UILogicMgr.Instance.ShowMiniHelp(2, true); 
            }
            if (cmdtype >= g_emUICommandType.Hunting)
            {
                UILogicMgr.Instance.ShowMiniHelp(3, true);
            }
            
        }
        
        public override void OnModeStep(int key, float dt)
        {
            
        }
        /// <summary>
        /// Passing null clears whatever overlay OnModeEnter or OnApplyFinish showed, and it does so
        /// before the base class tears the mode down.
        /// </summary>
        public override void OnModeLeave()
        {
            AreaMgr.Instance.ShowAllArea(null);
            base.OnModeLeave();
        }
        
        /// <summary>
        /// The thing-based branches dereference t without a null test, while the floor, area,
        /// cancel, explore and fire branches work from key alone. AddCommandIfNotExist keeps a
        /// thing that is selected again from collecting the same command twice.
        /// </summary>
        protected override void Apply2Thing(int key, Thing t)
        {
            switch (cmdtype)
            {
                case g_emUICommandType.Log:
                    t.AddCommandIfNotExist("Log"); 
                    break;
                case g_emUICommandType.Hunting:
                    t.AddCommandIfNotExist("Hunting");
                    break;
                case g_emUICommandType.Mine:
                    t.AddCommandIfNotExist("Mine");  
                    break;
                case g_emUICommandType.Melting:
                    // The cast result is used without a null check, so this branch expects t to be
                    // an ItemThing. An item that is not actable is switched back on before Melting
                    // is added.
                    ItemThing item=t as ItemThing;
                    if (!item.Actable)
                    {
                        item.SetActable(true);
                    }
                    t.AddCommandIfNotExist("Melting");  
                    break;
                case g_emUICommandType.Cutoff:
                    // In Build game mode, Cutoff removes the plant at once instead of queuing a
                    // job; otherwise it adds the command with an extra true argument.
                    if (GameWatch.Instance.Mode == g_emGameMode.Build)
                    {
                        ThingMgr.Instance.RemoveThing(t, false, false);
                    }                        
                    else
                        t.AddCommandIfNotExist("Cutoff", true);
                    break;
                case g_emUICommandType.Harvest:
                    t.AddCommandIfNotExist("Harvest"); 
                    break;
                case g_emUICommandType.Dismantle:
                    BuildingThing b = t as BuildingThing;
                    // A building is removed at once when its state is at or before WaitMoveHere
                    // but not the enum default of 0, or when its BeMade recipe costs no stuff and
                    // lists no items. Any other building is queued for Dismantle instead. For
                    // example, a building in state 0 whose recipe has a positive stuff cost gets
                    // the Dismantle command.
                    if ((b.BuildingState <= g_emBuildingState.WaitMoveHere && b.BuildingState != default(g_emBuildingState)) || (t.def.Building.BeMade != null && t.def.Building.BeMade.CostStuffCount <= 0 &&  t.def.Building.BeMade.CostItems == null))
                    {
                       ThingMgr.Instance.RemoveThing(t, true);
                    }
                    else
                        t.AddCommandIfNotExist("Dismantle");
                    break;
                case g_emUICommandType.RemoveFloor:
                    // RemoveFloor, Explore and OutFire act on the grid key, not on t.
                    CommandMgr.Instance.AddSingleCMD("RemoveFloor", key);
                    break;
                case g_emUICommandType.RemovePlantArea:
                    // CheckThing accepts this key only when CheckArea found a Plant area there;
                    // the key's grid is then taken out of that area.
                    AreaBase plantarea = AreaMgr.Instance.CheckArea(key, "Plant");
                    plantarea.RemoveGrid(key);
                    break;
                case g_emUICommandType.RemoveDiscipleAreaPlant:
                    AreaBase discplantarea = AreaMgr.Instance.CheckArea(key, "DisciplePlant");
                    discplantarea.RemoveGrid(key);
                    break;
                case g_emUICommandType.RemoveStorageArea:
                    AreaBase storagearea = AreaMgr.Instance.CheckArea(key, "Storage");
                    storagearea.RemoveGrid(key);
                    break;
                case g_emUICommandType.CancelCMD:

                    // Each list is copied into an array before the loop, so removing commands or
                    // things cannot disturb the enumeration of the source list.
                    List<Thing> ts = World.Instance.map.Things.GetThingsAtGrid(key);
                    if (ts != null)
                    {
                        Thing[] ts2 = new Thing[ts.Count];
                        ts.CopyTo(ts2);
                        foreach (Thing t2 in ts2)
                        {
                            t2.RemoveCommand("Log",false);
                            t2.RemoveCommand("Mine",false);
                            t2.RemoveCommand("Cutoff",false);
                            t2.RemoveCommand("Harvest",false);
                            t2.RemoveCommand("Dismantle",false);
                            t2.RemoveCommand("RemoveFloor",false);
                            t2.RemoveCommand("Explore",false);
                            t2.RemoveCommand("OutFire",false);
                            t2.RemoveCommand("Melting",false);
                            t2.RemoveCommand("Hunting",false);
                            // For a non-virtual building, cancelling applies the same
                            // immediate-removal test as Dismantle, so a building matching it
                            // disappears instead of just losing its commands.
                            if (t2.ThingType == g_emThingType.Building && t2.def.Building.IsVirtualBuilding <= 0)
                            {
                                BuildingThing b1 = t2 as BuildingThing;
                                if ((b1.BuildingState <= g_emBuildingState.WaitMoveHere && b1.BuildingState != default(g_emBuildingState)) ||
                                    (t2.def.Building.BeMade != null && t2.def.Building.BeMade.CostStuffCount <= 0 &&
                                     t2.def.Building.BeMade.CostItems == null))
                                    ThingMgr.Instance.RemoveThing(t2, true);
                            }
                        }
                    }
                    // NPCs come from a separate per-key lookup, and only their Hunting command is
                    // dropped.
                    List<Npc> npcs = World.Instance.map.Things.GetNpcByKey(key);
                    if (npcs != null)
                    {
                        Npc[] npcs1 = new Npc[npcs.Count];
                        npcs.CopyTo(npcs1);
                        foreach (Npc npc in npcs1)
                        {
                            npc.RemoveCommand("Hunting", false);
                        }
                    }
                    
                    
                    // Virtual buildings at the grid are removed outright, not merely stripped of
                    // commands.
                    List<BuildingThing> bts = World.Instance.map.Things.GetVirtualBuildings(key);
                    if (bts != null)
                    {
                        BuildingThing[] bts2 = new BuildingThing[bts.Count];
                        bts.CopyTo(bts2);
                        foreach (BuildingThing bt2 in bts2)
                        {
                            ThingMgr.Instance.RemoveThing(bt2);
                        }
                    }
                    break;
                case g_emUICommandType.Explore:
                    CommandMgr.Instance.AddSingleCMD("Explore", key);
                    break;
                case g_emUICommandType.OutFire:
                    CommandMgr.Instance.AddSingleCMD("OutFire", key);
                    break;
                // Any command type not listed here, such as the Area* values, trips the assertion.
                default:
                    GException.G_Assert(false);
                    break;
            }
        }
        /// <summary>
        /// After an apply pass, this shows the Storage overlay again for RemoveStorageArea and the
        /// plant overlays for AreaPlant and DiscipleAreaPlant.
        /// </summary>
        protected override void OnApplyFinish(bool did)
        {

            if (cmdtype == g_emUICommandType.RemoveStorageArea)
            {
                AreaMgr.Instance.ShowAllArea("Storage");
            }

            if (cmdtype == g_emUICommandType.AreaPlant)
            {
                AreaMgr.Instance.ShowAllArea("Plant");
            }
            if (cmdtype == g_emUICommandType.DiscipleAreaPlant)
            {
                AreaMgr.Instance.ShowAllArea("DisciplePlant");
            }
                
        }
        /// <summary>
        /// Returning false rejects the target. The thing-type branches break out to the final
        /// return true once every test passes, while the grid-based branches return their own
        /// result directly.
        /// </summary>
        protected override bool CheckThing(int key, Thing t)
        {
            switch (cmdtype)
            {
                // Log accepts a live, visible plant whose harvest definition has a tag list
                // containing Cut. The PlantThing cast assumes every Plant-type thing is a
                // PlantThing.
                case g_emUICommandType.Log:
                    if (t == null)
                    {
                        return false;
                    }
                    if (t.ThingType != g_emThingType.Plant)
                    {
                        return false;
                    }

                    if (t.def.Harvest == null || t.def.Harvest.HarvestTag == null)
                    {
                        return false;
                    }
                    if (!t.def.Harvest.CheckHarvestTag(g_emHarvestTag.Cut))
                    {
                        return false;
                    }

                    PlantThing p = t as PlantThing;
                    if (!p.IsAlive || p.IsHide)
                    {
                        return false;
                    }
                    break;
                // Mine requires the Dig tag and a nonzero harvest value, but unlike Log it does
                // not check whether the plant is alive or hidden.
                case g_emUICommandType.Mine:
                    if (t == null)
                    {
                        return false;
                    }
                    if (t.ThingType != g_emThingType.Plant)
                    {
                        return false;
                    }
                    if (t.def.Harvest == null || t.def.Harvest.HarvestTag == null)
                    {
                        return false;
                    }
                    if (!t.def.Harvest.CheckHarvestTag(g_emHarvestTag.Dig))
                    {
                        return false;
                    }
                    PlantThing pm = t as PlantThing;
                    if (pm.GetHarvestValue() == 0)
                    {
                        return false;
                    }
                    break;
                // Melting accepts a valid, visible item stack with units still free. For example,
                // a stack with Count 5 but FreeCount 0 is rejected.
                case g_emUICommandType.Melting:
                    if (t == null)
                    {
                        return false;
                    }
                    if (t.ThingType != g_emThingType.Item)
                    {
                        return false;
                    }
                    if (t.Count == 0)
                    {
                        return false;
                    }

                    ItemThing it = t as ItemThing;
                    if (it == null || !it.IsValid || it.IsHide || it.FreeCount <= 0)
                    {
                        return false;
                    }
                    break;
                // Only animals that are not hidden, dead, invalid, player-owned or a corpse can be
                // hunted.
                case g_emUICommandType.Hunting:
                    
                    if (t == null)
                    {
                        return false;
                    }
                    if (t.ThingType != g_emThingType.Npc)
                    {
                        return false;
                    }
                    Npc npc = t as Npc;
                    if (npc == null){ return false;}
                    if (npc.IsHide ||npc.IsDeath ||!npc.IsValid ||npc.IsPlayerThing || npc.IsCorpse ||npc.Race.RaceType != g_emNpcRaceType.Animal)
                    {
                        return false;
                    }
                    break;
                // Cutoff needs no harvest definition; it excludes only Mine and Object plant kinds
                // and plants in the Hide state.
                case g_emUICommandType.Cutoff:
                    if (t == null)
                    {
                        return false;
                    }
                    if (t.ThingType != g_emThingType.Plant)
                    {
                        return false;
                    }
                    if (t.def.Plant.Kind == g_emPlantKind.Mine || t.def.Plant.Kind == g_emPlantKind.Object || (t as PlantThing).PlantState == g_emPlantState.Hide )
                    {
                        return false;
                    }
                    break;
                // Any one of the Harvest, SquatCollection or StandCollection tags is enough, as
                // long as the harvest value is nonzero and the plant is not hidden.
                case g_emUICommandType.Harvest:
                    if (t == null)
                    {
                        return false;
                    }
                    if (t.ThingType != g_emThingType.Plant)
                    {
                        return false;
                    }
                    if (t.def.Harvest == null || t.def.Harvest.HarvestTag == null)
                    {
                        return false;
                    }

                    if (!t.def.Harvest.CheckHarvestTag(g_emHarvestTag.Harvest) && !t.def.Harvest.CheckHarvestTag(g_emHarvestTag.SquatCollection) && !t.def.Harvest.CheckHarvestTag(g_emHarvestTag.StandCollection))
                    {
                        return false;
                    }
                    PlantThing pt = t as PlantThing;
                    if (pt.GetHarvestValue() == 0 || pt.PlantState == g_emPlantState.Hide)
                    {
                        return false;
                    }
                    break;
                // Any building passes here; Apply2Thing decides whether it is removed at once or
                // queued.
                case g_emUICommandType.Dismantle:
                    if (t == null)
                    {
                        return false;
                    }
                    if (t.ThingType != g_emThingType.Building)
                    {
                        return false;
                    }
                    return true;
                case g_emUICommandType.RemoveFloor:
                    // A floor grid qualifies unless the terrain beneath it is water and a building
                    // stands on the grid.
                    TerrainDef rfterrain = WorldMgr.Instance.curWorld.map.Terrain.GetTerrain(key);
                    bool rfret = (rfterrain != null && rfterrain.IsFloor > 0);
                    if (rfret)
                    {
                        TerrainDef ter = WorldMgr.Instance.curWorld.map.Terrain.GetTerrainUnder(key);
                        if(ter.IsWater)
                        {
                            Thing th = WorldMgr.Instance.curWorld.map.Things.GetThingAtGrid(key, g_emThingType.Building);
                            if(th != null)
                            {
                                rfret = false;
                            }
                        }
                    }
                    return rfret;
                // Each area-removal command accepts a key only when that key lies in an area
                // carrying its own tag.
                case g_emUICommandType.RemoveStorageArea:
                    AreaBase storagearea = AreaMgr.Instance.CheckArea(key, "Storage");
                    return storagearea != null;
                case g_emUICommandType.RemovePlantArea:
                    AreaBase plantarea = AreaMgr.Instance.CheckArea(key, "Plant");
                    return plantarea != null;
                case g_emUICommandType.RemoveDiscipleAreaPlant:
                    AreaBase discipleplantarea = AreaMgr.Instance.CheckArea(key, "DisciplePlant");
                    return discipleplantarea != null;
                // A grid qualifies for cancelling if it holds at least one thing, NPC or virtual
                // building. Null and empty lists both fall through to false.
                case g_emUICommandType.CancelCMD:
                    List<Thing> ts = World.Instance.map.Things.GetThingsAtGrid(key);
                    if (ts != null)
                    {
                        if (ts.Count > 0)
                        {
                            return true;
                        }
                    }
                    List<Npc> npcs = World.Instance.map.Things.GetNpcByKey(key);
                    if (npcs != null)
                    {
                        if (npcs.Count > 0)
                        {
                            return true;
                        }
                    }
                    List<BuildingThing> bts = World.Instance.map.Things.GetVirtualBuildings(key);
                    if (bts != null)
                    {
                        if (bts.Count > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                case g_emUICommandType.Explore:
                    return true;
                case g_emUICommandType.OutFire:
                    // OutFire targets only grids where fire spread power is above zero.
                    return World.Instance.map.Spread.GetSpreadPower(key , g_emSpreadKind.Fire) > 0;
                default:
                    GException.G_Assert(false);
                    break;
            }
            return true;
        }
        /// <summary>
        /// Maps each command to the kind of thing selection should look for. Grid-based commands,
        /// and any value not listed, return None.
        /// </summary>
        protected override g_emThingType GetThingType()
        {
            switch (cmdtype)
            {
                case g_emUICommandType.Log:
                case g_emUICommandType.Mine:
                case g_emUICommandType.Cutoff:
                case g_emUICommandType.Harvest:
                case g_emUICommandType.AreaStorage:
                case g_emUICommandType.AreaPlant:
                case g_emUICommandType.DiscipleAreaPlant:
                    return g_emThingType.Plant;
                case g_emUICommandType.Dismantle:
                    return g_emThingType.Building;
                case g_emUICommandType.RemoveFloor:
                case g_emUICommandType.RemoveStorageArea:
                case g_emUICommandType.RemovePlantArea:
                case g_emUICommandType.RemoveDiscipleAreaPlant:
                case g_emUICommandType.CancelCMD:
                case g_emUICommandType.Explore:
                case g_emUICommandType.OutFire:
                    return g_emThingType.None;
                case g_emUICommandType.Hunting:
                    return g_emThingType.Npc;
                case g_emUICommandType.Melting:
                    return g_emThingType.Item;
            }
            return g_emThingType.None;
        }
    }
    
    
    
}
