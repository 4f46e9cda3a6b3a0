// Stand-in for UnityEngine.LayerMask: a set of layers as a bit mask (used by the plug-ins' stand-ins, e.g. a fog unit's line of sight).
namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m = new LayerMask();
            m.m_Mask = intVal;
            return m;
        }
    }
}
