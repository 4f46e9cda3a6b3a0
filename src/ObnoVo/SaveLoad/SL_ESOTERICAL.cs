/*
 * Save record holding an integer ID and a list of esoterica data.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
    //秘籍存档
    public class SL_ESOTERICAL
    {
        public int ID;
        public List<EsotericaData> Data = new List<EsotericaData>();
    }
}
