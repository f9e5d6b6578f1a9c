// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): one host of the replacement,
// a UDP socket on 127.0.0.1 with its connections and its queue of events.
// Datagrams start with kind, token (chosen by the connecting side), the receiver's and the
// sender's connection id. Data adds channel, sequence number and a last-fragment flag; each
// fragment is acknowledged (cumulative next expected number and the number received) and resent
// until it is; messages are delivered in order once all their fragments are there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    internal class TransportHost
    {
        private enum PacketKind : byte { Connect = 1, ConnectAck, Data, Ack, Ping, Disconnect }

        private struct TransportEvent
        {
            public NetworkEventType Type;
            public int ConnectionId, Channel;
            public byte[] Data;
            public NetworkError Error;
        }

        private struct DelayedPacket
        {
            public long Due;
            public byte[] Datagram;
            public IPEndPoint EndPoint;
            public bool Incoming;
        }

        private const int HeaderSize = 13;
        private const int DataHeaderSize = HeaderSize + 6;
        private const int AckSize = HeaderSize + 9;
        // Milliseconds.
        private const int ConnectRetry = 200, ConnectTimeout = 1500, PingInterval = 250, IdleTimeout = 5000, Linger = 1000;
        // Fragments of a channel sent and not yet acknowledged.
        private const int Window = 128;

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly System.Random random = new System.Random();

        private readonly Socket socket;
        private readonly HostTopology topology;
        private readonly int fragmentSize;
        private readonly Dictionary<int, TransportConnection> connections = new Dictionary<int, TransportConnection>();
        private readonly Queue<TransportEvent> events = new Queue<TransportEvent>();
        private readonly List<DelayedPacket> delayed = new List<DelayedPacket>();
        private readonly byte[] receiveBuffer = new byte[65536];

        private static long Now
        {
            get { return clock.ElapsedMilliseconds; }
        }

        public TransportHost(HostTopology topology, int port)
        {
            this.topology = topology;
            var config = topology.DefaultConfig;
            fragmentSize = Math.Max(1, Math.Min((int)config.FragmentSize, config.PacketSize - DataHeaderSize));
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch
            {
                socket.Close();
                throw;
            }
            socket.Blocking = false;
            socket.ReceiveBufferSize = 1 << 22;
            socket.SendBufferSize = 1 << 22;
        }

        public int Connect(IPEndPoint remote, ConnectionSimulatorConfig simulator)
        {
            var connection = NewConnection(remote, random.Next(1, int.MaxValue), true);
            connection.Simulator = simulator;
            connection.State = ConnectionState.Connecting;
            SendConnect(connection);
            return connection.Id;
        }

        public NetworkError Send(int connectionId, int channelId, byte[] buffer, int size)
        {
            TransportConnection connection;
            if (!connections.TryGetValue(connectionId, out connection) || connection.State == ConnectionState.Closing || connection.State == ConnectionState.Closed)
                return NetworkError.WrongConnection;
            if (channelId < 0 || channelId >= connection.Channels.Length)
                return NetworkError.WrongChannel;
            if (buffer == null || size < 0)
                return NetworkError.WrongOperation;
            int fragments = Math.Max(1, (size + fragmentSize - 1) / fragmentSize);
            int queueSize = topology.DefaultConfig.MaxSentMessageQueueSize;
            if (size > buffer.Length || fragments > queueSize)
                return NetworkError.MessageToLong;
            if (connection.Channels.Sum(c => c.Unacked.Count) + fragments > queueSize)
                return NetworkError.NoResources;

            var channel = connection.Channels[channelId];
            for (int i = 0; i < fragments; i++)
            {
                int offset = i * fragmentSize;
                var payload = new byte[Math.Min(fragmentSize, size - offset)];
                Buffer.BlockCopy(buffer, offset, payload, 0, payload.Length);
                channel.Unacked[channel.NextSendSequence++] = new OutgoingPacket { Payload = payload, Last = i == fragments - 1 };
            }
            Flush(connection);
            return NetworkError.Ok;
        }

        // A message longer than the caller's buffer is dropped and reported as MessageToLong
        // without an event.
        public NetworkEventType Receive(out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out NetworkError error)
        {
            Pump();
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = NetworkError.Ok;
            if (events.Count == 0)
                return NetworkEventType.Nothing;

            var networkEvent = events.Dequeue();
            connectionId = networkEvent.ConnectionId;
            channelId = networkEvent.Channel;
            error = networkEvent.Error;
            TransportConnection connection;
            if (networkEvent.Type == NetworkEventType.DisconnectEvent && connections.TryGetValue(connectionId, out connection) && connection.State == ConnectionState.Closed)
                connections.Remove(connectionId);
            if (networkEvent.Type == NetworkEventType.DataEvent)
            {
                if (buffer == null || networkEvent.Data.Length > Math.Min(bufferSize, buffer.Length))
                {
                    error = NetworkError.MessageToLong;
                    return NetworkEventType.Nothing;
                }
                Buffer.BlockCopy(networkEvent.Data, 0, buffer, 0, networkEvent.Data.Length);
                receivedSize = networkEvent.Data.Length;
            }
            return networkEvent.Type;
        }

        // Sends what is queued first; the other side hears of it when all is acknowledged.
        public NetworkError Disconnect(int connectionId)
        {
            TransportConnection connection;
            if (!connections.TryGetValue(connectionId, out connection) || connection.State == ConnectionState.Closing || connection.State == ConnectionState.Closed)
                return NetworkError.WrongConnection;
            if (connection.State == ConnectionState.Connecting)
            {
                connections.Remove(connectionId);
                return NetworkError.Ok;
            }
            connection.State = ConnectionState.Closing;
            connection.ClosingSince = Now;
            return NetworkError.Ok;
        }

        public void Close()
        {
            foreach (var connection in connections.Values)
            {
                if (connection.State == ConnectionState.Connected || connection.State == ConnectionState.Closing)
                    SendDisconnect(connection, true);
            }
            connections.Clear();
            socket.Close();
        }

        public void Pump()
        {
            ReadSocket();

            long now = Now;
            var due = delayed.Where(d => d.Due <= now).OrderBy(d => d.Due).ToList();
            delayed.RemoveAll(d => d.Due <= now);
            foreach (var packet in due)
            {
                if (packet.Incoming)
                    Process(packet.Datagram, packet.EndPoint, true);
                else
                    SendRaw(packet.Datagram, packet.EndPoint);
            }

            foreach (var connection in connections.Values.ToList())
            {
                switch (connection.State)
                {
                    case ConnectionState.Connecting:
                        if (now - connection.Started > ConnectTimeout + connection.SimulatedDelay)
                            Close(connection, NetworkError.Timeout);
                        else if (now - connection.LastConnectSent >= ConnectRetry)
                            SendConnect(connection);
                        break;
                    case ConnectionState.Connected:
                        if (now - connection.LastHeard > IdleTimeout + connection.SimulatedDelay)
                        {
                            Close(connection, NetworkError.Timeout);
                            break;
                        }
                        Flush(connection);
                        if (now - connection.LastSent >= PingInterval)
                            Transmit(connection, Header(PacketKind.Ping, connection, 0));
                        break;
                    case ConnectionState.Closing:
                        Flush(connection);
                        if (connection.Channels.All(c => c.Unacked.Count == 0) || now - connection.ClosingSince > Linger + connection.SimulatedDelay)
                        {
                            SendDisconnect(connection, false);
                            connections.Remove(connection.Id);
                        }
                        break;
                }
            }
        }

        private void ReadSocket()
        {
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    if (socket.Available == 0)
                        return;
                    length = socket.ReceiveFrom(receiveBuffer, ref from);
                }
                catch (SocketException e)
                {
                    // An earlier datagram to a closed port (reported on some systems) or one too long.
                    if (e.SocketErrorCode == SocketError.ConnectionReset || e.SocketErrorCode == SocketError.MessageSize)
                        continue;
                    return;
                }
                var datagram = new byte[length];
                Buffer.BlockCopy(receiveBuffer, 0, datagram, 0, length);
                Process(datagram, (IPEndPoint)from, false);
            }
        }

        private void Process(byte[] datagram, IPEndPoint from, bool simulated)
        {
            if (datagram.Length < HeaderSize)
                return;
            var kind = (PacketKind)datagram[0];
            int token = ReadInt(datagram, 1), receiverId = ReadInt(datagram, 5), senderId = ReadInt(datagram, 9);
            if (kind == PacketKind.Connect)
            {
                Accept(from, token, senderId);
                return;
            }

            TransportConnection connection;
            if (!connections.TryGetValue(receiverId, out connection) || connection.Token != token || !from.Equals(connection.Remote) || connection.State == ConnectionState.Closed)
            {
                // Tell the other side that this connection is gone.
                if (kind != PacketKind.Disconnect)
                {
                    var reply = new byte[HeaderSize];
                    reply[0] = (byte)PacketKind.Disconnect;
                    WriteInt(reply, 1, token);
                    WriteInt(reply, 5, senderId);
                    WriteInt(reply, 9, receiverId);
                    SendRaw(reply, from);
                }
                return;
            }
            if (connection.Simulator != null && !simulated)
            {
                if (connection.Simulator.Lose(random))
                    return;
                int delay = connection.Simulator.InDelay(random);
                if (delay > 0)
                {
                    delayed.Add(new DelayedPacket { Due = Now + delay, Datagram = datagram, EndPoint = from, Incoming = true });
                    return;
                }
            }

            connection.LastHeard = Now;
            if (kind == PacketKind.Disconnect)
            {
                if (connection.State == ConnectionState.Closing)
                    connections.Remove(connection.Id);
                else
                    Close(connection, connection.State == ConnectionState.Connecting ? NetworkError.Timeout : NetworkError.Ok);
                return;
            }
            // Any answer completes the handshake, also when the ConnectAck itself was lost.
            if (connection.State == ConnectionState.Connecting)
            {
                connection.RemoteId = senderId;
                connection.State = ConnectionState.Connected;
                Raise(NetworkEventType.ConnectEvent, connection.Id, 0, null, NetworkError.Ok);
                Flush(connection);
            }
            if (kind == PacketKind.Data && datagram.Length >= DataHeaderSize)
                ReceiveData(connection, datagram);
            else if (kind == PacketKind.Ack && datagram.Length >= AckSize)
                ReceiveAck(connection, datagram);
        }

        private void Accept(IPEndPoint from, int token, int senderId)
        {
            foreach (var existing in connections.Values)
            {
                if (!existing.Initiator && existing.Token == token && from.Equals(existing.Remote))
                {
                    // The ConnectAck was lost or late.
                    if (existing.State == ConnectionState.Connected)
                        Transmit(existing, Header(PacketKind.ConnectAck, existing, 0));
                    return;
                }
            }
            // A full host does not answer; the other side times out.
            if (connections.Values.Count(c => !c.Initiator && c.State != ConnectionState.Closed) >= topology.MaxDefaultConnections)
                return;
            var connection = NewConnection(from, token, false);
            connection.RemoteId = senderId;
            connection.State = ConnectionState.Connected;
            Raise(NetworkEventType.ConnectEvent, connection.Id, 0, null, NetworkError.Ok);
            Transmit(connection, Header(PacketKind.ConnectAck, connection, 0));
        }

        private void ReceiveData(TransportConnection connection, byte[] datagram)
        {
            int channelId = datagram[13];
            if (channelId >= connection.Channels.Length)
                return;
            uint sequence = ReadUInt(datagram, 14);
            var channel = connection.Channels[channelId];
            if (sequence >= channel.NextExpected && !channel.Early.ContainsKey(sequence))
                channel.Early[sequence] = datagram;
            byte[] next;
            while (channel.Early.TryGetValue(channel.NextExpected, out next))
            {
                channel.Early.Remove(channel.NextExpected++);
                channel.Assembling.Write(next, DataHeaderSize, next.Length - DataHeaderSize);
                if (next[18] == 1)
                {
                    if (connection.State == ConnectionState.Connected)
                        Raise(NetworkEventType.DataEvent, connection.Id, channelId, channel.Assembling.ToArray(), NetworkError.Ok);
                    channel.Assembling.SetLength(0);
                }
            }
            var ack = Header(PacketKind.Ack, connection, 9);
            ack[13] = (byte)channelId;
            WriteInt(ack, 14, (int)channel.NextExpected);
            WriteInt(ack, 18, (int)sequence);
            Transmit(connection, ack);
        }

        private void ReceiveAck(TransportConnection connection, byte[] datagram)
        {
            int channelId = datagram[13];
            if (channelId >= connection.Channels.Length)
                return;
            uint nextExpected = ReadUInt(datagram, 14), sequence = ReadUInt(datagram, 18);
            var channel = connection.Channels[channelId];
            OutgoingPacket packet;
            if (channel.Unacked.TryGetValue(sequence, out packet) && packet.SendCount > 0)
            {
                // Round trips are measured on fragments sent once only.
                if (packet.SendCount == 1)
                {
                    long sample = Now - packet.FirstSent;
                    connection.SmoothedRoundTrip = connection.SmoothedRoundTrip < 0 ? sample : 0.875 * connection.SmoothedRoundTrip + 0.125 * sample;
                }
                channel.Unacked.Remove(sequence);
            }
            while (channel.Unacked.Count > 0)
            {
                var first = channel.Unacked.First();
                if (first.Key >= nextExpected || first.Value.SendCount == 0)
                    break;
                channel.Unacked.Remove(first.Key);
            }
            Flush(connection);
        }

        // Sends fragments not sent yet while the window allows, and resends those unacknowledged
        // for too long (waiting twice as long after each resend, up to 4 times).
        private void Flush(TransportConnection connection)
        {
            if (connection.State != ConnectionState.Connected && connection.State != ConnectionState.Closing)
                return;
            long now = Now;
            int timeout = connection.SmoothedRoundTrip < 0 ? 200 : Math.Max(40, Math.Min(1000, (int)(2 * connection.SmoothedRoundTrip) + 20));
            for (int channelId = 0; channelId < connection.Channels.Length; channelId++)
            {
                int inFlight = 0;
                foreach (var keyValue in connection.Channels[channelId].Unacked)
                {
                    var packet = keyValue.Value;
                    if (packet.SendCount == 0)
                    {
                        if (inFlight >= Window)
                            break;
                        packet.Datagram = Header(PacketKind.Data, connection, 6 + packet.Payload.Length);
                        packet.Datagram[13] = (byte)channelId;
                        WriteInt(packet.Datagram, 14, (int)keyValue.Key);
                        packet.Datagram[18] = (byte)(packet.Last ? 1 : 0);
                        Buffer.BlockCopy(packet.Payload, 0, packet.Datagram, DataHeaderSize, packet.Payload.Length);
                        packet.FirstSent = now;
                    }
                    else if (now - packet.LastSent < (long)timeout << Math.Min(packet.SendCount - 1, 2))
                    {
                        inFlight++;
                        continue;
                    }
                    packet.SendCount++;
                    packet.LastSent = now;
                    inFlight++;
                    Transmit(connection, packet.Datagram);
                }
            }
        }

        private TransportConnection NewConnection(IPEndPoint remote, int token, bool initiator)
        {
            // Connection ids start at 1; an id is free again once its connection is gone.
            int id = 1;
            while (connections.ContainsKey(id))
                id++;
            var channels = new TransportChannel[topology.DefaultConfig.Channels.Count];
            for (int i = 0; i < channels.Length; i++)
                channels[i] = new TransportChannel();
            var connection = new TransportConnection
            {
                Id = id,
                Token = token,
                Remote = remote,
                Initiator = initiator,
                Channels = channels,
                Started = Now,
                LastHeard = Now
            };
            connections[id] = connection;
            return connection;
        }

        private void Close(TransportConnection connection, NetworkError error)
        {
            connection.State = ConnectionState.Closed;
            foreach (var channel in connection.Channels)
                channel.Unacked.Clear();
            Raise(NetworkEventType.DisconnectEvent, connection.Id, 0, null, error);
        }

        private void Raise(NetworkEventType type, int connectionId, int channel, byte[] data, NetworkError error)
        {
            events.Enqueue(new TransportEvent { Type = type, ConnectionId = connectionId, Channel = channel, Data = data, Error = error });
        }

        private void SendConnect(TransportConnection connection)
        {
            connection.LastConnectSent = Now;
            Transmit(connection, Header(PacketKind.Connect, connection, 0));
        }

        // Sent a few times as nothing acknowledges it; direct skips the simulator.
        private void SendDisconnect(TransportConnection connection, bool direct)
        {
            var datagram = Header(PacketKind.Disconnect, connection, 0);
            for (int i = 0; i < 3; i++)
            {
                if (direct)
                    SendRaw(datagram, connection.Remote);
                else
                    Transmit(connection, datagram);
            }
        }

        private byte[] Header(PacketKind kind, TransportConnection connection, int extra)
        {
            var datagram = new byte[HeaderSize + extra];
            datagram[0] = (byte)kind;
            WriteInt(datagram, 1, connection.Token);
            WriteInt(datagram, 5, connection.RemoteId);
            WriteInt(datagram, 9, connection.Id);
            return datagram;
        }

        // Through the connection's simulator, if it has one.
        private void Transmit(TransportConnection connection, byte[] datagram)
        {
            connection.LastSent = Now;
            if (connection.Simulator != null)
            {
                if (connection.Simulator.Lose(random))
                    return;
                int delay = connection.Simulator.OutDelay(random);
                if (delay > 0)
                {
                    delayed.Add(new DelayedPacket { Due = Now + delay, Datagram = datagram, EndPoint = connection.Remote });
                    return;
                }
            }
            SendRaw(datagram, connection.Remote);
        }

        // A datagram that cannot be sent counts as lost.
        private void SendRaw(byte[] datagram, IPEndPoint to)
        {
            if (to == null)
                return;
            try
            {
                socket.SendTo(datagram, to);
            }
            catch (SocketException)
            {
            }
        }

        private static int ReadInt(byte[] data, int offset)
        {
            return data[offset] | data[offset + 1] << 8 | data[offset + 2] << 16 | data[offset + 3] << 24;
        }

        private static uint ReadUInt(byte[] data, int offset)
        {
            return (uint)ReadInt(data, offset);
        }

        private static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
            data[offset + 2] = (byte)(value >> 16);
            data[offset + 3] = (byte)(value >> 24);
        }
    }
}
