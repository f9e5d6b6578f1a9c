/*
 * Fields that belong to a network object, hold its synced state and turn local changes into
 * network messages. A field registers by appending itself to its owner's Fields list, and that
 * position is the field id written on the wire, so peers must register fields in the same order.
 * Local writes through Value skip unchanged values, raise events and mark the field in the
 * Context's changed set. Deserialization writes the raw _Value instead, so received values are not
 * marked again. NFList packs a whole list of inner fields into one registered field.
 */
using System;
using System.Collections.Generic;

namespace PELDADOR.Networking2
{
    /// <summary>
    /// Inner fields are never registered with the owner, so the whole list takes one field id and
    /// any change marks only the list itself.
    /// </summary>
    public class NFList<T, U> : NetworkFieldBase, IEnumerable<U> where T : NetworkField<U>, new()
    {
        List<T> Fields = new List<T>();

        public NFList() { }

        public NFList(INetworkObject owner) : base(owner)
        {

        }

        public override void Serialize(ref ByteBuffer byteBuffer)
        {
            // The wire form is an int count followed by each element; for NFInt elements [3, 7]
            // that is 2, 3, 7.
            byteBuffer.Write(Fields.Count);
            foreach (T field in Fields)
            {
                field.Serialize(ref byteBuffer);
            }
        }

        public override void Deserialize(ref ByteBuffer byteBuffer)
        {
            int count = byteBuffer.ReadInt();
            // Replaces the contents wholesale without calling MarkChanged, so applying received
            // data does not queue a resend.
            Fields.Clear();
            for (int i = 0; i < count; ++i)
            {
                T field = new T();
                // Owner is set without Initialize, so the element stays out of the owner's Fields
                // list.
                field.Owner = Owner;
                field.Deserialize(ref byteBuffer);
                Fields.Add(field);
            }
        }

        public virtual U this[int index]
        {
            get
            {
                CheckCanUse();
                return Fields[index].Value;
            }
            set
            {
                CheckCanUse();
                // Writes the element's _Value, so the element's own OnOriginatorChange does not
                // fire; assigning an equal value leaves the list unmarked.
                if (!EqualityComparer<U>.Default.Equals(Fields[index].Value, value))
                {
                    Fields[index]._Value = value;
                    MarkChanged();
                }
            }
        }

        public void Add(U val)
        {
            CheckCanUse();
            // The new element has no Owner, so its Value setter passes every check and its own
            // MarkChanged does nothing; the list marks itself instead.
            Fields.Add(new T() { Value = val });
            MarkChanged();
        }

        public void Clear()
        {
            CheckCanUse();
            Fields.Clear();
            MarkChanged();
        }

