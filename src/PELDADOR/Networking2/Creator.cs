/*
 * Runs a creator's CreateBody to build network objects, registers them in the Context and, for a
 * locally started create, records and sends a Create message for them. A top-level Create sets
 * Context._DescendantCreate, so any Create reached from inside the body only builds and registers
 * its object, and the top-level call claims the whole id range the body used. CreatorStack holds
 * the creator currently running. Objects are marked initialized inside the try, but Initialize is
 * called on them only after the stack is popped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELDADOR.Networking2
{
    public class Creator<T> : NetworkObject, ICreator where T : INetworkObject, new()
    {
        public T Create()
        {
            Context.CreatorStack.Push(this);
            T networkObject;
            uint initializeFrom = 0, initializeTo = 0;
            // Saved so the catch block can put the flag back if the body throws.
            bool descendantCreate = Context._DescendantCreate;
            try
            {
                if (!Context._DescendantCreate)
                {
                    uint id = Context.NextCreatingId;
                    Context._DescendantCreate = true;
                    networkObject = CreateBody();
                    Context.Objects[networkObject.Id] = networkObject;//We need to add this now, in case it references itself.
                    Context._DescendantCreate = false;
                    // Records the id range the body used: starting at 10 and ending with
                    // NextCreatingId at 13, ids 10, 11 and 12 are marked initialized and stored
                    // under key 10.
                    Context.CreateMap[id] = new Dictionary<uint, bool>();
                    for (uint i = id; i < Context.NextCreatingId; i++)
                    {
                        Context.Objects[i]._Initialized = true;
                        Context.CreateMap[id].Add(i, true);
                    }
                    initializeFrom = id;
                    initializeTo = Context.NextCreatingId;

                    // Skipped while a received Create is being replayed, so only the originating
                    // side builds and sends the message.
                    if (!Context._ReceivingCreate)
                    { 
                        ByteBuffer byteBuffer = Context.GetByteBuffer();
                        byteBuffer.Write((byte)MessageType.Create);
                        // Message layout: Create byte, creator type, first id, end id (exclusive),
                        // then each creator field in Fields order.
                        TypeIds.SerializeType(ref byteBuffer, GetType());
                        byteBuffer.Write(id);
                        byteBuffer.Write(Context.NextCreatingId);
        
                        foreach (INetworkField field in Fields)
                        {
                            field.Serialize(ref byteBuffer);
                        }

                        if(GlobalSettings.Instance.EnableNetworkLogging) {
                            Context.Log("Send Create " + id + " " + this);
                        }

                        // Kept under the first id, together with a send-order number and the
                        // creator itself.
                        Context.Creates[id] = byteBuffer;
                        Context.CreatesOrder[id] = Context.NextCreateOrder++;
                        Context.Creators[id] = this;

                        Context.RecordCreatorBytesSent(GetType(), byteBuffer.Position);
                        Context.OnUpdate(byteBuffer, false);
                    }
                }
                else
                {
                    networkObject = CreateBody();
                    Context.Objects[networkObject.Id] = networkObject;
                }

                Context.CreatedObjectsSinceLastNetworkUpdate.Add(networkObject.Id);
            }
            catch (Exception e)
            {
                Context.CreatorStack.Pop();
                Context._DescendantCreate = descendantCreate;
                throw e;
            }
            // Initialize runs after the pop, so this creator is no longer on CreatorStack while
            // behaviours initialize.
            Context.CreatorStack.Pop();
            for (uint i = initializeFrom; i < initializeTo; i++)
                (Context.Objects[i] as NetworkBehaviour)?.Initialize();

            return networkObject;
        }

        protected virtual T CreateBody()
        {
            return Context.CreateBlankInstance<T>();
        }

        public INetworkObject CreateNetworkObject()
        {
            return Create();
        }
    }
}
