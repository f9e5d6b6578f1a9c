// Stand-in for UnityEngine.CanvasGroup: the alpha, interactability and raycast blocking of a UI
// subtree. Selectable.IsInteractable honours interactable as in Unity.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
