/*
 * Client side of a direct UNet connection: building a Client immediately registers a host and
 * starts connecting to Address on the shared port, optionally through the connection simulator.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace PELDADOR.Networking2
{
    public class Client : Connector
    {
        public string Address { get; set; }

        private ConnectionSimulatorConfig ConnectionSimulatorConfig;
        public Client(Context context, string address, ConnectionSimulatorConfig connectionSimulatorConfig)
        {
            Context = context;
            Address = address;
            ConnectionSimulatorConfig = connectionSimulatorConfig;
            // Start runs from the constructor, so the connection attempt begins as soon as the
            // object exists.
            Start();
        }

        public override void Start()
        {
            base.Start();

            HostId = NetworkTransport.AddHost(HostTopology);
            byte error;
            // A non-null simulator config routes the connect through the simulator; null uses the
            // plain connect.
            if (ConnectionSimulatorConfig != null)
            {
                NetworkTransport.ConnectWithSimulator(HostId, Address, port, 0, out error, ConnectionSimulatorConfig);
            }
            else
            {
                NetworkTransport.Connect(HostId, Address, port, 0, out error);
            }
            // The error byte from either connect call is passed to LogError.
            LogError(error);
        }
    }
}
