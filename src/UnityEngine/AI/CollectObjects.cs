/*
 * Lists three object collection scopes: all, a volume, or children.
 */
namespace UnityEngine.AI
{
    public enum CollectObjects
    {
        All,
        Volume,
        Children
    }
}
