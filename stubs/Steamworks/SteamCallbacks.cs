// Stands in for the Steam client API (Steamworks): the callback records raised from
// SteamAPI.RunCallbacks, and the game-played record of SteamFriends, with the fields the game reads.
namespace Steamworks
{
    public struct P2PSessionRequest_t
    {
        public CSteamID m_steamIDRemote;
    }

    public struct P2PSessionConnectFail_t
    {
        public CSteamID m_steamIDRemote;
        public byte m_eP2PSessionError;
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
        public CSteamID m_steamIDLobby;
    }
}
