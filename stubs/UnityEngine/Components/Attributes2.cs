// Stand-in for the UnityEngine attributes that Core/Attributes.cs does not hold: Space (a gap in
// the inspector) and ExecuteInEditMode (run a script in the editor). Neither has any effect here;
// there is no inspector and no editor.
using System;

namespace UnityEngine
{
    public class SpaceAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
