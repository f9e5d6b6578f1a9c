/*
 * Runs a peer's networking over two transports at once: Unity's low-level NetworkTransport, keyed
 * by integer connection ids, and Steam P2P, keyed by CSteamID. Send and SteamSend only queue
 * copies of buffers. The copies are transmitted when SendAllNetworkMessages drains the queues.
 * ReceiveMessages, plus SteamUpdate on a Server, pulls incoming events, registers new peers
 * through Context.ConnectClient and hands copied buffers to each peer's ConnectionInfo. Start must
 * run first, since receiving is skipped until then. The Disconnects maps remember departed peers
 * so that later traffic to them is dropped instead of retried.
 */
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace PELDADOR.Networking2
{
    public class Connector
    {
        /// <summary>
        /// A transport connection id paired with a copy of the buffer; the queue owns the copy
        /// until it is sent successfully and released.
        /// </summary>
        private struct QueuedMessage
        {
            public int Connection { get; set; }
            public ByteBuffer ByteBuffer { get; set; }
        }

        /// <summary>
        /// The Steam counterpart of QueuedMessage, which also keeps the P2P send type chosen by the
        /// caller.
        /// </summary>
        private struct SteamQueuedMessage
        {
            public CSteamID Friend { get; set; }
            public ByteBuffer ByteBuffer { get; set; }
            public EP2PSend SendType { get; set; }
        }

        /// <summary>
        /// Filled on a transport ConnectEvent and emptied by DisconnectEvent or Disconnect.
        /// </summary>
        public Dictionary<int, ConnectionInfo> Connections =
            new Dictionary<int, ConnectionInfo>();

        /// <summary>
        /// Filled in SteamUpdate the first time an unknown peer sends a packet starting with 0 or
        /// SteamConnectByte.
        /// </summary>
        public Dictionary<CSteamID, ConnectionInfo> SteamConnections =
            new Dictionary<CSteamID, ConnectionInfo>();

        /// <summary>
        /// Connection ids known to be gone; Send(QueuedMessage) reports messages to them as
        /// delivered so they leave the queue instead of blocking it, and a new ConnectEvent with
        /// the same id clears the mark.
        /// </summary>
        private Dictionary<int, bool> Disconnects = new Dictionary<int, bool>();

        /// <summary>
        /// Steam peers marked gone; FlushSteamBuffers skips them, and SteamUpdate clears the mark
        /// when the peer connects again.
        /// </summary>
        private Dictionary<CSteamID, bool> SteamDisconnects = new Dictionary<CSteamID, bool>();

        public const int port = 8000;
        /// <summary>
        /// One scratch array each for receiving and sending, 65535 bytes, reused for every packet.
        /// </summary>
        protected byte[] ReceiveArray = new byte[ushort.MaxValue];
        protected byte[] SendArray = new byte[ushort.MaxValue];
        protected HostTopology HostTopology;
        /// <summary>
        /// Besides 0, the only first byte that lets an unknown Steam peer be admitted; it is
        /// consumed as a handshake and never forwarded as payload.
        /// </summary>
        public const byte SteamConnectByte = 255;
        protected CSteamID LobbyId = CSteamID.Nil;

        public Context Context { get; set; }
        public int HostId { get; set; }

        /// <summary>
        /// The initial capacity of 500 only presizes the queues; they grow past it.
        /// </summary>
        private Queue<QueuedMessage> messageQueue = new Queue<QueuedMessage>(500);
        private Queue<SteamQueuedMessage> steamMessageQueue = new Queue<SteamQueuedMessage>(500);
        private List<INetworkField> fieldsToClear = new List<INetworkField>();
        /// <summary>
        /// Set at the end of Start; ReceiveMessages returns immediately while it is false.
        /// </summary>
        protected bool started = false;
        protected Steamworks.Callback<P2PSessionConnectFail_t> _p2PSessionConnectFailCallback;

        // Channel for messages. We want them to be relatively big
        public byte ReliableFragmentedChannel { get; set; }

        /// <summary>
        /// Sets up the transport configuration and one reliable fragmented channel whose id all
        /// transport sends use. It also registers the Steam connection-failure callback unless
        /// Steam is disabled. It does not open a host itself, so HostId has to be assigned through
        /// its property before anything is sent or received.
        /// </summary>
        public virtual void Start()
        {
            NetworkTransport.Init();
            ConnectionConfig config = new ConnectionConfig();
            config.MaxSentMessageQueueSize = 65535;
            config.MaxCombinedReliableMessageSize = 1000;
            config.MaxCombinedReliableMessageCount = 65535;
            config.PacketSize = 1470;
            config.FragmentSize = 1000;
            ReliableFragmentedChannel = config.AddChannel(QosType.ReliableFragmented);
            // The topology allows 10 default connections.
            HostTopology = new HostTopology(config, 10);
            if (!GlobalSettings.Instance.DisableSteam)
            {
                _p2PSessionConnectFailCallback = Steamworks.Callback<P2PSessionConnectFail_t>.Create(P2PSessionConnectFail);
            }
            started = true;
        }
        /// <summary>
        /// A failed P2P session is logged with the peer's persona name and then handled like a
        /// normal Steam disconnect.
        /// </summary>
        public void P2PSessionConnectFail(P2PSessionConnectFail_t p2pSessionConnectFail)
        {
            var sessionError = (EP2PSessionError)p2pSessionConnectFail.m_eP2PSessionError;
            Debug.LogError("P2P connect failure: " + SteamFriends.GetFriendPersonaName(
                p2pSessionConnectFail.m_steamIDRemote) + " " + sessionError);
            HandleSteamDisconnect(p2pSessionConnectFail.m_steamIDRemote);
        }
        /// <summary>
        /// Closes the P2P session and marks the peer as gone. If the peer was registered, it is
        /// removed, and a server tells Context to drop that client. On a non-server, every call
        /// ends in Context.DisconnectServer, even for a peer that was never registered.
        /// </summary>
        public void HandleSteamDisconnect(CSteamID friend)
        {
            Debug.Log("HandlingSteamDisconnect");
            SteamNetworking.CloseP2PSessionWithUser(friend);
            SteamDisconnects[friend] = true;
            if (SteamConnections.Keys.Contains(friend))
            {
                Debug.Log("Really Disconnecting the friend");
                Debug.Log(Context.ConnectionType);
                var connectionInfo = SteamConnections[friend];
                SteamConnections.Remove(friend);
                if (Context.ConnectionType == ConnectionType.Server)
                {
                    Context.DisconnectClient(connectionInfo.ContextConnection);
                }
            }
            if (Context.ConnectionType != ConnectionType.Server)
                Context.DisconnectServer();
        }
        public bool Disconnected
        {
            get; set;
        }
        /// <summary>
        /// The Disconnected flag makes repeat calls return early and afterwards stops all sending
        /// and receiving.
        /// </summary>
        public void Disconnect()
        {
            if (Disconnected)
                return;

            if (LobbyId != CSteamID.Nil)
            {
                Debug.Log("Leaving Lobby " + LobbyId);
                SteamMatchmaking.LeaveLobby(LobbyId);
            }

            byte error;
            foreach (var keyValue in Connections)
            {
                NetworkTransport.Disconnect(HostId, keyValue.Key, out error);
                LogError(error);
            }
            Connections.Clear();
            foreach (var keyValue in SteamConnections)
            {
                ByteBuffer buffer = Context.GetByteBuffer();
                buffer.Write(MessageType.Disconnect);
                SteamSend(keyValue.Key, buffer, EP2PSend.k_EP2PSendReliable);
                // Drains the Steam queue immediately so the queued Disconnect message leaves
                // before the session is closed on the next line.
                SendQueuedSteamMessages();
                SteamNetworking.CloseP2PSessionWithUser(keyValue.Key);
            }
            SteamConnections.Clear();
            Disconnected = true;
        }
        /// <summary>
        /// Queues a copy, so the caller keeps ownership of its own buffer and may release it right
        /// after calling Send.
        /// </summary>
        private void QueueMessage(int connection, ByteBuffer byteBuffer)
        {
            messageQueue.Enqueue(new QueuedMessage() { Connection = connection, ByteBuffer = Context.CopyByteBuffer(byteBuffer) });
        }
        private void QueueSteamMessage(CSteamID friend, ByteBuffer byteBuffer, EP2PSend sendType)
        {
            steamMessageQueue.Enqueue(new SteamQueuedMessage() { Friend = friend, ByteBuffer = Context.CopyByteBuffer(byteBuffer), SendType = sendType });
        }

        /// <summary>
        /// Peeks before dequeuing, so a failed send leaves the message at the head to be retried on
        /// the next drain and later messages keep their order. A buffer is released only after its
        /// send succeeds.
        /// </summary>
        public void SendQueuedMessages()
        {
            while (messageQueue.Count > 0)
            {
                QueuedMessage queuedMessage = messageQueue.Peek();
                if (!Send(queuedMessage))
                {
                    break;
                }
                messageQueue.Dequeue();
                Context.ReleaseByteBuffer(queuedMessage.ByteBuffer);
            }
        }
        /// <summary>
        /// Same drain as SendQueuedMessages for Steam; a failed SendP2PPacket is logged and stops
        /// the drain, leaving the message queued.
        /// </summary>
        public void SendQueuedSteamMessages()
        {
            while (steamMessageQueue.Count > 0)
            {
                SteamQueuedMessage queuedMessage = steamMessageQueue.Peek();
                if (!SteamSend(queuedMessage))
                {
                    Debug.LogError("Steam message to " + queuedMessage.Friend + " failed");
                    break;
                }
                steamMessageQueue.Dequeue();
                Context.ReleaseByteBuffer(queuedMessage.ByteBuffer);
            }
        }
        /// <summary>
        /// Only queues; nothing reaches the peer until SendQueuedSteamMessages runs.
        /// </summary>
        public void SteamSend(CSteamID friend, ByteBuffer byteBuffer, EP2PSend sendType = EP2PSend.k_EP2PSendReliable) {
            QueueSteamMessage(friend, byteBuffer, sendType);
        }
        /// <summary>
        /// Position is used as the byte count when the message is finally sent, so a Position of 0
        /// means an empty message; the check here only logs.
        /// </summary>
        public void Send(int connection, ByteBuffer byteBuffer)
        {
            if (byteBuffer.Position == 0)
            {
                Debug.Log("Send First Byte: " + byteBuffer[0]);
            }
            QueueMessage(connection, byteBuffer);
        }
        int largestMessageSize = 0;
        /// <summary>
        /// Sends the first Position bytes of the copied buffer on Steam channel 0 and returns the
        /// success flag from SendP2PPacket.
        /// </summary>
        private bool SteamSend(SteamQueuedMessage steamQueuedMessage)
        {
            steamQueuedMessage.ByteBuffer.CopyTo(SendArray);
            return SteamNetworking.SendP2PPacket(steamQueuedMessage.Friend, SendArray, (uint)steamQueuedMessage.ByteBuffer.Position, steamQueuedMessage.SendType, 0);
        }
        /// <summary>
        /// Returns whether the message may be removed from the queue. After Disconnect, or for a
        /// connection already marked gone, it is dropped without sending. A WrongConnection error
        /// marks the connection gone and drops the message. Any other error returns false, so for
        /// example a NoResources error keeps the message queued for the next drain.
        /// </summary>
        private bool Send(QueuedMessage queuedMessage)
        {
            if (Disconnected)
                return true;
            if (Disconnects.ContainsKey(queuedMessage.Connection))
            {
                return true;
            }
            if (queuedMessage.ByteBuffer.Position == 0)
            {
                Debug.Log("First Byte: " + queuedMessage.ByteBuffer[0]);
            }

            queuedMessage.ByteBuffer.CopyTo(SendArray);
            byte error;
            NetworkTransport.Send(HostId, queuedMessage.Connection, ReliableFragmentedChannel, SendArray, queuedMessage.ByteBuffer.Position, out error);
            if (largestMessageSize < queuedMessage.ByteBuffer.Position) {
                largestMessageSize = queuedMessage.ByteBuffer.Position;
            }
            LogError(error);
            if (error == (byte)NetworkError.WrongConnection)
            {
                Disconnects[queuedMessage.Connection] = true;
                return true;
            }
            if (error != (byte)NetworkError.Ok)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Logs only non-Ok errors, tagged with this connector and the context's connection type.
        /// </summary>
        public void LogError(byte errorByte)
        {
            var error = (NetworkError)errorByte;
            if (error == NetworkError.Ok)
            {
                return;
            }
            Debug.Log(this + " " + Context.ConnectionType + " " + error);
        }
        /// <summary>
        /// An empty hook that subclasses can override.
        /// </summary>
        public virtual void OnGameFull()
        {

        }
        /// <summary>
        /// Reads every pending P2P packet. A first byte of Full goes to Context.ReceiveFull. An
        /// unregistered peer is admitted only if its first byte is 0 or SteamConnectByte, and a
        /// Server at its player limit answers with Full instead. Disconnect runs
        /// HandleSteamDisconnect, the handshake byte is swallowed, and anything else is passed as a
        /// copy to the peer's ConnectionInfo.
        /// </summary>
        public void SteamUpdate() {
            uint messageSize;
            CSteamID friend;
            while (SteamNetworking.IsP2PPacketAvailable(out messageSize))
            {
                var success = SteamNetworking.ReadP2PPacket(ReceiveArray, (uint)ReceiveArray.Length, out messageSize, out friend);
                // A packet longer than ReceiveArray is skipped.
                if (success && messageSize > (uint)ReceiveArray.Length)
                {
                    continue;
                }
                ByteBuffer byteBuffer = new ByteBuffer();
                byteBuffer.Load(ReceiveArray, (int)messageSize);
                var name = SteamFriends.GetFriendPersonaName(friend);
                // A failed read ends the loop for this call; the remaining packets stay pending
                // for the next call.
                if (!success)
                {
                    break;
                }
                if (byteBuffer[0] == (byte)MessageType.Full)
                {
                    Context.ReceiveFull();
                } else {
                    if (!SteamConnections.ContainsKey(friend))
                    {
                        if (byteBuffer[0] != 0 && byteBuffer[0] != SteamConnectByte)
                        {
                            continue;
                        }
                        // The +1 means a peer is refused once admitting it would reach
                        // PlayerLimit. For example, 2 transport and 1 Steam connection give 4, so
                        // with a PlayerLimit of 4 the peer is refused and at most PlayerLimit - 1
                        // peers are held.
                        int connectionNumber = Connections.Count + SteamConnections.Count + 1;
                        if (GetType() == typeof(Server) && connectionNumber >= GlobalSettings.Instance.PlayerLimit)
                        {
                            ByteBuffer clientFull = Context.GetByteBuffer();
                            clientFull.Write(MessageType.Full);
                            SteamSend(friend, clientFull, EP2PSend.k_EP2PSendReliable);
                            // Releasing right away is fine because SteamSend queued its own copy.
                            Context.ReleaseByteBuffer(clientFull);
                            continue;
                        }
                        SteamDisconnects.Remove(friend);
                        Debug.Log("Receiving Steam Connect");
                        SteamConnections[friend] = Context.ConnectClient(new ContextConnection() { IsSteam = true, FriendId = friend });
                    }
                    if (byteBuffer[0] == (byte)MessageType.Disconnect)
                    {
                        HandleSteamDisconnect(friend);
                    }
                    else if (byteBuffer[0] != SteamConnectByte)
                    {
                        SteamConnections[friend].Receive(Context.CopyByteBuffer(byteBuffer));
                    }
                }
            }
        }
        /// <summary>
        /// Returns early before Start or after Disconnect. For a client with a nonzero
        /// MessagesReceivedPerFixedUpdate, each receive call spends one unit of MessagesToReceive
        /// and nothing is read while the budget is below 1. Otherwise events are read until
        /// NetworkTransport reports Nothing, with a cap of 1000 per call.
        /// </summary>
        public virtual void ReceiveMessages()
        {
            if (!started)
            {
                return;
            }
            if (Disconnected)
                return;
            if (!GlobalSettings.Instance.DisableSteam && GetType() == typeof(Server)) {
                SteamUpdate();
            }
            if (Context.ConnectionType != ConnectionType.Server && GlobalSettings.Instance.MessagesReceivedPerFixedUpdate != 0)
            {
                if (MessagesToReceive < 1f) {
                    return;
                }
            }
            NetworkEventType eventType = NetworkEventType.Nothing;
            int maxNumber = 1000;
            int looped = 0;
            do
            {
                int connectionId;
                int channelId;
                byte error;
                int dataSize;
                // The budget is spent even on the final call that returns Nothing.
                eventType = NetworkTransport.ReceiveFromHost(HostId, out connectionId, out channelId, ReceiveArray, ReceiveArray.Length, out dataSize, out error);        //Receive networking events
                MessagesToReceive--;
                ByteBuffer byteBuffer = new ByteBuffer();
                byteBuffer.Load(ReceiveArray, dataSize);
                LogError(error);
                // Matches Server and its subclasses. A client treats a WrongOperation or Timeout
                // error as a failed connection to the host.
                bool isServer = typeof(Server).IsAssignableFrom(GetType());
                NetworkError networkError = (NetworkError)error;
                if (!isServer && networkError == NetworkError.WrongOperation)
                {
                    Context.OnFailedToConnectToHost();
                }
                if (!isServer && networkError == NetworkError.Timeout)
                {
                    Context.OnFailedToConnectToHost();
                }
                switch (eventType)
                {
                    case NetworkEventType.ConnectEvent:
                        {

                            // The same player-limit rule as in SteamUpdate. A refused connection
                            // is not added to Connections, so its later data events are ignored.
                            // The continue jumps straight to the loop condition, so looped is not
                            // incremented for it.
                            int connectionNumber = Connections.Count + SteamConnections.Count +  1;
                            if (GetType() == typeof(Server) && connectionNumber >= GlobalSettings.Instance.PlayerLimit)
                            {
                                ByteBuffer clientFull = Context.GetByteBuffer();
                                clientFull.Write(MessageType.Full);
                                Send(connectionId, clientFull);
                                Context.ReleaseByteBuffer(clientFull);
                                continue;
                            }
                            // Clears any gone mark left by an earlier connection that had the same
                            // id.
                            Disconnects.Remove(connectionId);
                            Connections[connectionId] = Context.ConnectClient(new ContextConnection() { SendId = connectionId });
                            break;
                        }
                    case NetworkEventType.DisconnectEvent:
                        {
                            // The mark is set before the lookup, so queued messages to this id are
                            // dropped even when it was never registered.
                            Disconnects[connectionId] = true;
                            if (!Connections.Keys.Contains(connectionId))
                            {
                                break;
                            }
                            ConnectionInfo connectionInfo = Connections[connectionId];
                            Connections.Remove(connectionId);
                            if (Context.ConnectionType == ConnectionType.Server)
                            {
                                Context.DisconnectClient(connectionInfo.ContextConnection);
                            }
                            else
                            {
                                Context.DisconnectServer();
                            }
                            break;
                        }
                    case NetworkEventType.DataEvent:
                        {
                            // Data from a connection that was refused or never registered is
                            // discarded.
                            if (!Connections.ContainsKey(connectionId))
                            {
                                break;
                            }
                            Connections[connectionId].Receive(Context.CopyByteBuffer(byteBuffer));
                            break;
                        }
                    case NetworkEventType.BroadcastEvent:
                        break;
                    case NetworkEventType.Nothing:
                        break;
                    default:
                        Debug.Log("Weird Stuff");
                        break;
                }
                looped++;
            } while (looped < maxNumber && eventType != NetworkEventType.Nothing
                && (Context.ConnectionType == ConnectionType.Server || GlobalSettings.Instance.MessagesReceivedPerFixedUpdate == 0 || MessagesToReceive >= 1f));
        }
        /// <summary>
        /// Sends, then receives. SendAllNetworkMessages already receives once, so a tick here reads
        /// events twice.
        /// </summary>
        public void AfterUpdate()
        {
            SendAllNetworkMessages();
            ReceiveMessages();
        }
        /// <summary>
        /// The Time.time value at the last batch of field changes sent.
        /// </summary>
        float lastNetworkChangeSend;
        /// <summary>
        /// The list of created objects is cleared on every call, but changed fields are sent only
        /// when now is true or NetworkDeltaTime has passed. For example, with a delta of 0.1 and
        /// the last send at 5.0, a call at 5.05 sends nothing and the changes keep accumulating; a
        /// call at 5.1 sends and clears all of them.
        /// </summary>
        public void SendChanges(bool now = false) {
            Context.CreatedObjectsSinceLastNetworkUpdate.Clear();
            if (now || Time.time - lastNetworkChangeSend >= Context.NetworkDeltaTime)
            {
                lastNetworkChangeSend = Time.time;
                foreach (var keyValue in Context.ChangedFieldsSinceLastNetworkUpdate)
                {
                    keyValue.Key.SendChange();
                }
                Context.ChangedFieldsSinceLastNetworkUpdate.Clear();
            }
        }
        /// <summary>
        /// The receive budget is topped up after receiving, so the messages added here are read on
        /// the next physics step.
        /// </summary>
        public void AfterPhysics()
        {
            SendAllNetworkMessages();
            ReceiveMessages();
            MessagesToReceive += GlobalSettings.Instance.MessagesReceivedPerFixedUpdate;
        }
        /// <summary>
        /// The client receive budget, decremented once per receive call and raised by
        /// MessagesReceivedPerFixedUpdate in AfterPhysics.
        /// </summary>
        float MessagesToReceive;
        /// <summary>
        /// The order matters: SendChanges fills the queues, the two drains transmit them, and the
        /// flushes are then queued behind them, leaving on the next Steam drain, before incoming
        /// events are read.
        /// </summary>
        public void SendAllNetworkMessages()
        {
            SendChanges();
            SendQueuedMessages();
            SendQueuedSteamMessages();
            FlushSteamBuffers();
            ReceiveMessages();
        }
        /// <summary>
        /// Queues a Flush message for each Steam peer unless this connector is disconnected or the
        /// peer is marked gone. The local buffer is released at once because SteamSend keeps its
        /// own copy.
        /// </summary>
        public void FlushSteamBuffers() {
            foreach (var keyValue in SteamConnections)
            {
                ByteBuffer byteBuffer = Context.GetByteBuffer();
                byteBuffer.Write(MessageType.Flush);
                if (!Disconnected && !SteamDisconnects.ContainsKey(keyValue.Key))
                    SteamSend(keyValue.Key, byteBuffer, EP2PSend.k_EP2PSendReliable);
                // If the flush failed to send we don't care, since they are getting disconnected
                Context.ReleaseByteBuffer(byteBuffer);
            }
        }
    }

    // Essentially, this class represents a connection to a SPECIFIC client
    // Long running connections like this should be a Struct, but since we need inheritance/overriding, we use class
    public class ContextConnection
    {
        public int Id;
        /// <summary>
        /// The transport connection id, set when the connection arrives through a ConnectEvent.
        /// </summary>
        public int SendId;
        /// <summary>
        /// The Steam peer id, used in place of SendId when IsSteam is true.
        /// </summary>
        public CSteamID FriendId;
        public bool IsSteam;
        /// <summary>
        /// Must be assigned before Receive is called, since Receive routes through it.
        /// </summary>
        public Connector connector;

        /// <summary>
        /// Queues the buffer back to this same peer through the connector, by Steam when IsSteam is
        /// set and by transport otherwise. Both paths queue a copy, so the caller keeps its buffer.
        /// </summary>
        public void Receive(ByteBuffer byteBuffer)
        {
            if (IsSteam)
                connector.SteamSend(FriendId, byteBuffer, EP2PSend.k_EP2PSendReliable);
            else
                connector.Send(SendId, byteBuffer);
        }
    }
}
