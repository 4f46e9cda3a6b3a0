using ObnoVo;
using UnityEngine;
using Xunit;

public class TableTests
{
    // ClothesColor.txt as ThingMgr reads it: row 1 names the columns, row 2 describes them, the data rows start
    // at row 3; a cell "main|second" gives two colours.
    [Fact]
    public void ATableIsReadByItsColumnNames()
    {
        Color[] c = Rules.Things().GetClothesColor(1, g_emNpcSex.Male, 1);
        Assert.Equal(new Color32(0x6A, 0x7F, 0x9A, 0xFF), (Color32)c[0]);
        // This is the second colour of a "main|second" cell.
        Assert.Equal(new Color32(0x4A, 0x5F, 0x7A, 0xFF), (Color32)c[1]);
        Color[] f = Rules.Things().GetClothesColor(2, g_emNpcSex.Female, 0);
        // Index 0 is the first data row.
        Assert.Equal(new Color32(0x9A, 0x7A, 0x5A, 0xFF), (Color32)f[0]);
    }
}
