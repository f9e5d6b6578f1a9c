/*
 * Typed wrapper over System.WeakReference whose Target casts the stored object to T. For a
 * reference type T it yields null once the target has been collected.
 */
using System;
using System.Runtime.Serialization;

namespace PELDADOR.Networking2
{
    public class WeakReference<T> : WeakReference
    {
        public WeakReference(T target) : base(target)
        {
        }

        public WeakReference(T target, bool trackResurrection) : base(target, trackResurrection)
        {
        }

        protected WeakReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The new keyword hides the base object-typed Target. Code holding this as a plain
        /// WeakReference still sees the untyped property.
        /// </summary>
        public new T Target
        {
            get
            {
                return (T)base.Target;
            }

            set
            {
                base.Target = value;
            }
        }
    }
}
