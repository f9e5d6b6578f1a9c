/*
 * Server side: listens for UNet clients on a fixed port and, unless Steam is disabled in settings,
 * also opens a friends-only Steam lobby and accepts Steam P2P sessions.
 */
using Steamworks;

using UnityEngine;
using UnityEngine.Networking;

namespace PELDADOR.Networking2
{
    public class Server : Connector
    {
        protected Callback<LobbyCreated_t> Callback_lobbyCreated = null;
        protected Callback<P2PSessionRequest_t> _p2PSessionRequestCallback;

        public Server(Context context)
        {
            Context = context;
            Start();
        }

        public override void Start()
        {
            base.Start();

            // Passing the port makes this host listen there, unlike the client's host.
            HostId = NetworkTransport.AddHost(HostTopology, port);

            if (GlobalSettings.Instance.DisableSteam == false)
            {
                SteamAPI.Init();
                // Requests a friends-only lobby of up to 4 members; the result arrives later
                // through the LobbyCreated callback.
                SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 4);
                
                // The callback objects are kept in fields so the handlers stay registered while
                // the server exists.
                _p2PSessionRequestCallback =
                    Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);

                Callback_lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            }
        }

        private void OnLobbyCreated(LobbyCreated_t result)
        {
            if (result.m_eResult == EResult.k_EResultOK)
            {
                // LobbyId is set only on success; on failure it keeps its previous value.
                LobbyId = new CSteamID(result.m_ulSteamIDLobby);
                Debug.Log("Lobby created -- " + LobbyId);
                // Lobby data "id" holds the host's Steam ID as a string and "name" its persona
                // name, so other users can identify the host.
                SteamMatchmaking.SetLobbyData(new CSteamID(result.m_ulSteamIDLobby), "id", SteamUser.GetSteamID().ToString());
                SteamMatchmaking.SetLobbyData(new CSteamID(result.m_ulSteamIDLobby), "name", SteamFriends.GetPersonaName());
                Debug.Log("id: " + SteamMatchmaking.GetLobbyData(LobbyId, "id"));
            }
            else
            {
                Debug.Log("Lobby created -- failure ...");
            }
            
            SteamFriends.GetPersonaName();
        }

        /// <summary>
        /// Accepts every incoming session request without checking the remote user.
        /// </summary>
        private void OnP2PSessionRequest(P2PSessionRequest_t request)
        {
            SteamNetworking.AcceptP2PSessionWithUser(request.m_steamIDRemote);
            Debug.Log("Accepting steam packet");
        }
    }
}
