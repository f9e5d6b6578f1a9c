// Stand-in for UnityEngine.EventSystems.StandaloneInputModule: the input module an EventSystem
// keeps on its object. Pointer input reaches the UI through the host program instead.
namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : UIBehaviour
    {
    }
}
