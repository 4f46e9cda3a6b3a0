/*
 * Builds random items in three steps: it picks a definition name, creates the item on the world
 * map through ThingMgr, then gives it a material and quality. The label overload picks the name
 * and passes it to the name overload. Fabao labels go through RandomFabao instead, which makes an
 * ordinary base item the same way, turns it into a fabao and then removes the base item.
 */
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 随机生成物品：按名字或标签，随机材料与品质，法宝、符咒、劫云
    /// </summary>
    public static class ItemRandomMachine
    {
        //addq < 0 表示不额外提升品质
        public static ItemThing RandomItem(string name, string stuff = null, int minrate = 0, int maxrate = 12, float addq = -1f, int count = 1)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // The stack count is raised to at least 1, so a zero or negative count still creates
            // one item.
            ItemThing item = ThingMgr.Instance.AddItemThing(0, name, World.Instance.map, Mathf.Max(1, count));
            ThingBeMadeData made = item.def.Item != null ? item.def.Item.BeMade : null;
            ThingDef stuffdef = null;
            if (!string.IsNullOrEmpty(stuff))
            {
                stuffdef = ThingMgr.Instance.GetDef(g_emThingType.Item, stuff);
            }
            else if (made != null && made.StuffCategories != null && made.StuffCategories.Count > 0)
            {
                var lable = made.StuffCategories[World.RandomRange(0, made.StuffCategories.Count)].name;
                stuffdef = ThingMgr.Instance.GetDef(g_emThingType.Item, ThingMgr.Instance.RandomStuffItemDefname(lable, minrate, maxrate));
            }
            if (stuffdef != null || made != null)
            {
                // The material amount comes from the material's cost rule applied to the recipe's
                // base count, and it falls back to 1 when either side is missing.
                int n = stuffdef != null && stuffdef.Item.BeMaterial != null && made != null ? stuffdef.Item.BeMaterial.GetCostCount(made.CostStuffCount) : 1;
                // A negative addq is passed on as 0, so no extra quality is added.
                item.InheritDataFromMade(stuffdef, n, 0f, null, Mathf.Max(0f, addq));
            }
            return item;
        }

        public static ItemThing RandomItem(g_emItemLable lable, int minrate = 0, int maxrate = 12, float addq = 0f, g_emSeason season = g_emSeason.None, string stuff = null)
        {
            if (lable == g_emItemLable.FightFabao || lable == g_emItemLable.TreasureFabao)
            {
                return RandomFabao(lable, minrate, maxrate, addq);
            }
            string name = null;
            // Seasonal picking applies only to clothes, trousers and hats, and if it yields no
            // name the general label lookup runs instead.
            if (season != g_emSeason.None && (lable == g_emItemLable.Clothes || lable == g_emItemLable.Trousers || lable == g_emItemLable.Hat))
            {
                name = ThingMgr.Instance.RandomClothDefname(lable, season);
            }
            if (string.IsNullOrEmpty(name))
            {
                name = ThingMgr.Instance.RandomItemDefname(lable, minrate, maxrate);
            }
            return RandomItem(name, stuff, minrate, maxrate, addq);
        }

        //法宝：随机一件原物炼成，原物不留
        public static ItemThing RandomFabao(g_emItemLable lable, int minrate, int maxrate, float q, string oitemname = null, string ostuff = null, int rate = 0)
        {
            g_emItemLable kind = lable == g_emItemLable.TreasureFabao ? g_emItemLable.TreasureFabao : g_emItemLable.FightFabao;
            if (string.IsNullOrEmpty(oitemname))
            {
                // With a fabao label the base item is drawn from weapons, and any other label is
                // used for the base item directly.
                g_emItemLable olable = lable == g_emItemLable.FightFabao || lable == g_emItemLable.TreasureFabao ? g_emItemLable.Weapon : lable;
                oitemname = ThingMgr.Instance.RandomItemDefname(olable, minrate, maxrate);
            }
            ItemThing oitem = RandomItem(oitemname, ostuff, minrate, maxrate, q);
            if (oitem == null)
                return null;
            ItemThing fabao = ThingMgr.Instance.AddFaBao(oitem, kind, 1f, q);
            ThingMgr.Instance.RemoveThing(oitem, true);
            // A rate of 0 or less keeps whatever rate AddFaBao set.
            if (rate > 0)
            {
                fabao.Rate = rate;
            }
            fabao.SetName(ThingMgr.Instance.RandomFabaoName(fabao));
            return fabao;
        }

        //随机符咒
        public static ItemThing RandomFu()
        {
            return PracticeMgr.Instance.RandomSpellItem(null, null, World.RandomRange(-1000000, 1000000));
        }

        //渡劫的劫云，由FabaoMgr.CreateJieCloud放出
        public static ItemThing CreateJieCloud()
        {
            ItemThing item = ThingMgr.Instance.AddItemThing(0, "TreasureFabao", World.Instance.map);
            item.InitFabao(12, item.def, null, "劫云", g_emItemLable.TreasureFabao);
            item.SetName("劫云");
            return item;
        }
    }
}
