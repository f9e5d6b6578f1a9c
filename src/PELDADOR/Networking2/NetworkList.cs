/*
 * A list kept as a network object whose elements are each a separately registered field, so a
 * change to one element is marked and synced on its own. Element i lives at Fields[i + 1], one
 * slot past the leading field. Count holds the length, and fields are added lazily as Count grows
 * but are never removed; Clear and RemoveAt reset freed slots to default(U) and lower Count.
 */
using System;
using System.Collections.Generic;

namespace PELDADOR.Networking2
{
    public class NList<T, U> : NetworkObject, IEnumerable<T> where T : NetworkField<U>, new()
    {
        public NFInt Count;
        bool enumeratorLock;

        public override void DeserializeField(int fieldIndex, ref ByteBuffer byteBuffer)
        {
            MatchCount();
            // A change can arrive for a field index past the current Fields, so slots are created
            // until that index exists.
            while (fieldIndex >= Fields.Count)
            {
                T field = new T();
                field.Initialize(this);
            }
            base.DeserializeField(fieldIndex, ref byteBuffer);
        }

        void MatchCount()
        {
            // With Count 3 this ensures at least four fields: the leading one plus three elements.
            while (Fields.Count < Count.Value + 1)
            {
                T field = new T();
                field.Initialize(this);
            }
        }

        public virtual T this[int index]
        {
            get
            {
                MatchCount();
                return ((T)Fields[index + 1]);
            }
        }

        public void Add(U val)
        {
            if (enumeratorLock) { throw new Exception("Cannot Modify Collection while iterating"); }
            int count = Count.Value;
            // Count goes up first, so the indexer's MatchCount creates the new slot before it is
            // written.
            Count.Value = count + 1;
            this[count].Value = val;
        }

        public void Clear()
        {
            if (enumeratorLock) { throw new Exception("Cannot Modify Collection while iterating"); }
            for (int i = 0; i < Count.Value; i++)
            {
                this[i].Value = default(U);
            }
            Count.Value = 0;
        }

        public int IndexOf(U val)
        {
            for (int i = 0; i < Count.Value; i++)
            {
                if (EqualityComparer<U>.Default.Equals(this[i].Value, val))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, U val)
        {
            if (enumeratorLock) { throw new Exception("Cannot Modify Collection while iterating"); }
            int count = Count.Value;
            Count.Value = count + 1;
            // Copies from the end backwards so no value is overwritten before it moves: inserting
            // x at 1 into [a, b, c] gives [a, x, b, c].
            for (int i = count - 1; i >= index; i--)
            {
                this[i + 1].Value = this[i].Value;
            }
            this[index].Value = val;
        }

        public bool Remove(U val)
        {
            int index = IndexOf(val);

            if (index < 0) { return false; }

            RemoveAt(index);

            return true;
        }

        public void RemoveAt(int index)
        {
            if (enumeratorLock) { throw new Exception("Cannot Modify Collection while iterating"); }
            for (int i = index + 1; i < Count.Value; i++)
            {
                this[i - 1].Value = this[i].Value;
            }
            // The vacated last slot is reset to default before Count drops.
            this[Count.Value - 1].Value = default(U);
            Count.Value -= 1;
        }
        
        public IEnumerator<T> GetEnumerator()
        {
            MatchCount();
            // The flag is set once enumeration begins and cleared by finally when it ends or the
            // enumerator is disposed; while it is set, Add, Clear, Insert and RemoveAt throw.
            enumeratorLock = true;
            try
            {
                for (int i = 1; i < Count.Value + 1; i++)
                {
                    if (i >= Fields.Count)
                    {
                        yield return default(T);
                    }
                    else
                    {
                        yield return (T)Fields[i];
                    }
                }
            }
            finally
            {
                enumeratorLock = false;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class sample
    {
        public sample()
        {
            var list = new NList<NFInt, int>();
        }
    }
}
