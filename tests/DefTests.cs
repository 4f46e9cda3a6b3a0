using ObnoVo;
using Xunit;

public class DefTests
{
    // Item_Marble -> Item_GrayRock -> MaterialBase -> ItemBase: what a def leaves out comes from the nearest
    // parent that has it (nested parts field by field), then from ThingDef._Base; its own values stay; the
    // inherited def is the one instance each read.
    [Fact]
    public void ADefInheritsFromItsParents()
    {
        ThingMgr things = Rules.Things();
        ThingDef marble = things.GetDef(g_emThingType.Item, "Item_Marble");
        Assert.Equal("大理石", marble.ThingName);
        Assert.Equal(2, marble.Rate);
        Assert.Equal("坚硬的石料。", marble.Desc);
        Assert.Equal(30, marble.MaxStack);
        Assert.Equal(50, marble.MaxHitPoints);
        Assert.Equal(1f, marble.TexScale);
        Assert.Equal(1000f, marble.Flammability.BurningPoint);
        Assert.Equal("大理石", marble.Item.BeMaterial.NamePrefix);
        Assert.Equal(10f, marble.Item.BeMaterial.MaxHitPointsPerNum);
        Assert.Same(marble, things.GetDef(g_emThingType.Item, "Item_Marble"));
        // Gray rock keeps its own prefix, so marble's value overrides the parent's without
        // changing the parent.
        Assert.Equal("石", things.GetDef(g_emThingType.Item, "Item_GrayRock").Item.BeMaterial.NamePrefix);
    }
}
