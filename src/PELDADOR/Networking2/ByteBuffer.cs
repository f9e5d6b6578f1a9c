/*
 * The wire buffer of the networking framework. A struct holding a reference to a growable store,
 * so default(ByteBuffer) and new ByteBuffer() are usable (the store is made on first use) and
 * every copy of one buffer shares its bytes and its cursor; Context.CopyByteBuffer makes a real
 * copy. There is one cursor: Position is both the count of bytes written (the send length) and
 * the read position. Writes and reads advance it; Reset moves it back to 0 and keeps the bytes.
 * Widths: byte 1, short/ushort 2, int/uint/float 4, all little-endian. A network object is
 * written as its Id (0 for null). A byte array is its int length (-1 for null) and its bytes.
 * Get, GetUint and the indexer read at an absolute offset without moving the cursor; past the
 * stored bytes they read 0.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PELDADOR.Networking2
{
    public struct ByteBuffer
    {
        private const int MinimumCapacity = 16;

        private class Store
        {
            public byte[] Data = new byte[MinimumCapacity];
            public int Position;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct FloatBits
        {
            [FieldOffset(0)] public float Float;
            [FieldOffset(0)] public uint Uint;
        }

        private Store _store;

        private Store S
        {
            get
            {
                if (_store == null)
                {
                    _store = new Store();
                }
                return _store;
            }
        }

        public int Position
        {
            get { return _store == null ? 0 : _store.Position; }
        }

        public byte this[int index]
        {
            get { return Get(index); }
        }

        public byte Get(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return _store == null || index >= _store.Data.Length ? (byte)0 : _store.Data[index];
        }

        public uint GetUint(int index)
        {
            return (uint)(Get(index) | Get(index + 1) << 8 | Get(index + 2) << 16 | Get(index + 3) << 24);
        }

        public void Reset()
        {
            S.Position = 0;
        }

        /// <summary>
        /// Copies the first length bytes of data into this buffer and sets Position to length, as
        /// if they had been written. The caller may reuse data afterwards.
        /// </summary>
        public void Load(byte[] data, int length)
        {
            var store = S;
            if (store.Data.Length < length)
            {
                store.Data = new byte[length];
            }
            Array.Copy(data, store.Data, length);
            store.Position = length;
        }

        /// <summary>
        /// Copies the bytes written so far (and the position) of another buffer into this one.
        /// </summary>
        public void Load(ByteBuffer source)
        {
            Load(source._store == null ? new byte[0] : source._store.Data, source.Position);
        }

        /// <summary>
        /// Copies the bytes written so far (Position of them) to the start of destination.
        /// </summary>
        public void CopyTo(byte[] destination)
        {
            if (_store != null)
            {
                Array.Copy(_store.Data, destination, _store.Position);
            }
        }

        #region Write

        /// <summary>
        /// Makes room for count bytes at the cursor, moves the cursor past them and returns where
        /// they start. The store's array may be replaced, so index it only after this returns.
        /// </summary>
        private int Advance(int count)
        {
            var store = S;
            int start = store.Position;
            if (start + count > store.Data.Length)
            {
                Array.Resize(ref store.Data, Math.Max(store.Data.Length * 2, start + count));
            }
            store.Position += count;
            return start;
        }

        public ByteBuffer Write(byte value)
        {
            int i = Advance(1);
            _store.Data[i] = value;
            return this;
        }

        public ByteBuffer Write(MessageType value)
        {
            return Write((byte)value);
        }

        public ByteBuffer Write(ushort value)
        {
            int i = Advance(2);
            _store.Data[i] = (byte)value;
            _store.Data[i + 1] = (byte)(value >> 8);
            return this;
        }

        public ByteBuffer Write(short value)
        {
            return Write((ushort)value);
        }

        public ByteBuffer Write(uint value)
        {
            int i = Advance(4);
            _store.Data[i] = (byte)value;
            _store.Data[i + 1] = (byte)(value >> 8);
            _store.Data[i + 2] = (byte)(value >> 16);
            _store.Data[i + 3] = (byte)(value >> 24);
            return this;
        }

        public ByteBuffer Write(int value)
        {
            return Write((uint)value);
        }

        public ByteBuffer Write(float value)
        {
            return Write(new FloatBits { Float = value }.Uint);
        }

        public ByteBuffer Write(byte[] value)
        {
            if (value == null)
            {
                return Write(-1);
            }
            Write(value.Length);
            int i = Advance(value.Length);
            Array.Copy(value, 0, _store.Data, i, value.Length);
            return this;
        }

        public ByteBuffer Write(INetworkObject value)
        {
            return Write(value == null ? 0u : value.Id);
        }

        #endregion

        #region Read

        private int Take(int count)
        {
            if (_store == null || _store.Position + count > _store.Data.Length)
            {
                throw new InvalidOperationException("ByteBuffer: read of " + count + " bytes at " + Position + " is past the end");
            }
            int start = _store.Position;
            _store.Position += count;
            return start;
        }

        public byte ReadByte()
        {
            int i = Take(1);
            return _store.Data[i];
        }

        public ushort ReadUshort()
        {
            int i = Take(2);
            return (ushort)(_store.Data[i] | _store.Data[i + 1] << 8);
        }

        public short ReadShort()
        {
            return (short)ReadUshort();
        }

        public uint ReadUint()
        {
            int i = Take(4);
            return GetUint(i);
        }

        public int ReadInt()
        {
            return (int)ReadUint();
        }

        public float ReadFloat()
        {
            return new FloatBits { Uint = ReadUint() }.Float;
        }

        public byte[] ReadByteArray()
        {
            int length = ReadInt();
            if (length < 0)
            {
                return null;
            }
            var value = new byte[length];
            int i = Take(length);
            Array.Copy(_store.Data, i, value, 0, length);
            return value;
        }

        /// <summary>
        /// Reads an object id and returns that object of the context, or null for id 0 or an id the
        /// context does not hold.
        /// </summary>
        public INetworkObject ReadINetworkable(Context context)
        {
            uint id = ReadUint();
            if (id == 0 || !context.Objects.ContainsKey(id))
            {
                return null;
            }
            return context.Objects[id];
        }

        #endregion

        #region Tests

        /// <summary>
        /// Checks round trips of every type on fresh buffers (this one is left alone). Each failed
        /// check is logged with Debug.LogError; returns true when all passed.
        /// </summary>
        public bool RunTests()
        {
            int failures = 0;
            Action<bool, string> check = (ok, name) =>
            {
                if (!ok)
                {
                    failures++;
                    Debug.LogError("ByteBuffer test failed: " + name);
                }
            };

            var b = new ByteBuffer();
            check(b.Position == 0 && b[0] == 0, "empty buffer");
            b.Write((byte)7).Write((byte)255);
            b.Write(MessageType.EndTransaction);
            b.Write(uint.MaxValue);
            b.Write(0x01020304u);
            b.Write(-123456789);
            b.Write(int.MinValue);
            b.Write(1.5f);
            b.Write(-0.1f);
            b.Write(float.MaxValue);
            b.Write((short)-2);
            b.Write(short.MaxValue);
            b.Write((ushort)65535);
            b.Write((ushort)258);
            b.Write(new byte[] { 1, 2, 3 });
            b.Write(new byte[0]);
            b.Write((byte[])null);
            b.Write((INetworkObject)null);
            int written = 3 + 4 * 7 + 2 * 4 + (4 + 3) + 4 + 4 + 4;
            check(b.Position == written, "position after writes is " + b.Position + ", expected " + written);
            check(b[0] == 7 && b.Get(1) == 255, "indexer and Get");
            check(b.GetUint(7) == 0x01020304u && b[7] == 4 && b[10] == 1, "GetUint byte order");
            check(b.Position == written, "Get and GetUint leave the position");

            var copy = b;
            b.Reset();
            check(b.Position == 0 && copy.Position == 0, "Reset moves the shared cursor to 0");
            check(b.ReadByte() == 7, "byte");
            check(b.ReadByte() == 255, "byte 255");
            check((MessageType)b.ReadByte() == MessageType.EndTransaction, "MessageType");
            check(b.ReadUint() == uint.MaxValue, "uint max");
            check(b.ReadUint() == 0x01020304u, "uint");
            check(b.ReadInt() == -123456789, "int");
            check(b.ReadInt() == int.MinValue, "int min");
            check(b.ReadFloat() == 1.5f, "float");
            check(b.ReadFloat() == -0.1f, "float fraction");
            check(b.ReadFloat() == float.MaxValue, "float max");
            check(b.ReadShort() == -2, "short");
            check(b.ReadShort() == short.MaxValue, "short max");
            check(b.ReadUshort() == 65535, "ushort max");
            check(b.ReadUshort() == 258, "ushort");
            var array = b.ReadByteArray();
            check(array != null && array.Length == 3 && array[0] == 1 && array[2] == 3, "byte array");
            array = b.ReadByteArray();
            check(array != null && array.Length == 0, "empty byte array");
            check(b.ReadByteArray() == null, "null byte array");
            check(b.ReadINetworkable(null) == null, "null network object");
            check(b.Position == written, "position after reads is " + b.Position + ", expected " + written);

            var loaded = new ByteBuffer();
            var source = new byte[] { 9, 8, 7, 6, 5 };
            loaded.Load(source, 4);
            source[0] = 0;
            check(loaded.Position == 4 && loaded[0] == 9 && loaded[3] == 6 && loaded[4] == 0, "Load copies length bytes");
            var destination = new byte[8];
            loaded.CopyTo(destination);
            check(destination[0] == 9 && destination[3] == 6 && destination[4] == 0, "CopyTo");
            var loadedCopy = new ByteBuffer();
            loadedCopy.Load(loaded);
            loaded.Reset();
            loaded.Write((byte)1);
            check(loadedCopy.Position == 4 && loadedCopy[0] == 9, "Load of a buffer copies it");

            var big = new ByteBuffer();
            for (int i = 0; i < 1000; i++)
            {
                big.Write(i);
            }
            big.Reset();
            bool grown = true;
            for (int i = 0; i < 1000; i++)
            {
                grown &= big.ReadInt() == i;
            }
            check(grown, "growth past the first capacity");

            bool threw = false;
            try
            {
                new ByteBuffer().ReadByte();
            }
            catch (InvalidOperationException)
            {
                threw = true;
            }
            check(threw, "reading an empty buffer throws");

            return failures == 0;
        }

        #endregion
    }
}
