// Stands in for the Steam client API (Steamworks): SteamUser, the local user's id
// (STEAM_STANDIN_ID, see StandInClient); Nil while the client does not run.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return StandInClient.Running ? new CSteamID(StandInClient.Me.Id) : CSteamID.Nil;
        }
    }
}
