/*
 * Steam P2P client: on construction it sends a one-byte reliable packet to the server's Steam user
 * and reads incoming traffic through Steam instead of UNet.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace PELDADOR.Networking2
{
    public class SteamClient : Connector
    {
        private CSteamID ServerFriend;
        public SteamClient(Context context, CSteamID serverFriend)
        {
            Context = context;
            ServerFriend = serverFriend;
            Start();
        }

        public override void Start()
        {
            base.Start();
 
            Debug.Log("Sending first steam packet to ");

            // This first reliable packet opens the P2P session, which triggers the server's
            // session-request handler to accept it.
            SteamSend(ServerFriend, new ByteBuffer().Write(byte.MaxValue), Steamworks.EP2PSend.k_EP2PSendReliable);
        }

        /// <summary>
        /// Replaces the base receive path so messages are polled through SteamUpdate.
        /// </summary>
        public override void ReceiveMessages()
        {
            SteamUpdate();
        }
    }
}
