/*
 * Shared implementations that INetworkObject types can delegate to: deserializing a field by its
 * position in Fields, equality and hashing by Id, a field-by-field comparison that logs the first
 * mismatch, and marking an object removed before dropping it from its Context.
 */
using UnityEngine;
using System;

namespace PELDADOR.Networking2
{
    public static class INetworkObjectDefaults
    {
        public static void DeserializeField(INetworkObject networkObject, int fieldIndex, ref ByteBuffer byteBuffer)
        {
            try
            {
                networkObject.Fields[fieldIndex].Deserialize(ref byteBuffer);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks networkObject.Equals first, then that the field counts match, then ValueEquals on
        /// each field in order; the first mismatch is logged and returns false.
        /// </summary>
        public static bool FieldEquals(INetworkObject networkObject, INetworkObject comparingNetworkObject)
        {
            if (!networkObject.Equals(comparingNetworkObject)) { return false; }
            if (networkObject.Fields.Count != comparingNetworkObject.Fields.Count) {
                Debug.Log("NetworkObject " + networkObject.Id + ": Fields count does not match. " + networkObject.Fields.Count + " " + comparingNetworkObject.Fields.Count);
                return false;
            }

            for (int i = 0; i < networkObject.Fields.Count; ++i)
            {
                if (!networkObject.Fields[i].ValueEquals(comparingNetworkObject.Fields[i]))
                {
                    Debug.Log(networkObject.ToString() + "(" + networkObject.Id + ") Field " + i + ": " + networkObject.Fields[i] + " does not equal " + comparingNetworkObject.Fields[i]);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only NetworkObject instances can match, and two objects are equal exactly when their Ids
        /// are equal, whatever their field values.
        /// </summary>
        public static bool NetworkEquals(INetworkObject networkObject, object obj)
        {
            var otherNetworkObject = obj as NetworkObject;
            if (otherNetworkObject == null)
            {
                Debug.Log("Attempting to compare a non networkObject.");
                return false;
            }

            if (networkObject.Id != otherNetworkObject.Id)
            {
                return false;
            }

            return true;
        }

        public static int GetHashCode(INetworkObject networkObject)
        {
            // The uint Id is cast to int, so Ids above int.MaxValue give negative hashes: in an
            // unchecked context, Id 4294967295 hashes to -1.
            return (int)networkObject.Id;
        }

        public static void SingleRemove(INetworkObject networkObject)
        {
            // Set before removal, so from now on MarkChanged and SendChange on this object's
            // fields return early.
            networkObject._Removed = true;
            if (networkObject.Context != null)
            {
                networkObject.Context.RemoveObject(networkObject.Id);
            }
        }

        private static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                // Walks the base-type chain and compares open generic definitions: for NFInt it
                // reaches NetworkField<int>, whose definition matches NetworkField<>.
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }
    }
}