        public int IndexOf(U val)
        {
            CheckCanUse();
            for (int i = 0; i < Fields.Count; i++)
            {
                if (EqualityComparer<U>.Default.Equals(this[i], val))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, U val)
        {
            CheckCanUse();
            Fields.Insert(index, new T { Value = val });
            MarkChanged();
        }

        public bool Remove(U val)
        {
            CheckCanUse();
            int index = IndexOf(val);

            if (index < 0) { return false; }

            RemoveAt(index);

            return true;
        }

        public void RemoveAt(int index)
        {
            CheckCanUse();
            Fields.RemoveAt(index);
            MarkChanged();
        }

        /// <summary>
        /// Because this is an iterator, CheckCanUse runs on the first MoveNext rather than when
        /// GetEnumerator is called.
        /// </summary>
        public IEnumerator<U> GetEnumerator()
        {
            CheckCanUse();
            for (int i = 0; i < Fields.Count; i++)
            {
                yield return Fields[i].Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            string s = GetType().ToString() + " [";
            for (int i = 0; i < Fields.Count; i++)
            {
                s += Fields[i];
            }
            s += "]";
            return s;
        }
    }

    public abstract class NetworkFieldBase : INetworkField
    {
        public abstract void Deserialize(ref ByteBuffer byteBuffer);

        public abstract void Serialize(ref ByteBuffer byteBuffer);

        public NetworkFieldBase() { }

        public NetworkFieldBase(INetworkObject owner)
        {
            Initialize(owner);
        }

        /// <summary>
        /// Calling this twice on one field appends it twice and shifts the ids of all later fields.
        /// </summary>
        public void Initialize(INetworkObject owner)
        {
            Owner = owner;
            Owner.Fields.Add(this);
        }

        public INetworkObject Owner { get; set; }

        public virtual bool ValueEquals(object obj)
        {
            throw new NotImplementedException();
        }

        protected void MarkChanged()
        {
            // Changes made before the owner is initialized, or after it is removed, are not
            // recorded; the dictionary acts as a set, so repeated changes between updates leave
            // one entry.
            if (Owner == null || !Owner._Initialized || Owner._Removed) { return; }
            Owner.Context.ChangedFieldsSinceLastNetworkUpdate[this] = true;
        }

        /// <summary>
        /// Sends a Change message made of the Change byte, the owner Id, the field id as one byte,
        /// then the serialized value, so field ids need to stay below 256.
        /// </summary>
        public void SendChange()
        {
            if (Owner == null || !Owner._Initialized || Owner._Removed) { return; }
            int fieldId = Owner.Fields.IndexOf(this);
            ByteBuffer byteBuffer = Owner.Context.GetByteBuffer();
            byteBuffer.Write((byte)MessageType.Change);
            byteBuffer.Write(Owner.Id);
            byteBuffer.Write((byte)fieldId);
            Serialize(ref byteBuffer);
            Owner.Context.RecordChangeBytesSent(Owner.GetType(), fieldId, byteBuffer.Position);
            Owner.Context.RecordSendAll(byteBuffer);
            Owner.Context.OnUpdate(byteBuffer, false);
            
            // Changes keeps only the newest Change buffer for each object and field; the buffer it
            // replaces is released back to the Context.
            if (!Owner.Context.Changes.ContainsKey(Owner.Id))
            {
                Owner.Context.Changes[Owner.Id] = new Dictionary<byte, ByteBuffer>();
            }
            if (Owner.Context.Changes[Owner.Id].ContainsKey((byte)fieldId))
            {
                Owner.Context.ReleaseByteBuffer(Owner.Context.Changes[Owner.Id][(byte)fieldId]);
            }
            Owner.Context.Changes[Owner.Id][(byte)fieldId] = byteBuffer;
            if(GlobalSettings.Instance.EnableNetworkLogging){
                Owner.Context.Log("Send Change - Id: " + Owner.Id + " Field: " + fieldId + " ");
            }
        }

        protected void CheckCanUse()
        {
            // Inside a create, an initialized object's fields may only be used when that object is
            // the creator on top of CreatorStack; objects built by the running body are not yet
            // initialized and are exempt.
            if (Owner != null && Owner.Context.InCreate && Owner._Initialized && Owner.Context.CreatorStack.Peek() != Owner)
            {
                throw new Exception("You are attempting to use a NetworkField within a create that is not a field "
                    + "on the Creator.  This is not allowed as it can cause inconsistencies when the CreateBody is run "
                    + "on other clients.");
            }
        }

        protected void CheckInitialization()
        {
            // Setting a value on an uninitialized owner is allowed only during a create, or when
            // the owner is a creator or a Sender.
            if (Owner != null
                && !Owner._Initialized
                && !Owner.Context.InCreate
                && !typeof(ICreator).IsAssignableFrom(Owner.GetType())
                && !typeof(Sender).IsAssignableFrom(Owner.GetType()))
            {
                throw new Exception("You are trying to set a value on " + GetType() + " that belongs to " + Owner.GetType() + " that is not initialized.  Please make sure this is done within a Creator CreateBody");
            }
        }
    }

    public abstract class NetworkField<T> : NetworkFieldBase
    {
        delegate void OnChanged(int oldValve, int newValue);
        /// <summary>
        /// OnChange fires on every raw assignment, including deserialized ones; OnOriginatorChange
        /// fires only on local writes through Value.
        /// </summary>
        public event Action<T, T> OnChange;
        public event Action<T, T> OnOriginatorChange;

        T __Value;

        public abstract void SerializeVal(ref ByteBuffer byteBuffer, T val);

        public abstract T DeserializeVal(ref ByteBuffer byteBuffer);

        public bool HasOnChangeEvent { get { return OnChange != null; } }
        public bool HasOnOriginatorChangeEvent { get { return OnOriginatorChange != null; } }

        public NetworkField() { }

        public NetworkField(INetworkObject owner) : base(owner) { }

        public virtual T _Value
        {
            get
            {
                return __Value;
            }
            set
            {
                // There is no equality check here, so OnChange fires even when the same value is
                // assigned again.
                CheckInitialization();
                T previousValue = __Value;
                __Value = value;

                if (Owner != null && Owner._Initialized && !Owner._Removed && OnChange != null)
                {
                    OnChange(previousValue, value);
                }
            }
        }

        protected virtual bool EqualityComparerEquals(T a, T b)
        {
            return EqualityComparer<T>.Default.Equals(a, b);
        }

        public virtual T Value
        {
            get
            {
                CheckCanUse();
                return _Value;
            }
            set
            {
                CheckCanUse();
                // The equality test can be overridden; the float, vector and quaternion fields
                // compare approximately, so tiny changes are dropped here without marking.
                if (EqualityComparerEquals(__Value, value)) { return; }

                // OnOriginatorChange receives the old and new values before the assignment;
                // OnChange then follows from the _Value setter, and MarkChanged runs last.
                if (Owner != null && Owner._Initialized && !Owner._Removed && OnOriginatorChange != null)
                {
                    OnOriginatorChange(_Value, value);
                }

                _Value = value;
                MarkChanged();
            }
        }

        public override void Deserialize(ref ByteBuffer byteBuffer)
        {
            // Goes through _Value, so a received value fires OnChange but neither
            // OnOriginatorChange nor MarkChanged.
            _Value = DeserializeVal(ref byteBuffer);
        }

        public override void Serialize(ref ByteBuffer byteBuffer)
        {
            SerializeVal(ref byteBuffer, Value);
        }

        public override bool ValueEquals(object obj)
        {
            var networkField = obj as NetworkField<T>;

            if (networkField == null)
            {
                return false;
            }

            if (Value == null && networkField.Value == null) { return true; }
            if (Value == null && networkField.Value != null) { return false; }
            if (Value != null && networkField.Value == null) { return false; }

            // Uses Equals rather than EqualityComparerEquals, so float-based fields compare
            // exactly here; for value types the null checks above never match.
            return Value.Equals(networkField.Value);
        }

        public override string ToString()
        {
            return GetType().ToString() + "(" + Value + ")";
        }
    }
}
