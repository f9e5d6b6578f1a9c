/*
 * Concrete field types, each pairing a SerializeVal with a DeserializeVal that must read exactly
 * what the other writes, in the same order. A few override equality with Mathf.Approximately so
 * that tiny floating-point changes do not count as changes. Vector2Short is a small value type
 * with its own field.
 */
using UnityEngine;

namespace PELDADOR.Networking2
{
    public class NF<T> : NetworkField<T> where T : INetworkObject
    {
        public override T DeserializeVal(ref ByteBuffer byteBuffer)
        {
            // Resolves the referenced object through the owner's Context, so Owner must be set
            // before this is read.
            return (T) byteBuffer.ReadINetworkable(Owner.Context);
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, T val)
        {
            byteBuffer.Write(val);
        }
    }

    public class NFInt : NetworkField<int>
    {
        public override int DeserializeVal(ref ByteBuffer byteBuffer)
        {
            return byteBuffer.ReadInt();
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, int val)
        {
            byteBuffer.Write(val);
        }
    }

    public class NFBool : NetworkField<bool>
    {
        public override bool DeserializeVal(ref ByteBuffer byteBuffer)
        {
            // Any nonzero byte reads as true, and writes are always 1 or 0.
            return (byteBuffer.ReadByte() != 0);
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, bool val)
        {
            byteBuffer.Write((byte)(val ? 1 : 0));
        }
    }

    public class NFByte : NetworkField<byte>
    {
        public override byte DeserializeVal(ref ByteBuffer byteBuffer)
        {
            return byteBuffer.ReadByte();
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, byte val)
        {
            byteBuffer.Write(val);
        }
    }

    public class NFFloat : NetworkField<float>
    {
        public override float DeserializeVal(ref ByteBuffer byteBuffer)
        {
            return byteBuffer.ReadFloat();
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, float val)
        {
            byteBuffer.Write(val);
        }

        protected override bool EqualityComparerEquals(float a, float b)
        {
            // For example, changing 1.0 to 1.0000001 counts as unchanged, so no change is marked.
            return Mathf.Approximately(a, b);
        }
    }

    public class NFString : NetworkField<string>
    {
        public override string DeserializeVal(ref ByteBuffer byteBuffer)
        {
            // The length prefix counts UTF-8 bytes, not characters, so "é" is sent as 2 followed
            // by two bytes; a count of 0 reads back as an empty string.
            int count = byteBuffer.ReadInt();
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes[i] = byteBuffer.ReadByte();
            }
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, string val)
        {
            // A null string makes GetBytes throw, so a string field needs a non-null value
            // whenever it is serialized.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(val);
            byteBuffer.Write(bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                byteBuffer.Write(bytes[i]);
            }
        }
    }

    public class NFByteArray : NetworkField<byte[]>
    {
        public override byte[] DeserializeVal(ref ByteBuffer byteBuffer)
        {
            return byteBuffer.ReadByteArray();
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, byte[] val)
        {
            byteBuffer.Write(val);
        }
    }

    public class NFStat : NetworkField<Stats>
    {
        public override Stats DeserializeVal(ref ByteBuffer byteBuffer)
        {
            // The enum travels as its int value.
            return (Stats)byteBuffer.ReadInt();
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, Stats val)
        {
            byteBuffer.Write((int)val);
        }
    }

    public struct Vector2Short
    {
        public short x;
        public short y;

        public Vector2Short(short x, short y)
        {
            this.x = x;
            this.y = y;
        }

        public override bool Equals(object obj)
        {
            // Two values are equal when both components match; the XOR hash is symmetric, so (1,
            // 2) and (2, 1) share a hash.
            return (obj is Vector2Short) && this == (Vector2Short)obj;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode();
        }

        public static bool operator ==(Vector2Short a, Vector2Short b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2Short a, Vector2Short b)
        {
            return !(a == b);
        }
    }

    public class NFVector2Short : NetworkField<Vector2Short>
    {
        public override Vector2Short DeserializeVal(ref ByteBuffer byteBuffer)
        {
            Vector2Short vector2Short = new Vector2Short();
            // Reads x then y, the order in which SerializeVal writes them.
            vector2Short.x = byteBuffer.ReadShort();
            vector2Short.y = byteBuffer.ReadShort();
            return vector2Short;
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, Vector2Short val)
        {
            byteBuffer.Write(val.x);
            byteBuffer.Write(val.y);
        }
    }

    public class NFVector3 : NetworkField<Vector3>
    {
        public override Vector3 DeserializeVal(ref ByteBuffer byteBuffer)
        {
            // Arguments are evaluated left to right, so the three reads yield x, y and z in write
            // order.
            return new Vector3(byteBuffer.ReadFloat(), byteBuffer.ReadFloat(), byteBuffer.ReadFloat());
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, Vector3 val)
        {
            byteBuffer.Write(val.x);
            byteBuffer.Write(val.y);
            byteBuffer.Write(val.z);
        }

        /// <summary>
        /// Compares each component approximately, so a move too small on every axis is not marked.
        /// </summary>
        protected override bool EqualityComparerEquals(Vector3 a, Vector3 b)
        {
            return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
        }
    }

    public class NFQuaternion : NetworkField<Quaternion>
    {
        public override Quaternion DeserializeVal(ref ByteBuffer byteBuffer)
        {
            // The rotation is sent as three Euler angles and rebuilt with Quaternion.Euler, so the
            // result is derived from the angles rather than copied from the written components.
            return Quaternion.Euler(byteBuffer.ReadFloat(), byteBuffer.ReadFloat(), byteBuffer.ReadFloat());
        }

        public override void SerializeVal(ref ByteBuffer byteBuffer, Quaternion val)
        {
            byteBuffer.Write(val.eulerAngles.x);
            byteBuffer.Write(val.eulerAngles.y);
            byteBuffer.Write(val.eulerAngles.z);
        }

        protected override bool EqualityComparerEquals(Quaternion a, Quaternion b)
        {
            // Compares raw components, so a quaternion and its negation, which are the same
            // rotation, are unequal here.
            return Mathf.Approximately(a.x, b.x)
                && Mathf.Approximately(a.y, b.y)
                && Mathf.Approximately(a.z, b.z)
                && Mathf.Approximately(a.w, b.w);
        }
    }
}
