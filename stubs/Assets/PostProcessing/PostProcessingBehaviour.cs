// Stand-in for the Post-Processing Stack's PostProcessingBehaviour: a camera component whose
// effects are not drawn here; it keeps its enabled state only.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
    }
}
