using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using Xunit;

public class GmTests
{
    // The top menu's 测试 button opens the GM window with its groups; in 刷道具 a click on an item drops a stack of it
    // on the born space. A search that matches nothing shows an empty list.
    [Fact]
    public void TheGmWindowDropsItemsOnTheBornSpace()
    {
        Map map = Colony.Running();
        // "Test" is the button's name in the top menu; its title is 测试.
        Wnd_GameMain.Instance.UIInfo.m_TopMenu.GetChild("Test").FireClick(false);
        Wnd_GM gm = Game.RunUntil(() => Game.FindWindow<Wnd_GM>(w => true), 10);
        Assert.NotNull(gm);
        UI_WindowGM view = (UI_WindowGM)gm.contentPane;
        List<Thing> dropped = new List<Thing>();
        try
        {
            Assert.Equal(new[] { "刷道具", "建筑", "NPC", "奇遇", "地点" }, view.m_n53.GetChildren().Select(b => ((GButton)b).title));
            view.m_n53.GetChildAt(0).FireClick(false);
            foreach (string name in new[] { "Item_Cake", "Item_IronBlock" })
            {
                // A snapshot of the items before the click; Except and Single then require the
                // click to add exactly one item.
                List<Thing> before = new List<Thing>(ThingMgr.Instance.GetThingList(g_emThingType.Item));
                // Buttons show the def's ThingName, not its Name.
                view.m_n54.GetChildren().First(b => ((GButton)b).title == ThingMgr.Instance.GetDef(g_emThingType.Item, name).ThingName).FireClick(false);
                ItemThing item = (ItemThing)ThingMgr.Instance.GetThingList(g_emThingType.Item).Except(before).Single();
                dropped.Add(item);
                Assert.Equal(name, item.def.Name);
                Assert.Equal(item.def.MaxStack, item.Count);
                // The stack must lie within 3 cells of some cell of the born space.
                Assert.Contains(map.BornSpace, k => GridMgr.Inst.Distance(k, item.Key) <= 3);
            }

            view.m_n55.text = "没有这个东西";
            // onChanged is called by hand, as typing into the field would raise it.
            view.m_n55.onChanged.Call();
            Assert.Equal(0, view.m_n54.numChildren);
        }
        finally
        {
            gm.Hide();
            // The dropped stacks are removed so that later tests in the same colony do not count
            // them.
            dropped.ForEach(t => ThingMgr.Instance.RemoveThing(t, true));
        }
    }
}
