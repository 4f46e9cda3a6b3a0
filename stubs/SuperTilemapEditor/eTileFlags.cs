// Stand-in for Super Tilemap Editor's tile flags (CreativeSpore.SuperTilemapEditor), the top bits of a tile's data.
namespace CreativeSpore.SuperTilemapEditor
{
    [System.Flags]
    public enum eTileFlags : uint
    {
        None = 0,
        Rotate90 = 0x20000000,
        FlipV = 0x40000000,
        FlipH = 0x80000000,
    }
}
