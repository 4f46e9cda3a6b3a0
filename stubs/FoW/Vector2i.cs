// Stand-in for FoW's Vector2i: a whole-number size or cell.
namespace FoW
{
    public struct Vector2i
    {
        public int x;
        public int y;

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
