using System.Linq;
using FairyGUI;
using ObnoVo;
using Xunit;

public class ProduceTests
{
    // A workbench, its production window opened as its 生产 button opens it, and 粗木板 queued twice from the window's
    // list then 布衣, for which there is no cloth: disciples bring the wood and make the first two; the third waits.
    [Fact]
    public void AWorkbenchMakesTwoQueuedProducts()
    {
        Map map = Colony.Running();
        // This is a free grid near the first active disciple, so the bench stands where they can
        // reach it.
        int key = Colony.FreeKeys(map, map.Things.GetPlayerActiveNpcs()[0].Key, 1)[0];
        int blocks = World.Instance.Warehouse.GetItemCount("Item_RoughWoodBlock");
        // QuickBuild is on only while the bench is placed, so the bench stands finished. Things
        // placed later are built the normal way.
        GameMain.Instance.QuickBuild = true;
        BuildingThing bench = ThingMgr.Instance.AddBuildingThing(key, "Workbench", map, "Item_Wood", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
        GameMain.Instance.QuickBuild = false;
        try
        {
            UILogicMode_Select.Instance.SelectThing(bench);
            Wnd_BuildingProduce.Instance.ShowOrUpdate();
            GList list = Wnd_BuildingProduce.Instance.UIInfo.m_SelectList;
            // Row 0 is 粗木板 and is clicked twice. Row 1 is 布衣, which lacks cloth.
            list.GetChildAt(0).FireClick(true);
            list.GetChildAt(0).FireClick(true);
            list.GetChildAt(1).FireClick(true);
            // One task left means both boards are made and only the clothes wait. The limit is
            // 3000 steps.
            Game.RunUntil(() => bench.ProduceMachine.GetTaskCount() == 1 ? "" : null, 3000);
            Assert.Equal(blocks + 2, World.Instance.Warehouse.GetItemCount("Item_RoughWoodBlock"));
            Assert.Equal("Item_Clothes", bench.ProduceMachine.GetTask(0).thingDef.Name);
        }
        finally
        {
            // The window is hidden and the selection cleared before the bench is removed, so
            // nothing is left holding the removed bench.
            Wnd_BuildingProduce.Instance.Hide();
            UILogicMode_Select.Instance.ClearSelect();
            ThingMgr.Instance.RemoveThing(bench);
        }
    }

    // A farm area sown with 稻子, chosen from its panel's 种植物 button: the disciple sows a seedling that is not ripe
    // and grows.
    [Fact]
    public void ASownCropGrowsAndIsNotRipeAtOnce()
    {
        Map map = Colony.Running();
        // Only a grid with fertility of at least 0.5 is taken, so the sown rice can grow there.
        int key = Colony.FreeKeys(map, map.Things.GetPlayerActiveNpcs()[0].Key, 30).First(k => map.GetFertility(k) >= 0.5f);
        AreaPlant area = (AreaPlant)AreaMgr.Instance.CreateArea("Plant", key, map);
        area.AddGrid(key);
        try
        {
            ThingUICommandDefine.sThingUICommands[g_emSelectThingSort.PlantSpace].First(b => b.Name == "种植物").Act(null, area);
            GList things = ((ObnoVo.UI.InGame.UI_WindowSelectThing)Wnd_SelectThing.Instance.contentPane).m_things;
            // Each row's data holds the plant's def name.
            Enumerable.Range(0, things.numChildren).Select(things.GetChildAt).First(c => (string)c.data == "Plant_Rice").FireClick(true);
            Wnd_SelectThing.Instance.Hide();
            PlantThing rice = Game.RunUntil(() => map.Things.GetThingAtGrid(key, g_emThingType.Plant) as PlantThing, 3000);
            Assert.Equal("Plant_Rice", rice.def.Name);
            Assert.False(rice.IsRiped);
            float grow = rice.GrowProgress;
            Assert.True(grow < 100);
            // Growth is slow, so up to 900 steps are allowed for the first rise.
            Game.RunUntil(() => rice.GrowProgress > grow ? "" : null, 900);
            Assert.True(rice.GrowProgress > grow);
            Assert.False(rice.IsRiped);
        }
        finally
        {
            area.RemoveAllGrid();
        }
    }
}
