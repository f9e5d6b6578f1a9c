/*
 * Lists window identifiers; None is the first member and the zero default.
 */
namespace UnityEngine.UI
{
    public enum UIWindowID
    {
        None,
        Custom,
        Character,
        Spellbook,
        Settings,
        GameMenu
    }
}
