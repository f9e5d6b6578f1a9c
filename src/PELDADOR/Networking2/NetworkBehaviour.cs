/*
 * Unity component form of a network object: it shares the same defaults as NetworkObject but ties
 * removal to the GameObject's lifetime. Remove destroys the GameObject on the server or when a
 * create is received, and otherwise sends a remove message. The local bookkeeping in SingleRemove
 * then runs from OnDestroy, so destruction by any route reaches it. Initialize is a hook that
 * subclasses may override; Creator calls it once a whole create is made.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PELDADOR.Networking2
{
    public class NetworkBehaviour : MonoBehaviour, INetworkObject
    {
        public uint Id { get; set; }

        public Context Context { get; set; }

        public List<INetworkField> Fields { get; set; }

        public bool IsServer
        {
            get
            {
                // When Context is null this returns false rather than throwing, so code asking
                // IsServer on a destroyed object gets an answer.
                if (Context == null)
                {
                    // This is needed for remove calls on destroyed networkObjects
                    return false;
                }

                return Context.ConnectionType == ConnectionType.Server;
            }
        }

        public virtual void DeserializeField(int fieldIndex, ref ByteBuffer byteBuffer)
        {
            INetworkObjectDefaults.DeserializeField(this, fieldIndex, ref byteBuffer);
        }

        public virtual void Initialize()
        {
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

        /// <summary>
        /// Parameterless overload that forwards to Remove(false): it destroys the GameObject on the
        /// server and always sends the remove message.
        /// </summary>
        public void Remove()
        {
            Remove(false);
        }

        public virtual void Remove(bool receivingCreate = false)
        {
            if (!_Initialized)
            {
                Debug.LogWarning("You're attempting to remove an uninitialized NetworkObject");
            }

            if (((Context.ConnectionType == ConnectionType.Server) | (receivingCreate))
                && (this != null)
                && (gameObject != null))
            {
                Destroy(gameObject);
            }

            if (!receivingCreate)
            {
                Context.SendRemoveMessage(Id);
            }
        }

        /// <summary>
        /// Unity calls this when the component is destroyed, including through the Destroy in
        /// Remove, so the shared removal bookkeeping follows the GameObject going away.
        /// </summary>
        protected virtual void OnDestroy()
        {
            SingleRemove();
        }

        public virtual void SingleRemove()
        {
            INetworkObjectDefaults.SingleRemove(this);
        }

        public override string ToString()
        {
            return base.ToString() + "[" + Context.ConnectionId + "](" + Id + ")";
        }
    }
}
