// Stands in for the Steam client API (Steamworks): SteamFriends. The local user's name is
// STEAM_STANDIN_NAME; the friends are the other stand-in users running a game on this machine
// (see StandInClient), listed by id as of the last GetFriendCount; a friend's game and lobby are
// read from the friend's file.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamFriends
    {
        private static List<ulong> friends = new List<ulong>();

        public static string GetPersonaName()
        {
            return StandInClient.Running ? StandInClient.Me.Name : "";
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            friends = StandInClient.Running && (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) != 0
                ? StandInClient.Friends().Select(u => u.Id).ToList()
                : new List<ulong>();
            return friends.Count;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            if (!StandInClient.Running || (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) == 0 || iFriend < 0 || iFriend >= friends.Count)
                return CSteamID.Nil;
            return new CSteamID(friends[iFriend]);
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = default(FriendGameInfo_t);
            var user = StandInClient.Running ? StandInClient.ReadUser(steamIDFriend.m_SteamID) : null;
            if (user == null || !user.Alive || user.AppId == 0)
                return false;
            pFriendGameInfo.m_gameID = new CGameID(new AppId_t(user.AppId));
            pFriendGameInfo.m_steamIDLobby = new CSteamID(user.Lobby);
            return true;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return StandInClient.Running ? StandInClient.NameOf(steamIDFriend.m_SteamID) : "";
        }
    }
}
