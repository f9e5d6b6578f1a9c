// Stand-in for UnityEngine.UI.CanvasScaler and GraphicRaycaster: components that sit on a
// Canvas; nothing is scaled or raycast here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
