/*
 * A marker attribute that holds no data and may be applied once per field.
 */
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class NotReorderableAttribute : PropertyAttribute {

    }
}
