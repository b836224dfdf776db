// Stand-in for Unity's engine (UnityEngine.UI): GraphicRaycaster, present on a canvas (there is no pointer to raycast).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
