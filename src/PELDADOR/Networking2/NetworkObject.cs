/*
 * Plain, non-component network object that hands field deserialization, network equality and
 * removal bookkeeping to INetworkObjectDefaults. Its own logic is Remove, which picks whether the
 * object is dropped locally, a remove message is sent, or both, based on the connection side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELDADOR.Networking2
{
    public class NetworkObject : INetworkObject
    {
        public uint Id { get; set; }

        public Context Context { get; set; }

        public List<INetworkField> Fields { get; set; }

        public virtual void DeserializeField(int fieldIndex, ref ByteBuffer byteBuffer)
        {
            INetworkObjectDefaults.DeserializeField(this, fieldIndex, ref byteBuffer);
        }

        public bool _Initialized { get; set; }

        public bool _FieldsInitialized { get; set; }

        public bool _Removed { get; set; }

        public bool NetworkEquals(object obj)
        {
            return INetworkObjectDefaults.NetworkEquals(this, obj);
        }

        public virtual bool FieldEquals(INetworkObject networkObject)
        {
            return INetworkObjectDefaults.FieldEquals(this, networkObject);
        }

        public virtual void Remove(bool receivingCreate = false)
        {

            if (!_Initialized)
            {
                Debug.LogWarning("You're attempting to remove an uninitialized NetworkObject");
            }

            // On the server, or while a create message is being received, the object is dropped
            // locally. Unless a create is being received, a remove message for Id is then sent. So
            // on a client a plain Remove only sends the message.
            if ((Context.ConnectionType == ConnectionType.Server) | (receivingCreate))
            {
                SingleRemove();
            }

            if (!receivingCreate)
            {
                Context.SendRemoveMessage(Id);
            }
        }

        public virtual void SingleRemove()
        {
            INetworkObjectDefaults.SingleRemove(this);
        }
    }
}
