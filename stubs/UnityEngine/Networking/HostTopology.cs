// Stands in for UNET's NetworkTransport API (UnityEngine.Networking): a host's connection settings
// and how many connections from others it accepts.
namespace UnityEngine.Networking
{
    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; private set; }
        public int MaxDefaultConnections { get; private set; }
    }
}
