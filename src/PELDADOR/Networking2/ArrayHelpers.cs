/*
 * Pushes a value into slot zero of a fixed-length array, moving every other element one slot right
 * and dropping the last.
 */
using UnityEngine;

namespace PELDADOR.Networking2
{
    public static class ArrayHelpers
    {
        public static void RightShiftAndPush<T>(this T[] array, T value)
        {
            if (array.Length == 0) { return; }
            for (int i = array.Length - 2; i >= 0; --i)
            {
                array[i + 1] = array[i];
            }
            array[0] = value;
        }
    }
}
