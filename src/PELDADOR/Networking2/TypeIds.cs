/*
 * Gives every network object type, network field type and basic numeric type a fixed ushort id,
 * and stores two lookup tables. Serialization uses these ids to write type information and to read
 * it back. The ids come from sorting by full name, so a server and a client built from the same
 * assemblies get the same numbering. Generic types are written as their definition's id followed
 * by each argument's encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace PELDADOR.Networking2
{
    public static class TypeIds
    {
        public static Dictionary<Type, ushort> IdsByType = new Dictionary<Type, ushort>();
        public static Dictionary<ushort, Type> TypesById = new Dictionary<ushort, Type>();

        static TypeIds()
        {
            // Collects every type in the game assemblies that can be assigned to either interface,
            // which includes the interfaces themselves and any open generic definitions that
            // implement them.
            var types = GetAllTypes().Where(t => typeof(INetworkObject).IsAssignableFrom(t) || typeof(INetworkField).IsAssignableFrom(t)).ToList();

            // predefined types
            types.Add(typeof(bool));
            types.Add(typeof(byte));
            types.Add(typeof(sbyte));
            types.Add(typeof(ushort));
            types.Add(typeof(short));
            types.Add(typeof(uint));
            types.Add(typeof(int));
            types.Add(typeof(ulong));
            types.Add(typeof(long));
            types.Add(typeof(float));
            types.Add(typeof(double));

            // Ordering by FullName makes the ids independent of reflection order, so both ends
            // agree as long as their type sets match.
            types.Sort((a, b) =>
            {
                return string.CompareOrdinal(a.FullName, b.FullName);
            });

            // sharedtypes on server/client are the same

            ushort id = 0;
            foreach (Type t in types)
            {
                TypesById[id] = t;
                IdsByType[t] = id;

                id++;
            }
        }

        private static IEnumerable<Type> GetAllTypes()
        {
            // Only the Assembly-CSharp and Assembly-CSharp-firstpass assemblies are scanned,
            // matched by the start of the assembly's full name.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => (a.FullName.StartsWith("Assembly-CSharp,")) || (a.FullName.StartsWith("Assembly-CSharp-firstpass,")));

            return assemblies.SelectMany(a => a.GetTypes());
        }

        /// <summary>
        /// Writes ids in prefix order. Example: Foo&lt;int, Bar&lt;float&gt;&gt; is written as
        /// Foo`2, int, Bar`1, float. The generic definition and every argument must be in
        /// IdsByType, or the lookup throws.
        /// </summary>
        public static void SerializeType(ref ByteBuffer byteBuffer, Type type)
        {
            if (!type.IsGenericType)
            {
                byteBuffer.Write(IdsByType[type]);
            }
            else
            {
                byteBuffer.Write(IdsByType[type.GetGenericTypeDefinition()]);

                foreach (var t in type.GetGenericArguments())
                {
                    SerializeType(ref byteBuffer, t);
                }
            }
        }
        public static Type DeserialzeType(ref ByteBuffer byteBuffer)
        {
            // Each stack entry is an open generic definition paired with the arguments collected
            // for it so far.
            var pending = new Stack<KeyValuePair<Type, List<Type>>>();
            while (true)
            {
                ushort typeId = byteBuffer.ReadUshort();
                Type type;
                if (!TypesById.TryGetValue(typeId, out type))
                {
                    throw new KeyNotFoundException("Unknown type id " + typeId);
                }

                // Only open definitions come out of the table as generic, so they wait on the
                // stack until their arguments arrive.
                if (type.IsGenericType)
                {
                    pending.Push(new KeyValuePair<Type, List<Type>>(type, new List<Type>()));
                    continue;
                }

                // A completed type fills the top definition's next slot. When that definition has
                // all its arguments it is closed and fed upward in turn. For Foo`2, int, Bar`1,
                // float: float closes Bar<float>, which then completes Foo<int, Bar<float>>, and
                // the stack empties.
                while (pending.Count > 0)
                {
                    var top = pending.Peek();
                    top.Value.Add(type);
                    if (top.Value.Count < top.Key.GetGenericArguments().Length)
                    {
                        break;
                    }

                    pending.Pop();
                    type = top.Key.MakeGenericType(top.Value.ToArray());
                }

                if (pending.Count == 0)
                {
                    return type;
                }
            }
        }
    }
}
