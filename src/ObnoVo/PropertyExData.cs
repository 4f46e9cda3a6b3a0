/*
 * Plain data holder of four floats and one nullable float.
 */
namespace ObnoVo
{
    public class PropertyExData
    {
        public float addv;
        public float addp;
        public float basev;
        public float basep;
        public float? ow;
    }
}
