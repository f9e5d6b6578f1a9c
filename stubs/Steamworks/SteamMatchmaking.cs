// Stands in for the Steam client API (Steamworks): SteamMatchmaking's lobbies. A user owns at most
// one lobby, written with its data into the user's file (see StandInClient), so the friends on
// this machine see it; the lobbies listed are the friends' current ones.
using System.Linq;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (!StandInClient.Running)
                return;
            if (cMaxMembers < 1)
            {
                StandInClient.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultInvalidParam });
                return;
            }
            var me = StandInClient.Me;
            me.Lobby = StandInClient.NewLobbyId();
            me.LobbyData.Clear();
            StandInClient.WriteMe();
            StandInClient.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = me.Lobby });
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (!StandInClient.Running || !IsMine(steamIDLobby) || string.IsNullOrEmpty(pchKey))
                return false;
            var me = StandInClient.Me;
            me.LobbyData[pchKey] = pchValue ?? "";
            StandInClient.WriteMe();
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            var owner = Owner(steamIDLobby);
            string value;
            return owner != null && pchKey != null && owner.LobbyData.TryGetValue(pchKey, out value) ? value : "";
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            if (!StandInClient.Running || !IsMine(steamIDLobby))
                return;
            var me = StandInClient.Me;
            me.Lobby = 0;
            me.LobbyData.Clear();
            StandInClient.WriteMe();
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            if (!StandInClient.Running)
                return CSteamID.Nil;
            var lobbies = StandInClient.Friends().Where(u => u.Lobby != 0).ToList();
            return iLobby >= 0 && iLobby < lobbies.Count ? new CSteamID(lobbies[iLobby].Lobby) : CSteamID.Nil;
        }

        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            if (Owner(steamIDLobby) == null)
                return false;
            StandInClient.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
            return true;
        }

        private static bool IsMine(CSteamID lobby)
        {
            return lobby.m_SteamID != 0 && lobby.m_SteamID == StandInClient.Me.Lobby;
        }

        private static StandInUser Owner(CSteamID lobby)
        {
            if (!StandInClient.Running || lobby.m_SteamID == 0)
                return null;
            if (IsMine(lobby))
                return StandInClient.Me;
            return StandInClient.Friends().FirstOrDefault(u => u.Lobby == lobby.m_SteamID);
        }
    }
}
