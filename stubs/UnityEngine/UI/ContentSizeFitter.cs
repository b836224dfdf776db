// Stand-in for Unity's engine (UnityEngine.UI): ContentSizeFitter, a component that resizes nothing here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
    }
}
