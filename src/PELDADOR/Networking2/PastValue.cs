/*
 * One timestamped interpolation sample; Filled tells a stored sample apart from a default, empty
 * array slot.
 */
using UnityEngine;

namespace PELDADOR.Networking2
{
    public struct PastValue<T>
    {
        public T Value { get; set; }
        public float Time { get; set; }
        public bool Filled { get; set; }

        public override string ToString()
        {
            return "{ Value: " + Value + " Time: " + Time + " Filled: " + Filled.ToString() + " }";
        }
    }
}
