// Stand-in for UnityEngine.Projector: a component that would project its material onto the
// scene. It keeps the material; nothing is drawn.
namespace UnityEngine
{
    public sealed class Projector : Behaviour
    {
        [field: SerializeField] public Material material { get; set; }
    }
}
