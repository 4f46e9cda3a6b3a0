// Stand-in for InkPainter's mouse painter sample (Es.InkPainter.Sample): painted with the mouse, which headless
// has no buttons, so it only holds its enabled state.
using UnityEngine;

namespace Es.InkPainter.Sample
{
    public class MousePainterDORROTIX : MonoBehaviour
    {
    }
}
