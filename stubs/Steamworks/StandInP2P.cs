// Stands in for the Steam client API (Steamworks): the P2P transport behind SteamNetworking.
// Each user has a UDP socket on 127.0.0.1 (its port is in the user's file); a datagram carries
// the sender's id, the channel and the packet. A receiving thread keeps the socket drained; Pump
// sorts what arrived into sessions: packets from a user whose session is accepted (accepted by
// AcceptP2PSessionWithUser or by sending to that user) can be read, the others wait and raise
// P2PSessionRequest_t once. A session whose user no longer runs raises P2PSessionConnectFail_t.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks
{
    internal static class StandInP2P
    {
        private const int HeaderSize = 12;
        private static readonly TimeSpan checkInterval = TimeSpan.FromSeconds(1);

        private class Session
        {
            public bool Accepted;
            public bool Requested;
            public bool Failed;
            public int Port;
            public readonly List<Packet> Waiting = new List<Packet>();
        }

        internal class Packet
        {
            public ulong From;
            public int Channel;
            public byte[] Data;
        }

        private static Socket socket;
        private static Thread receiver;
        private static readonly ConcurrentQueue<byte[]> arrived = new ConcurrentQueue<byte[]>();
        private static readonly Dictionary<ulong, Session> sessions = new Dictionary<ulong, Session>();
        private static readonly LinkedList<Packet> readable = new LinkedList<Packet>();
        private static DateTime lastCheck;

        public static int Open()
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.ReceiveBufferSize = 4 << 20;
            s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            socket = s;
            receiver = new Thread(() => Receive(s)) { IsBackground = true, Name = "Steam stand-in P2P" };
            receiver.Start();
            lastCheck = DateTime.UtcNow;
            return ((IPEndPoint)s.LocalEndPoint).Port;
        }

        public static void Close()
        {
            socket.Close();
            receiver.Join(1000);
            socket = null;
            while (arrived.TryDequeue(out _)) { }
            sessions.Clear();
            readable.Clear();
        }

        private static void Receive(Socket s)
        {
            var buffer = new byte[65536];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                int size;
                try { size = s.ReceiveFrom(buffer, ref from); }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) { continue; }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                if (size >= HeaderSize)
                {
                    var datagram = new byte[size];
                    Buffer.BlockCopy(buffer, 0, datagram, 0, size);
                    arrived.Enqueue(datagram);
                }
            }
        }

        /// <summary>Sorts the arrived datagrams into sessions, and checks once a second that the users in sessions still run.</summary>
        public static void Pump()
        {
            byte[] datagram;
            while (arrived.TryDequeue(out datagram))
            {
                var packet = new Packet
                {
                    From = BitConverter.ToUInt64(datagram, 0),
                    Channel = BitConverter.ToInt32(datagram, 8),
                    Data = new byte[datagram.Length - HeaderSize],
                };
                Buffer.BlockCopy(datagram, HeaderSize, packet.Data, 0, packet.Data.Length);
                var session = GetSession(packet.From);
                if (session.Accepted)
                {
                    readable.AddLast(packet);
                }
                else
                {
                    session.Waiting.Add(packet);
                    if (!session.Requested)
                    {
                        session.Requested = true;
                        StandInClient.Post(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(packet.From) });
                    }
                }
            }
            if (DateTime.UtcNow - lastCheck < checkInterval)
                return;
            lastCheck = DateTime.UtcNow;
            foreach (var pair in sessions.Where(p => !p.Value.Failed).ToList())
            {
                var user = StandInClient.ReadUser(pair.Key);
                if (user != null && user.Alive)
                    pair.Value.Port = user.Port;
                else
                    Fail(pair.Key, pair.Value, EP2PSessionError.k_EP2PSessionErrorTimeout);
            }
        }

        private static Session GetSession(ulong user)
        {
            Session session;
            if (!sessions.TryGetValue(user, out session))
                sessions[user] = session = new Session();
            return session;
        }

        private static void Fail(ulong user, Session session, EP2PSessionError error)
        {
            session.Failed = true;
            session.Waiting.Clear();
            StandInClient.Post(new P2PSessionConnectFail_t { m_steamIDRemote = new CSteamID(user), m_eP2PSessionError = (byte)error });
        }

        public static bool Send(ulong to, byte[] data, uint size, int channel)
        {
            if (to == 0 || data == null || size > data.Length)
                return false;
            var session = GetSession(to);
            session.Accepted = true;
            if (session.Failed)
                return true; // the failure has been raised; packets go nowhere until the session is closed
            if (session.Port == 0)
            {
                var user = StandInClient.ReadUser(to);
                if (user == null || !user.Alive)
                {
                    Fail(to, session, user == null ? EP2PSessionError.k_EP2PSessionErrorDestinationNotLoggedIn : EP2PSessionError.k_EP2PSessionErrorTimeout);
                    return true;
                }
                session.Port = user.Port;
            }
            var datagram = new byte[HeaderSize + size];
            BitConverter.GetBytes(StandInClient.Me.Id).CopyTo(datagram, 0);
            BitConverter.GetBytes(channel).CopyTo(datagram, 8);
            Buffer.BlockCopy(data, 0, datagram, HeaderSize, (int)size);
            try { socket.SendTo(datagram, new IPEndPoint(IPAddress.Loopback, session.Port)); }
            catch (SocketException) { return false; }
            return true;
        }

        public static Packet Peek(int channel)
        {
            Pump();
            return readable.FirstOrDefault(p => p.Channel == channel);
        }

        public static Packet Take(int channel)
        {
            var packet = Peek(channel);
            if (packet != null)
                readable.Remove(packet);
            return packet;
        }

        public static bool Accept(ulong user)
        {
            if (user == 0)
                return false;
            var session = GetSession(user);
            session.Accepted = true;
            foreach (var packet in session.Waiting)
                readable.AddLast(packet);
            session.Waiting.Clear();
            return true;
        }

        public static bool CloseSession(ulong user)
        {
            var node = readable.First;
            while (node != null)
            {
                var next = node.Next;
                if (node.Value.From == user)
                    readable.Remove(node);
                node = next;
            }
            return sessions.Remove(user);
        }
    }
}
