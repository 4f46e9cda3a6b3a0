using UnityEngine;
using System.Xml.Serialization;

namespace ObnoVo
{
    //数据
    public class NpcData
    {
    }
}
