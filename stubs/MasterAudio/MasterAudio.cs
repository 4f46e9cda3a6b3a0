// Stand-in for Master Audio (DarkTonic.MasterAudio): two files name its namespace and use nothing of it.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
    }
}
