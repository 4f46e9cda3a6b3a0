// Stand-in for Light2D's LightSprite: a light sprite whose colour the game sets; nothing is drawn.
using UnityEngine;

namespace Light2D
{
    public class LightSprite : MonoBehaviour
    {
        public Color Color = Color.white;
    }
}
