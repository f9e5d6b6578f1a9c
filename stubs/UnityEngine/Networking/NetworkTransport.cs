// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): a small working replacement
// over UDP. A host is a socket on 127.0.0.1; a connection is made by a handshake and carries
// reliable, ordered, fragmented messages on each channel of the host's ConnectionConfig. The
// sockets are read, lost packets resent, keep-alives sent and time-outs found on every call and
// by a background thread that Init starts, so connections live on while the caller's loop waits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        internal static readonly object Gate = new object();
        private static readonly Dictionary<int, TransportHost> hosts = new Dictionary<int, TransportHost>();
        private static int nextHostId;
        private static Thread worker;

        public static void Init()
        {
            lock (Gate)
            {
                if (worker != null)
                    return;
                worker = new Thread(Work) { IsBackground = true, Name = "NetworkTransport" };
                worker.Start();
            }
        }

        private static void Work()
        {
            while (true)
            {
                lock (Gate)
                {
                    foreach (var host in hosts.Values)
                        host.Pump();
                }
                Thread.Sleep(10);
            }
        }

        // Port 0 takes a free port.
        public static int AddHost(HostTopology topology, int port = 0)
        {
            lock (Gate)
            {
                TransportHost host;
                try
                {
                    host = new TransportHost(topology, port);
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine("NetworkTransport.AddHost: cannot open port " + port + ": " + e.Message);
                    return -1;
                }
                hosts[nextHostId] = host;
                return nextHostId++;
            }
        }

        public static bool RemoveHost(int hostId)
        {
            lock (Gate)
            {
                TransportHost host;
                if (!hosts.TryGetValue(hostId, out host))
                    return false;
                hosts.Remove(hostId);
                host.Close();
                return true;
            }
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            return ConnectWithSimulator(hostId, address, port, exceptionConnectionId, out error, null);
        }

        public static int ConnectWithSimulator(int hostId, string address, int port, int exceptionConnectionId, out byte error, ConnectionSimulatorConfig conf)
        {
            lock (Gate)
            {
                TransportHost host = Find(hostId, out error);
                if (host == null)
                    return 0;
                return host.Connect(Resolve(address, port), conf);
            }
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            lock (Gate)
            {
                TransportHost host = Find(hostId, out error);
                if (host == null)
                    return false;
                error = (byte)host.Disconnect(connectionId);
                return error == (byte)NetworkError.Ok;
            }
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            lock (Gate)
            {
                TransportHost host = Find(hostId, out error);
                if (host == null)
                    return false;
                error = (byte)host.Send(connectionId, channelId, buffer, size);
                return error == (byte)NetworkError.Ok;
            }
        }

        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            lock (Gate)
            {
                connectionId = 0;
                channelId = 0;
                receivedSize = 0;
                TransportHost host = Find(hostId, out error);
                if (host == null)
                    return NetworkEventType.Nothing;
                NetworkError networkError;
                var eventType = host.Receive(out connectionId, out channelId, buffer, bufferSize, out receivedSize, out networkError);
                error = (byte)networkError;
                return eventType;
            }
        }

        private static TransportHost Find(int hostId, out byte error)
        {
            TransportHost host;
            hosts.TryGetValue(hostId, out host);
            error = (byte)(host == null ? NetworkError.WrongHost : NetworkError.Ok);
            return host;
        }

        // An address that does not resolve gives no end point: such a connection times out as one
        // that nobody answers.
        private static IPEndPoint Resolve(string address, int port)
        {
            IPAddress ip;
            if (address == "localhost")
                ip = IPAddress.Loopback;
            else if (!IPAddress.TryParse(address, out ip))
            {
                try
                {
                    ip = Dns.GetHostAddresses(address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (Exception)
                {
                    ip = null;
                }
            }
            return ip == null ? null : new IPEndPoint(ip, port);
        }
    }
}
