/*
 * Sets out the contracts for networked objects: a creator builds objects within a Context, and
 * each object carries a uint id, a Context and a list of fields. Each field knows its owning
 * object and reads or writes itself through a ByteBuffer. The buffer is passed by ref, so any
 * change a callee makes to it is visible to the caller. The byte-backed enums keep connection
 * roles and message kinds to one byte each.
 */
namespace PELDADOR.Networking2
{
    public enum ConnectionType : byte // Make sure the type of all new ids is byte
    {
        /// <summary>
        /// None is the zero value, so it is what an unassigned ConnectionType holds.
        /// </summary>
        None,
        Client,
        Server,
    }

    public interface ICreator
    {
        Context Context { get; set; }

        INetworkObject CreateNetworkObject();
    }

    public interface INetworkField
    {
        INetworkObject Owner { get; set; }

        void Deserialize(ref ByteBuffer byteBuffer);
        void Serialize(ref ByteBuffer byteBuffer);
        bool ValueEquals(object obj);
        void SendChange();
    }

    public interface INetworkObject
    {
        uint Id { get; set; }
        Context Context { get; set; }
        System.Collections.Generic.List<INetworkField> Fields { get; set; }

        void DeserializeField(int fieldIndex, ref ByteBuffer byteBuffer);

        bool _Initialized { get; set; }
        bool _FieldsInitialized { get; set; }
        bool _Removed { get; set; }

        bool FieldEquals(INetworkObject networkObject);
        void Remove(bool receiving = false);
        void SingleRemove();
    }

    public delegate void TimerHandler();

    /// <summary>
    /// With a byte base type, members can only take values 0 through 255, and an implicit value
    /// past 255 fails to compile.
    /// </summary>
    public enum MessageType : byte // Shouldn't be more than 255!
    {
        Connect,
        Create,
        Change,
        Remove,
        Send,
        Time,
        Full,
        Disconnect,
        Ignore,
        BeginTransaction,
        EndTransaction,
        Flush,
    }
}
