// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): the settings of a host's
// connections. PacketSize and FragmentSize size the datagrams, MaxSentMessageQueueSize bounds the
// packets waiting for acknowledgement; the combining limits are kept but nothing is combined.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class ConnectionConfig
    {
        internal readonly List<QosType> Channels = new List<QosType>();

        public ushort PacketSize { get; set; } = 1440;
        public ushort FragmentSize { get; set; } = 500;
        public ushort MaxSentMessageQueueSize { get; set; } = 512;
        public ushort MaxCombinedReliableMessageSize { get; set; } = 100;
        public ushort MaxCombinedReliableMessageCount { get; set; } = 10;

        public byte AddChannel(QosType value)
        {
            Channels.Add(value);
            return (byte)(Channels.Count - 1);
        }
    }
}
