// Stand-in for UnityEngine.CanvasGroup: the alpha, interactability and raycast blocking of a UI
// subtree; the alpha is serialized (Instantiate keeps it). Selectable.IsInteractable honours interactable as in Unity.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float alphaValue = 1f;

        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
