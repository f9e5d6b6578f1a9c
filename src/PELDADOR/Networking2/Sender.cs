/*
 * Network object that sends a message made from its fields. On the server the message's effect
 * runs locally through SendBody. On a client the fields are serialized and queued. SendToClients
 * does both. LastValues is a small fixed-size history with the newest entries first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELDADOR.Networking2
{
    public class LastValues<T>
    {
        public List<T> Values { get; private set; }

        private int Capacity;

        public LastValues(int capacity)
        {
            Capacity = capacity;
            Values = new List<T>(capacity);
        }

        /// <summary>
        /// Old entries are trimmed from the end before inserting at the front. Example, capacity 3
        /// holding [c,b,a]: Add(d) removes a, giving [d,c,b].
        /// </summary>
        public void Add(T item)
        {
            while (Values.Count >= Capacity)
            {
                Values.RemoveAt(Values.Count - 1);
            }

            Values.Insert(0, item);
        }
    }

    public class Sender : NetworkObject
    {
        public void SendToServer()
        {
            if (Context.ConnectionType == ConnectionType.Server)
            {
                SendBody();
            }
            else
            {
                SendBuffer();
            }
        }

        private void SendBuffer()
        {
            ByteBuffer byteBuffer = Context.GetByteBuffer();

            // Layout: message kind, then this type's id from TypeIds, then each field in list
            // order. The receiver must read them back in that same order.
            byteBuffer.Write(MessageType.Send);
            TypeIds.SerializeType(ref byteBuffer, GetType());

            foreach (INetworkField field in Fields)
            {
                field.Serialize(ref byteBuffer);
            }

            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Context.Log("Sending Message from " + this);
            }

            // Position is the count of bytes written, recorded against the concrete type before
            // the buffer is handed to Context.OnUpdate.
            Context.RecordCreatorBytesSent(GetType(), byteBuffer.Position);
            Context.OnUpdate(byteBuffer, true);
        }

        public void SendToClients()
        {
            SendBody();
            SendBuffer();
        }

        protected virtual void SendBody()
        {
        }

        public void NetworkExecute()
        {
            SendBody();
        }
    }
}
