// Stand-in for the UI kit's UIButtonExtended: a Button (the kit's extras are visual transitions,
// which are not drawn here).
namespace UnityEngine.UI
{
    public class UIButtonExtended : Button
    {
    }
}
