/*
 * Keeps one networked session's shared object table in step across a server and its clients. The
 * server hands out connection ids, relays creates, field changes, removes, time stamps and one-off
 * sends between connections, and keeps the creates, latest field values and removes so it can
 * replay them to a client that joins later. Every incoming buffer goes through Receive, which
 * holds it while that connection is inside a transaction and otherwise passes it to ReceiveHelper,
 * which dispatches on the first byte and then returns the buffer to a shared pool. Object ids are
 * drawn from a per-connection slice of the uint range, so ids created locally never collide with
 * ids arriving from the network. The same component also throttles byte-usage statistics, checks
 * sent against received message records, and runs a per-frame render pass that destroys helper
 * objects not requested again this frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace PELDADOR.Networking2
{
    /// <summary>
    /// Lives on a GameObject as a NetworkBehaviour, so Unity drives it through Awake, Update,
    /// LateUpdate, FixedUpdate and OnDestroy, and Awake also registers the Context's own behaviours
    /// as network objects.
    /// </summary>
    public class Context : NetworkBehaviour
    {
        /// <summary>
        /// Network tick length in seconds; 0.05 equals twenty ticks per second.
        /// </summary>
        public const float NetworkDeltaTime = 0.05f;

        /// <summary>
        /// All live network objects by id. Values are weak references, and the removal event hooked
        /// in Awake turns a collected value into RemoveObject plus a broadcast Remove message.
        /// </summary>
        public WeakValueDictionary<uint, INetworkObject> Objects = new WeakValueDictionary<uint, INetworkObject>();
        /// <summary>
        /// Objects whose ids were assigned while _ReceivingCreate was set, so they arrived through
        /// a remote create and not a local one.
        /// </summary>
        public Dictionary<uint, INetworkObject> RemoteObjects = new Dictionary<uint, INetworkObject>();
        /// <summary>
        /// Server only: a copy of each accepted create message, keyed by the id of the object it
        /// produced, which ConnectClient replays to a client that joins later.
        /// </summary>
        public Dictionary<uint, ByteBuffer> Creates = new Dictionary<uint, ByteBuffer>();
        /// <summary>
        /// Arrival sequence of each entry in Creates, taken from NextCreateOrder. ConnectClient
        /// sorts by it because Dictionary enumeration order does not follow insertion order.
        /// </summary>
        public Dictionary<uint, uint> CreatesOrder = new Dictionary<uint, uint>();
        public Dictionary<uint, ICreator> Creators = new Dictionary<uint, ICreator>();
        /// <summary>
        /// Keyed by a parent create id. The inner map holds each object id belonging to that create
        /// with true while it is alive. RemoveObject sets entries to false and drops the whole
        /// parent once none are true.
        /// </summary>
        public Dictionary<uint, Dictionary<uint, bool>> CreateMap = new Dictionary<uint, Dictionary<uint, bool>>();

        /// <summary>
        /// Server only: for each object id, the latest change message per field index. A newer
        /// change to the same field overwrites the older one, so a late joiner gets only current
        /// values.
        /// </summary>
        public Dictionary<uint, Dictionary<byte, ByteBuffer>> Changes = new Dictionary<uint, Dictionary<byte, ByteBuffer>>();

        /// <summary>
        /// Server only: the Remove message queued for each removed id, replayed to later joiners
        /// until its parent create is cleaned up.
        /// </summary>
        public Dictionary<uint, ByteBuffer> Destroys = new Dictionary<uint, ByteBuffer>();

        public List<ContextConnection> Connections = new List<ContextConnection>();

        public Dictionary<INetworkField, bool> ChangedFieldsSinceLastNetworkUpdate = new Dictionary<INetworkField, bool>(400);

        public List<uint> CreatedObjectsSinceLastNetworkUpdate = new List<uint>();

        /// <summary>
        /// Byte totals and message counts per object type and field index, filled only when
        /// OutputNetworkByteInfo is on and dumped and cleared by LateUpdate every ten seconds.
        /// </summary>
        public Dictionary<Type, Dictionary<int, ByteStats>> ChangeBytesSent = new Dictionary<Type, Dictionary<int, ByteStats>>();

        public Dictionary<Type, int> CreatorBytesSent = new Dictionary<Type, int>();

        /// <summary>
        /// Bytes per message type counted when the message buffer is built; ActualMessageBytesSent
        /// below is filled separately through RecordActualMessageTypeBytesSent.
        /// </summary>
        public Dictionary<MessageType, int> MessageBytesSent = new Dictionary<MessageType, int>();
        public Dictionary<MessageType, int> ActualMessageBytesSent = new Dictionary<MessageType, int>();

        /// <summary>
        /// Non-empty means a create is in progress (see InCreate). Awake pushes null as a
        /// placeholder so MatchNetworkBehaviours passes its InCreate check.
        /// </summary>
        public Stack<ICreator> CreatorStack = new Stack<ICreator>();

        /// <summary>
        /// Unique per instance within the process, assigned from the static NextContextId counter
        /// in Awake.
        /// </summary>
        public int ContextId = -1;

        /// <summary>
        /// Time.time of the last statistics dump, used by LateUpdate to wait at least ten seconds
        /// between dumps.
        /// </summary>
        private float lastMessageUpdate = 0;

        /// <summary>
        /// Stored log lines with the newest at index 0, since LogHelper inserts at the front.
        /// </summary>
        public List<string> LogText = new List<string>(100000);


        public GameStart GameStart { get; set; }

        /// <summary>
        /// Starts at 1 because connection id 0 always means the server, both here and in getRange.
        /// </summary>
        private int _NextConnectionId = 1;

        public int GameId { get; set; }

        /// <summary>
        /// Incremented once per accepted create on the server, so replay order matches arrival
        /// order.
        /// </summary>
        public uint NextCreateOrder = 0;

        /// <summary>
        /// SendTime compares these two so a time message goes out at most once per distinct
        /// fixed-step time.
        /// </summary>
        private float _lastFixedTime;
        private float _lastTimeSent;

        /// <summary>
        /// Clock shared by all peers: the server's own Time.time on the server, and on a client the
        /// smoothed estimate built from time messages sent by connection 0.
        /// </summary>
        public float ServerTime
        {
            get
            {
                if (ConnectionType == ConnectionType.Server)
                {
                    return Time.time;
                }
                return ServerTimeCalculator.SmoothedServerTime;
            }
        }

        /// <summary>
        /// Shared by every Context in the process, so each instance gets a different ContextId.
        /// </summary>
        public static int NextContextId;

        /// <summary>
        /// One calculator per sender connection id, created by ReceiveTime the first time that
        /// sender's time message arrives.
        /// </summary>
        public Dictionary<int, ServerTimeCalculator> ServerTimeCalculators = new Dictionary<int, ServerTimeCalculator>();

        /// <summary>
        /// Reads entry 0, which exists only after a time message from connection 0 (the server) has
        /// been received.
        /// </summary>
        public ServerTimeCalculator ServerTimeCalculator
        {
            get
            {
                return ServerTimeCalculators[0];
            }
        }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Per connection, true between a BeginTransaction and an EndTransaction message; while
        /// true, Receive stores that connection's messages and does not run them.
        /// </summary>
        private Dictionary<ContextConnection, bool> transactions = new Dictionary<ContextConnection, bool>();
        /// <summary>
        /// Copies of the messages held back during a connection's transaction, run in order when
        /// EndTransaction arrives.
        /// </summary>
        private Dictionary<ContextConnection, List<StoredMessage>> storedMessages = new Dictionary<ContextConnection, List<StoredMessage>>();

        //For Deserializing Networked Objects
        public int ConnectionId = -1;

        //For Logging Network Calls
        public int NetworkLogId = -1;

        /// <summary>
        /// Static, so every Context in the process writes to the same records. Keyed first by
        /// sender ConnectionId and then by target id, which lets RecordReceive on one Context check
        /// what another Context in the same process sent.
        /// </summary>
        private static Dictionary<int, Dictionary<int, List<MessageRecord>>> SentMessageRecords = new Dictionary<int, Dictionary<int, List<MessageRecord>>>();
        private static Dictionary<int, Dictionary<int, List<MessageRecord>>> ReceivedMessageRecords = new Dictionary<int, Dictionary<int, List<MessageRecord>>>();

        /// <summary>
        /// Adds one sample for a field of a type. For example, two 6-byte changes to field 2 leave
        /// Sum 12 and Count 2, which LateUpdate prints as an average of 6.
        /// </summary>
        public void RecordChangeBytesSent(Type type, int fieldIndex, int numberOfBytes)
        {
            if (!GlobalSettings.Instance.OutputNetworkByteInfo)
            {
                return;
            }
            if (!ChangeBytesSent.ContainsKey(type))
            {
                ChangeBytesSent[type] = new Dictionary<int, ByteStats>();
            }
            if (!ChangeBytesSent[type].ContainsKey(fieldIndex))
            {
                ChangeBytesSent[type][fieldIndex] = new ByteStats();
            }
            ChangeBytesSent[type][fieldIndex].Sum += numberOfBytes;
            ChangeBytesSent[type][fieldIndex].Count++;
        }

        /// <summary>
        /// Running byte total per creator type, skipped unless OutputNetworkByteInfo is on.
        /// </summary>
        public void RecordCreatorBytesSent(Type type, int numberOfBytes)
        {
            if (!GlobalSettings.Instance.OutputNetworkByteInfo)
            {
                return;
            }
            if (!CreatorBytesSent.ContainsKey(type))
            {
                CreatorBytesSent[type] = 0;
            }
            CreatorBytesSent[type] += numberOfBytes;
        }

        /// <summary>
        /// Unlike its neighbours this one also returns when GlobalSettings.Instance is null, so
        /// building a message still works before settings exist.
        /// </summary>
        public void RecordMessageTypeBytesSent(MessageType messageType, int numberOfBytes)
        {
            if(GlobalSettings.Instance == null || !GlobalSettings.Instance.OutputNetworkByteInfo)
            {
                return;
            }
            if (!MessageBytesSent.ContainsKey(messageType))
            {
                MessageBytesSent[messageType] = 0;
            }
            MessageBytesSent[messageType] += numberOfBytes;
        }

        public void RecordActualMessageTypeBytesSent(MessageType messageType, int numberOfBytes)
        {
            if (!GlobalSettings.Instance.OutputNetworkByteInfo)
            {
                return;
            }
            if (!ActualMessageBytesSent.ContainsKey(messageType))
            {
                ActualMessageBytesSent[messageType] = 0;
            }
            ActualMessageBytesSent[messageType] += numberOfBytes;
        }

        /// <summary>
        /// True while at least one entry, the null placeholder included, sits on CreatorStack.
        /// </summary>
        public bool InCreate
        {
            get
            {
                return CreatorStack.Count > 0;
            }
        }


        public Connector Connector { get; set; }

        /// <summary>
        /// Marks id as dead in its parent create entry, queues a Remove on the server, purges the
        /// id's bookkeeping, and drops the whole parent create once every object in it is dead.
        /// </summary>
        public void RemoveObject(uint id)
        {
            var parentCreateId = id;
            // Walks down from id to the nearest key present in CreateMap. With keys 10 and 20,
            // removing id 14 stops at 10. If no key is found at or below id, the walk ends at 0.
            while (!CreateMap.ContainsKey(parentCreateId) && parentCreateId > 0)
            {
                parentCreateId--;
            }

            // A parent found by the walk may not list this id yet; the assignment adds it as dead
            // either way.
            if (CreateMap.ContainsKey(parentCreateId) && CreateMap[parentCreateId] != null)
            {
                CreateMap[parentCreateId][id] = false;
            }
            

            if (ConnectionType == ConnectionType.Server)
            {
                //When remove is called, it means that it needs to be sent to the server.  Even if it is
                //because Unity automatically destroyed the object that the NetworkObject lives on.  This
                //object could be an automatic unity object (like a terrain collider) or could even be a NetworkBehavior
                //that a user owns.
	            Destroys[id] = GetByteBuffer();
				Destroys[id].Write((byte)MessageType.Remove);
                Destroys[id].Write(id);
            }

            //A Remove only happens when the NetworkObject is destroyed.  This can happen for 3 reasons
            //-Unity has told us to destroy it.  This is done in NetworkBehaviour FixedUpdate
            //-The user has told us to destroy it manually
            //-The NetworkObject itself has told us to destroy it, due to being destroy by unity and set to remove
            //reference automatically, in which case the NetworkObject also send a remove message to the server with
            //Context.RemoveObject.
            if (id != parentCreateId)
            {
                //We now want to purge all references to this child create
                CleanObject(id);
            }
            
            //If nothing else refers to this object_create, we need to remove the parents create
            if(CreateMap.ContainsKey(parentCreateId))
			{
			    //If all the Network Objects have been deleted
			    if (CreateMap[parentCreateId].Where(x => x.Value == true).Count() == 0)
			    {
			        CleanObject(parentCreateId);
			        // The Remove messages of every child in this create go back to the pool, since
			        // nothing will replay them once the create itself is gone.
			        foreach (var objectCreateId in CreateMap[parentCreateId])
			        {
                        if (Destroys.ContainsKey(objectCreateId.Key))
                        {
                            ReleaseByteBuffer(Destroys[objectCreateId.Key]);
                            Destroys.Remove(objectCreateId.Key);
                        }
                    }
			        CreateMap.Remove(parentCreateId);
			    }
            }
        }

        /// <summary>
        /// Drops id from the object tables and the server replay tables. Destroys is left alone so
        /// a queued Remove survives until RemoveObject discards its parent create.
        /// </summary>
        public void CleanObject(uint id)
        {
            Objects.Remove(id);
            RemoteObjects.Remove(id);
            Creates.Remove(id);
            CreatesOrder.Remove(id);
            Creators.Remove(id);
            Changes.Remove(id);
        }

        public virtual void OnFailedToConnectToHost()
        {
        }

        /// <summary>
        /// Puts the object on the layer whose name is the GameId written as text, keeping each
        /// game's objects on their own layer.
        /// </summary>
        public void SetToProperLayer(GameObject gameObject)
        {
            gameObject.layer = LayerMask.NameToLayer(GameId.ToString());
        }

        /// <summary>
        /// Same layer rule as SetToProperLayer, applied recursively to every descendant through the
        /// Transform hierarchy. Subclasses can override it to do more per object.
        /// </summary>
        public virtual void GlobalNetworkInitiation(GameObject gameObject)
        {
            gameObject.layer = LayerMask.NameToLayer(GameId.ToString());
            
            foreach (var child in gameObject.transform)
            {
                GlobalNetworkInitiation(((Transform)child).gameObject);
            }
        }
        
        public virtual void SetUp()
        {

        }

        /// <summary>
        /// Runs its body once. The guard covers a second Awake call, which is only logged.
        /// </summary>
        public virtual void Awake()
        {
            if (!_Initialized)
            {
                Objects.OnWeakRemoval += Objects_OnWeakRemoval;
                ContextId = NextContextId++;
                // The null placeholder makes InCreate true so MatchNetworkBehaviours accepts the
                // call, and it is popped right after SetUp, so SetUp also runs inside this
                // placeholder create.
                CreatorStack.Push(null);
                MatchNetworkBehaviours(gameObject);
                SetUp();
                CreatorStack.Pop();
                _Initialized = true;
            }
            else
            {
                Debug.Log("Awake called on Context after initialization");
            }
        }

        /// <summary>
        /// Builds a one-off Remove message (type byte, then uint id), counts its bytes and hands
        /// the same buffer to every connection through OnUpdate.
        /// </summary>
        public void SendRemoveMessage(uint id)
        {
            var byteBuffer = Context.GetByteBuffer();
            byteBuffer.Write((byte)MessageType.Remove);
            byteBuffer.Write(id);
            RecordMessageTypeBytesSent(MessageType.Remove, byteBuffer.Position);
            Context.OnUpdate(byteBuffer, true);
            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Context.Log("Sending Remove for " + id + " " + this);
            }
        }

        private void Objects_OnWeakRemoval(uint id)
        {
            //Called when Unity removes an object
            RemoveObject(id);
            // RemoveObject runs first so local bookkeeping is gone before the Remove goes out.
            SendRemoveMessage(id);
        }

        /// <summary>
        /// Incoming messages are processed before Render, so the render pass sees this frame's
        /// network state.
        /// </summary>
        public virtual void Update()
        {
            if (Connector != null)
            {
                Connector.ReceiveMessages();
            }
            Render();
        }

        /// <summary>
        /// Lets the connector finish the frame, advances every server time calculator, then at most
        /// every ten seconds prints and resets the byte statistics.
        /// </summary>
        public virtual void LateUpdate()
        {
            if (Connector != null)
            {
                Connector.AfterUpdate();
            }

            foreach (var calculator in ServerTimeCalculators)
            {
                calculator.Value.Update(Time.deltaTime);
            }

            if (!GlobalSettings.Instance.OutputNetworkByteInfo)
            {
                return;
            }

            // Throttles the dump to once per ten seconds of Time.time.
            if (Time.time - lastMessageUpdate < 10)
                return;

            Debug.Log("-------------------------------------------------------");
            lastMessageUpdate = Time.time;

            foreach (var m in ActualMessageBytesSent)
            {
                Debug.Log("Actual " + m.Key + ": " + m.Value);
            }

            foreach (var m in MessageBytesSent)
            {
                Debug.Log(m.Key + ": " + m.Value);
            }

            foreach (var c in CreatorBytesSent)
            {
                Debug.Log(c.Key.Name + " " + c.Value);
            }

            foreach (var t in ChangeBytesSent)
            {
                foreach (var f in t.Value)
                {
                    // fieldDefinitions holds names only for fields met while OutputNetworkByteInfo
                    // was on; when the type or index is missing the lookup throws and the line
                    // falls back to the raw field index.
                    try
                    {
                        Debug.Log(t.Key.Name + " " + fieldDefinitions[t.Key][f.Key] + ": " + f.Value.Sum + " : " + ((float)f.Value.Sum / f.Value.Count));
                    }
                    catch (Exception)
                    {
                        Debug.Log(t.Key.Name + " " + f.Key + ": " + f.Value);
                    }
                }
            }

            // Clearing after each dump makes every printed block a total for about the last ten
            // seconds.
            ActualMessageBytesSent.Clear();
            MessageBytesSent.Clear();
            CreatorBytesSent.Clear();
            ChangeBytesSent.Clear();
        }

        /// <summary>
        /// Starts a coroutine each physics step so Connector.AfterPhysics runs after that step's
        /// physics, and records the step time that SendTime uses.
        /// </summary>
        public virtual void FixedUpdate()
        {
            StartCoroutine(AfterPhysics());
            _lastFixedTime = Time.time;
        }

        /// <summary>
        /// Returns early when the current fixed-step time was already sent, so several calls within
        /// one step send a single time message.
        /// </summary>
        public void SendTime()
        {
            if (_lastTimeSent == _lastFixedTime)
            {
                return;
            }
            _lastTimeSent = _lastFixedTime;
            OnUpdate(CreateTimeBuffer(), true);
        }

        /// <summary>
        /// Layout is type byte, sender ConnectionId as int, then Time.time as float, matching the
        /// read order in ReceiveTime.
        /// </summary>
        private ByteBuffer CreateTimeBuffer()
        {
            var byteBuffer = GetByteBuffer();
            byteBuffer.Write((byte)MessageType.Time);
            byteBuffer.Write(ConnectionId);
            byteBuffer.Write(Time.time);
            RecordMessageTypeBytesSent(MessageType.Time, byteBuffer.Position);
            return byteBuffer;
        }

        public void SendBeginTransaction()
        {
            OnUpdate(CreateBeginTransactionMessage(), true);
        }

        public void SendEndTransaction()
        {
            OnUpdate(CreateEndTransactionMessage(), true);
        }

        /// <summary>
        /// Yielding WaitForFixedUpdate resumes after the physics simulation of the current fixed
        /// step.
        /// </summary>
        public IEnumerator AfterPhysics()
        {
            yield return new WaitForFixedUpdate();
            if (Connector != null)
            {
                Connector.AfterPhysics();
            }
        }

        /// <summary>
        /// SendTime goes through OnUpdate, so it reaches whatever connections exist at this point.
        /// </summary>
        public void StartServer()
        {
            Connector = new Server(this);
            SendTime();
        }

        /// <summary>
        /// When simulation is enabled in GlobalSettings, delays and packet loss are passed to the
        /// client; otherwise the config stays null.
        /// </summary>
        public void ConnectToServer(string address)
        {
            ConnectionSimulatorConfig connectionSimulatorConfig = null;
            if (GlobalSettings.Instance.UseNetworkSimulation)
            {
                connectionSimulatorConfig = new ConnectionSimulatorConfig(GlobalSettings.Instance.outMinDelay,
                    GlobalSettings.Instance.outAvgDelay, 
                    GlobalSettings.Instance.inMinDelay,
                    GlobalSettings.Instance.inAvgDelay, 
                    GlobalSettings.Instance.packetLossPercentage);
            }
            Connector = new Client(this, address, connectionSimulatorConfig);
            SendTime();
        }

        public void SteamConnectToServer(CSteamID serverFriend)
        {

            Connector = new SteamClient(this, serverFriend);
            SendTime();
        }

        public virtual void OnConnectedToServer()
        {

        }

        #region Log

        /// <summary>
        /// Static, so log numbers increase across every Context in the process, not per instance.
        /// </summary>
        private static uint logCounter = 0;
        public void Log<T1>(T1 p1)
        {
            LogHelper(new[] { p1.ToString(), ToString() });
        }

        public void Log<T1, T2>(T1 p1, T2 p2)
        {
            LogHelper(new[] { p1.ToString(), p2.ToString(), ToString() });
        }

        public void Log<T1, T2, T3>(T1 p1, T2 p2, T3 p3)
        {
            LogHelper(new[] { p1.ToString(), p2.ToString(), p3.ToString(), ToString() });
        }

        public void Log<T1, T2, T3, T4>(T1 p1, T2 p2, T3 p3, T4 p4)
        {
            LogHelper(new[] { p1.ToString(), p2.ToString(), p3.ToString(), p4.ToString(), ToString() });
        }

        public void Log<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5)
        {
            LogHelper(new[] { p1.ToString(), p2.ToString(), p3.ToString(), p4.ToString(), p5.ToString(), ToString() });
        }

        /// <summary>
        /// Each line reads "[ConnectionId:counter] parts", where the last part is this Context's
        /// ToString. Nothing is built unless EnableLogs is on, and output to the console and to
        /// LogText are switched separately.
        /// </summary>
        public void LogHelper(string[] parameters)
        {
            if (!GlobalSettings.Instance.EnableLogs)
            {
                return;
            }
            var s = "[" + Context.ConnectionId + ":" + logCounter++ + "] " + string.Join(" ", parameters);
            if (GlobalSettings.Instance.OutputLogs)
            {
                Debug.Log(s);
            }
            if (GlobalSettings.Instance.StoreLogs)
            {
                LogText.Insert(0, s);
            }
        }

        #endregion

        #region Server

        /// <summary>
        /// Every connection receives the same buffer instance; the release flag has no effect in
        /// the shown body.
        /// </summary>
        public void OnUpdate(ByteBuffer byteBuffer, bool release = false)
        {
            foreach (var connection in Connections)
            {
                connection.Receive(byteBuffer);
            }
        }

        public void DisconnectServer()
        {
            OnServerDisconnection();
        }

        public virtual void OnServerDisconnection()
        {
        }

        /// <summary>
        /// Forwards a buffer to all connections except the one it arrived on. Passing null excludes
        /// none, so the sender gets it back too.
        /// </summary>
        public void Relay(ContextConnection originalConnection, ByteBuffer byteBuffer)
        {
            foreach (var connection in Connections)
            {
                if (connection != originalConnection)
                {
                    connection.Receive(byteBuffer);
                }
            }
        }

        /// <summary>
        /// Gives the new connection the next id, then sends it the whole current state before
        /// adding it to Connections, so broadcasts made during the replay (for example from
        /// OnClientConnection) do not reach it ahead of the snapshot.
        /// </summary>
        public ConnectionInfo ConnectClient(ContextConnection connection)
        {
            //Assign Line Number
            var connectionId = _NextConnectionId++;
            connection.Id = connectionId;
            connection.connector = Connector;
            var byteBuffer = GetByteBuffer();
            byteBuffer.Write((byte)MessageType.Connect);
            byteBuffer.Write(connection.Id);
            RecordMessageTypeBytesSent(MessageType.Connect, byteBuffer.Position);
            // The Connect message goes first so the receiving side sets its ConnectionId and id
            // range (see ConnectToServer(int)) before any create arrives.
            connection.Receive(byteBuffer);

            if (Context.ConnectionType == ConnectionType.Server)
            {
                //Send the client a message that all the following messages are in a transaction
                //Once the client receives this message it will need to store all messages until
                //it receives a transaction end message
                connection.Receive(CreateBeginTransactionMessage());
            }

            if (ConnectionType == ConnectionType.Server)
            {
                connection.Receive(CreateTimeBuffer());
            }
            OnClientConnection(connection.Id);
            // Creates are replayed in arrival order so objects are rebuilt in the same sequence,
            // and with the same ids, as on the server.
            foreach (var create in Creates.OrderBy(x => CreatesOrder[x.Key]))
            {
                connection.Receive(create.Value);
            }
            // Only the latest message per field is stored, so the client receives each field's
            // current value once.
            foreach (var objectChanges in Changes)
            {
                foreach (var changeMessage in objectChanges.Value)
                {
                    RecordSend(connection, changeMessage.Value);
                    connection.Receive(changeMessage.Value);
                }
            }
            // Removes come after creates and changes so the client first builds the objects and
            // then deletes the ones that are already gone.
            foreach (var destroy in Destroys)
            {
                connection.Receive(destroy.Value);
            }

            if(Context.ConnectionType == ConnectionType.Server)
            {
                //Store all messages until
                //AfterUpdate is called
                connection.Receive(CreateEndTransactionMessage());
            }

            // The returned pair ties this Context to the connection it just registered.
            Connections.Add(connection);
            return new ConnectionInfo { Context = this, ContextConnection = connection };
        }

        /// <summary>
        /// Begin and end transaction messages are a single type byte with no payload.
        /// </summary>
        public ByteBuffer CreateBeginTransactionMessage()
        {
            var beginTransactionBuffer = GetByteBuffer();
            beginTransactionBuffer.Write((byte)MessageType.BeginTransaction);
            return beginTransactionBuffer;
        }

        public ByteBuffer CreateEndTransactionMessage()
        {
            var endTransactionBuffer = GetByteBuffer();
            endTransactionBuffer.Write((byte)MessageType.EndTransaction);
            return endTransactionBuffer;
        }

        /// <summary>
        /// The hook receives the id after the connection is already out of Connections, so
        /// broadcasts from it no longer reach that client.
        /// </summary>
        public void DisconnectClient(ContextConnection connectionToDisconnect)
        {
            Connections.Remove(connectionToDisconnect);
            OnClientDisconnection(connectionToDisconnect.Id);
        }

        /// <summary>
        /// The first byte is read by index without moving the read position. Every message other
        /// than EndTransaction that arrives inside a transaction is stored; EndTransaction itself
        /// always goes to ReceiveHelper and releases the stored ones.
        /// </summary>
        public void Receive(ContextConnection connection, ByteBuffer byteBuffer)
        {
            if(transactions.ContainsKey(connection) && transactions[connection] && byteBuffer[0] != (byte)MessageType.EndTransaction)
            {
                //If we are in a transaction and this is not the end transaction message we want
                //to store the message for executation when we finish the transaction
                var storedMessageList = storedMessages.CreateOrGet(connection);
                // A copy is stored so the held message does not depend on the caller's buffer;
                // ReceiveHelper returns the copy to the pool once it finally runs.
                var copyByteBuffer = CopyByteBuffer(byteBuffer);
                storedMessageList.Add(new StoredMessage
                {
                    Connection = connection,
                    ByteBuffer = copyByteBuffer
                });
            } else
            {
                ReceiveHelper(connection, byteBuffer);
            }
        }

        public void RecordSendAll(ByteBuffer byteBuffer)
        {
            foreach (var connection in Connections)
            {
                RecordSend(connection, byteBuffer);
            }
        }

        public void RecordSendRelay(ContextConnection originalConnection, ByteBuffer byteBuffer)
        {
            foreach (var connection in Connections)
            {
                if (connection != originalConnection)
                {
                    RecordSend(connection, byteBuffer);
                }
            }
        }

        /// <summary>
        /// Appends a record of an outgoing message when EnableNetworkLogging is on. A client only
        /// talks to the server, so its target id is always recorded as 0.
        /// </summary>
        public void RecordSend(ContextConnection connection, ByteBuffer byteBuffer)
        {
            if (!GlobalSettings.Instance.EnableNetworkLogging)
            {
                return;
            }
            var connectionId = connection.Id;
            if (ConnectionType != ConnectionType.Server)
            {
                connectionId = 0;
            }
            var messageRecords = SentMessageRecords
                .CreateOrGet(ConnectionId)
                .CreateOrGet(connectionId);
            if (messageRecords == null)
            {
                messageRecords = new List<MessageRecord>();
            }
            messageRecords.Add(new MessageRecord(byteBuffer, this));
            Debug.Log("Sent " + ConnectionId + " to " + connectionId + " " + messageRecords.Last());
        }

        /// <summary>
        /// Records an incoming message under sender and receiver, then, when the sender's records
        /// live in the same process, compares it with the sent record at the same position and
        /// throws if they differ.
        /// </summary>
        public void RecordReceive(ContextConnection connection, ByteBuffer byteBuffer)
        {
            if (!GlobalSettings.Instance.EnableNetworkLogging)
            {
                return;
            }
            var connectionId = connection.Id;
            if (ConnectionType != ConnectionType.Server)
            {
                connectionId = 0;
            }
            var messageRecords = ReceivedMessageRecords
                .CreateOrGet(connectionId)
                .CreateOrGet(ConnectionId);
            if (messageRecords == null)
            {
                messageRecords = new List<MessageRecord>();
            }
            messageRecords.Add(new MessageRecord(byteBuffer, this));
            Debug.Log("Received " + connectionId + " to " + ConnectionId + " " + messageRecords.Last());
            if (!SentMessageRecords.ContainsKey(connectionId) || !SentMessageRecords[connectionId].ContainsKey(ConnectionId))
            {
                return;
            }
            var sentMessagesRecords = SentMessageRecords[connectionId][ConnectionId];
            // Receiving more messages on this link than were sent means the sequence is out of
            // step.
            if (sentMessagesRecords.Count < messageRecords.Count)
            {
                throw new Exception("Send Does not match Receive for " + connectionId + " to " + ConnectionId + " " + messageRecords.Last()); ;
            }
            // The nth received record must equal the nth sent one. For example, after three
            // receives the third sent and the third received record are compared.
            if (!sentMessagesRecords[messageRecords.Count - 1].MessageEquals(messageRecords[messageRecords.Count - 1]))
            {
                throw new Exception("Send Does not match Receive for " + connectionId + " to " + ConnectionId + " " + sentMessagesRecords[messageRecords.Count - 1] + " " + messageRecords[messageRecords.Count - 1]); ;
            }
        }

        /// <summary>
        /// Rewinds the buffer, reads the type byte and dispatches to the matching handler. The
        /// buffer goes back to the pool at the end, so handlers that keep data beyond this call
        /// store a copy (ReceiveCreate and ReceiveChange do).
        /// </summary>
        private void ReceiveHelper(ContextConnection connection, ByteBuffer byteBuffer)
        {
            byteBuffer.Reset();
            var messageType = (MessageType)byteBuffer.ReadByte();
            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Log("Message Received: " + messageType.ToString());
            }
            switch (messageType)
            {
                case MessageType.Connect:
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving Connect");
                    }
                    // The Connect payload is the id the server assigned; this overload stores it
                    // and sets up the id range.
                    ConnectToServer(byteBuffer.ReadInt());
                    break;
                case MessageType.Create:
                {
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving Create");
                    }
                    ReceiveCreate(connection, byteBuffer);
                    break;
                }
                case MessageType.Change:
                {
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving Change");
                    }
                    ReceiveChange(connection, byteBuffer);
                    break;
                }
                case MessageType.Remove:
                {
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving Remove");
                    }
                    ReceiveRemove(connection, byteBuffer);
                    break;
                }
                case MessageType.Time:
                {
                    ReceiveTime(connection, byteBuffer);
                    break;
                }
                case MessageType.Send:
                {
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving Send");
                    }
                    ReceiveSend(connection, byteBuffer);
                    break;
                }
                case MessageType.Full:
                {
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving Full");
                    }
                    ReceiveFull(connection, byteBuffer);
                    break;
                }
                case MessageType.BeginTransaction:
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving Begin Transaction");
                    }
                    ReceiveBeginTransaction(connection);
                    break;
                case MessageType.EndTransaction:
                    if (GlobalSettings.Instance.EnableNetworkLogging)
                    {
                        Log("Receiving End Transaction");
                    }
                    ReceiveEndTransaction(connection);
                    break;
            }

            // Runs for every message type, including unknown ones that match no case.
            ReleaseByteBuffer(byteBuffer);
        }

        /// <summary>
        /// Public entry that runs the game-full hook without a message.
        /// </summary>
        public void ReceiveFull()
        {
            ReceiveFull(null, default(ByteBuffer));
        }

        private void ReceiveFull(ContextConnection connection, ByteBuffer byteBuffer)
        {
            OnGameFull();
        }

        public virtual void OnGameFull()
        {

        }

        /// <summary>
        /// Reads the sender id and its clock and feeds the calculator for that sender. The server
        /// forwards the message so each client also gets the other clients' clocks.
        /// </summary>
        private void ReceiveTime(ContextConnection connection, ByteBuffer byteBuffer)
        {
            var connectionId = byteBuffer.ReadInt();
            var serverTime = byteBuffer.ReadFloat();
            var serverTimeCalculator = ServerTimeCalculators.CreateOrGet(connectionId);
            serverTimeCalculator.ReceiveTime(serverTime);
            if (ConnectionType == ConnectionType.Server)
            {
                Relay(connection, byteBuffer);
            }
        }

        private void ReceiveBeginTransaction(ContextConnection connection)
        {
            transactions[connection] = true;
        }

        /// <summary>
        /// Stored messages are replayed through ReceiveHelper and not Receive, so they are not
        /// stored again even though the transaction flag is still true until after the loop.
        /// </summary>
        private void ReceiveEndTransaction(ContextConnection connection)
        {
            //we now need to execute all the previously stored messages
            var storedMessageList = storedMessages.CreateOrGet(connection);
            foreach(var storedMessage in storedMessageList)
            {
                ReceiveHelper(storedMessage.Connection, storedMessage.ByteBuffer);
            }
            storedMessageList.Clear();
            transactions[connection] = false;
        }

        /// <summary>
        /// Reads the creator type and the first id the sender used, checks that id against the
        /// sender's range, rebuilds the creator's fields, and runs the creator with ids drawn from
        /// the received sequence so objects get the same ids as on the sender.
        /// </summary>
        private void ReceiveCreate(ContextConnection connection, ByteBuffer byteBuffer)
        {
            var type = TypeIds.DeserialzeType(ref byteBuffer);
            _NextReceivingId = byteBuffer.ReadUint();
            if (ConnectionType == ConnectionType.Server)
            {
                // Server side: a client may only create within its own slice. For client 1 that is
                // ids 3878892333 up to, but not including, 3892314105.
                var range = getRange(connection.Id);
                if(_NextReceivingId < range.Min || _NextReceivingId >= range.Max)
                {
                    Debug.LogError("Client " + connection.Id + " attempted to send a create for " + type + " that was out of their range.  " + _NextReceivingId + " " + range.Min + "-" + range.Max);
                    return;
                }
            }
            else
            {
                // Client side: the server must not send creates with ids inside this client's own
                // slice, since this client hands those out itself.
                var range = getRange(ConnectionId);
                if (_NextReceivingId >= range.Min && _NextReceivingId < range.Max)
                {
                    Debug.LogError("Server is attempting to send a create for " + type + " in my range. " + _NextReceivingId + " " + range.Min + "-" + range.Max);
                    return;
                }
            }


            // Holds the id expected after the last object the sender created, checked below.
            var createCount = byteBuffer.ReadUint();
            var creator = (ICreator)New(type);
            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Log("Receive Create: " + _NextReceivingId + " " + creator.GetType());
            }
            foreach (var field in ((NetworkObject)creator).Fields)
            {
                field.Deserialize(ref byteBuffer);
            }            
            // While set, InitializeNetworkObject takes ids from _NextReceivingId and not _NextId,
            // and marks the objects as remote.
            _ReceivingCreate = true;
            var created = creator.CreateNetworkObject();
            _ReceivingCreate = false;

            // The creator must advance the id exactly as far as on the sender. For example, a
            // create starting at id 100 that made three objects arrives with createCount 103, and
            // the receiver must also end at 103.
            if (_NextReceivingId != createCount)
            {
                throw new Exception("Mismatched number of NetworkObjects created on the server and client in " + creator + "(" + created.Id + ").  Are you creating objects only on the server that you aren't creating on the client?");
            }

            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Log("Receiving Create for " + _NextReceivingId + " " + created);
            }


            // Only the server keeps creates for replay, numbers them in arrival order and forwards
            // them to the other connections.
            if (ConnectionType == ConnectionType.Server)
            {
                var newByteBuffer = CopyByteBuffer(byteBuffer);
                Creates[created.Id] = newByteBuffer;
                CreatesOrder[created.Id] = NextCreateOrder++;
                Creators[created.Id] = creator;
                Relay(connection, newByteBuffer);
            }
        }

        /// <summary>
        /// A sender is a one-off message: its fields are filled from the buffer and NetworkExecute
        /// runs it. Nothing is stored or relayed here.
        /// </summary>
        private void ReceiveSend(ContextConnection connection, ByteBuffer byteBuffer)
        {
            var type = TypeIds.DeserialzeType(ref byteBuffer);
            var sender = (Sender)New(type);
            foreach (var field in sender.Fields)
            {
                field.Deserialize(ref byteBuffer);
            }
            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Log("Receiving Message from " + sender);
            }
            sender.NetworkExecute();
        }

        /// <summary>
        /// Reads the id and removes that object locally. Unknown ids return early and are not
        /// forwarded.
        /// </summary>
        private void ReceiveRemove(ContextConnection connection, ByteBuffer byteBuffer)
        {
            var id = byteBuffer.ReadUint();
            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Log("Receiving Remove for " + id + " ");
            }

            if (!Objects.ContainsKey(id))
            {
                if (GlobalSettings.Instance.EnableNetworkLogging)
                {
                    Log("Cannot Remove " + id + " object does not exist or has been removed");
                }
                return;
            }

            var target = Objects[id];
            // Possible, but difficult to tell the object is null.
            if (typeof(NetworkBehaviour).IsAssignableFrom(target.GetType()))
            {
                if (target == null)
                {
                    return;
                }
            }

            if (target != null)
            {
                target.Remove(true);
            }
            // The server passes null so Relay forwards the Remove to every connection, the
            // original sender included; a client excludes the connection it came from.
            Relay(ConnectionType == ConnectionType.Server ? null : connection, byteBuffer);
        }

        /// <summary>
        /// Reads object id and field index and applies the value to the local object. The server
        /// also keeps the message as the field's latest value and forwards it.
        /// </summary>
        private void ReceiveChange(ContextConnection connection, ByteBuffer byteBuffer)
        {
            RecordReceive(connection, byteBuffer);
            var id = byteBuffer.ReadUint();
            if (!Objects.ContainsKey(id))
            {
                if (GlobalSettings.Instance.EnableNetworkLogging)
                {
                    Log("Cannot Change " + id + " object does not exist or has been removed.  Did you create objects only on the server and not on the client?");
                }
                return;
            }
            // The field index is one byte, so an object can address at most 256 fields this way.
            var fieldIndex = byteBuffer.ReadByte();
            var target = Objects[id];

            if (GlobalSettings.Instance.EnableNetworkLogging)
            {
                Log("Receiving Change for " + id + " field " + fieldIndex + " ");
            }
            target.DeserializeField(fieldIndex, ref byteBuffer);
            if (ConnectionType == ConnectionType.Server)
            {
                // Changes per object are created on first use and then overwritten per field.
                if (!Changes.ContainsKey(id))
                {
                    Changes[id] = new Dictionary<byte, ByteBuffer>();
                }

                var newByteBuffer = CopyByteBuffer(byteBuffer);

                Changes[id][fieldIndex] = newByteBuffer;
                // The same copy is logged and relayed to the other connections, and it also stays
                // in Changes for later joiners.
                RecordSendRelay(connection, newByteBuffer);
                Relay(connection, newByteBuffer);
            }
        }

        /// <summary>
        /// Sets this side's connection id and id range after a Connect message. The server always
        /// takes id 0. A client starts its local ids at the bottom of its slice and sends its clock
        /// once.
        /// </summary>
        public void ConnectToServer(int connectionId)
        {
            // Client ids above 31 are refused, matching the 32 slices getRange divides the client
            // space into.
            const uint maxConnections = 32;
            if (connectionId >= maxConnections)
            {
                throw new Exception("Too many clients have connected");
            }
            if (ConnectionType == ConnectionType.Server)
            {
                connectionId = 0;
            }
            ConnectionId = connectionId;
            NetworkLogId = ConnectionId;
            var range = getRange(connectionId);
            // Caps _NextId at the top of the range; for the server that top is the server range
            // maximum.
            _MaxNextId = range.Max;
            if (ConnectionType != ConnectionType.Server)
            {
                _NextId = range.Min;
                SendTime();
            }
            OnConnectedToServer();
        }

        public void AddToNetworkLog(string content)
        {
            // Appends one line to a file named after NetworkLogId in Unity's persistent data
            // folder.
            File.AppendAllText(Application.persistentDataPath + "/Network" + NetworkLogId + ".txt", content + Environment.NewLine);
        }

        #endregion

        /// <summary>
        /// Server id 0 owns [0, 3865470561). The rest of the uint space is split into 32 equal
        /// slices of (4294967295 - 3865470561) / 32 = 13421772 ids, and client n gets the slice
        /// starting n slices above the server's maximum. Client 31 ends at 4294967265, still within
        /// uint.
        /// </summary>
        public Range getRange(int connectionId)
        {
            const uint maxConnections = 32;
            const uint maxServerId = 3865470561;
            if (connectionId == 0)
            {
                return new Range() { Min = 0, Max = maxServerId };
            }

            var rangeSize = (uint.MaxValue - maxServerId) / maxConnections;
            var min = maxServerId + (uint)connectionId * rangeSize;
            return new Range() { Min = min, Max = min + rangeSize };
        }

        public virtual void OnClientConnection(int connectionId)
        {
        }

        public virtual void OnClientDisconnection(int connectionId)
        {

        }
        #region ByteBuffers
        /// <summary>
        /// Pool of reusable buffers. The capacity only presizes the queue; the pool grows whenever
        /// more buffers are released.
        /// </summary>
        private Queue<ByteBuffer> _byteBuffers = new Queue<ByteBuffer>(300);

        /// <summary>
        /// Reuses a pooled buffer when one is available, else allocates a new one, and resets it
        /// before handing it out.
        /// </summary>
        public ByteBuffer GetByteBuffer()
        {
            var byteBuffer = _byteBuffers.Count > 0 ? _byteBuffers.Dequeue() : new ByteBuffer();
            byteBuffer.Reset();
            return byteBuffer;
        }


        /// <summary>
        /// A pooled buffer filled from the source through Load.
        /// </summary>
        public ByteBuffer CopyByteBuffer(ByteBuffer byteBuffer)
        {
            var copy = GetByteBuffer();
            copy.Load(byteBuffer);
            return copy;
        }

        /// <summary>
        /// Puts the buffer back for reuse. It must not be used afterwards, since the next
        /// GetByteBuffer resets it and hands it out again.
        /// </summary>
        public void ReleaseByteBuffer(ByteBuffer byteBuffer)
        {
            _byteBuffers.Enqueue(byteBuffer);
        }
        #endregion
        #region Instances

        /// <summary>
        /// The numerical value associated with the _next_ newly created object. This numerical value must be
        /// incremented by 1 after use.
        /// </summary>
        public uint _NextId {
            get {
                return _nextId;
            } set {
                // Zero means no cap is set yet. With a cap, an increment that would reach the cap
                // throws, so an id is handed out only while the id after it is still below
                // _MaxNextId.
                if (_MaxNextId != 0 && value >= _MaxNextId)
                {
                    throw new Exception("You have run out of create ids.  You can no longer create objects " + value + "/" + _MaxNextId);
                }
                _nextId = value;
            }
        }

        private uint _nextId;
        /// <summary>
        /// Upper limit for _NextId, set from the connection's range in ConnectToServer(int).
        /// </summary>
        public uint _MaxNextId = 0;

		/// <summary>
		/// The numerical value associated with the next object to be received from over the network. This can and
		/// usually does *not* correspond to the numerical value associated with newly created objects, i.e.
		/// NextCreatingId.
		/// </summary>
		public uint _NextReceivingId = 0;

		/// <summary>
		/// When a network object is created but initiated by a remote network server, we need to keep track
		/// of it without interferring with the id of network objects on the local machine.
		/// </summary>
		public bool _DescendantCreate = false;
		/// <summary>
		/// Set only around creator.CreateNetworkObject in ReceiveCreate; it switches NextCreatingId
		/// to the received sequence.
		/// </summary>
		public bool _ReceivingCreate = false;

        /// <summary>
        /// Routes the id counter to the received sequence during a remote create and to the local
        /// sequence otherwise, so ++ on it advances whichever one is active.
        /// </summary>
        public uint NextCreatingId
        {
            get
            {
                if (_ReceivingCreate)
                {
                    return _NextReceivingId;
                }
                return _NextId;
            }
            set
            {
                if (_ReceivingCreate)
                {
                    _NextReceivingId = value;
                }
                else
                {
                    _NextId = value;
                }
            }
        }

        #region ObjectCreation

        public int SaveId { get; set; }


        /// <summary>
        /// Constructs the object with its parameterless constructor and gives it an id and fields
        /// right away.
        /// </summary>
        public T CreateBlankInstance<T>() where T : INetworkObject, new()
        {
            var instance = new T();
            InitializeNetworkObject(instance);
            return instance;
        }

        /// <summary>
        /// Takes the next id, registers the object in Objects (and RemoteObjects during a remote
        /// create) and creates its network fields. The guard rejects any object whose Id is already
        /// above 0, so an object with Id 0 passes.
        /// </summary>
        public void InitializeNetworkObject(INetworkObject networkObject)
        {
            if(networkObject.Id > 0)
            {
                throw new Exception("Attempting to Initialize a NetworkObject that has already been initialized");
            }

            networkObject.Context = this;
            // Postfix ++ stores the current counter value as the id and then advances the counter
            // by one.
            networkObject.Id = NextCreatingId++;

            // A clash here means two peers used overlapping ids or the counters diverged.
            if (Objects.ContainsKey(networkObject.Id))
            {
                throw new Exception("Attempting to create a " + networkObject + " with a duplicate id " + networkObject.Id + " " + Objects[networkObject.Id] + " " + _ReceivingCreate.ToString());
            }

            Objects[networkObject.Id] = networkObject;
            if (_ReceivingCreate)
            {
                RemoteObjects[networkObject.Id] = networkObject;
            }
            InitializeFields(networkObject);            
        }        

        /// <summary>
        /// Gives every NetworkBehaviour in the hierarchy, inactive ones excepted as
        /// GetComponentsInChildren skips them by default, an id and fields, then applies the layer
        /// rule to the tree.
        /// </summary>
        public void MatchNetworkBehaviours(GameObject gameObject)
        {
            if (!InCreate)
            {
                throw new Exception("MatchNetworkBehaviours can only be called within a Create");
            }

            foreach(var networkBehaviour in gameObject.GetComponentsInChildren<NetworkBehaviour>())
            {
                InitializeNetworkObject(networkBehaviour);
            }
            GlobalNetworkInitiation(gameObject);
        }

        #endregion

        #region ComplexObjectCreation

        public T New<T>()
        {
            return (T) New(typeof(T));
        }

        /// <summary>
        /// Creators and senders are built directly and get fields but no id, so they never enter
        /// Objects. A plain network object type is wrapped in Creator&lt;T&gt;, whose public Create
        /// method is invoked through reflection and returns the object.
        /// </summary>
        public object New(Type type)
        {
            if (typeof(ICreator).IsAssignableFrom(type) || typeof(Sender).IsAssignableFrom(type))
            {
                var instance = (INetworkObject)Activator.CreateInstance(type);
                instance.Context = this;
                InitializeFields(instance);
                return instance;
            }
            else if (typeof(INetworkObject).IsAssignableFrom(type))
            {
                //Treat all networkObjects as Creators for this case
                var creatorType = typeof(Creator<>).MakeGenericType(type);
                // This recursive call takes the first branch, since Creator<T> is an ICreator.
                var creator = (ICreator)New(creatorType);
                creator.Context = this;
                return creator.GetType().GetMethod("Create").Invoke(creator, null);
            }

            throw new Exception("New can only be called on an INetworkObject or ICreator. Type = " + type);
        }

        /// <summary>
        /// Public fields of a network field type sorted by ordinal name, the same order
        /// InitializeFields uses, so a field index refers to the same field everywhere. With names
        /// b, A, a the order is A, a, b.
        /// </summary>
        public IOrderedEnumerable<System.Reflection.FieldInfo> GetNetworkFields(Type type)
        {
            return type.GetFields()
                .Where(f => typeof(INetworkField).IsAssignableFrom(f.FieldType))
                .OrderBy(f => f.Name, StringComparer.Ordinal);
        }

        /// <summary>
        /// Reads the field's Value property by reflection; this throws if that field type has no
        /// Value property.
        /// </summary>
        public object GetINetworkFieldValue(INetworkObject networkObject, int fieldIndex)
        {
            var networkField = networkObject.Fields[fieldIndex];
            return networkField.GetType().GetProperty("Value").GetValue(networkField, null);
        }

        /// <summary>
        /// Types whose name starts with NList use index 0 for the count and index k for element k -
        /// 1, so index 3 reads Index2. Other types use the ordinal name order.
        /// </summary>
        public string GetINetworkFieldName(Type type, int fieldIndex)
        {
            if (type.Name.StartsWith("NList"))
            {
                if (fieldIndex == 0)
                {
                    return "Count";
                }
                else
                {
                    return "Index" + (fieldIndex - 1);
                }
            }
            return GetNetworkFields(type).ElementAt(fieldIndex).Name;
        }

        public string GetINetworkFieldSummary(INetworkObject networkObject, int fieldIndex)
        {
            return networkObject.ToString() + "." + GetINetworkFieldName(networkObject.GetType(), fieldIndex) + "=" + GetINetworkFieldValue(networkObject, fieldIndex);
        }

        /// <summary>
        /// Field names per type and index, filled only while OutputNetworkByteInfo is on and used
        /// by the LateUpdate dump.
        /// </summary>
        private Dictionary<Type, Dictionary<int, string>> fieldDefinitions = new Dictionary<Type, Dictionary<int, string>>();

        /// <summary>
        /// Replaces every network field of the object with a new instance owned by the object, in
        /// ordinal name order, so the Fields list index equals the index sent in change messages.
        /// </summary>
        public void InitializeFields(INetworkObject networkObject)
        {
            networkObject.Fields = new List<INetworkField>();
            var type = networkObject.GetType();
            var fieldList = type.GetFields()
                .Where(f => typeof(INetworkField).IsAssignableFrom(f.FieldType))
                .OrderBy(f => f.Name, StringComparer.Ordinal);
            //Network fields are made on the server and the clients in this same order
            foreach (var field in fieldList)
            {
                //There is an issue where a field can be types of NetworkObjects, but not actually set
                //when a server create happens.  This means that field will be null
                //which will cause issues.
                //We now auto initialize new fields
                var networkField = (INetworkField)Activator.CreateInstance(field.FieldType);
                networkField.Owner = networkObject;
                networkObject.Fields.Add(networkField);
                field.SetValue(networkObject, networkField);
                if (GlobalSettings.Instance.OutputNetworkByteInfo)
                {
                    if (!fieldDefinitions.ContainsKey(type))
                    {
                        fieldDefinitions[type] = new Dictionary<int, string>();
                    }
                    // The first name recorded for a type and index is kept; later objects of the
                    // same type only confirm it.
                    if (!fieldDefinitions[type].ContainsKey(networkObject.Fields.Count - 1))
                    {
                        fieldDefinitions[type][networkObject.Fields.Count - 1] = field.Name;
                    }
                }
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// True only when both contexts hold the same ids and every pair of objects reports equal
        /// fields. The first mismatch ends the check.
        /// </summary>
        public bool ObjectsEqual(Context context)
        {
            if (context == null)
            {
                return false;
            }
            if (Objects.Count != context.Objects.Count)
            {
                Debug.Log("Context: Object counts do not match.");
                return false;
            }
            // With equal counts, the intersection reaching the full count means both sides hold
            // exactly the same id set.
            if (Objects.Keys.Intersect(context.Objects.Keys).Count() != Objects.Count)
            {
                Debug.Log("Context: Contexts contain different objects.");
                return false;
            }
            foreach (var id in Objects.Keys)
            {
                if (!Objects[id].FieldEquals(context.Objects[id]))
                {
                    return false;
                }
            }
            return true;
        }

        #region Debug

        /// <summary>
        /// Decodes a message for logging: byte 0 is the type, bytes 1 to 4 the target id for Change
        /// and Remove, and byte 5 the field index for Change, the layout ReceiveChange reads.
        /// </summary>
        public struct MessageRecord
        {
            public MessageRecord(ByteBuffer byteBuffer, Context context)
            {
                MessageType = (MessageType)byteBuffer.Get(0);
                TargetId = 0;
                Value = null;
                FieldName = null;
                TargetString = null;
                if(MessageType == MessageType.Change || MessageType == MessageType.Remove)
                {
                    TargetId = byteBuffer.GetUint(1);
                }
                if (MessageType == MessageType.Change)
                {
                    // The Change target is looked up in this context's Objects to get a readable
                    // name and the field name.
                    var networkObject = context.Objects[TargetId];
                    TargetString = networkObject.ToString();
                    FieldName = context.GetINetworkFieldName(networkObject.GetType(), byteBuffer.Get(5));
                }
            }

            #region Properties

            public MessageType MessageType { get; set; }
            public string TargetString { get; set; }
            public uint TargetId { get; set; }
            public string FieldName { get; set; }
            public object Value { get; set; }

            /// <summary>
            /// Type, target and field name must match. Value is left null by the constructor, so
            /// two records built here compare equal on it.
            /// </summary>
            public bool MessageEquals(MessageRecord compare)
            {
                return MessageType == compare.MessageType
                    && TargetId == compare.TargetId 
                    && Value == compare.Value
                    && FieldName == compare.FieldName;
            }

            public override string ToString()
            {
                return MessageType.ToString() + ": " + TargetString + " " + FieldName + " " + Value;
            }

            #endregion
        }

        #endregion

        #region Reset
        /// <summary>
        /// Disconnects, destroys the GameObjects of every network behaviour that is not itself a
        /// Context, then hands the rest of the reset to GameStart as a coroutine.
        /// </summary>
        public void Reset()
        {
            if (Connector != null)
            {
                Connector.Disconnect();
            }

            foreach(var networkObject in Objects.Values)
            {
                if (typeof(NetworkBehaviour).IsAssignableFrom(networkObject.GetType()))
                {
                    var networkBehaviour = (NetworkBehaviour)networkObject;
                    // The implicit bool of a Unity object is false once it has been destroyed, so
                    // already destroyed behaviours are skipped.
                    if (networkBehaviour && !typeof(Context).IsAssignableFrom(networkBehaviour.GetType()))
                    {
                        Destroy(networkBehaviour.gameObject);
                    }
                }
            }
            // The coroutine runs on GameStart and not on this component, so it does not depend on
            // this component staying active.
            GameStart.StartCoroutine(GameStart.ResetContext(this));
        }

        /// <summary>
        /// A held message and the connection it came from, kept during a transaction.
        /// </summary>
        private struct StoredMessage
        {
            public ContextConnection Connection { get; set; }
            public ByteBuffer ByteBuffer { get; set; }
        }

        /// <summary>
        /// Half-open id range: Min is included and Max is not, as the checks in ReceiveCreate show.
        /// </summary>
        public struct Range
        {
            public uint Min { get; set; }
            public uint Max { get; set; }
        }

        #endregion


        /// <summary>
        /// Closes the connector before Unity tears the component down.
        /// </summary>
        protected override void OnDestroy()
        {
            if (Connector != null)
            {
                Connector.Disconnect();
            }
            base.OnDestroy();
        }

        #region RenderHelpers

        /// <summary>
        /// Reused scratch list for entries found stale in Render, cleared each frame.
        /// </summary>
        private List< RenderKeyValue > RenderedObjectsToRemove = new List<RenderKeyValue>();

		public struct RenderKeyValue
		{
			public object Parent { get; set; }
			public string Id { get; set; }
			public uint Index { get; set; }
			public object Value { get; set; }
		}

        /// <summary>
        /// Render helpers by parent, then string id, then index. A null parent is stored under
        /// nullKey.
        /// </summary>
        private Dictionary<object, Dictionary<string, Dictionary<uint, object>>> RenderedObjects = new Dictionary<object, Dictionary<string, Dictionary<uint, object>>>();

        /// <summary>
        /// The keys touched by GetOrCreate during the current RenderBody, rebuilt every frame.
        /// </summary>
        private Dictionary<object, Dictionary<string, Dictionary<uint, bool>>> ObjectsRenderedThisFrame = new Dictionary<object, Dictionary<string, Dictionary<uint, bool>>>();
        
        /// <summary>
        /// Clears this frame's marks, lets RenderBody request helpers through GetOrCreate, then
        /// destroys and forgets every helper that was not requested this frame.
        /// </summary>
        protected void Render()
        {
            ObjectsRenderedThisFrame.Clear();
            RenderBody();

            RenderedObjectsToRemove.Clear();

            foreach (var parentKeyDictionary in RenderedObjects)
            {
                var parentKey = parentKeyDictionary.Key;
                foreach (var idDictionary in parentKeyDictionary.Value)
                {
                    var id = idDictionary.Key;
                    foreach (var objectIdDictionary in idDictionary.Value)
                    {
                        var objectKey = objectIdDictionary.Key;
                        if (!ObjectsRenderedThisFrame.CreateOrGet(parentKey).CreateOrGet(id).ContainsKey(objectKey))
                        {
                            RenderedObjectsToRemove.Add(new RenderKeyValue
                            {
                                Parent = parentKey,
                                Id = id,
                                Index = objectKey,
                                Value = objectIdDictionary.Value
                            });
                        }
                    }
                }
            }

            // Stale entries are gathered first and removed here, because removing from
            // RenderedObjects while enumerating it would throw. A destroyer runs only when one is
            // registered for the value's exact runtime type.
            foreach (var toRemove in RenderedObjectsToRemove)
            {
                if (toRemove.Value != null && RenderDestroyers.ContainsKey(toRemove.Value.GetType()))
                {
                    RenderDestroyers[toRemove.Value.GetType()](toRemove);
                }
                RenderedObjects[toRemove.Parent][toRemove.Id].Remove(toRemove.Index);
            }
        }

        protected virtual void RenderBody()
        {
            
        }
        /// <summary>
        /// Returns the helper stored under parent, id and index, building it on first request, and
        /// marks it as used so Render keeps it.
        /// </summary>
        protected T GetOrCreate<T>(object parent, string id, uint index = 0)
        {
            if (parent == null)
            {
                parent = nullKey;
            }
            T value;
            if (RenderedObjects.CreateOrGet(parent).CreateOrGet(id).ContainsKey(index))
            {
                // The cast throws if the same key was first used with a different type.
                value = (T) RenderedObjects.CreateOrGet(parent).CreateOrGet(id)[index];
            }
            else
            {
                // A registered factory for T takes priority; otherwise T's parameterless
                // constructor is used.
                if (RenderCreators.ContainsKey(typeof(T)))
                {
                    value = (T)RenderCreators[typeof(T)]();
                }
                else
                {
                    value = Activator.CreateInstance<T>();
                }
                // The CreateOrGet calls above have already created the nested maps, so plain
                // indexing works here.
                RenderedObjects[parent][id][index] = value;
            }
			ObjectsRenderedThisFrame.CreateOrGet(parent).CreateOrGet(id)[index] = true;
            return value;
        }

        private object nullKey = new object();
        /// <summary>
        /// Factories per helper type used by GetOrCreate, filled by subclasses.
        /// </summary>
        protected Dictionary<Type, Func<object>> RenderCreators = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Cleanup callbacks per helper type, run by Render when a helper is dropped.
        /// </summary>
        protected Dictionary<Type, Action<RenderKeyValue>> RenderDestroyers = new Dictionary<Type, Action<RenderKeyValue>>();
        #endregion
    }
}
