// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): the state that a host of the
// replacement keeps for one connection and for each channel of it.
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UnityEngine.Networking
{
    internal enum ConnectionState { Connecting, Connected, Closing, Closed }

    internal class OutgoingPacket
    {
        public byte[] Payload;
        public bool Last;
        public byte[] Datagram;
        public long FirstSent, LastSent;
        public int SendCount;
    }

    internal class TransportChannel
    {
        public uint NextSendSequence;
        public readonly SortedDictionary<uint, OutgoingPacket> Unacked = new SortedDictionary<uint, OutgoingPacket>();
        public uint NextExpected;
        public readonly Dictionary<uint, byte[]> Early = new Dictionary<uint, byte[]>();
        public readonly MemoryStream Assembling = new MemoryStream();
    }

    internal class TransportConnection
    {
        public int Id, RemoteId, Token;
        public IPEndPoint Remote;
        public bool Initiator;
        public ConnectionState State;
        public ConnectionSimulatorConfig Simulator;
        public TransportChannel[] Channels;
        public long Started, LastHeard, LastSent, LastConnectSent, ClosingSince;
        public double SmoothedRoundTrip = -1;

        // Extra waiting the simulator's delays call for.
        public int SimulatedDelay
        {
            get { return Simulator == null ? 0 : 2 * Simulator.MaxRoundTrip; }
        }
    }
}
